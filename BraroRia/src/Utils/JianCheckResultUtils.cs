/*
 * Turns a check-record text into a template and reads its numbers back, using the placeholder tags
 * for total, pass count, fail count and pass rate. GetFormatTagList lists the tags in a format
 * string in the order they appear. GetCheckRecordFromOldContent replaces the numbers of an old
 * record, one by one from the left, with those tags. GetNumberFromContent walks a filled record
 * the same way, putting each number into the output that matches its tag. Both methods depend on
 * tags and numbers lining up by position.
 */
using NY.Common.Extensions;
using NY.Common.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BraroRia.Utils
{
    /// <summary>
    /// 取样/抽样 检验 的工具
    /// </summary>
    internal class JianCheckResultUtils
    {
        #region 检验记录表头格式

        /// <summary>
        /// 容量格式
        /// </summary>
        public const string FORMAT_RL = "容量";

        /// <summary>
        /// 总数
        /// </summary>
        public const string FORMAT_ZS = "{总数}";

        /// <summary>
        /// 合格数
        /// </summary>
        public const string FORMAT_HGS = "{合格数}";

        /// <summary>
        /// 不合格数
        /// </summary>
        public const string FORMAT_BHGS = "{不合格数}";

        /// <summary>
        /// 合格率
        /// </summary>
        public const string FORMAT_HGL = "{合格率}";

        #endregion

        #region 根据检验记录的格式提取容量和检验数量信息

        /// <summary>
        /// 获取最前面的检验记录格式
        /// </summary>
        /// <param name="content"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private static XTuple<int, string> GetNextFormat(string content, int startIndex)
        {
            // Finds each of the four tags at or after startIndex, keeps only those that are
            // present, and returns the one with the lowest index. When none remains,
            // FirstOrDefault returns null.
            List<XTuple<int, string>> findIndex = new List<XTuple<int, string>>()
            {
                new XTuple<int, string>(content.IndexOf(FORMAT_ZS, startIndex), FORMAT_ZS),
                new XTuple<int, string>(content.IndexOf(FORMAT_HGS, startIndex), FORMAT_HGS),
                new XTuple<int, string>(content.IndexOf(FORMAT_BHGS, startIndex), FORMAT_BHGS),
                new XTuple<int, string>(content.IndexOf(FORMAT_HGL, startIndex), FORMAT_HGL),
            };
            return findIndex.FindAll(m => m.Item1 >= 0).OrderByAsc(m => m.Item1).FirstOrDefault();
        }

        /// <summary>
        /// 根据检验记录表头格式找出存放变量的格式排序集合
        /// </summary>
        /// <param name="checkRecordFormat"></param>
        /// <returns></returns>
        private static List<string> GetFormatTagList(string checkRecordFormat)
        {
            if (string.IsNullOrEmpty(checkRecordFormat))
                return null;
            List<string> retValue = new List<string>();
            var startIndex = 0;
            // Each search restarts just past the tag it found, so the loop ends once no tag is
            // left. A tag written twice is listed twice.
            while (true)
            {
                var item = GetNextFormat(checkRecordFormat, startIndex);
                if (item == null)
                    break;
                retValue.Add(item.Item2);
                startIndex = item.Item1 + item.Item2.Length;
            }
            return retValue;
        }

        /// <summary>
        /// 找到下一个带小数带数字
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static XTuple<int, string> FindNextNumber(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Matches an optional minus sign, then digits, then an optional fraction, and
                // returns the first match. For example, "-2.50kg" gives index 0 and "-2.50", while
                // ".5" gives index 1 and "5".
                var match = Regex.Match(content, @"-?\d+(?:\.\d+)?");
                if (match.Success)
                {
                    return new XTuple<int, string>(match.Index, match.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// 根据容量+检验项的格式生成检验记录，而不改变旧格式的其他部分
        /// </summary>
        /// <param name="checkRecordFormat"></param>
        /// <param name="oldContent"></param>
        /// <returns></returns>
        public static string GetCheckRecordFromOldContent(string checkRecordFormat, string oldContent)
        {
            var formatTags = GetFormatTagList(checkRecordFormat);
            if (formatTags == null || formatTags.Count == 0)
                return oldContent;
            var content = oldContent;
            // Each step replaces the leftmost number still in the content, because none of the tag
            // texts contains a digit. For example, with tags FORMAT_ZS, FORMAT_HGS and FORMAT_HGL,
            // "Total 10, pass 9, rate 90%" becomes "Total {总数}, pass {合格数}, rate {合格率}". When the
            // numbers run out, the remaining tags are not used.
            foreach (var value in formatTags)
            {
                var item = FindNextNumber(content);
                if (item == null)
                    break;
                var first = content.Substring(0, item.Item1);
                var second = content.Substring(item.Item1 + item.Item2.Length);
                // The '%' signs right after a pass-rate number are dropped, so the tag replaces
                // both the number and its percent sign.
                if (value == FORMAT_HGL)
                {
                    second = second.TrimStart('%');
                }
                content = first + value + second;
            }
            return content;
        }

        /// <summary>
        /// 从检验记录中提取检验的数据
        /// </summary>
        /// <param name="checkRecordFormat"></param>
        /// <param name="content"></param>
        /// <param name="checkAmount"></param>
        /// <param name="passAmount"></param>
        /// <param name="noPassAmount"></param>
        /// <param name="passRatePercent"></param>
        /// <returns></returns>
        public static void GetNumberFromContent(string checkRecordFormat, string content, out double? checkAmount, out double? passAmount, out double? noPassAmount, out int? passRatePercent)
        {
            checkAmount = null;
            passAmount = null;
            noPassAmount = null;
            passRatePercent = null;
            var formatTags = GetFormatTagList(checkRecordFormat);
            if (formatTags == null || formatTags.Count == 0)
                return;
            // The text of the format before its first '{' must begin the content exactly;
            // otherwise every output stays null.
            if (checkRecordFormat.IndexOf('{') != -1)
            {
                var headLen = checkRecordFormat.IndexOf('{');
                var head = checkRecordFormat.Substring(0, headLen);
                if (!content.StartsWith(head))
                    return;
            }
            var curContent = content;
            // Each tag takes the next number in the content, and the search then continues after
            // that number. Only the first number for a tag is stored, but a repeated tag still
            // uses up a number.
            foreach (var format in formatTags)
            {
                var find = FindNextNumber(curContent);
                if (find == null)
                    break;
                switch (format)
                {
                    case FORMAT_ZS:
                        if (!checkAmount.HasValue)
                            checkAmount = double.Parse(find.Item2);
                        break;
                    case FORMAT_HGS:
                        if (!passAmount.HasValue)
                            passAmount = double.Parse(find.Item2);
                        break;
                    case FORMAT_BHGS:
                        if (!noPassAmount.HasValue)
                            noPassAmount = double.Parse(find.Item2);
                        break;
                    case FORMAT_HGL:
                        if (!passRatePercent.HasValue)
                            passRatePercent = Convert.ToInt32(Math.Ceiling(double.Parse(find.Item2)));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("formatTag");
                }
                curContent = curContent.Substring(find.Item1 + find.Item2.Length);
            }
        }

        #endregion  
    }
}
