using NY.Common.Bus;
using NY.Common.Delegates;
using GarroRa.Events.Infos;
using GarroRa.Models;
using System.Windows.Forms;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 获取信息表model（只有一个表信息，不包含其他数据）
    /// </summary>
    internal class GetInfoModelCommand : Command
    {
        /// <summary>
        /// 表的id
        /// </summary>
        public long InfoId { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        public InfoModel ReturnInfo { get; set; }
    }
}
