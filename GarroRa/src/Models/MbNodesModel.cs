/*
 * Wrapper used to deserialize a template package's node list.
 */
using System.Collections.Generic;

namespace GarroRa.Models
{
    /// <summary>
    /// 下载的模板包数据：模板的全部节点
    /// </summary>
    public class MbNodesModel
    {
        public List<MbNodeModel> Nodes { get; set; }
    }
}
