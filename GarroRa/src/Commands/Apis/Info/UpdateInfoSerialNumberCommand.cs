namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 更新资料序号
    /// </summary>
    class UpdateInfoSerialNumberCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 资料编号
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int SerialNumber { get; set; }
    }
}
