/*
 * Opens tree nodes of a unit project in the center area, fills the package tree, picks which node
 * gets focus after a delete, and deletes info, folder and package nodes. OpenNodeContent sends
 * commands in a fixed order. It looks up the template node, builds an OpenInfoCommand with its
 * sheets, tabs and context menu, sends it, turns to the first page, and then loads the side panels
 * for that template node. OpenPackageNode loads the same side panels with a null node to empty
 * them. The methods share the form's _unitProject, _infos, _folders, _infoPackages and
 * _centerFormOpenNode. Changes to tree nodes and form windows go through this.Invoke.
 */
using AxCELL50LibU;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.UserControls;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Commands.CenterForms.Cells;
using NYAppCommon.Commands.CenterForms.CellSettings;
using NYAppCommon.Events.MainMessages;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.GuiFans;
using GarroRa.Commands.InfoCells;
using GarroRa.Commands.InfoChangedCells;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.PageUrls;
using GarroRa.Commands.Remark;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common;
using GarroRa.Models;
using GarroRa.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm
    {
        /// <summary>
        /// Shows the center page for folder nodes. For an info node it opens the info's sheets in
        /// the center area and hooks up save, edit and context-menu actions, all governed by
        /// ClientLoginType.ReadOnly.
        /// </summary>
        private void OpenNodeContent(TreeNode node)
        {
            if (node.Tag is FolderModel)
            {
                ShowCenterPage();
            }
            else
            {
                // A null Tag casts to null here, so a node without a tag also falls back to the
                // center page below.
                var info = (InfoModel)node.Tag;
                if (info == null)
                {
                    ShowCenterPage();
                }
                else
                {
                    // The template node is used later for the detail form, for the node-type
                    // checks that choose context menu items, and for the side panel loads at the
                    // end.
                    var mbNode = _commandSender.SendAndGetResult(new GetMbNodeInfoCommand()
                    {
                        MbNodeId = info.MbNodeId,
                        OfficialMb = info.OfficialMb
                    }, m => m.ReturnInfo);
                    // The three save actions differ only in CellFileType, which tells
                    // SaveFileDataCommand which of the info's sheets the cell bytes belong to.
                    // Each action reads the bytes from the cell it is given when the save happens.
                    Action<AxCell> baoYanSaveAction = (AxCell cell) =>
                    {
                        _commandSender.Send(new GarroRa.Commands.InfoChangedCells.SaveFileDataCommand()
                        {
                            UnitProjectId = _unitProject.Id,
                            InfoId = info.Id,
                            CellFileType = InfoCellFileType.BaoYan,
                            FileData = cell.GetCellFileData()
                        });
                    };
                    // A saved sheet is queued as a changed cell file; the queue uploads it and then
                    // reports the new file id through UpdateCellEvent.
                    Action<AxCell> tableSaveAction = (AxCell cell) =>
                    {
                        _commandSender.Send(new GarroRa.Commands.InfoChangedCells.SaveFileDataCommand()
                        {
                            UnitProjectId = _unitProject.Id,
                            InfoId = info.Id,
                            CellFileType = InfoCellFileType.Table,
                            FileData = cell.GetCellFileData()
                        });
                    };
                    Action<AxCell> yuanShiSaveAction = (AxCell cell) =>
                    {
                        _commandSender.Send(new GarroRa.Commands.InfoChangedCells.SaveFileDataCommand()
                        {
                            UnitProjectId = _unitProject.Id,
                            InfoId = info.Id,
                            CellFileType = InfoCellFileType.YuanShi,
                            FileData = cell.GetCellFileData()
                        });
                    };
                    // This is attached only to the main table sheet as its QuestionAction. It
                    // opens the question form only while the cell reports page-idle content.
                    Action<AxCell> showHintSwitchChanged = (AxCell cell) =>
                    {
                        if (cell.IsPageIdleContent())
                        {
                            cell.OpenQuestionForm();
                        }
                    };
                    var openInfoCommand = new OpenInfoCommand();
                    // In read-only mode the title gets a read-only prefix and cells open with
                    // design off and read-only on. Every per-sheet action below is set to null in
                    // this mode, except QuestionAction.
                    if(ClientLoginType.ReadOnly)
                    {
                        openInfoCommand.AfterOpenAction = () =>
                        {
                            // _centerFormOpenNode tracks which tree node is shown in the center
                            // area. It is set after open and cleared before close.
                            _centerFormOpenNode = node;
                            Text = $"[只读模式]{_unitProject.PureName}";
                        };
                        openInfoCommand.BeforeCloseAction = () =>
                        {
                            _centerFormOpenNode = null;
                            Text = $"{_unitProject.PureName}";
                        };
                        openInfoCommand.Infos = new List<OpenInfoCommand.InfoModel>();
                        openInfoCommand.IsCellDesign = false;
                        openInfoCommand.IsCellReadonly = true;
                    }
                    else
                    {
                        // The side panels of the highway module follow the opened table.
                        openInfoCommand.AfterOpenAction = () =>
                        {
                            _centerFormOpenNode = node;
                            ShowCellGongLuForm(info);
                            Text = $"[编辑中]{_unitProject.PureName}";
                        };
                        openInfoCommand.BeforeCloseAction = () =>
                        {
                            _centerFormOpenNode = null;
                            // Calling the click handler directly with IsChecked = false closes any
                            // InfoSelectorForm windows that are still open when the sheet closes.
                            WorkCenterFormButtonClickHandler(null, new WorkCenterFormButtonClickEvent()
                            {
                                ButtonName = "btnInfoSelector",
                                IsChecked = false
                            });
                            // The highway parameter form is only closed when the module is
                            // enabled, which is the same condition ShowCellGongLuForm checks
                            // before it shows the form.
                            if (_gongLuEnabled)
                            {
                                _commandSender.Send(new Commands.Mains.CloseParameterDesignFormCommand());
                            }
                            Text = $"{_unitProject.PureName}";
                        };
                        openInfoCommand.Infos = new List<OpenInfoCommand.InfoModel>();
                        openInfoCommand.IsCellDesign = true;
                        // The design limit applies only in enterprise mode. In all other modes it
                        // is false, whatever IsEditableLimit holds.
                        openInfoCommand.IsCellDesignLimit = ClientLoginType.IsEnterpriseMode ? ClientLoginType.IsEditableLimit : false;
                    }
                    // Each action factory is called once, and the same delegates are shared by
                    // every cell sheet of this info.
                    var doubleClickCellAction = CreateDoubleClickCellAction(info);
                    var editCellAction = CreateEditCellAction();
                    var cellCheckboxChangeAction = CreateCellCheckboxChangeAction();
                    var keyDownAction = CreateKeyDownAction();
                    // The order of Infos sets the tab order: optional inspection sheet, main
                    // table, optional original record, detail form when locked, and the attachment
                    // page last.
                    if (info.BaoYanCellFileId.HasValue)
                    {
                        openInfoCommand.Infos.Add(new OpenInfoCommand.CellInfoModel()
                        {
                            Id = "baoYan",
                            Title = "报验单",
                            CellContent = RefreshBeforeOpenNode(info, InfoCellFileType.BaoYan),
                            SaveAction = ClientLoginType.ReadOnly ? null : baoYanSaveAction,
                            CellDoubleClickAction = ClientLoginType.ReadOnly ? null : doubleClickCellAction,
                            CellEditAction = ClientLoginType.ReadOnly ? null : editCellAction,
                            CellCheckboxChangeAction = ClientLoginType.ReadOnly ? null : cellCheckboxChangeAction,
                            CellKeyDownAction = ClientLoginType.ReadOnly ? null : keyDownAction
                        });
                    }
                    // The main table is always added. It is marked Selected only when there is no
                    // inspection sheet in front of it.
                    openInfoCommand.Infos.Add(new OpenInfoCommand.CellInfoModel()
                    {
                        Id = "table",
                        Title = info.Title,
                        Selected = !info.BaoYanCellFileId.HasValue,
                        CellContent = RefreshBeforeOpenNode(info, InfoCellFileType.Table),
                        SaveAction = ClientLoginType.ReadOnly ? null : tableSaveAction,
                        CellDoubleClickAction = ClientLoginType.ReadOnly ? null : doubleClickCellAction,
                        CellEditAction= ClientLoginType.ReadOnly ? null : editCellAction,
                        CellCheckboxChangeAction = ClientLoginType.ReadOnly ? null : cellCheckboxChangeAction,
                        CellKeyDownAction = ClientLoginType.ReadOnly ? null : keyDownAction,
                        QuestionAction = showHintSwitchChanged
                    });
                    // The original-record sheet appears only when the info already has a file for
                    // it. This matches the inspection sheet, which needs BaoYanCellFileId.
                    if (info.YuanShiCellFileId.HasValue)
                    {
                        openInfoCommand.Infos.Add(new OpenInfoCommand.CellInfoModel()
                        {
                            Id = "yuanShi",
                            Title = "原始记录",
                            CellContent = RefreshBeforeOpenNode(info, InfoCellFileType.YuanShi),
                            SaveAction = ClientLoginType.ReadOnly ? null : yuanShiSaveAction,
                            CellDoubleClickAction = ClientLoginType.ReadOnly ? null : doubleClickCellAction,
                            CellEditAction = ClientLoginType.ReadOnly ? null : editCellAction,
                            CellCheckboxChangeAction = ClientLoginType.ReadOnly ? null : cellCheckboxChangeAction,
                            CellKeyDownAction = ClientLoginType.ReadOnly ? null : keyDownAction
                        });
                    }
                    //表格信息
                    if (IsLock(info.State))
                    {
                        openInfoCommand.Infos.Add(new OpenInfoCommand.FormInfoMode()
                        {
                            Id = "detail",
                            Title = "表格信息",
                            FormControl = new InfoDetailForm(_commandSender, _unitProject, mbNode, info)
                        });
                    }
                    // The attachment tab is a web page whose URL comes from
                    // GetInfoAttachmentPageCommand. The script object lets the page's scripts
                    // reach this form, the command sender and the event publisher.
                    openInfoCommand.Infos.Add(new OpenInfoCommand.PageInfoModel()
                    {
                        Id = "page",
                        Title = "附件",
                        Url = _commandSender.SendAndGetResult(new GetInfoAttachmentPageCommand()
                        {
                            InfoId = info.Id
                        }, m => m.ReturnUrl),
                        WebBrowserScriptObject = new CommonWebBrowserScriptObject(_commandSender, _eventPublisher, this, _logFactory)
                    });
                    // A new menu is built for every open. Each item is added only when not
                    // read-only, so in read-only mode the menu has no items.
                    ContextMenuStrip contextMenu = new ContextMenuStrip();
                    // After a build the node is selected again, which reopens it with the new sheets.
                    Action<TreeNode> reselectNode = n => this.Invoke(() =>
                    {
                        // The tree change runs through this.Invoke on the form's thread. The node
                        // is reset only when it still belongs to a MyTreeView.
                        if (n.TreeView is MyTreeView tree)
                        {
                            tree.SetCurrentNode(null);
                            tree.SetCurrentNode(n);
                        }
                    });
                    // Both the generate and the clear actions work on a one-node list holding this
                    // node and pass reselectNode as the callback to run afterwards.
                    ToolStripMenuItem baoyan = new ToolStripMenuItem()
                    {
                        Text = "生成报验单"
                    };
                    baoyan.Click += (o, e) =>
                    {
                        CreateBao(new List<TreeNode> { node }, reselectNode);
                    };
                    if (!ClientLoginType.ReadOnly)
                        contextMenu.Items.Add(baoyan);
                    ToolStripMenuItem clearBaoyan = new ToolStripMenuItem()
                    {
                        Text = "清除报验单"
                    };
                    clearBaoyan.Click += (o, e) =>
                    {
                        ClearBao(new List<TreeNode> { node }, reselectNode);
                    };
                    if (!ClientLoginType.ReadOnly)
                        contextMenu.Items.Add(clearBaoyan);
                    // Original-record items are offered only for template nodes of type Jian.
                    // Inspection-sheet items are offered for every node type.
                    if (mbNode.NodeType == MbNodeType.Jian)
                    {
                        ToolStripMenuItem yuanshi = new ToolStripMenuItem()
                        {
                            Text = "生成原始记录"
                        };
                        yuanshi.Click += (o, e) =>
                        {
                            CreateYuan(new List<TreeNode> { node }, reselectNode);
                        };
                        if (!ClientLoginType.ReadOnly)
                            contextMenu.Items.Add(yuanshi);
                        ToolStripMenuItem clearYushi = new ToolStripMenuItem()
                        {
                            Text = "清除原始记录"
                        };
                        clearYushi.Click += (o, e) =>
                        {
                            ClearYuan(new List<TreeNode> { node }, reselectNode);
                        };
                        if (!ClientLoginType.ReadOnly)
                            contextMenu.Items.Add(clearYushi);
                    }                
                    // The summary item is offered only when MbNodeUtils.IsStaticTable accepts the
                    // node type.
                    if (MbNodeUtils.IsStaticTable(mbNode.NodeType))
                    {
                        ToolStripMenuItem hz = new ToolStripMenuItem()
                        {
                            Text = "生成汇总"
                        };
                        hz.Click += (o, e) =>
                        {
                            Collection(node, mbNode, reselectNode);
                        };
                        if (!ClientLoginType.ReadOnly)
                            contextMenu.Items.Add(hz);
                    }
                    openInfoCommand.ContextMenuStrip = contextMenu;
                    // The handler returned for the opened center page is used right away to choose
                    // the starting tab by its Id.
                    var centerHandler = _commandSender.SendAndGetResult(openInfoCommand, m => m.ReturnHandler);
                    if (IsLock(info.State))
                    {
                        centerHandler.TurnPageByIdAction("detail");
                    }
                    else
                    {
                        centerHandler.TurnPageByIdAction("table");
                    }
                    // These side-panel loads use the opened template node. OpenPackageNode sends
                    // the same commands with MbNode = null to empty them.
                    _commandSender.Send(new Commands.GuiFans.LoadDataCommand()
                    {
                        MbNode = mbNode
                    });
                    _commandSender.Send(new Commands.Lis.LoadDataCommand()
                    {
                        MbNode = mbNode,
                        ReceiveLiCellAction = (data) =>
                        {
                            // 示例表格的内容导入到当前打开的表格
                            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GarroRa", "li.data");
                            // All received data goes to one fixed temp file that is overwritten
                            // each time. The import command reads it back by path, so the write
                            // must finish before the command is sent.
                            IOUtils.CreateDirectoryForFileIfNot(filePath);
                            System.IO.File.WriteAllBytes(filePath, data);
                            _commandSender.Send(new ImportCellByteCommand()
                            {
                                FilePath = filePath
                            });
                        }
                    });
                    // The remark panel is loaded only in enterprise mode, and OpenPackageNode
                    // clears it under the same condition.
                    if (ClientLoginType.IsEnterpriseMode)
                    {
                        _commandSender.Send(new Commands.Remark.LoadDataCommand()
                        {
                            MbNode = mbNode
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 加载分项清单区的节点
        /// </summary>
        private void LoadPackageTreeNodes()
        {
            // With no unit project loaded, the package tree is left as it is.
            if (_unitProject == null)
            {
                return;
            }
            // The whole rebuild runs inside this.Invoke, because it clears and refills UI tree
            // nodes.
            this.Invoke(() =>
            {
                PackageTreeView.Nodes.Clear();
                PackageTreeView.Visible = true;
                // With no table package selected, the tree stays cleared but visible, with no
                // nodes.
                if (_currentTablePackage != null)
                {
                    var infoPackages = _infoPackages.FindAll(m => m.TablePackageId == _currentTablePackage.Id);
                    // Packages are ordered by SortNo and then by Id through the project's OrderBy
                    // extension. Each package's tooltip shows its SortNo.
                    foreach (var package in infoPackages.OrderBy(m => m.SortNo, true, m => m.Id, true))
                    {
                        TreeNode parentNode = MappingPackageNode(package);
                        parentNode.ToolTipText = package.SortNo.ToString();
                        parentNode.EnsureVisible();
                        PackageTreeView.Nodes.Add(parentNode);
                        // When Items is null, the null-conditional makes the comparison false, so
                        // the package is added with no children.
                        if (package.Items?.Count > 0)
                        {
                            foreach (var item in package.Items.OrderBy(m => m.SortNo, true))
                            {
                                var infoId = item.InfoId;
                                var info = _infos.Find(m => m.Id == infoId);
                                // A package item whose InfoId matches no loaded info in _infos is
                                // skipped silently.
                                if (info != null)
                                {
                                    TreeNode childNode = MappingPackageViewModeInfoNode(info);
                                    childNode.ToolTipText = item.SortNo.ToString();
                                    childNode.EnsureVisible();
                                    parentNode.Nodes.Add(childNode);
                                }
                            }
                        }

                        parentNode.Expand();
                    }
                    // Only the first package is searched for a node to select. Its children are
                    // compared by MbNodeId against _currentTablePackageMbNode, and the first match
                    // becomes the current node.
                    if (PackageTreeView.Nodes.Count > 0)
                    {
                        PackageTreeView.Nodes[0].Expand();
                        PackageTreeView.Nodes[0].EnsureVisible();
                        PackageTreeView.AutoScrollOffset = new Point(0, 0);
                        TreeNode firstNode = null;
                        if (_currentTablePackageMbNode != null)
                        {
                            foreach (TreeNode node in PackageTreeView.Nodes[0].Nodes)
                            {
                                var pinfo = node.Tag as InfoModel;
                                if (pinfo.MbNodeId == _currentTablePackageMbNode.Id)
                                {
                                    firstNode = node;
                                    break;
                                }
                            }
                        }
                        if (firstNode != null)
                        {
                            PackageTreeView.SetCurrentNode(firstNode, false);
                        }
                    }
                }
                
            });
        }

        private void OpenPackageNode(TreeNode node)
        {
            // Opening a package node closes any open info. It then sends null template nodes so
            // the side panels show nothing.
            _commandSender.Send(new CloseInfoCommand());
            _commandSender.Send(new Commands.GuiFans.LoadDataCommand()
            {
                MbNode = null
            });
            _commandSender.Send(new Commands.Lis.LoadDataCommand()
            {
                MbNode = null
            });
            if (ClientLoginType.IsEnterpriseMode)
            {
                _commandSender.Send(new Commands.Remark.LoadDataCommand()
                {
                    MbNode = null
                });
            }
        }
        /// <summary>
        /// 获取最相关的节点
        /// </summary>
        /// <param name="lastNode"></param>
        /// <returns></returns>
        private TreeNode GetFocusNodeForMb(TreeNode lastNode)
        {
            // Picks the node to focus when lastNode goes away: the sibling before it if there is
            // one, otherwise the one after it, otherwise null. For siblings [A, B, C], B gives A,
            // A gives B, and a lone top-level node gives null.
            TreeNode matchNode = null;
            var curNodesCount = 0;
            // A top-level node is matched among InfoTreeView.Nodes by InfoModel Id. Folder nodes
            // at that level are passed over by the type check.
            if (lastNode.Parent == null)
            {
                curNodesCount = InfoTreeView.Nodes.Count;
                for (int i = 0; i < curNodesCount; i++)
                {
                    matchNode = InfoTreeView.Nodes[i];
                    if (matchNode.Tag is InfoModel && ((InfoModel)matchNode.Tag).Id == ((InfoModel)lastNode.Tag).Id)
                    {
                        if (i > 0)
                        {
                            return InfoTreeView.Nodes[i - 1];
                        }
                        else if (curNodesCount >= 2)
                        {
                            return InfoTreeView.Nodes[i + 1];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            else
            {
                curNodesCount = lastNode.Parent.Nodes.Count;
                // A child that is the only node under its parent hands focus to the parent.
                if (curNodesCount == 1)
                {
                    return lastNode.Parent;
                }
                else
                {
                    for (int i = 0; i < curNodesCount; i++)
                    {
                        matchNode = lastNode.Parent.Nodes[i];
                        // At this level every sibling is cast to InfoModel without a type check,
                        // so all children of the parent must carry InfoModel tags.
                        if (((InfoModel)matchNode.Tag).Id == ((InfoModel)lastNode.Tag).Id)
                        {
                            if (i > 0)
                            {
                                return lastNode.Parent.Nodes[i - 1];
                            }
                            else if (curNodesCount >= 2)
                            {
                                return lastNode.Parent.Nodes[i + 1];
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            // Reached when no node with lastNode's Id is found.
            return null;
        }

        private TreeNode GetFolderFocusNode(TreeNode lastNode)
        {
            // Same neighbour rule as GetFocusNodeForMb, but only among top-level folder nodes,
            // matched by FolderModel Id. lastNode must carry a FolderModel tag.
            TreeNode matchNode = null;
            var curNodesCount = InfoTreeView.Nodes.Count;
            for (int i = 0; i < curNodesCount; i++)
            {
                matchNode = InfoTreeView.Nodes[i];
                if (matchNode.Tag is FolderModel && ((FolderModel)matchNode.Tag).Id == ((FolderModel)lastNode.Tag).Id)
                {
                    if (i > 0)
                    {
                        return InfoTreeView.Nodes[i - 1];
                    }
                    else if (curNodesCount >= 2)
                    {
                        return InfoTreeView.Nodes[i + 1];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        private void DeleteInfoNode(TreeNode node)
        {
            // Sends the info to the trash, then clears each sheet kind with two commands.
            // RemoveFileDataCommand is keyed by unit project, info and file type, and
            // DeleteFileDataCommand is keyed by the stored file id. The table sheet is always
            // handled, and the original-record and inspection sheets only when their ids are set.
            var info = (InfoModel)node.Tag;
            _commandSender.Send(new TrashCommand()
            {
                Id = info.Id
            });
            _commandSender.Send(new RemoveFileDataCommand()
            {
                UnitProjectId = _unitProject.Id,
                InfoId = info.Id,
                CellFileType = InfoCellFileType.Table
            });
            _commandSender.Send(new DeleteFileDataCommand()
            {
                FileId = info.TableCellFileId
            });
            if (info.YuanShiCellFileId != null)
            {
                _commandSender.Send(new RemoveFileDataCommand()
                {
                    UnitProjectId = _unitProject.Id,
                    InfoId = info.Id,
                    CellFileType = InfoCellFileType.YuanShi
                });
                _commandSender.Send(new DeleteFileDataCommand()
                {
                    FileId = info.YuanShiCellFileId.Value
                });
            }
            if (info.BaoYanCellFileId != null)
            {
                _commandSender.Send(new RemoveFileDataCommand()
                {
                    UnitProjectId = _unitProject.Id,
                    InfoId = info.Id,
                    CellFileType = InfoCellFileType.BaoYan
                });
                _commandSender.Send(new DeleteFileDataCommand()
                {
                    FileId = info.BaoYanCellFileId.Value
                });
            }
            // The node is removed on the UI thread first, and the info is then dropped from _infos
            // while holding a lock on that list.
            this.Invoke(() =>
            {
                node.Remove();
            });
            lock (_infos)
            {
                _infos.Remove(info);
            }
        }

        private void DeleteFolderNode(TreeNode folderNode)
        {
            // The server delete is sent first, then the node is removed on the UI thread, and then
            // the folder is dropped from _folders.
            var folder = (FolderModel)folderNode.Tag;
            _commandSender.Send(new DeleteFolderCommand()
            {
                Id = folder.Id
            });
            this.Invoke(() =>
            {
                folderNode.Remove();
            });
            _folders.Remove(folder);
        }

        private void DeletePackageNode(TreeNode packageNode)
        {
            // Follows the same order as DeleteFolderNode: the server delete is sent, then the tree
            // node is removed, and then the package is dropped from _infoPackages.
            var package = (InfoPackageModel)packageNode.Tag;
            _commandSender.Send(new DeletePackageCommand()
            {
                Id = package.Id
            });
            this.Invoke(() =>
            {
                packageNode.Remove();
            });
            _infoPackages.Remove(package);
        }

        /// <summary>
        /// 公路模块：打开的表格是公路报告单或评定表时，在界面线程上显示它的参数设计窗体
        /// </summary>
        private void ShowCellGongLuForm(InfoModel info)
        {
            // It does nothing when the highway module is off or when no cell is currently open in
            // the center area.
            if (!_gongLuEnabled)
            {
                return;
            }
            var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
            if (cell == null)
            {
                return;
            }
            // The report check runs first, so a cell that matches both kinds gets the report form.
            // Only the report form gets a FillInfoAction, which calls CellFillDefaultInfo with
            // false.
            if (BraroRia.GongLus.GongLuUtils.GetBaoGaoDang(cell, false) != null)
            {
                this.Invoke(() => _commandSender.Send(new Commands.Mains.ShowGongLuBaoGaoDangParameterDesignFormCommand
                {
                    Cell = cell,
                    Info = info,
                    FillInfoAction = c => CellFillDefaultInfo(c, false)
                }));
            }
            else if (BraroRia.GongLus.GongLuUtils.GetPingDingBiao(cell, false) != null)
            {
                this.Invoke(() => _commandSender.Send(new Commands.Mains.ShowGongLuPingDingBiaoParameterDesignFormCommand
                {
                    Cell = cell,
                    Info = info
                }));
            }
        }

        /// <summary>
        /// 中央区域按钮的点击：“选择表格”按钮取消选中时，关闭打开着的选择表格窗口
        /// </summary>
        private void WorkCenterFormButtonClickHandler(object sender, WorkCenterFormButtonClickEvent e)
        {
            // It ignores every other button and the checked state of this one.
            if (e.ButtonName != "btnInfoSelector" || e.IsChecked)
            {
                return;
            }
            this.Invoke(() =>
            {
                // ToList takes a snapshot first, because closing a form removes it from
                // Application.OpenForms while the loop runs.
                foreach (var form in Application.OpenForms.OfType<Common.UnitProjects.InfoSelectorForm>().ToList())
                {
                    form.Close();
                }
            });
        }
    }
}
