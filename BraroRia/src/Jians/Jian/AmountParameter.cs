namespace BraroRia.Jians.Jian {
    /// <summary>
    /// 取样数量参数
    /// </summary>
    class AmountParameter {
        /// <summary>
        /// 取样类型
        /// </summary>
        public AmountParameterType Type { get; set; }
        /// <summary>
        /// 最小取样数量
        /// </summary>
        public double? MinAmount { get; set; }
        /// <summary>
        /// 倍数
        /// </summary>
        public double? Multiple { get; set; }
        /// <summary>
        /// 取样数量
        /// </summary>
        public double? Amount { get; set; }
    }
}
