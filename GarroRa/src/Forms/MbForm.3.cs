/*
 * Opens the content of a selected template tree node in the center area and works out the part,
 * section and item path names of template nodes. OpenNodeContent picks a branch from the node's
 * identity or its Tag type. Root nodes, MbModel nodes and folders show the center web page. Leaf
 * templates open as a read-only cell view, with the cell bytes from GetCellData or from
 * GetSelfCellData, which reads a local cache and falls back to a download. The path helpers walk
 * from a node to its parent through the _nodes or _selfNodes lists, which must already be loaded
 * for a parent to be found.
 */
using NY.Common.Bus;
using NY.Common.Logging;
using NY.Common.WinForm.Dialogs;
using NYAppCommon.Commands.CenterForms;
using GarroRa.Commands.GuiFans;
using GarroRa.Commands.Lis;
using GarroRa.Commands.MbCellCache;
using GarroRa.Commands.MbCellCache.SelfMbCells;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.PageUrls;
using GarroRa.Commands.Remark;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NY.Common.Extensions;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Delegates;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Cell;
using GarroRa.Utils;
using AxCELL50LibU;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarroRa.Commands.Apis.Common;

namespace GarroRa.Forms
{
    public partial class MbForm :
        Form,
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
        ICommandHandler<StartAddingMbCommand>,
        IEventHandler<Events.UnitProjects.ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>
    {
        /// <summary>
        /// Returns the decrypted cell file content for a self-built or BaoYanDan template file id,
        /// trying the local cache first and then the server. A successful download is written back
        /// to the cache, so the next call for the same id is served locally.
        /// </summary>
        private byte[] GetSelfCellData(long mbCellFileId)
        {
            // The cache lookup goes through the command bus; ReturnCellData being null means the
            // id has no cached copy.
            byte[] bytes = _commandSender.SendAndGetResult(new Commands.MbCellCache.SelfMbCells.GetCellCommand
            {
                CellFileId = mbCellFileId
            }, m => m.ReturnCellData);

            // Cached bytes are passed through DecryptCell before they are returned, so callers
            // always receive the same form from either path.
            if (bytes != null)
            {
                return SecurityHelper.DecryptCell(bytes);
            };
            // On a cache miss, the download URL for the file id is fetched through a separate
            // command before any network access is made.
            string url = _commandSender.SendAndGetResult(new GarroRa.Commands.Apis.Common.GetFileUrlCommand
            {
                FileId = mbCellFileId
            }, m => m.ReturnFileUrl);
            // DownloadData blocks the calling thread until the whole file has arrived, and any
            // network error propagates out of this method to the caller of OpenNodeContent.
            using (var webClient = new System.Net.WebClient())
            {
                bytes = webClient.DownloadData(url);
            }

            if (bytes == null)
            {
                return null;
            };

            // The cache stores the downloaded bytes after EncryptCell with Version2, not the
            // downloaded bytes themselves; the read path at the top undoes this with DecryptCell.
            _commandSender.Send(new Commands.MbCellCache.SelfMbCells.SaveCellCommand
            {
                CellFileId = mbCellFileId,
                CellData = SecurityHelper.EncryptCell(bytes, SecurityHelper.EncryptCellVersion.Version2)
            });

            // The return value is DecryptCell applied to the downloaded bytes, the same call used
            // on the cached bytes.
            return SecurityHelper.DecryptCell(bytes);
        }



        /// <summary>
        /// Shows the center web page in the shared center area. It is used whenever the selected
        /// node has no single table to display: a root, an MbModel node or a folder.
        /// </summary>
        private void ShowCenterPage()
        {

            // The base URL comes from a command rather than a constant, and only the mode query
            // parameter is added here.
            var url = _commandSender.SendAndGetResult(new GetCenterPageCommand(), m => m.ReturnUrl);

            // The login mode picks the query string, e.g. enterprise login gives url +
            // "?mode=enterprise" and any other login gives url + "?mode=personal".
            if (ClientLoginType.IsEnterpriseMode)
            {
                url = url + "?mode=enterprise";
            }
            else
            {
                url = url + "?mode=personal";
            }

            // The script object passes the command sender, event publisher and this form to the
            // page, so script running in the page can reach this form and the application bus.
            _commandSender.Send(new OpenInfoCommand
            {
                Infos = new List<OpenInfoCommand.InfoModel>
                {
                    new OpenInfoCommand.PageInfoModel
                    {
                        Title = "云上资料",
                        Url = url,
                        WebBrowserScriptObject = new CommonWebBrowserScriptObject(_commandSender,_eventPublisher,this,null)
                    }
                }
            });
        }

        /// <summary>
        /// Reacts to a tree node being opened by updating the center area, the GuiFans, Lis and
        /// (enterprise mode only) Remark panels, and by publishing ChangeMbNodeEvent. Order
        /// matters: the three root nodes are matched by reference before any Tag type test, and
        /// SelfMbNodeModel is tested before MbNodeModel.
        /// </summary>
        private void OpenNodeContent(TreeNode node)
        {
            // Shared handler for double-click and key-down in the read-only cell views opened
            // below. Instead of allowing edits, it asks the user to create a table or to go to the
            // template management window.
            NY.Common.Delegates.XAction readonlyAction = () =>
            {
                ThreadUtils.Execute(this, _log, _commandSender, () =>
                {
                    // Self-built and official templates offer "1" to send ShowAddTableCommand, and
                    // "2" (also bound to Escape) to do nothing.
                    if (node.Tag is MbNodeModel || node.Tag is SelfMbNodeModel)
                    {
                        var result = this.Invoke(() => MessageDialog.ShowMessageAndGetResultCode(this, "当前是模板表格，请新建后才编辑！", new MessageDialog.ButtonItem[]
                        {
                        new MessageDialog.ButtonItem
                        {
                            Code="1",Text="新建表格"
                        },
                        new MessageDialog.ButtonItem
                        {
                            Code="2",Text="取消",Key=Keys.Escape
                        }
                        }));
                        // Only the button code "1" triggers an action; cancelling or closing the
                        // dialog leaves everything unchanged.
                        if (result == "1")
                        {
                            _commandSender.Send(new ShowAddTableCommand());
                        }
                    }
                    // BaoYanDan templates get their own prompt, whose "1" button opens the
                    // template manager type selection instead of the add-table form.
                    if (node.Tag is BaoYanDanModel)
                    {
                        var result = this.Invoke(() => MessageDialog.ShowMessageAndGetResultCode(this, "当前是模板表格，请前往自建模板管理窗口编辑！", new MessageDialog.ButtonItem[]
                        {
                        new MessageDialog.ButtonItem
                        {
                            Code="1",Text="前往"
                        },
                        new MessageDialog.ButtonItem
                        {
                            Code="2",Text="取消",Key=Keys.Escape
                        }
                        }));
                        if (result == "1")
                        {
                            _commandSender.Send(new ShowSelectMbManagerTypeFormCommand());
                        }
                    }
                });
            };

            // The official, self-built and BaoYanDan roots and MbModel nodes all reset the same
            // way: each panel gets a null MbNode and the event carries no Node.
            if (node == _officeRootTreeNode)
            {
                this.ShowCenterPage();
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = null
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = null
                });
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = null
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now
                });
            }
            else if (node == _selfRootTreeNode)
            {
                this.ShowCenterPage();
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = null
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = null
                });
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = null
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now
                });
            }
            else if (node == _baoYanDanMbRootTreeNode)
            {
                this.ShowCenterPage();
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = null
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = null
                });
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = null
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now
                });
            }
            else if (node.Tag is MbModel)
            {
                // MbModel nodes have no table of their own, so they are handled like a root node.
                this.ShowCenterPage();
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = null
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = null
                });
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = null
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now
                });
            }
            else if (node.Tag is SelfMbNodeModel)
            {
                // Self-built template node: a folder shows the center page, and any other node
                // type opens its cell content read-only.
                var model = (SelfMbNodeModel)node.Tag;

                if (model.NodeType == MbNodeType.Folder)
                {
                    this.ShowCenterPage();
                }
                else
                {
                    byte[] cellContent;
                    // A node with no CellFileId opens a blank cell instead of fetching anything,
                    // so a new, empty template still opens.
                    if (model.CellFileId != null)
                    {
                        cellContent = GetSelfCellData(model.CellFileId.Value);
                    }
                    else
                    {
                        cellContent = CellUtils.GetBlankCellContent();
                    }

                    // The cell view is opened with design mode off and readonly on. The
                    // double-click and key-down hooks route every edit attempt to readonlyAction.
                    _commandSender.Send(new OpenInfoCommand
                    {
                        Infos = new List<OpenInfoCommand.InfoModel>
                        {
                            new OpenInfoCommand.CellInfoModel
                            {
                                Title = "模板表格:"+model.Title,
                                CellContent = cellContent,
                                CellDoubleClickAction = (cell,position)=>readonlyAction(),
                                CellKeyDownAction = (cell,key)=>readonlyAction()
                            }
                        },
                        AfterOpenAction = () =>
                        {
                            // _centerFormOpenNode records which tree node currently owns the
                            // center view; it is set only once opening has finished and cleared
                            // before the view closes.
                            _centerFormOpenNode = node;
                        },
                        BeforeCloseAction = () =>
                        {
                            _centerFormOpenNode = null;
                        },
                        IsCellDesign = false,
                        IsCellReadonly = true
                    });
                }
                // The panels and the event receive a unified node model built from the self-built
                // node. This happens for folders too, so the panels follow whatever self-built
                // node was selected.
                var uniteMbNodeModel = UniteMbNodeModel.FromSelfMbNode(model);
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = uniteMbNodeModel
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = uniteMbNodeModel
                });
                // The Remark panel is loaded only in enterprise mode, which matches every other
                // branch of this method.
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = uniteMbNodeModel
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now,
                    Node = uniteMbNodeModel
                });
            }
            else if (node.Tag is BaoYanDanModel)
            {
                // BaoYanDan nodes open read-only like self-built ones and also read cell data
                // through GetSelfCellData. Unlike the other template branches, they do not reload
                // the panels and publish no ChangeMbNodeEvent.
                var model = (BaoYanDanModel)node.Tag;

                // Folder entries have no cell file, so they fall back to the center page.
                if (model.Type == BaoYanDanType.Folder)
                {
                    this.ShowCenterPage();
                }
                else
                {
                    byte[] cellContent;
                    if (model.CellCloudFileId != null)
                    {
                        cellContent = GetSelfCellData(model.CellCloudFileId.Value);
                    }
                    else
                    {
                        cellContent = CellUtils.GetBlankCellContent();
                    }

                    _commandSender.Send(new OpenInfoCommand
                    {
                        Infos = new List<OpenInfoCommand.InfoModel>
                        {
                            new OpenInfoCommand.CellInfoModel
                            {
                                Title = "模板表格:"+model.Title,
                                CellContent = cellContent,
                                CellDoubleClickAction = (cell,position)=>readonlyAction(),
                                CellKeyDownAction = (cell,key)=>readonlyAction()
                            }
                        },
                        AfterOpenAction = () =>
                        {
                            _centerFormOpenNode = node;
                        },
                        BeforeCloseAction = () =>
                        {
                            _centerFormOpenNode = null;
                        },
                        IsCellDesign = false,
                        IsCellReadonly = true
                    });
                }
            }
            else if (node.Tag is MbNodeModel)
            {
                // Official template node: the cell content comes from GetCellData keyed by
                // CellInfoId, not from the self-built cache.
                var model = (MbNodeModel)node.Tag;

                // Both a non-folder type and a CellInfoId are needed to open a table; a leaf with
                // no CellInfoId shows the center page like a folder.
                if (model.NodeType != MbNodeType.Folder && model.CellInfoId != null)
                {
                    byte[] cellContent;
                    if (model.CellInfoId != null)
                    {
                        cellContent = GetCellData(model.CellInfoId.Value);
                    }
                    else
                    {
                        cellContent = CellUtils.GetBlankCellContent();
                    }

                    _commandSender.Send(new OpenInfoCommand
                    {
                        Infos = new List<OpenInfoCommand.InfoModel>
                        {
                            new OpenInfoCommand.CellInfoModel
                            {
                                Title = "模板表格:"+model.Title,
                                CellContent = cellContent,
                                CellDoubleClickAction = (cell,position)=>readonlyAction(),
                                CellKeyDownAction = (cell,key)=>readonlyAction()
                            }
                        },
                        AfterOpenAction = () =>
                        {
                            _centerFormOpenNode = node;
                        },
                        BeforeCloseAction = () =>
                        {
                            _centerFormOpenNode = null;
                        },
                        IsCellDesign = false,
                        IsCellReadonly = true
                    });
                }
                else
                {
                    this.ShowCenterPage();
                }
                // As in the self-built branch, the unified model is built and broadcast whether or
                // not a table was opened.
                var uniteMbNodeModel = UniteMbNodeModel.FromOfficialMbNode(model);
                _commandSender.Send(new Commands.GuiFans.LoadDataCommand
                {
                    MbNode = uniteMbNodeModel
                });
                _commandSender.Send(new Commands.Lis.LoadDataCommand
                {
                    MbNode = uniteMbNodeModel
                });
                if (ClientLoginType.IsEnterpriseMode)
                {
                    _commandSender.Send(new Commands.Remark.LoadDataCommand
                    {
                        MbNode = uniteMbNodeModel
                    });
                }
                _eventPublisher.Publish(new ChangeMbNodeEvent
                {
                    DateTime = DateTime.Now,
                    Node = uniteMbNodeModel
                });
            }
        }

        /// <summary>
        /// Builds a three-element path [part, section, item] for an official item node from the
        /// parent chain in _nodes. Each name is the node's TableName, or its Title when TableName
        /// equals ""; a null TableName is used as it is. Example: part "A" → section "B" → item "C"
        /// gives ["A","B","C"].
        /// </summary>
        private string[] GetFbfxPathByXiang(MbNodeModel xiangNode)
        {
            // Yields null both when _nodes is null and when no node's Id matches the item's
            // ParentNodeId.
            var zhiNode = _nodes?.XFind(m => m.Id == xiangNode.ParentNodeId);
            if (zhiNode != null)
            {
                // Under a section, the first two slots are copied from the section's own path. A
                // section with no parent found gives [null, null, item name].
                if (zhiNode.NodeType == MbNodeType.Zhi)
                {
                    var path = new string[3];
                    var zhiNodePath = GetFbfxPathByZhi(zhiNode);
                    for (var i = 0; i < zhiNodePath.Length; i++)
                    {
                        path[i] = zhiNodePath[i];
                    }
                    // Slot 2 is written after the copy loop, so the item name is always last.
                    path[2] = xiangNode.TableName != "" ? xiangNode.TableName : xiangNode.Title;
                    return path;
                }
                else if (zhiNode.NodeType == MbNodeType.Bu)
                {
                    // An item directly under a part has no section: e.g. part "A" → item "C" gives
                    // ["A","C",""], so the item moves into the second slot.
                    return new string[]
                    {
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title,
                        xiangNode.TableName!=""? xiangNode.TableName : xiangNode.Title,
                        "",
                    };
                }
            }
            else
            {
                // An item with no parent found is treated as top level, e.g. ["C","",""].
                return new string[]
                {
                    xiangNode.TableName!=""? xiangNode.TableName : xiangNode.Title,
                    "",
                    "",
                };
            }
            // Reached only when the parent is neither a section nor a part; the result is three
            // nulls rather than empty strings.
            return new string[3];
        }

        /// <summary>
        /// Builds the two-element [part, section] path for an official section node, using the same
        /// TableName-or-Title rule as the item version.
        /// </summary>
        private string[] GetFbfxPathByZhi(MbNodeModel zhiNode)
        {
            // The part is looked up in _nodes by matching Id against the section's ParentNodeId.
            var buNode = _nodes?.XFind(m => m.Id == zhiNode.ParentNodeId);
            if (buNode != null)
            {
                if (buNode.NodeType == MbNodeType.Bu)
                {
                    return new string[]
                    {
                        buNode.TableName!=""? buNode.TableName : buNode.Title,
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title
                    };
                }
                else
                {
                    // A parent that is not a part leaves the first slot as "", e.g. ["","B"].
                    return new string[]
                    {
                        "",
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title
                    };
                }
            }
            // No parent found gives two nulls, which the item version then copies into its first
            // two slots.
            return new string[2];
        }

        /// <summary>
        /// Same path rules as GetFbfxPathByXiang, but parents are looked up in _selfNodes and the
        /// result feeds self-built template nodes. Example: part "A" → item "C" gives ["A","C",""].
        /// </summary>
        private string[] GetSelfMbFbfxPathByXiang(SelfMbNodeModel xiangNode)
        {
            var zhiNode = _selfNodes?.XFind(m => m.Id == xiangNode.ParentNodeId);
            if (zhiNode != null)
            {
                if (zhiNode.NodeType == MbNodeType.Zhi)
                {
                    var path = new string[3];
                    var zhiNodePath = GetSelfMbFbfxPathByZhi(zhiNode);
                    for (var i = 0; i < zhiNodePath.Length; i++)
                    {
                        path[i] = zhiNodePath[i];
                    }
                    path[2] = xiangNode.TableName != "" ? xiangNode.TableName : xiangNode.Title;
                    return path;
                }
                else if (zhiNode.NodeType == MbNodeType.Bu)
                {
                    return new string[]
                    {
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title,
                        xiangNode.TableName!=""? xiangNode.TableName : xiangNode.Title,
                        "",
                    };
                }
            }
            else
            {
                return new string[]
                {
                    xiangNode.TableName!=""? xiangNode.TableName : xiangNode.Title,
                    "",
                    "",
                };
            }
            return new string[3];
        }

        /// <summary>
        /// Self-built version of GetFbfxPathByZhi: [part, section] when the parent is a part, ["",
        /// section] for any other parent, and two nulls when no parent is found in _selfNodes.
        /// </summary>
        private string[] GetSelfMbFbfxPathByZhi(SelfMbNodeModel zhiNode)
        {
            var buNode = _selfNodes?.XFind(m => m.Id == zhiNode.ParentNodeId);
            if (buNode != null)
            {
                if (buNode.NodeType == MbNodeType.Bu)
                {
                    return new string[]
                    {
                        buNode.TableName!=""? buNode.TableName : buNode.Title,
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title
                    };
                }
                else
                {
                    return new string[]
                    {
                        "",
                        zhiNode.TableName!=""? zhiNode.TableName : zhiNode.Title
                    };
                }
            }
            return new string[2];
        }

        /// <summary>
        /// Returns a single name for an official item node from its parent in _nodes. Under a
        /// section it delegates to GetFbfxNameByZhi; under a part it returns the part's name.
        /// </summary>
        private string GetFbfxNameByXiang(MbNodeModel xiangNode)
        {
            var zhiNode = _nodes?.XFind(m => m.Id == xiangNode.ParentNodeId);
            if (zhiNode != null)
            {
                if (zhiNode.NodeType == MbNodeType.Zhi)
                {
                    return GetFbfxNameByZhi(zhiNode);
                }
                else if (zhiNode.NodeType == MbNodeType.Bu)
                {
                    // The ?? "" turns a null name into an empty string, e.g. a part whose
                    // TableName is null returns "" instead of null.
                    return (zhiNode.TableName!= "" ? zhiNode.TableName : zhiNode.Title) ?? "";
                }
            }
            else
            {
                // With no parent found, the item's own name is used, again mapped from null to "".
                return (xiangNode.TableName!= "" ? xiangNode.TableName : xiangNode.Title) ?? "";
            }
            // Only a parent of another type reaches here, and callers then receive null rather
            // than "".
            return null;
        }
    }
}
