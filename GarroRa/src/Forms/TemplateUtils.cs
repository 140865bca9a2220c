/*
 * Holds one process-wide dictionary of named values that any code can set, read back or clear all
 * at once; each call locks the dictionary, so threads never change it at the same time.
 */
using System.Collections.Generic;

namespace GarroRa.Utils
{
    /// <summary>
    /// 导出 Xml 时模板用的公共参数（工程名称、单位工程编码、各参建单位等）：导出前设置，导出后清除。
    /// </summary>
    public static class TemplateUtils
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static void SetValue(string key, object value)
        {
            lock (_values)
            {
                // Setting an existing key overwrites its value. A stored null reads back the same
                // as a key that was never set.
                _values[key] = value;
            }
        }

        /// <summary>
        /// 参数值；没有设置时为 null
        /// </summary>
        public static object GetValue(string key)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public static void Reset()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }
    }
}
