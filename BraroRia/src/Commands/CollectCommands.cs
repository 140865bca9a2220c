/*
 * Declares the bus commands for summary tables. BuZiCollectCommand carries what a sub-division
 * summary needs, and XiangCollectCommand carries what an item summary needs. Lists, counts, names
 * and pass rates are supplied through XFunc delegates, so their values are obtained when a
 * delegate is called rather than stored on the command. Each nested item model exposes its own
 * names, counts and pass rate the same way, next to a plain CheckResult string. DecimalPoint and
 * PassRateDecimalDigits are two separate precision settings.
 */
using System.Collections.Generic;
using AxCELL50LibU;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Commands.Collects
{
    /// <summary>
    /// 分部/子分部汇总
    /// </summary>
    public class BuZiCollectCommand : Command
    {
        public AxCell Cell { get; set; }
        public int DecimalPoint { get; set; }
        public int PassRateDecimalDigits { get; set; }
        /// <summary>
        /// The item list and the item count come from separate delegates, so nothing in these types
        /// ties the count to the list length.
        /// </summary>
        public XFunc<List<XiangItemModel>> GetXiangListFunc { get; set; }
        public XFunc<List<ZiItemModel>> GetZiListFunc { get; set; }
        public XFunc<int> GetXiangAmountFunc { get; set; }
        public XFunc<int> GetZiAmountFunc { get; set; }

        /// <summary>
        /// 分项（调用方可派生）
        /// </summary>
        public class XiangItemModel
        {
            public XFunc<string> GetZiFbfxNameFunc { get; set; }
            public XFunc<string> GetFbfxNameFunc { get; set; }
            public XFunc<int> GetJianAmountFunc { get; set; }
            public string CheckResult { get; set; }
            /// <summary>
            /// The nullable return lets an item report no pass rate at all.
            /// </summary>
            public XFunc<double?> GetPassRateFunc { get; set; }
        }

        /// <summary>
        /// 子分部（调用方可派生）
        /// </summary>
        public class ZiItemModel
        {
            public XFunc<string> GetFbfxNameFunc { get; set; }
            public XFunc<int> GetJianAmountFunc { get; set; }
            /// <summary>
            /// The number of items may be absent (null), while the inspection-lot count is always
            /// an int.
            /// </summary>
            public XFunc<int?> GetXiangAmountFunc { get; set; }
            public string CheckResult { get; set; }
            public XFunc<double?> GetPassRateFunc { get; set; }
        }
    }

    /// <summary>
    /// 分项汇总
    /// </summary>
    public class XiangCollectCommand : Command
    {
        public AxCell Cell { get; set; }
        public int DecimalPoint { get; set; }
        public int PassRateDecimalDigits { get; set; }
        public XFunc<List<JianItemModel>> GetJianListFunc { get; set; }
        public XFunc<string> GetFbfxBuZiNameFunc { get; set; }
        public XFunc<string> GetFbfxNumberFunc { get; set; }
        public XFunc<string> GetFbfxNameFunc { get; set; }

        /// <summary>
        /// 检验批（调用方可派生）
        /// </summary>
        public class JianItemModel
        {
            /// <summary>
            /// This is the only plain value field on the lot model; its names, capacity, part and
            /// pass rate all come through delegates.
            /// </summary>
            public int SerialNumber { get; set; }
            public XFunc<string> GetFbfxNameFunc { get; set; }
            public XFunc<string> GetFbfxNumberFunc { get; set; }
            public XFunc<string> GetCapacityFunc { get; set; }
            public XFunc<string> GetPartNameFunc { get; set; }
            public string CheckResult { get; set; }
            public XFunc<double?> GetPassRateFunc { get; set; }
        }
    }
}
