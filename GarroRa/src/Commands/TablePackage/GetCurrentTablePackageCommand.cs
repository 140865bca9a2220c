using NY.Common.Bus;
using GarroRa.Models;

namespace GarroRa.Commands.TablePackage
{
    /// <summary>
    /// 获取当前包
    /// </summary>
    internal class GetCurrentTablePackageCommand : Command
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public TablePackageModel ReturnValue { get; set; }
    }
}
