// Stand-in for the maker's NY.Common framework (NY.Common and NY.Common.Extensions): the extension methods the project calls.
// The LINQ-named ones take List/Dictionary/array receivers, so they win over System.Linq in files importing both.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using NY.Common.Delegates;

namespace NY.Common
{
    public static class ObjectExtensions
    {
        public static T DeserializeObject<T>(this string json) => string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);

        public static string SerializeObject(this object value) => JsonConvert.SerializeObject(value);

        public static string IfNullOrEmptyThenBecome(this string s, string other) => string.IsNullOrEmpty(s) ? other : s;

        public static TEnum Parse<TEnum>(this int value) where TEnum : struct => (TEnum)Enum.ToObject(typeof(TEnum), value);
    }
}

namespace NY.Common.Extensions
{
    public static class FormExtensions
    {
        /// <summary>Runs the action on the control's thread (through Control.Invoke when called from another thread).</summary>
        public static void Invoke(this Control control, XAction action)
        {
            if (control.InvokeRequired) control.Invoke((MethodInvoker)(() => action()));
            else action();
        }

        public static T Invoke<T>(this Control control, XFunc<T> func)
        {
            if (control.InvokeRequired)
            {
                T result = default(T);
                control.Invoke((MethodInvoker)(() => result = func()));
                return result;
            }
            return func();
        }

        /// <summary>ThreadUtils.Execute in extension form: runs the action off the UI thread and shows its errors.</summary>
        public static void Execute(this Control owner, NY.Common.Logging.ILog log, NY.Common.Bus.ICommandSender commandSender, Action action)
            => NY.Common.Utils.ThreadUtils.Execute(owner, log, commandSender, action);

        /// <summary>Runs the action on the thread of the node's tree view (directly when the node is not in a tree).</summary>
        public static void Invoke(this TreeNode node, XAction action)
        {
            var treeView = node.TreeView;
            if (treeView != null) Invoke(treeView, action);
            else action();
        }
    }

    public static class EnumExtensions
    {
        public static string GetDisplay(this Enum value) => NY.Common.Utils.EnumUtils.GetDisplay(value);
    }

    public static class StringExtensions
    {
        public static string IfEmptyBecome(this string s, string other) => string.IsNullOrEmpty(s) ? other : s;

        public static string Left(this string s, int length) => NY.Common.Utils.StringUtils.Left(s, length);

        public static double? NullableDoubleParse(this string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            return double.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (double?)null;
        }

        /// <summary>Removes line breaks, tabs and other control characters, and trims.</summary>
        public static string Filter(this string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
                if (!char.IsControl(ch)) sb.Append(ch);
            return sb.ToString().Trim();
        }

        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>The Guid written in the string, or else a Guid derived from the string's MD5 (the same string gives the same Guid).</summary>
        public static Guid ToGuid(this string s)
        {
            if (Guid.TryParse(s, out var guid)) return guid;
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty)));
        }
    }

    public static class NumberExtensions
    {
        public static int CellingValue(this double d) => (int)Math.Ceiling(d);
    }

    public static class ListExtensions
    {
        public class XGrouping<TKey, T>
        {
            public TKey Key { get; set; }
            public List<T> List { get; set; }
        }

        public static T XFind<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            if (list != null) foreach (var item in list) if (predicate(item)) return item;
            return default(T);
        }

        public static List<T> XFindAll<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            var result = new List<T>();
            if (list != null) foreach (var item in list) if (predicate(item)) result.Add(item);
            return result;
        }

        public static bool XAny<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            if (list != null) foreach (var item in list) if (predicate(item)) return true;
            return false;
        }

        public static List<TResult> Mapping<T, TResult>(this IEnumerable<T> list, Func<T, TResult> selector)
        {
            var result = new List<TResult>();
            if (list != null) foreach (var item in list) result.Add(selector(item));
            return result;
        }

        /// <summary>Mapping over a non-generic collection (for example TreeNodeCollection).</summary>
        public static List<TResult> Mapping<TResult>(this System.Collections.IEnumerable list, Func<object, TResult> selector)
        {
            var result = new List<TResult>();
            if (list != null) foreach (var item in list) result.Add(selector(item));
            return result;
        }

        /// <summary>Re-keys the entries that pass the filter, keeping their values.</summary>
        public static Dictionary<TNewKey, TValue> Mapping2<TKey, TValue, TNewKey>(this Dictionary<TKey, TValue> dictionary,
            Func<KeyValuePair<TKey, TValue>, TNewKey> key, Func<KeyValuePair<TKey, TValue>, bool> filter)
        {
            var result = new Dictionary<TNewKey, TValue>();
            if (dictionary != null)
                foreach (var pair in dictionary)
                    if (filter(pair)) result[key(pair)] = pair.Value;
            return result;
        }

        public static Dictionary<TKey, TValue> MappingDictionary<T, TKey, TValue>(this IEnumerable<T> list, Func<T, TKey> key, Func<T, TValue> value)
        {
            var result = new Dictionary<TKey, TValue>();
            if (list != null) foreach (var item in list) result[key(item)] = value(item);
            return result;
        }

        public static List<T> Distinct<T>(this List<T> list)
        {
            var result = new List<T>();
            if (list == null) return result;
            var seen = new HashSet<T>();
            foreach (var item in list) if (seen.Add(item)) result.Add(item);
            return result;
        }

        public static T FirstOrDefault<T>(this List<T> list) => list != null && list.Count > 0 ? list[0] : default(T);

        public static T FirstOrDefault<T>(this T[] list) => list != null && list.Length > 0 ? list[0] : default(T);

        /// <summary>The first item of a non-generic collection (for example TreeNodeCollection) as T, or default.</summary>
        public static T FirstOrDefault<T>(this System.Collections.IEnumerable list)
        {
            if (list != null) foreach (var item in list) return (T)item;
            return default(T);
        }

        public static List<T> OrderByAsc<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key) => Sort(list, Compare(key, true));

        public static List<T> OrderByDesc<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key) => Sort(list, Compare(key, false));

        public static List<T> OrderBy<T, TKey1>(this IEnumerable<T> list, Func<T, TKey1> key1, bool asc1) => Sort(list, Compare(key1, asc1));

        public static List<T> OrderBy<T, TKey1, TKey2>(this IEnumerable<T> list, Func<T, TKey1> key1, bool asc1, Func<T, TKey2> key2, bool asc2 = true)
        {
            var first = Compare(key1, asc1);
            var second = Compare(key2, asc2);
            return Sort(list, (a, b) => { int c = first(a, b); return c != 0 ? c : second(a, b); });
        }

        public static TKey XMin<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key) => Extreme(list, key, -1);

        public static TKey XMax<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key) => Extreme(list, key, 1);

        public static TKey Max<T, TKey>(this List<T> list, Func<T, TKey> selector) => list.Count == 0 ? default(TKey) : Extreme(list, selector, 1);

        public static double XAverage<T>(this IEnumerable<T> list, Func<T, double> selector)
        {
            double sum = 0;
            int count = 0;
            foreach (var item in list) { sum += selector(item); count++; }
            if (count == 0) throw new InvalidOperationException("Sequence contains no elements");
            return sum / count;
        }

        public static List<XGrouping<TKey, T>> XGroup<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key)
        {
            var result = new List<XGrouping<TKey, T>>();
            foreach (var pair in NY.Common.Utils.CollectionUtils.Grouping(list, key))
                result.Add(new XGrouping<TKey, T> { Key = pair.Key, List = pair.Value });
            return result;
        }

        public static T AddReturn<T>(this List<T> list, T item)
        {
            list.Add(item);
            return item;
        }

        public static TValue GetDictionaryValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null || key == null) return default(TValue);
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        public static List<KeyValuePair<TKey, TValue>> FindAll<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
            => XFindAll(dictionary, predicate);

        public static bool Any<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
            => XAny(dictionary, predicate);

        public static bool Any<T>(this List<T> list, Func<T, bool> predicate) => XAny(list, predicate);

        public static int Sum<T>(this List<T> list, Func<T, int> selector) => NY.Common.Utils.CollectionUtils.Sum(list, selector);

        public static List<T> Take<T>(this List<T> list, int count)
        {
            var result = new List<T>();
            if (list == null) return result;
            for (int i = 0; i < list.Count && i < count; i++) result.Add(list[i]);
            return result;
        }

        public static void Each<T>(this IEnumerable<T> list, Action<T> action)
        {
            if (list != null) foreach (var item in list) action(item);
        }

        private static Comparison<T> Compare<T, TKey>(Func<T, TKey> key, bool asc)
        {
            var comparer = Comparer<TKey>.Default;
            return asc ? (Comparison<T>)((a, b) => comparer.Compare(key(a), key(b))) : (a, b) => comparer.Compare(key(b), key(a));
        }

        // Stable sort into a new list.
        private static List<T> Sort<T>(IEnumerable<T> list, Comparison<T> comparison)
        {
            var indexed = new List<KeyValuePair<int, T>>();
            if (list != null) foreach (var item in list) indexed.Add(new KeyValuePair<int, T>(indexed.Count, item));
            indexed.Sort((a, b) => { int c = comparison(a.Value, b.Value); return c != 0 ? c : a.Key.CompareTo(b.Key); });
            return indexed.ConvertAll(m => m.Value);
        }

        private static TKey Extreme<T, TKey>(IEnumerable<T> list, Func<T, TKey> key, int sign)
        {
            var comparer = Comparer<TKey>.Default;
            bool any = false;
            TKey best = default(TKey);
            foreach (var item in list)
            {
                var value = key(item);
                if (!any || comparer.Compare(value, best) * sign > 0) best = value;
                any = true;
            }
            if (!any) throw new InvalidOperationException("Sequence contains no elements");
            return best;
        }
    }
}
