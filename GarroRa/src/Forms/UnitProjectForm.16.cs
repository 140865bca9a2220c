/*
 * Builds the in-memory trees the unit-project form shows: InfoSelectorNodeModel trees for the
 * information selector, and NodeModel trees of official templates, self-built templates and table
 * packages together with their user tables. Each builder walks a flat list recursively, matching
 * children to parents by ParentNodeId or ParentId. At every level it adds the user folders, infos
 * or info packages held in the form's _infos, _folders and _infoPackages lists. When an info
 * package item points at an info, the template node that owns it is fetched through _commandSender
 * with GetMbNodeInfoCommand. The NodeModel builders also read the current selection in
 * InfoTreeView or PackageTreeView, so that rebuilt user-table nodes come back checked.
 */
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common.ExportDialog;
using GarroRa.Models;
using GarroRa.Models.UnitProjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 单位工程窗体
    /// </summary>
    public partial class UnitProjectForm :
        Form,
        ICommandHandler<CloseUnitProjectCommand>,
        ICommandHandler<ShowAddTableCommand>,
        ICommandHandler<ShowAddPackageCommand>,
        ICommandHandler<ShowUnitProjectSelectCommand>,
        ICommandHandler<ReloadDataCommand>,
        ICommandHandler<ShowBuildBaoYanCommand>,
        ICommandHandler<ShowBuildYuanShiCommand>,
        ICommandHandler<ShowBuildCollectionCommand>,
        ICommandHandler<ShowUnitProjectInfoEditCommand>,
        ICommandHandler<TurnViewModeCommand>,
        ICommandHandler<GetInfoMbNodeIdsCommand>,
        ICommandHandler<GetInfoTablePackageIdsCommand>,
        ICommandHandler<OpenUnitProjectCommand>,
        ICommandHandler<PrintCommand>,
        ICommandHandler<ImportCommand>,
        ICommandHandler<ImportWbsCommand>,
        ICommandHandler<GetMbUsedCountCommand>,
        ICommandHandler<GetTablePackageUsedCountCommand>,
        ICommandHandler<ShowProjectSettingFormCommand>,
        ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>,
        ICommandHandler<ExportCommand>,
        ICommandHandler<GetPrintNodesCommand>,
        ICommandHandler<GetImportNodesCommand>,
        ICommandHandler<GetImportTemplateNodesCommand>,
        ICommandHandler<GetImportWbsMbNodesCommand>,
        ICommandHandler<GetImportWbsPackageNodesCommand>,
        ICommandHandler<RefreshAllTableCommand>,
        ICommandHandler<ShowCurrentNodePropertyEditCommand>,
        ICommandHandler<FastAddTableCommand>,
        ICommandHandler<FastAddPackageCommand>,
        ICommandHandler<ExportSummaryCommand>,
        ICommandHandler<GetInfoModelCommand>,
        ICommandHandler<GetQrCodeContentCommand>,
        ICommandHandler<ChangeAuthorityCommand>,
        ICommandHandler<ShowInfoSelectorCommand>,
        ICommandHandler<GetCurrentViewModeCommand>,
        ICommandHandler<GetInfoCellDataCommand>,
        ICommandHandler<QueryInfoPackageCommand>,
        IEventHandler<ChangeMbNodeEvent>,
        IEventHandler<ChangePackageNodeEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<CloseUnitProjectEvent>,
        IEventHandler<UpdateCellEvent>,
        IEventHandler<RefreshDataEvent>
    {
        #region FillInfoTreeForInfoSelector 信息选择时生成树方法

        // Recursively turns a self-built template node and its descendants into a selector node.
        // The result's children come in this order: child template subtrees first, then one node
        // per folder holding that folder's infos, then the infos that have no folder. Only infos
        // and folders matched on MbNodeId whose OfficialMb is false are taken.
        private InfoSelectorNodeModel FillSelfMbTreeForInfoSelector(SelfMbNodeModel mbNode,
            List<SelfMbNodeModel> mbNodes)
        {
            // The NodeId prefixes keep ids from different lists apart within one selector tree.
            // For example, template 7 becomes "self_mb_node_7" while info 7 becomes "info_7".
            var mbTreeNode = new InfoSelectorNodeModel()
            {
                NodeId = $"self_mb_node_{mbNode.Id}",
                Title = mbNode.Title,
                Childs = new List<InfoSelectorNodeModel>(),
                SelfMbNode = mbNode
            };

            // Children are sorted by SortNo and then Id, so siblings with equal SortNo still get a
            // fixed order. Recursion ends at nodes that have no children.
            var childs =
                mbNodes.FindAll(m => m.ParentNodeId == mbNode.Id).OrderBy(m => m.SortNo, true, m => m.Id, true).ToList();
            foreach (var selfMbChildNode in childs)
            {
                var treeNode = FillSelfMbTreeForInfoSelector(selfMbChildNode, mbNodes);
                mbTreeNode.Childs.Add(treeNode);
            }

            var infos = _infos.FindAll(m => m.MbNodeId == mbNode.Id && !m.OfficialMb);

            // _folders may be null here. In that case no folder nodes are built, and infos that
            // carry a FolderId do not appear at all, because the loose-info loop below takes only
            // infos without one.
            var folders = _folders?.FindAll(m => m.MbNodeId == mbNode.Id && !m.OfficialMb);

            if (folders != null)
            {
                foreach (var folder in folders.OrderBy(m => m.SortNo, true))
                {
                    var folderTreeNode = mbTreeNode.Childs.AddReturn(new InfoSelectorNodeModel()
                    {
                        NodeId = $"folder_{folder.Id}",
                        Title = folder.Name,
                        Childs = new List<InfoSelectorNodeModel>()
                    });
                    // An info appears under a folder only when its FolderId matches a folder of
                    // this same template node.
                    foreach (var info in infos.FindAll(m => m.FolderId == folder.Id).OrderBy(m => m.SortNo, true))
                    {
                        // NodeType comes from the owning template node, not from the info itself.
                        folderTreeNode.Childs.Add(new InfoSelectorNodeModel()
                        {
                            NodeId = $"info_{info.Id}",
                            Title = info.Title,
                            Info = info,
                            InfoFolder = folder,
                            NodeType = mbNode.NodeType
                        });
                    }
                }
            }

            // Infos with no FolderId hang directly under the template node, after all folder
            // nodes.
            foreach (var info in infos.FindAll(m => !m.FolderId.HasValue).OrderBy(m => m.SortNo, true))
            {
                mbTreeNode.Childs.Add(new InfoSelectorNodeModel()
                {
                    NodeId = $"info_{info.Id}",
                    Title = info.Title,
                    Info = info,
                    NodeType = mbNode.NodeType
                });
            }

            return mbTreeNode;
        }

        // Builds the package selector tree. Child packages come first, then the info packages of
        // this package, each listing its items as info nodes.
        private InfoSelectorNodeModel FillPackageTreeForInfoSelector(TablePackageModel package,
            List<TablePackageModel> packages)
        {
            var mbTreeNode = new InfoSelectorNodeModel()
            {
                NodeId = $"package_{package.Id}",
                Title = package.Name,
                TablePackage = package,
                Childs = new List<InfoSelectorNodeModel>()
            };

            // Unlike the template builders, children here are not sorted, so they keep the order
            // of the packages list.
            var childs = packages.FindAll(m => m.ParentId == package.Id);
            foreach (var selMbChildNode in childs)
            {
                var treeNode = FillPackageTreeForInfoSelector(selMbChildNode, packages);
                mbTreeNode.Childs.Add(treeNode);
            }

            var infoPackages = _infoPackages.FindAll(m => m.TablePackageId == package.Id);
            foreach (var infoPackage in infoPackages)
            {
                var infoPackageNode = mbTreeNode.Childs.AddReturn(
                    new InfoSelectorNodeModel()
                    {
                        NodeId = $"info_package_{infoPackage.Id}",
                        Title = infoPackage.Name,
                        InfoPackage = infoPackage,
                        Childs = new List<InfoSelectorNodeModel>()
                    });
                // When Items is null or empty, the info-package node stays with an empty Childs
                // list.
                if (infoPackage.Items?.Count > 0)
                {
                    foreach (var item in infoPackage.Items.OrderBy(m => m.SortNo, true))
                    {
                        // An item whose InfoId has no match in _infos is skipped.
                        var info = _infos.Find(m => m.Id == item.InfoId);
                        if (info != null)
                        {
                            // Each item costs one send on the command bus to read its owning
                            // template node, either official or self-built according to
                            // info.OfficialMb.
                            var mbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                                new GetMbNodeInfoCommand()
                                {
                                    MbNodeId = info.MbNodeId,
                                    OfficialMb = info.OfficialMb
                                },
                                (m) => m.ReturnInfo);
                            // The title joins the template title and the info title; for example,
                            // template "A" and info "B" give "A(B)". If no template node comes
                            // back, the title is "(B)" and NodeType falls back to MbNodeType.Shi.
                            infoPackageNode.Childs.Add(new InfoSelectorNodeModel()
                            {
                                NodeId = $"info_{info.Id}",
                                Title = $"{mbNode?.Title}({info.Title})",
                                Info = info,
                                NodeType = mbNode?.NodeType ?? MbNodeType.Shi
                            });
                        }
                    }
                }
            }

            return mbTreeNode;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 添加模板下用户生成信息表
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="isOfficial"></param>
        private void AddMbUserTable(NodeModel parentNode, bool isOfficial = true)
        {
            // Gathers the ids of nodes currently selected in InfoTreeView whose Tag is a
            // FolderModel or an InfoModel, so the rebuilt user nodes can be checked again.
            // Untagged nodes and tags of other types are ignored, and folder ids and info ids go
            // into the same list.
            List<long> userTableIds = new List<long>();
            if (InfoTreeView.SelectedNodes != null)
            {
                foreach (TreeNode selectedNode in InfoTreeView.SelectedNodes)
                {
                    if (selectedNode.Tag == null) continue;
                    var folder = selectedNode.Tag as FolderModel;
                    if (folder != null)
                    {
                        userTableIds.Add(folder.Id);
                    }
                    else
                    {
                        var info = selectedNode.Tag as InfoModel;
                        if (info != null)
                        {
                            userTableIds.Add(info.Id);
                        }
                    }
                }
            }

            // isOfficial selects official-template rows by default. The self-built builders pass
            // false, so only rows with OfficialMb false attach to their nodes.
            var infos = _infos.FindAll(m => m.MbNodeId == parentNode.Id && m.OfficialMb == isOfficial);
            var folders = _folders.FindAll(m => m.MbNodeId == parentNode.Id && m.OfficialMb == isOfficial);
            // Folders are ordered by SortNo, and each one is followed by its own infos. Infos with
            // no folder come after all folders.
            foreach (var folder in folders.OrderBy(m => m.SortNo, true))
            {
                // Folder nodes get NodeType Folder and IsUser true, which sets them apart from the
                // template nodes they hang under.
                var folderNode = new NodeModel()
                {
                    Id = folder.Id,
                    Title = folder.Name,
                    NodeType = MbNodeType.Folder,
                    IsUser = true
                };
                if (userTableIds.Contains(folder.Id))
                {
                    folderNode.Checked = true;
                }

                parentNode.ChildNodes.Add(folderNode);
                foreach (var info in infos.FindAll(m => m.FolderId == folder.Id).OrderBy(m => m.SortNo, true))
                {
                    // Info nodes take NodeType and XmlTemplateId from the template node they hang
                    // under. They carry the three cell file ids from the info.
                    var infoNode = new NodeModel()
                    {
                        Id = info.Id,
                        Title = info.Title,
                        NodeType = parentNode.NodeType,
                        IsUser = true,
                        TableCellFileId = info.TableCellFileId,
                        BaoYanCellFileId = info.BaoYanCellFileId,
                        YuanShiCellFileId = info.YuanShiCellFileId,
                        XmlTemplateId = parentNode.XmlTemplateId
                    };
                    if (userTableIds.Contains(info.Id))
                    {
                        infoNode.Checked = true;
                    }

                    folderNode.ChildNodes.Add(infoNode);
                }
            }

            // Infos without a FolderId are attached straight to the template node, after the
            // folders.
            foreach (var info in infos.FindAll(m => !m.FolderId.HasValue).OrderBy(m => m.SortNo, true))
            {
                var infoNode = new NodeModel()
                {
                    Id = info.Id,
                    Title = info.Title,
                    NodeType = parentNode.NodeType,
                    IsUser = true,
                    TableCellFileId = info.TableCellFileId,
                    BaoYanCellFileId = info.BaoYanCellFileId,
                    YuanShiCellFileId = info.YuanShiCellFileId,
                    XmlTemplateId = parentNode.XmlTemplateId
                };
                if (userTableIds.Contains(info.Id))
                {
                    infoNode.Checked = true;
                }

                parentNode.ChildNodes.Add(infoNode);
            }
        }

        // Adds user nodes under a table-package node. Each info package of that package becomes a
        // Folder-type node, and its items become info nodes; any of these is checked when its id
        // was selected in PackageTreeView.
        private void AddTablePackageUserTable(NodeModel parentNode)
        {
            List<long> userTableIds = new List<long>();
            // Selection ids come from PackageTreeView tags that are an InfoPackageModel or an
            // InfoModel; all other tags are ignored.
            if (PackageTreeView.SelectedNodes != null)
            {
                foreach (TreeNode selectedNode in PackageTreeView.SelectedNodes)
                {
                    if (selectedNode.Tag == null) continue;
                    var infoPackageModel = selectedNode.Tag as InfoPackageModel;
                    if (infoPackageModel != null)
                    {
                        userTableIds.Add(infoPackageModel.Id);
                    }
                    else
                    {
                        var info = selectedNode.Tag as InfoModel;
                        if (info != null)
                        {
                            userTableIds.Add(info.Id);
                        }
                    }
                }
            }

            // Info packages keep the order they have in _infoPackages; only their items are sorted
            // by SortNo.
            var infoPackages = _infoPackages.FindAll(m => m.TablePackageId == parentNode.Id);
            foreach (var infoPackage in infoPackages)
            {
                var infoPackageNode = new NodeModel()
                {
                    Id = infoPackage.Id,
                    Title = infoPackage.Name,
                    NodeType = MbNodeType.Folder,
                    IsUser = true
                };
                if (userTableIds.Contains(infoPackage.Id))
                {
                    infoPackageNode.Checked = true;
                }

                parentNode.ChildNodes.Add(infoPackageNode);
                if (infoPackage.Items?.Count > 0)
                {
                    foreach (var item in infoPackage.Items.OrderBy(m => m.SortNo, true))
                    {
                        long infoId = item.InfoId;
                        // An item whose info is not found in _infos produces no node.
                        var info = _infos.Find(m => m.Id == infoId);
                        if (info != null)
                        {
                            // This is the same per-item template lookup as in the selector tree.
                            // XmlTemplateId is taken from the returned template node and is null
                            // when none comes back.
                            var mbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(
                                new GetMbNodeInfoCommand()
                                {
                                    MbNodeId = info.MbNodeId,
                                    OfficialMb = info.OfficialMb
                                },
                                (m) => m.ReturnInfo);
                            // Title and NodeType follow the selector-tree rule: "A(B)" from
                            // template "A" and info "B", with MbNodeType.Shi used when no template
                            // node is found.
                            var infoNode = new NodeModel()
                            {
                                Id = info.Id,
                                Title = $"{mbNode?.Title}({info.Title})",
                                NodeType = mbNode?.NodeType ?? MbNodeType.Shi,
                                IsUser = true,
                                TableCellFileId = info.TableCellFileId,
                                BaoYanCellFileId = info.BaoYanCellFileId,
                                YuanShiCellFileId = info.YuanShiCellFileId,
                                XmlTemplateId = mbNode?.XmlTemplateId
                            };
                            if (userTableIds.Contains(info.Id))
                            {
                                infoNode.Checked = true;
                            }

                            infoPackageNode.ChildNodes.Add(infoNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 建立模版下级
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="mbNodes"></param>
        private void BuildMbChildTree(NodeModel parentNode, List<MbNodeModel> mbNodes)
        {
            // Children are matched by ParentNodeId and sorted by SortNo and then Id; the tree is
            // built depth-first.
            foreach (var childNode in mbNodes
                .FindAll(m => m.ParentNodeId == parentNode.Id)
                .OrderBy(m => m.SortNo, true, m => m.Id, true))
            {
                var mbNodeModel = new NodeModel
                {
                    Id = childNode.Id,
                    Title = childNode.Title,
                    NodeType = childNode.NodeType,
                    XmlTemplateId = childNode.XmlTemplateId
                };
                // The template node is added to its parent before it is filled. Its user folders
                // and infos are added before its child templates, so within one node the user
                // tables come first and the sub-templates after them.
                parentNode.ChildNodes.Add(mbNodeModel);
                //添加用户表
                AddMbUserTable(mbNodeModel);
                BuildMbChildTree(mbNodeModel, mbNodes);
            }
        }

        /// <summary>
        /// 生成模板树
        /// </summary>
        /// <param name="mbTreeNode"></param>
        /// <param name="mbNodes"></param>
        private void BuildMbTree(NodeModel mbTreeNode, List<MbNodeModel> mbNodes)
        {
            // Roots are the nodes with no ParentNodeId; each root's subtree is then filled through
            // BuildMbChildTree.
            var mbTree = mbNodes
                .FindAll(m => !m.ParentNodeId.HasValue)
                .OrderBy(m => m.SortNo, true, m => m.Id, true);

            foreach (var node in mbTree)
            {
                var mbNodeModel = new NodeModel
                {
                    Id = node.Id,
                    Title = node.Title,
                    NodeType = node.NodeType,
                    XmlTemplateId = node.XmlTemplateId
                };
                // AddMbUserTable is called with its default, so only official-template folders and
                // infos attach to these nodes.
                mbTreeNode.ChildNodes.Add(mbNodeModel);
                //添加用户表
                AddMbUserTable(mbNodeModel);
                BuildMbChildTree(mbNodeModel, mbNodes);
            }
        }

        /// <summary>
        /// 建立模版下级
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="selfMbNodes"></param>
        private void BuildSelfMbChildTree(NodeModel parentNode, List<SelfMbNodeModel> selfMbNodes)
        {
            // This is the self-built counterpart of BuildMbChildTree. XmlTemplateId is left unset
            // on these nodes, so user info nodes under them copy that unset value.
            foreach (var childNode in selfMbNodes
                .FindAll(m => m.ParentNodeId == parentNode.Id)
                .OrderBy(m => m.SortNo, true, m => m.Id, true))
            {
                var mbNodeModel = new NodeModel
                {
                    Id = childNode.Id,
                    Title = childNode.Title,
                    NodeType = childNode.NodeType
                };
                parentNode.ChildNodes.Add(mbNodeModel);
                //添加用户表
                AddMbUserTable(mbNodeModel, false);
                BuildSelfMbChildTree(mbNodeModel, selfMbNodes);
            }
        }

        /// <summary>
        /// 生成模板树
        /// </summary>
        /// <param name="selfMbTreeNode"></param>
        /// <param name="selfMbNodes"></param>
        private void BuildSelfMbTree(NodeModel selfMbTreeNode, List<SelfMbNodeModel> selfMbNodes)
        {
            // Roots are the self-built nodes with no ParentNodeId, sorted by SortNo and then Id
            // like the official tree.
            var mbTree = selfMbNodes
                .FindAll(m => !m.ParentNodeId.HasValue)
                .OrderBy(m => m.SortNo, true, m => m.Id, true);

            foreach (var node in mbTree)
            {
                var mbNodeModel = new NodeModel
                {
                    Id = node.Id,
                    Title = node.Title,
                    NodeType = node.NodeType
                };
                // Each root is added before its user tables and sub-templates are built beneath
                // it, so its children come in the same order as in the official tree.
                selfMbTreeNode.ChildNodes.Add(mbNodeModel);
                //添加用户表
                AddMbUserTable(mbNodeModel, false);
                BuildSelfMbChildTree(mbNodeModel, selfMbNodes);
            }
        }

        /// <summary>
        /// 自建信息表
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="infos"></param>
        /// <param name="listTablePackageIds"></param>
        private void BuildTablePackageChildTree(NodeModel parentNode, List<TablePackageModel> infos,
            List<string> listTablePackageIds)
        {
            // Child packages are matched by ParentId and sorted by SortNo and then Id. Every
            // package node is given NodeType Folder.
            foreach (var childNode in infos
                .FindAll(m => m.ParentId == parentNode.Id)
                .OrderBy(m => m.SortNo, true, m => m.Id, true))
            {
                var mbNodeModel = new NodeModel
                {
                    Id = childNode.Id,
                    Title = childNode.Name,
                    NodeType = MbNodeType.Folder
                };
                // A package whose Id, as a string, is in listTablePackageIds is skipped together
                // with its whole subtree, because recursion never reaches it. A null or empty list
                // skips nothing; for example, ["5"] drops package 5 and every package beneath it.
                if (listTablePackageIds?.Count > 0 &&
                    listTablePackageIds.Contains(childNode.Id.ToString()))
                {
                    continue;
                }

                // Each kept package gets its info packages first and then its child packages.
                parentNode.ChildNodes.Add(mbNodeModel);
                AddTablePackageUserTable(mbNodeModel);
                // The same exclusion list is passed down, so it applies at every depth.
                BuildTablePackageChildTree(mbNodeModel, infos, listTablePackageIds);
            }
        }

        #endregion
    }
}
