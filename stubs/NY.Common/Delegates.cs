// Stand-in for the maker's NY.Common framework (NY.Common.Delegates): XFunc puts its result type first.
namespace NY.Common.Delegates
{
    public delegate void XAction();
    public delegate void XAction<T1, T2>(T1 arg1, T2 arg2);
    public delegate void XAction<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

    public delegate TResult XFunc<TResult>();
    public delegate TResult XFunc<TResult, T1>(T1 arg1);
    public delegate TResult XFunc<TResult, T1, T2>(T1 arg1, T2 arg2);
    public delegate TResult XFunc<TResult, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
