// Stand-in for the maker's NY.Common framework (NY.Common.Exceptions, NY.Common.Models).
using System;

namespace NY.Common.Exceptions
{
    /// <summary>A user-facing business error.</summary>
    public class BizException : Exception
    {
        public BizException(string message) : base(message) { }
    }
}

namespace NY.Common.Models
{
    public class XTuple<T1, T2>
    {
        public XTuple(T1 item1, T2 item2) { Item1 = item1; Item2 = item2; }
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
    }

    public class XKeyValuePair<TKey, TValue>
    {
        public XKeyValuePair(TKey key, TValue value) { Key = key; Value = value; }
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
