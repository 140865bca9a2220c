/*
 * Tree node model for the document selector. Childs holds the sub-nodes, NodeType gives the node's
 * kind, and the matching property carries the data for a template, folder, process, package or
 * document.
 */
using System.Collections.Generic;

namespace GarroRa.Models.UnitProjects
{
    /// <summary>
    /// 资料选择树的节点：模板、文件夹、工序、资料包或一张资料，各自挂在对应的属性上
    /// </summary>
    public class InfoSelectorNodeModel
    {
        public string NodeId { get; set; }
        public string Title { get; set; }
        public List<InfoSelectorNodeModel> Childs { get; set; }
        public MbNodeType NodeType { get; set; }
        public InfoModel Info { get; set; }
        public FolderModel InfoFolder { get; set; }
        public InfoPackageModel InfoPackage { get; set; }
        public MbNodeModel MbNode { get; set; }
        public SelfMbNodeModel SelfMbNode { get; set; }
        public TablePackageModel TablePackage { get; set; }
    }
}
