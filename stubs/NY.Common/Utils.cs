// Stand-in for the maker's NY.Common framework (NY.Common.Utils): the utility members the project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Logging;

namespace NY.Common.Utils
{
    public static class CollectionUtils
    {
        public static TKey Max<T, TKey>(IEnumerable<T> list, Func<T, TKey> selector)
        {
            var comparer = Comparer<TKey>.Default;
            bool any = false;
            TKey max = default(TKey);
            foreach (var item in list)
            {
                var value = selector(item);
                if (!any || comparer.Compare(value, max) > 0) max = value;
                any = true;
            }
            // an empty list gives the default value: callers add 1 to it for the first sort number
            return max;
        }

        public static T Max<T>(IEnumerable<T> list) => Max(list, m => m);

        public static double Min<T>(IEnumerable<T> list, Func<T, double> selector)
        {
            bool any = false;
            double min = 0;
            foreach (var item in list)
            {
                var value = selector(item);
                if (!any || value < min) min = value;
                any = true;
            }
            if (!any) throw new InvalidOperationException("Sequence contains no elements");
            return min;
        }

        public static double? Average<T>(IEnumerable<T> list, Func<T, double> selector)
        {
            if (list == null) return null;
            double sum = 0;
            int count = 0;
            foreach (var item in list) { sum += selector(item); count++; }
            return count == 0 ? (double?)null : sum / count;
        }

        public static int Sum<T>(IEnumerable<T> list, Func<T, int> selector)
        {
            int sum = 0;
            if (list != null) foreach (var item in list) sum += selector(item);
            return sum;
        }

        /// <summary>Select to a new list (empty when the list is null).</summary>
        public static List<TResult> Mapping<T, TResult>(this List<T> list, Func<T, TResult> selector) => NY.Common.Extensions.ListExtensions.Mapping(list, selector);

        public static bool HasLength<T>(this IEnumerable<T> list)
        {
            if (list == null) return false;
            using (var e = list.GetEnumerator()) return e.MoveNext();
        }

        /// <summary>Groups into a dictionary keyed by the selector, keeping the order of first appearance.</summary>
        public static Dictionary<TKey, List<T>> Grouping<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, List<T>>();
            if (list == null) return result;
            foreach (var item in list)
            {
                var k = key(item);
                if (!result.TryGetValue(k, out var group)) result[k] = group = new List<T>();
                group.Add(item);
            }
            return result;
        }

        public static Dictionary<TKey, List<T>> GroupBy<T, TKey>(IEnumerable<T> list, Func<T, TKey> key) => Grouping(list, key);

        /// <summary>Returns a new list with the items in random order.</summary>
        public static List<T> Intermingle<T>(this List<T> list)
        {
            if (list == null) return null;
            var result = new List<T>(list);
            var random = RandomUtils.CreateRandom();
            for (int i = result.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                var tmp = result[i];
                result[i] = result[j];
                result[j] = tmp;
            }
            return result;
        }
    }

    public static class ValidationUtils
    {
        public static bool IsNumber(string text) => long.TryParse(text, out _);

        public static bool IsDecimal(string text) => decimal.TryParse(text, out _);
    }

    public static class StringUtils
    {
        public static string Trim(string s) => s?.Trim();

        public static string Left(string s, int length)
        {
            if (s == null) return null;
            return s.Length <= length ? s : s.Substring(0, Math.Max(0, length));
        }

        /// <summary>The characters from startIndex to endIndex, both included.</summary>
        public static string CutByIndex(string s, int startIndex, int endIndex)
        {
            if (s == null) return null;
            if (startIndex < 0) startIndex = 0;
            if (endIndex >= s.Length) endIndex = s.Length - 1;
            if (startIndex >= s.Length || endIndex < startIndex) return string.Empty;
            return s.Substring(startIndex, endIndex - startIndex + 1);
        }

        /// <summary>Removes every white-space character (spaces, full-width spaces, tabs, line breaks).</summary>
        public static string ClearSpaceAndMore(this string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
                if (!char.IsWhiteSpace(ch) && ch != '\u200B' && ch != '\uFEFF') sb.Append(ch);
            return sb.ToString();
        }

        /// <summary>
        /// Inserts the text at the caret of the focused text box; another focused control gets it typed, as the keyboard
        /// would (the cell grid opens its editor on a key press); false when the focused control takes no text.
        /// </summary>
        public static bool CurosorInsertText(string text)
        {
            var focused = FindFocused();
            if (focused is TextBoxBase textBox && !textBox.ReadOnly)
            {
                textBox.SelectedText = text ?? string.Empty;
                return true;
            }
            if (focused is ComboBox combo && combo.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                combo.SelectedText = text ?? string.Empty;
                return true;
            }
            if (focused != null && !string.IsNullOrEmpty(text))
            {
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focused, new object[] { new KeyPressEventArgs(text[0]) });
                return FindFocused() is TextBoxBase && (text.Length == 1 || CurosorInsertText(text.Substring(1)));
            }
            return false;
        }

        /// <summary>The focused control of the calling thread's forms on screen (in a window), as focus is kept per UI thread.</summary>
        private static Control FindFocused()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.InvokeRequired || form.TopLevelControl == null) continue;
                var found = FindFocused(form);
                if (found != null) return found;
            }
            return null;
        }

        private static Control FindFocused(Control control)
        {
            if (control.Focused) return control;
            foreach (Control child in control.Controls)
            {
                var found = FindFocused(child);
                if (found != null) return found;
            }
            return null;
        }
    }

    public static class NumberUtils
    {
        public static int GetPercentage(this int current, int total)
        {
            if (total <= 0) return 0;
            return (int)Math.Round(current * 100.0 / total);
        }

        public static int IfLtBecome(int value, int min, int replacement) => value < min ? replacement : value;

        public static int IfGtBecome(int value, int max, int replacement) => value > max ? replacement : value;
    }

    public static class ThreadUtils
    {
        /// <summary>
        /// Runs the action on a worker thread, so the caller's event handler returns first. A BizException is shown
        /// to the user on the owner's thread; any other exception is logged and shown.
        /// </summary>
        public static void Execute(Control owner, ILog log, ICommandSender commandSender, Action action)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (!(ex is BizException)) log?.Error(ex);
                    ShowError(owner, ex);
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        internal static void ShowError(Control owner, Exception ex)
        {
            var message = ex is BizException ? ex.Message : "操作失败：" + ex.Message;
            void Show()
            {
                if (owner != null && !owner.IsDisposed) MessageBox.Show(owner, message, "提示");
                else MessageBox.Show(message, "提示");
            }
            if (owner != null && !owner.IsDisposed && owner.IsHandleCreated && owner.InvokeRequired)
                owner.Invoke((MethodInvoker)Show);
            else
                Show();
        }
    }

    public static class EnumUtils
    {
        /// <summary>The [Display(Name)] or [Description] text of the enum member, else its name.</summary>
        public static string GetDisplay<TEnum>(TEnum value)
        {
            if (value == null) return null;
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            if (name == null) return value.ToString();
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            var display = field?.GetCustomAttribute<DisplayAttribute>();
            if (display != null) return display.GetName() ?? name;
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            if (description != null) return description.Description;
            return name;
        }

        public static bool IsDefine<TEnum>(object value)
        {
            if (value == null) return false;
            var type = typeof(TEnum);
            if (value is string || value.GetType() == type) return Enum.IsDefined(type, value);
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return Enum.IsDefined(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
        }
    }

    public static class IOUtils
    {
        public static void CreateDirectoryForFileIfNot(string filePath)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
    }

    public static class RandomUtils
    {
        private static int _seed = Environment.TickCount;

        /// <summary>A new Random with its own seed, so Randoms created in quick succession differ.</summary>
        public static Random CreateRandom() => new Random(Interlocked.Increment(ref _seed) ^ Guid.NewGuid().GetHashCode());
    }

    public static class ComputerUtils
    {
        /// <summary>A folder for temporary files (created if missing).</summary>
        public static string GetTemplatePath()
        {
            var path = Path.Combine(Path.GetTempPath(), "NYTemp");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Opens the folder of the file in the desktop's file manager, with the file selected where it can be.</summary>
        public static void OpenFolderAndSelectFile(string path)
        {
            var full = Path.GetFullPath(path);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start("explorer.exe", "/select,\"" + full + "\"");
            else
                Process.Start("xdg-open", "\"" + Path.GetDirectoryName(full) + "\"");
        }
    }

    public static class TreeNodeUtils
    {
        /// <summary>Every node of the tree, depth first (parents before their children).</summary>
        public static List<TreeNode> GetAllNodes(TreeView treeView)
        {
            var result = new List<TreeNode>();
            if (treeView != null) AddNodes(treeView.Nodes, result);
            return result;
        }

        private static void AddNodes(TreeNodeCollection nodes, List<TreeNode> result)
        {
            foreach (TreeNode node in nodes)
            {
                result.Add(node);
                AddNodes(node.Nodes, result);
            }
        }
    }

    public static class JsonUtils
    {
        public static string SerializeObject(object value) => JsonConvert.SerializeObject(value);

        public static T DeserializeObject<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
    }
}
