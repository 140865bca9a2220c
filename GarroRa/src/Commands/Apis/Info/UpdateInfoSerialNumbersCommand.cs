using System.Collections.Generic;

namespace GarroRa.Commands.Apis.Info
{
    /// <summary>
    /// 生成资料序号
    /// </summary>
    class UpdateInfoSerialNumbersCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 单位工程Id
        /// </summary>
        public long UnitProjectId { get; set; }

        /// <summary>
        /// 资料编号与序号
        /// </summary>
        public Dictionary<long, int> InfoIdAndSerialNumbers { get; set; }
    }
}
