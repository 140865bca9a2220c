using System;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 更新表格包内要求报验时间命令
    /// </summary>
    class UpdateBaoYanDateCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置资料Id
        /// </summary>
        public long InfoId { get; set; }
        /// <summary>
        /// 获取或设置要求报验时间
        /// </summary>
        public DateTime? BaoYanDate { get; set; }
    }
}
