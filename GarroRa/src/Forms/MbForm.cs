/*
 * Loads three kinds of template trees into one form and shows each under its own root node:
 * official templates, self templates and BaoYanDan templates. The Reload methods get their data
 * through the command bus and store it in the cached lists _mbs, _nodes, _selfNodes and
 * _baoYanDanNodes. Official node data comes from a local file or a download, and it is decrypted
 * before it is parsed. FillMb only rebuilds the branches from those caches, so the Reload methods
 * and the root nodes must already be in place. Fetching and decoding run on the calling thread,
 * and every tree change goes through Invoke. The form also answers the bus commands and events
 * listed on the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using GarroRa.Commands.Apis.BaoYanDanMbs;
using GarroRa.Commands.Apis.Mb;
using GarroRa.Commands.Apis.SelfMbs;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using GarroRa.Events.Mbs;
using GarroRa.Models;
using GarroRa.Utils;

namespace GarroRa.Forms
{
    public partial class MbForm:Form,
        ICommandHandler<GetMbNodeCellDataCommand>,
        ICommandHandler<ShowMbSelectCommand>,
        ICommandHandler<ShowSelectMbManagerTypeFormCommand>, 
        ICommandHandler<GetMbNodeInfoCommand>, 
        ICommandHandler<GetOfficialMbNodeCommand>,
        ICommandHandler<GetFbfxNameCommand>, 
        ICommandHandler<GetFbfxPathCommand>, 
        ICommandHandler<GetChildMbsCommand>, 
        ICommandHandler<GetMbCellDataCommand>,
        ICommandHandler<GetOpendMbsCommand>,
        ICommandHandler<GetOpenedMbNodesCommand>,
        ICommandHandler<GetOpenedSelfMbNodesCommand>,
        ICommandHandler<GetMbIdsCommand>, 
        ICommandHandler<ClearMbNodeInfoBufferCommand>,
        ICommandHandler<Commands.Mbs.RefreshDataCommand>,
        ICommandHandler<ReloadSelfMbCommand>,
        ICommandHandler<GetMbHasTableCommand>,
        ICommandHandler<GetMbInfoCommand>,
        ICommandHandler<GetUserProvinceInfoForBYDCommand>,
        ICommandHandler<ShowMbNodeByIdCommand>,
        ICommandHandler<SearchMbCommand>,
        IEventHandler<ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>, 
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>,
        ICommandHandler<StartAddingMbCommand>,
        ICommandHandler<ShowSelfMbManageFormCommand>,
        ICommandHandler<Commands.Mbs.UserTableMbs.ShowUserTableMbManagerFormCommand>,
        ICommandHandler<Commands.Mbs.BaoYanDanMbs.ShowBaoYanDanMbManagerFormCommand>,
        ICommandHandler<Commands.Mbs.OriginalRecordMbs.ShowOriginalRecordMbManagerFormCommand>
    {
        // Every data request in these methods goes through this bus. Each SendAndGetResult call
        // sends one command and reads one result property from it.
        private ICommandSender _commandSender;
        // FillMb uses this to publish a ChangeMbNodeEvent after each refill.
        private IEventPublisher _eventPublisher;
        private ILogFactory _logFactory;
        private ILog _log;
        private TreeNode _centerFormOpenNode;
        // ReloadOfficeMbs sets this to the single nonzero Province shared by the project's
        // official templates. It is 0 when no template has a nonzero Province.
        private int _userProvinceStandardId;
        private bool _stopCurrentMBNodeCollapseOrExpandOnce;
        private bool _stopCurrentMBNodeCollapseOrExpandOnce2;
        // Holds the last mode passed to FillMb.
        private FillType _fillType;

        private const string FolderImageKey = "folder";
        private const string ShiImageKey = "shi";
        private const string OfficialTreeNodeId = "official_root";
        private const string SelfRootTreeNodeId = "self_root";
        private const string BaoYanDanMbRootTreeNodeId = "baoYanDan_root";
        private const string OriginalRecordMbRootTreeNodeId = "originalRecord_root";

        // Root of the official branch. ReloadOfficeMbs and FillMb both clear it and add one type
        // node for each province and profession pair, with the template nodes beneath.
        private TreeNode _officeRootTreeNode;
        private TreeNode _selfRootTreeNode;
        private TreeNode _baoYanDanMbRootTreeNode;
        private TreeNode _originalRecordMbRootTreeNode;
        private TreeNode _officeHasTableRootTreeNode;
        private TreeNode _selfHasTableRootTreeNode;
        private SearchMbDialog _searchForm;

        private MyTreeView MbTreeView;
        private ContextMenuStrip MbMenu;
        private ToolStripMenuItem AddTableMenu;
        private ImageList MBTreeViewNodeImageList;
        private ToolStripMenuItem CollectionMenu;
        private ToolStrip TopTool;
        private ToolStripButton AddToolButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton ExpandTreeNodeButton;
        private ToolStripButton CollapseTreeNodeButton;
        private ToolStripButton SearchToolButton;
        private Panel TopPanel;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton ShowAllToolButton;
        private ToolStripButton HadTableToolButton;
        private ToolStripButton ReloadToolButton;
        private ToolStripMenuItem AddOfficialMbMenuItem;
        private ToolStripMenuItem ManageSelfMbMenuItem;
        private ToolStripMenuItem ManageSelfOriginalRecordMbMenuItem;
        private ToolStripMenuItem ManageSelfBYDMbMenuItem;
        private ToolStripMenuItem AddToTemplateToolStripMenuItem;
        private ToolStripMenuItem AddToTemplateTableToolStripMenuItem;
        private ToolStripMenuItem AddToTemplateBydToolStripMenuItem;
        private SplitContainer MBSplitContainer;
        private MyTreeView MBForHasTableTreeView;

        // Returns the ancestors of node in order from the top-most one found down to its direct
        // parent, recursing on each parent found in _nodes. For a chain A -> B -> C, calling it
        // with C gives [A, B]. It returns null rather than an empty list when the node has no
        // ParentNodeId or its parent is not in _nodes, which is why callers test Count through ?.
        private List<MbNodeModel> GetParentNodes(MbNodeModel node)
        {
            if (node.ParentNodeId.HasValue)
            {
                var parent = _nodes.Find(m => m.Id == (node.ParentNodeId ?? 0));
                if (parent != null)
                {
                    // The recursion yields null at the top, so the list is started there. Each
                    // parent is appended after its own ancestors, which keeps the root-first
                    // order.
                    var parents = GetParentNodes(parent) ?? new List<MbNodeModel>();
                    parents.Add(parent);
                    return parents;
                }
            }
            return null;
        }

        // Same ancestor walk as GetParentNodes, but over _selfNodes.
        private List<SelfMbNodeModel> GetSelfNodeParentNodes(SelfMbNodeModel node)
        {
            if (node.ParentNodeId.HasValue)
            {
                var parent = _selfNodes.Find(m => m.Id == (node.ParentNodeId ?? 0));
                if (parent != null)
                {
                    var parents = GetSelfNodeParentNodes(parent) ?? new List<SelfMbNodeModel>();
                    parents.Add(parent);
                    return parents;
                }
            }
            return null;
        }

        // Same ancestor walk, but over _baoYanDanNodes and following ParentId.
        private List<BaoYanDanModel> GetBaoYanDanNodeParentNodes(BaoYanDanModel node)
        {
            if (node.ParentId.HasValue)
            {
                var parent = _baoYanDanNodes.Find(m => m.Id == (node.ParentId ?? 0));
                if (parent != null)
                {
                    var parents = GetBaoYanDanNodeParentNodes(parent) ?? new List<BaoYanDanModel>();
                    parents.Add(parent);
                    return parents;
                }
            }
            return null;
        }

        // Rebuilds the three branches from the cached lists and fetches nothing. All shows the
        // caches as they are. Keywords and HadTable select the matching nodes plus all of their
        // ancestors, so each match stays reachable from its branch root. They also keep only the
        // templates that own at least one selected node.
        private void FillMb(FillType fillType, string keywords = null)
        {
            // This is stored before the switch because the Mapping*NodeTreeNode methods used below
            // read _fillType, not the parameter.
            _fillType = fillType;
            // Keywords mode needs a non-empty search text. Null or empty throws
            // ArgumentNullException, and by then only _fillType has changed.
            if (fillType == FillType.Keywords)
            {
                if (string.IsNullOrEmpty(keywords))
                    throw new ArgumentNullException(nameof(keywords));
            }

            List<MbNodeModel> nodes;
            List<MbModel> mbs;
            List<SelfMbNodeModel> selfNodes;
            List<BaoYanDanModel> bydNodes;
            switch (fillType)
            {
                case FillType.Keywords:
                    selfNodes = new List<SelfMbNodeModel>();
                    // string.Contains is an ordinal, case-sensitive match, so "Abc" does not match
                    // "abc".
                    var findSelfNodes = _selfNodes.FindAll(m => m.Title.Contains(keywords));
                    foreach (var node in findSelfNodes)
                    {
                        // These Contains checks keep the list free of duplicates, because two
                        // matches can share ancestors and one match can be the ancestor of
                        // another.
                        if (!selfNodes.Contains(node))
                        {
                            selfNodes.Add(node);
                        }
                        // Adding the ancestors keeps the path to the root. For example, a match C
                        // under A -> B adds C, then A and B.
                        var parent = GetSelfNodeParentNodes(node);
                        if (parent?.Count > 0)
                        {
                            foreach (var node1 in parent)
                            {
                                if (!selfNodes.Contains(node1))
                                    selfNodes.Add(node1);
                            }
                        }
                    }
                    bydNodes = new List<BaoYanDanModel>();
                    var findBaoYanDanNodes = _baoYanDanNodes.FindAll(m => m.Title.Contains(keywords));
                    foreach (var node in findBaoYanDanNodes)
                    {
                        if (!bydNodes.Contains(node))
                        {
                            bydNodes.Add(node);
                        }
                        var parent = GetBaoYanDanNodeParentNodes(node);
                        if (parent?.Count > 0)
                        {
                            foreach (var node1 in parent)
                            {
                                if (!bydNodes.Contains(node1))
                                    bydNodes.Add(node1);
                            }
                        }
                    }
                    nodes = new List<MbNodeModel>();
                    var findNodes = _nodes.FindAll(m => m.Title.Contains(keywords));
                    foreach (var node in findNodes)
                    {
                        if (!nodes.Contains(node))
                        {
                            nodes.Add(node);
                        }
                        var parent = GetParentNodes(node);
                        if (parent?.Count > 0)
                        {
                            foreach (var node1 in parent)
                            {
                                if (!nodes.Contains(node1))
                                    nodes.Add(node1);
                            }
                        }
                    }
                    mbs = new List<MbModel>();
                    // Templates are chosen by the MbId values of the selected nodes. A template
                    // with no selected node is left out of the official branch entirely.
                    var mbids = ListExtensions.Distinct(ListExtensions.Mapping(nodes, m => m.MbId));
                    foreach (var item in _mbs)
                    {
                        if (mbids.Contains(item.MbId))
                            mbs.Add(item);
                    }
                    break;
                case FillType.HadTable:
                   // The project reports which node ids it uses. Those ids are matched against
                   // both the self node ids and the official node ids.
                   List<long> useMbNodeIds = _commandSender.SendAndGetResult<List<long>, GetInfoMbNodeIdsCommand>(new GetInfoMbNodeIdsCommand(), m => m.ReturnMbNodeIds);
                    selfNodes = new List<SelfMbNodeModel>();
                    // A self node counts when it is used in the project, as in ReloadHasTableMbs.
                    var findSelfNodes1 = _selfNodes.FindAll(m => useMbNodeIds.Contains(m.Id));
                    foreach (var node in findSelfNodes1)
                    {
                        if (!selfNodes.Contains(node))
                        {
                            selfNodes.Add(node);
                        }
                        var parent = GetSelfNodeParentNodes(node);
                        if (parent?.Count > 0)
                        {
                            foreach (var node1 in parent)
                            {
                                if (!selfNodes.Contains(node1))
                                    selfNodes.Add(node1);
                            }
                        }
                    }
                    bydNodes = null;
                    nodes = new List<MbNodeModel>();
                    var findNodes1 = _nodes.FindAll(m => useMbNodeIds.Contains(m.Id));
                    foreach (var node in findNodes1)
                    {
                        if (!nodes.Contains(node))
                        {
                            nodes.Add(node);
                        }
                        var parent = GetParentNodes(node);
                        if (parent?.Count > 0)
                        {
                            foreach (var node1 in parent)
                            {
                                if (!nodes.Contains(node1))
                                    nodes.Add(node1);
                            }
                        }
                    }
                    mbs = new List<MbModel>();
                    var mbids1 = ListExtensions.Distinct(ListExtensions.Mapping(nodes, m => m.MbId));
                    foreach (var item in _mbs)
                    {
                        if (mbids1.Contains(item.MbId))
                            mbs.Add(item);
                    }
                    break;
                case FillType.All:
                    // All mode passes the cached lists themselves to the binders, not filtered
                    // copies.
                    nodes = _nodes;
                    mbs = _mbs;
                    selfNodes = _selfNodes;
                    bydNodes = _baoYanDanNodes;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fillType));
            }

            // The three branches are refilled on the UI thread with the binders that the reloads
            // use: official nodes under their template, grouped by province and then profession.
            this.Invoke(() =>
            {
                _officeRootTreeNode.Nodes.Clear();
                // Each template node gets only the selected nodes that carry its MbId. The
                // progress callback always returns true, so binding is never cancelled here.
                foreach (var provKv in CollectionUtils.Grouping(mbs.OrderBy(m => m.Province, true, m => m.SortNo, true), m => m.Province))
                {
                    foreach (var profKv in CollectionUtils.Grouping(provKv.Value, m => m.Profession))
                    {
                        var mbTypeTreeNode = CreateMbTypeNode((Utils.Province)provKv.Key, (Profession)profKv.Key);
                        _officeRootTreeNode.Nodes.Add(mbTypeTreeNode);
                        foreach (var mb in profKv.Value.OrderBy(m => m.SortNo, true, m => m.MbId, true))
                        {
                            var mbTreeNode = MappingMbTreeNode(mb);
                            mbTypeTreeNode.Nodes.Add(mbTreeNode);
                            BindMbTreeView(mbTreeNode, nodes.FindAll(m => m.MbId == mb.MbId), (current, total) => true);
                        }
                        mbTypeTreeNode.Expand();
                    }
                }
                _selfRootTreeNode.Nodes.Clear();
                BindSelfMbTreeView(_selfRootTreeNode, selfNodes, (total, current) => true);
                _baoYanDanMbRootTreeNode.Nodes.Clear();
                // HadTable mode builds no report-set list, so that branch stays empty.
                if (bydNodes != null)
                    BindBaoYanDanMbTreeView(bydNodes, (total, current) => true);
                _officeRootTreeNode.Expand();
                _selfRootTreeNode.Expand();
                _baoYanDanMbRootTreeNode.ExpandAll();
                // The second split panel is hidden after every fill, whatever the mode.
                this.MBSplitContainer.Panel2Collapsed = true;
            });
            // Listeners are told that the tree contents changed once the fill is done.
            _eventPublisher.Publish(new ChangeMbNodeEvent() { DateTime = DateTime.Now });
        }
        

        // Fetches the project's official templates and loads each one's node data. It then builds
        // the official branch one template at a time and replaces _mbs and _nodes with what was
        // loaded. progressReport takes a main percentage, a sub percentage and a label.
        private void ReloadOfficeMbs(XFunc<bool> checkCancel, XAction<int, int, string> progressReport)
        {
            progressReport(-1, 0, "获取官方模板列表");
            //如果计算的时候会改变顺序,表格的省标顺序
            var mbs = _commandSender.SendAndGetResult<List<MbModel>, GetProjectMbsCommand>(new GetProjectMbsCommand(), m => m.ReturnMbs)
                .OrderBy(m => m.Province, true, m => m.SortNo, true);
            // Each reload also refreshes the global ClientLoginType.AllowStructed flag from the
            // bus.
            ClientLoginType.AllowStructed = _commandSender.SendAndGetResult<bool, GetAllowStructedCommand>(new GetAllowStructedCommand(), m => m.ReturnResult);
            progressReport(1, 100, "获取官方模板列表");

            // Province 0 marks a template without a province, and all other templates must share
            // one province. For example, provinces {0, 5, 5} give 5, while {5, 7} throws. When
            // every template has 0, the result is 0.
            var userProvinceMbs = mbs.FindAll(m => m.Province != 0);
            if (userProvinceMbs == null || userProvinceMbs.Count == 0)
            {
                _userProvinceStandardId = 0;
            }
            else
            {
                if (CollectionUtils.Grouping(userProvinceMbs, m => m.Province).Count != 1)
                {
                    throw new Exception("获取选择模板的省标有误");
                }
                _userProvinceStandardId = ListExtensions.FirstOrDefault(userProvinceMbs).Province;
            }

            // The branch is cleared before the empty check, so an empty result leaves the official
            // branch with no children.
            this.Invoke(() =>
            {
                this._officeRootTreeNode.Nodes.Clear();
            });
            // With no templates the method returns here, and _mbs and _nodes keep their earlier
            // contents.
            if (!(mbs?.Count > 0))
                return;

            // New lists are assigned before the loop. While the loop runs, readers of _mbs and
            // _nodes see only the templates loaded so far.
            _mbs = new List<MbModel>();
            _nodes = new List<MbNodeModel>();
            var local = mbs;
            var count = local.Count;
            // i counts templates across all groups, so the main percentage follows the overall
            // position. With 12 templates it goes from GetPercentage(1, 12) to GetPercentage(12,
            // 12).
            var i = -1;
            var province = CollectionUtils.Grouping(local, m => m.Province);
            foreach (var provKv in province)
            {
                var provinceId = provKv.Key;
                var professionGroups = CollectionUtils.Grouping(provKv.Value, m => m.Profession);
                foreach (var profKv in professionGroups)
                {
                    var professionId = profKv.Key;
                    var data = profKv.Value.OrderBy(m => m.SortNo, true, m => m.MbId, true);

                    // The type node is created on the UI thread and handed back, so the template
                    // nodes below can be added to it from this thread's loop.
                    var mbTypeTreeNode = this.Invoke(() =>
                    {
                        var mbTypeTreeNodeTmp = CreateMbTypeNode((Utils.Province)provinceId, (Profession)professionId);
                        _officeRootTreeNode.Nodes.Add(mbTypeTreeNodeTmp);
                        if (!_officeRootTreeNode.IsExpanded)
                            _officeRootTreeNode.Expand();
                        return mbTypeTreeNodeTmp;
                    });

                    foreach (var mb in data)
                    {
                        i++;
                        var progressMainPercentage = NumberUtils.GetPercentage(i + 1, count);
                        progressReport(progressMainPercentage, -1, "获取官方模板表格-" + mb.Name);
                        string mbDataContainer;
                        // The cache path is built from MbId and MbVersion. A new version therefore
                        // misses the older file and is downloaded.
                        var filePath = PathUtils.GetMbDataFilePath(mb.MbId, mb.MbVersion);
                        if (File.Exists(filePath))
                        {
                            mbDataContainer = File.ReadAllText(filePath, Encoding.UTF8);
                        }
                        else
                        {
                            using (var web = new WebClient())
                            {
                                var mbData = web.DownloadData(mb.MbDataUrl);
                                mbDataContainer = Encoding.UTF8.GetString(mbData);
                                IOUtils.CreateDirectoryForFileIfNot(filePath);
                                // The local copy is written as downloaded, still encrypted. A
                                // later run reads it through the File.Exists branch above.
                                File.WriteAllText(filePath, mbDataContainer, Encoding.UTF8);
                            }
                        }
                        progressReport(progressMainPercentage, 100, "获取官方模板表格-" + mb.Name);
                        // The stored text is decrypted first and then parsed as JSON into
                        // MbNodesModel. Its Nodes list is what gets bound and cached.
                        var nodes = JsonConvert.DeserializeObject<MbNodesModel>(SecurityHelper.Decrypt(mbDataContainer))?.Nodes;
                        this.Invoke(() =>
                        {
                            var mbTypeTreeNodeMapping = this.MappingMbTreeNode(mb);
                            mbTypeTreeNode.Nodes.Add(mbTypeTreeNodeMapping);
                            if (!mbTypeTreeNode.IsExpanded)
                                mbTypeTreeNode.Expand();
                            // The callback reports sub-progress as nodes are bound. It returns
                            // false once checkCancel reports cancellation, and that is how
                            // cancellation reaches the binder.
                            this.BindMbTreeView(mbTypeTreeNodeMapping, nodes, (current, total) =>
                            {
                                progressReport(progressMainPercentage, NumberUtils.GetPercentage(current, total), "加载模板表格-" + mb.Name);
                                if (checkCancel())
                                {
                                    return false;
                                }
                                return true;
                            });
                        });
                        // A template's nodes are cached only after its tree has been bound.
                        _nodes.AddRange(nodes);
                        _mbs.Add(mb);
                    }

                    this.Invoke(() =>
                    {
                        mbTypeTreeNode.Expand();
                    });
                }
            }
        }

        // Replaces _selfNodes with the bus result, using an empty list when the result is null. It
        // then rebuilds the self branch on the UI thread. The binder's two counts are passed to
        // progressReport, and the callback returns false when checkCancel reports cancellation.
        private void ReloadSelfMb(XFunc<bool> checkCancel, XAction<int, int> progressReport)
        {
            _selfNodes = _commandSender.SendAndGetResult<List<SelfMbNodeModel>, GetNodesCommand>(new GetNodesCommand(), m => m.ReturnNodes) ?? new List<SelfMbNodeModel>();
            this.Invoke(() =>
            {
                this._selfRootTreeNode.Nodes.Clear();
                this.BindSelfMbTreeView(this._selfRootTreeNode, this._selfNodes, (current, total) =>
                {
                    progressReport(current, total);
                    if (checkCancel())
                    {
                        return false;
                    }
                    return true;
                });
            });
        }

        // Works like ReloadSelfMb, but for _baoYanDanNodes: the list is fetched, null becomes an
        // empty list, and the branch is cleared and rebound on the UI thread.
        private void ReloadBaoYanDanMb(XFunc<bool> checkCancel, XAction<int, int> progressReport)
        {
            _baoYanDanNodes = _commandSender.SendAndGetResult<List<BaoYanDanModel>, GetBaoYanDanListCommand>(new GetBaoYanDanListCommand(), m => m.ReturnBaoYanDanList)?? new List<BaoYanDanModel>();
            this.Invoke(() =>
            {
                _baoYanDanMbRootTreeNode.Nodes.Clear();
                BindBaoYanDanMbTreeView(_baoYanDanNodes, (current, total) =>
                {
                    progressReport(current, total);
                    if (checkCancel())
                    {
                        return false;
                    }
                    return true;
                });
                // ExpandAll opens every level of the BaoYanDan branch. The self branch gets only
                // Expand at its root in FillMb.
                _baoYanDanMbRootTreeNode.ExpandAll();
            });
        }
    }
}
