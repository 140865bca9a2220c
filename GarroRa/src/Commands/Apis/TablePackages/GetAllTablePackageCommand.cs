using System;
using System.Collections.Generic;

namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 获取所有资料包命令
    /// </summary>
    class GetAllTablePackageCommand : NY.Common.Bus.Command
    {
        /// <summary>
        /// 获取或设置返回列表
        /// </summary>
        public List<Models.TablePackageModel> ReturnList { get; set; }
    }
}
