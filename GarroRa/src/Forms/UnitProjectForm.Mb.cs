/*
 * Adds new tables in one of two ways: a single table from the selected template node, or one table
 * for each item of the selected table package. Each path first prepares template data inside the
 * ProgressTaskForm work callback. This means loading cell data through commands and deriving sort
 * and serial numbers from the existing infos. The completion callback then disables the matching
 * add command, registers an AddingModel in _addingTasks and starts a background thread. That
 * thread uploads the prepared templates and updates the tree views through Invoke. Each thread's
 * finally block re-enables the command, drops its task and resets _isShowCurrent once no adding
 * task remains, so overlapping adds select only the first finished node.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.TablePackage;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;
using BraroRia.Formulas;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm
    {
        /// <summary>
        /// Creates one table from the template selected in template view and places it in the
        /// folder chosen from the info tree, or at root level when no folder applies.
        /// </summary>
        private void FastAddTable()
        {
            // A missing unit project is an error, while a missing template selection or a reached
            // trial limit just ends the call without adding anything.
            if (this._unitProject == null)
            {
                throw new UnOpenUnitProjectException();
            }

            if (this._currentMbNode2 == null)
            {
                return;
            }
            if (TrialLimitReached())
            {
                return;
            }

            // The target folder is the selected folder node itself or, when a table node inside a
            // folder is selected, its parent folder; any other selection leaves folderId null,
            // which means root level.
            long? folderId = null;
            var currentNode = this.InfoTreeView.CurrentNode;
            if (currentNode != null)
            {
                if (currentNode.Tag is FolderModel)
                {
                    var folder = (FolderModel)currentNode.Tag;
                    folderId = folder.Id;
                }
                else if (currentNode.Tag is InfoModel && currentNode.Parent != null && currentNode.Parent.Tag is FolderModel)
                {
                    var folder = (FolderModel)currentNode.Parent.Tag;
                    folderId = folder.Id;
                }
            }

            // The template's cell data is fetched once, before the progress task starts, and every
            // later call of getCellFunc reuses this same data.
            var mbCellData = this._commandSender.SendAndGetResult(new GetMbNodeCellDataCommand {
                MbNodeId = this._currentMbNode2.Id,
                OfficialMb = this._currentMbNode2.OfficialMb
            }, m => m.ReturnCellData);
            RandomFillingRangeType? randomFillingRangeType = null;
            // The template fields are copied into a new model, so the background thread can later
            // compare addingModel.Mb.Id with _currentMbNode2 to tell whether the user still views
            // the same template. Total is 1 because a single table is added.
            var addingModel = new AddingModel("Table2") {
                Mb = new UniteMbNodeModel {
                    OfficialMb = this._currentMbNode2.OfficialMb,
                    Id = this._currentMbNode2.Id,
                    ParentNodeId = this._currentMbNode2.ParentNodeId,
                    NodeType = this._currentMbNode2.NodeType,
                    Title = this._currentMbNode2.Title,
                    TableName = this._currentMbNode2.TableName,
                    TableNumber = this._currentMbNode2.TableNumber
                },
                Current = 0,
                Total = 1
            };
            ProgressTaskForm.Start("正在初始化新建表格数据...", false, (progressReport, checkCancel, f) => {
                progressReport(-1, "");
                var sortNo = 0;
                var serialNumber = 0;
                List<InfoModel> infos = null;
                // The search matches the template id, the official flag and the same folder, so a
                // null folderId only matches root-level tables of this template.
                lock (this._infos)
                {
                    infos = this._infos.XFindAll(m => (m.MbNodeId == addingModel.Mb.Id && m.OfficialMb == addingModel.Mb.OfficialMb) && (m.FolderId == folderId));
                }
                // Sort and serial numbers continue from separate maxima, so existing SortNo 1, 2,
                // 5 and SerialNumber 1, 3 give sortNo 6 and serialNumber 4. With no match, both
                // start at 1.
                if (infos?.Count > 0)
                {
                    sortNo = CollectionUtils.Max(infos, m => m.SortNo) + 1;
                    serialNumber = CollectionUtils.Max(infos, m => m.SerialNumber) + 1;
                }
                else
                {
                    sortNo = 1;
                    serialNumber = 1;
                }

                var cell = CellUtils.GetCell(null);
                // Each call reloads the template data into the same cell object and renumbers it
                // with sortNo; that cell is released once AddTableForFill2 returns.
                XFunc<AxCell> getCellFunc = () => {
                    CellUtils.SetContent(cell, mbCellData);
                    this.YunnNanMaterialNoProcess(cell, sortNo); // 编号处理
                    return cell;
                };
                // The serial number is zero-padded to three digits, so 4 becomes "004", while 1234
                // stays "1234".
                var part = serialNumber.ToString("D3");
                // The prepared template is stored in addingModel.Templates, and the background
                // thread later uploads it with AddTableForUpload2.
                var templateModel = this.AddTableForFill2(addingModel.Mb, folderId, part, sortNo, serialNumber, getCellFunc, null, null, false, randomFillingRangeType);
                addingModel.Templates.Add(templateModel);
                CellUtils.Release(cell);

                progressReport(100, "");
            }, (form) => {
                // Further template adds are disabled while this one runs; the thread's finally
                // block turns them back on whether the upload succeeds or fails.
                this._commandSender.Send(new StartAddingMbCommand { Enabled = false });
                // The task is keyed by template id, and that same key is removed again in the
                // finally block.
                this._addingTasks.Add(addingModel.Mb.Id, addingModel);
                addingModel.Task = new Thread(() => {
                    TreeNode folderNode = null;
                    try
                    {
                        if (folderId.HasValue)
                        {
                            // Find with searchAllChildren false looks only among top-level nodes,
                            // for the key that GetFolderNodeId builds from the folder id.
                            folderNode = this.InfoTreeView.Nodes.Find(GetFolderNodeId(folderId.Value), false)[0];
                        }
                        foreach (var item in addingModel.Templates)
                        {
                            // The placeholder node and the progress bar are shown only while the
                            // user is still in template view on the same template; the Contains
                            // checks keep the placeholder from being added twice.
                            if (this._isMbViewMode && this._currentMbNode2 != null && addingModel.Mb.Id == this._currentMbNode2.Id)
                            {
                                this.Invoke(() => {
                                    if (folderId.HasValue)
                                    {
                                        if (!folderNode.Nodes.Contains(addingModel.TreeNode))
                                        {
                                            folderNode.Nodes.Add(addingModel.TreeNode);
                                        }
                                    }
                                    else
                                    {
                                        if (!InfoTreeView.Nodes.Contains(addingModel.TreeNode))
                                        {
                                            InfoTreeView.Nodes.Add(addingModel.TreeNode);
                                        }
                                    }
                                    this.AddingProgressBar.Value = NumberUtils.GetPercentage(addingModel.Current, addingModel.Total);
                                    this.AddingProgressBar.Visible = true;
                                });
                            }

                            // The upload runs on the background thread, outside Invoke, so the
                            // form stays responsive while it works.
                            var newInfo = AddTableForUpload2(item);
                            this.Invoke(() => {
                                // The view condition is checked again here because the user may
                                // have switched templates or views during the upload.
                                if (this._isMbViewMode && this._currentMbNode2 != null && addingModel.Mb.Id == this._currentMbNode2.Id)
                                {
                                    if (folderId.HasValue)
                                    {
                                        if (folderNode.Nodes.Contains(addingModel.TreeNode))
                                        {
                                            folderNode.Nodes.Remove(addingModel.TreeNode);
                                        }
                                    }
                                    else
                                    {
                                        if (InfoTreeView.Nodes.Contains(addingModel.TreeNode))
                                        {
                                            InfoTreeView.Nodes.Remove(addingModel.TreeNode);
                                        }
                                    }
                                    // With Current 0 and Total 1, the test 0 >= 0 holds, so the
                                    // bar hides as the only table finishes. Current is incremented
                                    // only after this block runs.
                                    if (addingModel.Current >= (addingModel.Total - 1))
                                    {
                                        this.AddingProgressBar.Visible = false;
                                    }
                                    // The placeholder is replaced by the real node built from the
                                    // uploaded info, under the expanded folder or at root level.
                                    var node = this.MappingInfoNode(newInfo);

                                    if (folderId.HasValue)
                                    {
                                        if (!folderNode.IsExpanded)
                                        {
                                            folderNode.Expand();
                                        }
                                        folderNode.Nodes.Add(node);
                                    }
                                    else
                                    {
                                        InfoTreeView.Nodes.Add(node);
                                    }
                                    // While several adds overlap, only the first finished table is
                                    // selected; _isShowCurrent clears once _addingTasks is empty.
                                    if (!this._isShowCurrent)
                                    {
                                        this.InfoTreeView.SetCurrentNode(node, true);
                                        this._isShowCurrent = true;
                                    }
                                }
                            });

                            addingModel.Current++;
                        }

                        // The usage-count event is published only after every template has been
                        // uploaded without an exception.
                        this._eventPublisher.Publish(new ChangeMbUsedCountEvent {
                            Id = addingModel.Mb.Id
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure, the placeholder is removed and the bar hidden on the UI
                        // thread, and the exception message is shown to the user.
                        this._log.Error(ex);
                        this.Invoke(() => {
                            if (folderId.HasValue)
                            {
                                if (folderNode.Nodes.Contains(addingModel.TreeNode))
                                {
                                    folderNode.Nodes.Remove(addingModel.TreeNode);
                                }
                            }
                            else
                            {
                                if (InfoTreeView.Nodes.Contains(addingModel.TreeNode))
                                {
                                    InfoTreeView.Nodes.Remove(addingModel.TreeNode);
                                }
                            }
                            this.AddingProgressBar.Visible = false;
                            MessageBox.Show("应用程序异常：" + ex.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                    finally
                    {
                        this._commandSender.Send(new StartAddingMbCommand { Enabled = true });
                        if (this._addingTasks.ContainsKey(addingModel.Mb.Id))
                        {
                            this._addingTasks.Remove(addingModel.Mb.Id);
                        }
                        // Resetting _isShowCurrent only when no adding task remains lets the next
                        // batch of adds select its first new node again.
                        if (this._addingTasks.Count <= 0)
                        {
                            this._isShowCurrent = false;
                        }
                    }
                });
                addingModel.Task.IsBackground = true;
                addingModel.Task.Start();
            }, null, null, this._log, 500);
        }

        /// <summary>
        /// 快速添加工序
        /// </summary>
        private void FastAddPackage()
        {
            // The preconditions mirror FastAddTable, but here the selection is a table package
            // from package view.
            if (this._unitProject == null)
            {
                throw new UnOpenUnitProjectException();
            }

            if (this._currentTablePackage == null)
            {
                return;
            }
            if (TrialLimitReached())
            {
                return;
            }

            // Every table in this package shares one part suffix taken from the count of existing
            // info packages for the table package: none gives "001", and three existing give
            // "004".
            var tempPackages = this._infoPackages.FindAll(m => m.TablePackageId == this._currentTablePackage.Id);
            var part = tempPackages.Count == 0 ? "001" : (tempPackages.Count + 1).ToString("D3");
            // The package fields are copied so the background thread can compare TablePackage.Id
            // with _currentTablePackage to tell whether the user still views this package.
            var addingModel = new AddingModel("Folder") {
                TablePackage = new TablePackageModel {
                    Id = this._currentTablePackage.Id,
                    ParentId = this._currentTablePackage.ParentId,
                    Name = this._currentTablePackage.Name,
                    DBTablePackageId = this._currentTablePackage.DBTablePackageId,
                    Descript = this._currentTablePackage.Descript,
                    SortNo = this._currentTablePackage.SortNo,
                    IsHidden = this._currentTablePackage.IsHidden,
                    Items = this._currentTablePackage.Items
                },
                Current = 0,
                Total = 1
            };
            ProgressTaskForm.Start("正在初始化新建工序表格数据...", false, (progressReport, checkCancel, f) => {
                progressReport(-1, "");
                // folderExist is passed as true for every table of the package, unlike the
                // single-table path, which passes false.
                var folderExist = true;
                RandomFillingRangeType? randomFillingRangeType = null;
                var cell = CellUtils.GetCell(null);
                {
                    // One cell is shared by all items, and each call loads the given template's
                    // data into it; when the command returns null, the cell keeps whatever content
                    // it held before.
                    XFunc<AxCell, long/*mbNodeId*/, bool> getCellFunc = (mbNodeId, isOfficialMb) => {
                        var data = this._commandSender.SendAndGetResult(new GetMbNodeCellDataCommand {
                            MbNodeId = mbNodeId,
                            OfficialMb = isOfficialMb
                        }, m => m.ReturnCellData);
                        if (data != null)
                        {
                            CellUtils.SetContent(cell, data);
                        }
                        return cell;
                    };
                    foreach (var nodeItem in addingModel.TablePackage.Items)
                    {
                        // Each closure captures the current nodeItem, so AddTableForFill2 loads
                        // the matching template when it calls getCellFuncA.
                        XFunc<AxCell> getCellFuncA = () => {
                            var mbNodeId = nodeItem.MbNodeId;
                            var isOfficialMb = nodeItem.OfficialMb;
                            return getCellFunc(mbNodeId, isOfficialMb);
                        };

                        var mb = this._commandSender.SendAndGetResult(new GetMbNodeInfoCommand {
                            MbNodeId = nodeItem.MbNodeId,
                            OfficialMb = nodeItem.OfficialMb
                        }, m => m.ReturnInfo);
                        // An item whose template info cannot be found gets no prepared table; the
                        // upload loop later skips it because its key is missing from Packages.
                        if (mb == null)
                        {
                            continue;
                        }
                        long? folderId = null;
                        // A non-empty MbFolderName places the table in the template's folder with
                        // that name, and the folder is created when it is missing. An empty name
                        // places the table at root level.
                        if (!string.IsNullOrEmpty(nodeItem.MbFolderName))
                        {
                            var folder = this._folders.Find(m => m.MbNodeId == nodeItem.MbNodeId && m.OfficialMb == nodeItem.OfficialMb && m.Name == nodeItem.MbFolderName);
                            if (folder != null)
                            {
                                folderId = folder.Id;
                            }
                            else
                            {
                                folder = this.AddFolder(nodeItem.MbNodeId, nodeItem.OfficialMb, nodeItem.MbFolderName);
                                folderId = folder.Id;
                            }
                        }

                        var infos = this._infos.XFindAll(m => (m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb && m.FolderId == folderId));
                        int sortNo;
                        int serialNumber;
                        // Numbering follows the same rule as FastAddTable, but it is counted per
                        // template and folder of each item.
                        if (infos?.Count > 0)
                        {
                            sortNo = CollectionUtils.Max(infos, m => m.SortNo) + 1;
                            serialNumber = CollectionUtils.Max(infos, m => m.SerialNumber) + 1;
                        }
                        else
                        {
                            sortNo = 1;
                            serialNumber = 1;
                        }
                        var templateModel = this.AddTableForFill2(mb, folderId, part, sortNo, serialNumber, getCellFuncA, null, null, folderExist, randomFillingRangeType);
                        // The key joins the template id and part, so template 12 with part "004"
                        // gives "12-004"; the upload loop rebuilds the same key to find the table.
                        addingModel.Packages.Add($"{nodeItem.MbNodeId}-{part}", templateModel);
                    }
                }
                CellUtils.Release(cell);

                progressReport(100, "");
            }, (form) => {
                this._commandSender.Send(new StartAddingPackageCommand { Enabled = false });
                // The task is keyed by table package id, and the finally block removes that same
                // key.
                this._addingTasks.Add(addingModel.TablePackage.Id, addingModel);
                addingModel.Task = new Thread(() => {
                    try
                    {
                        // Here the placeholder appears only in package view (not template view)
                        // and only while the same table package is still selected.
                        if (!this._isMbViewMode && this._currentTablePackage != null && addingModel.TablePackage.Id == this._currentTablePackage.Id)
                        {
                            this.Invoke(() => {
                                if (!PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                {
                                    PackageTreeView.Nodes.Add(addingModel.TreeNode);
                                }
                                this.AddingProgressBar.Value = NumberUtils.GetPercentage(addingModel.Current, addingModel.Total);
                                this.AddingProgressBar.Visible = true;
                            });
                        }
                        // The info package is created first, so that each uploaded table can be
                        // linked to it through AddPackageItem.
                        var infoPackage = this.AddPackage(addingModel.TablePackage.Id, part, null);
                        // The package node is built before its tables are uploaded, and each table
                        // node is appended to it on the UI thread as its upload finishes.
                        var packageFolderNode = this.MappingPackageNode(infoPackage);
                        foreach (var item in addingModel.TablePackage.Items)
                        {
                            if (!addingModel.Packages.ContainsKey($"{item.MbNodeId}-{part}"))
                            {
                                continue;
                            }
                            var newInfo = AddTableForUpload2(addingModel.Packages[$"{item.MbNodeId}-{part}"]);
                            AddPackageItem(infoPackage.Id, newInfo.Id, newInfo.MbNodeId);
                            var infoNode = this.MappingPackageViewModeInfoNode(newInfo);
                            this.Invoke(() => {
                                packageFolderNode.Nodes.Add(infoNode);
                            });
                        }
                        // The comparison runs only when the added package is tied to a database
                        // package. It uses that package's item list.
                        if (addingModel.TablePackage.DBTablePackageId != null)
                        {
                            var mbNodeIds = new List<long>();
                            foreach (var item in addingModel.TablePackage.Items)
                            {
                                mbNodeIds.Add(item.MbNodeId);
                            }
                            this._commandSender.Send(new CompareTablePackageCommand {
                                TBTablePackageId = addingModel.TablePackage.DBTablePackageId.Value,
                                InfoPackageId = infoPackage.Id,
                                MbNodeIds = mbNodeIds
                            });
                        }
                        if (!this._isMbViewMode && this._currentTablePackage != null && addingModel.TablePackage.Id == this._currentTablePackage.Id)
                        {
                            this.Invoke(() => {
                                if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                                {
                                    PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                                }
                                // Any top-level node with the same Name as the rebuilt package
                                // node is removed first, so the new node takes its place instead
                                // of appearing twice.
                                foreach (TreeNode n in PackageTreeView.Nodes)
                                {
                                    if (n.Name == packageFolderNode.Name)
                                    {
                                        this.PackageTreeView.Nodes.Remove(n);
                                        break;
                                    }
                                }
                                PackageTreeView.Nodes.Add(packageFolderNode);
                                // With one package, Current stays 0 against Total 1 here, so the
                                // bar hides; Current is incremented only after this block.
                                if (addingModel.Current >= (addingModel.Total - 1))
                                {
                                    this.AddingProgressBar.Visible = false;
                                }
                                // While overlapping adds run, only the first finished package is
                                // expanded and has its first table selected.
                                if (!this._isShowCurrent)
                                {
                                    if (!packageFolderNode.IsExpanded)
                                    {
                                        packageFolderNode.Expand();
                                    }
                                    PackageTreeView.SetCurrentNode(packageFolderNode.Nodes[0], true);
                                    this._isShowCurrent = true;
                                }
                            });
                        }

                        // The usage-count event is published only after the package and all its
                        // tables were added without an exception.
                        addingModel.Current++;
                        this._eventPublisher.Publish(new ChangeTablePackageUsedCountEvent {
                            Id = addingModel.TablePackage.Id
                        });
                    }
                    catch (Exception ex)
                    {
                        this._log.Error(ex);
                        this.Invoke(() => {
                            // On failure, only the placeholder is removed; tables already uploaded
                            // before the exception stay in place.
                            if (PackageTreeView.Nodes.Contains(addingModel.TreeNode))
                            {
                                PackageTreeView.Nodes.Remove(addingModel.TreeNode);
                            }
                            this.AddingProgressBar.Visible = false;
                            MessageBox.Show("应用程序异常：" + ex.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                    finally
                    {
                        this._commandSender.Send(new StartAddingPackageCommand { Enabled = true });
                        if (this._addingTasks.ContainsKey(addingModel.TablePackage.Id))
                        {
                            this._addingTasks.Remove(addingModel.TablePackage.Id);
                        }
                        if (this._addingTasks.Count <= 0)
                        {
                            this._isShowCurrent = false;
                        }

                        // Only the first item of the added package is checked, because of the
                        // break. If its template is a static table, the build collection view is
                        // opened on the UI thread.
                        foreach (var item in addingModel.TablePackage.Items)
                        {
                            // When the template is not found, the null-conditional passes a null
                            // NodeType to IsStaticTable.
                            var mbNodeModel = this._commandSender.SendAndGetResult(new GetMbNodeInfoCommand {
                                MbNodeId = item.MbNodeId,
                                OfficialMb = item.OfficialMb
                            }, m => m.ReturnInfo);
                            if (MbNodeUtils.IsStaticTable(mbNodeModel?.NodeType))
                            {
                                this.Invoke(() => {
                                    this._commandSender.SendAndGetResult(new ShowBuildCollectionCommand(), m => true);
                                });
                            }
                            break;
                        }
                    }
                });
                addingModel.Task.IsBackground = true;
                addingModel.Task.Start();
            }, null, null, this._log, 500);
        }

        /// <summary>
        /// 云南省项目材料编号处理
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="sortNo">序号</param>
        private void YunnNanMaterialNoProcess(AxCell cell, int sortNo)
        {
            // When no position is found, the cell is left as it is.
            var cellPosition = this.GetYunNanCellPosition(cell);
            if (cellPosition != null)
            {
                var text = CellUtils.GetCellString(cell, cellPosition);
                if (!string.IsNullOrEmpty(text))
                {
                    // Everything up to the last hyphen is kept and the rest is replaced by sortNo,
                    // so "A-01-007" with sortNo 12 becomes "A-01-012". Text with no hyphen becomes
                    // just "012".
                    text = text.Substring(0, text.LastIndexOf("-") + 1) + sortNo.ToString("D3");
                }
                
                // The text is written back in every case where a position was found, so empty text
                // is stored unchanged.
                CellUtils.SetCellString(cell, cellPosition, text);
            }
        }
    }
}
