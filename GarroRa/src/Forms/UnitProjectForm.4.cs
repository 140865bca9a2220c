/*
 * Builds the unit-project form's info tree and handles special cell edits. Three edit handlers
 * check the note on a cell's LinkModel. When it matches, a handler returns true and queues work
 * through ThreadUtils.Execute that puts back the cell's earlier text and then opens a dialog or
 * sends commands. The tree builders turn the form's cached _infos and _folders, filtered by the
 * current mb node, into TreeNodes whose text shows signed state, print status and attachment
 * padding. Other helpers build the center page URL, prepare a cell file's bytes before opening,
 * and decide which info states lock a cell.
 */
using BraroRia.BaoYan;
using BraroRia.Commands.Common;
using BraroRia.Links;
using NYAppCommon.Commands.CenterForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NY.Cell;
using AxCELL50LibU;
using NY.Common.Extensions;
using NY.Common.Utils;
using NY.Common.WinForm.Forms;
using BraroRia;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.PageUrls;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using GarroRa.Utils;
using GarroRa.Models;
using GarroRa.Forms.Common.BaoYanDataSettings;
using GarroRa.Forms.Common.BaoYans;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using NYAppCommon.Commands;
using NY.Cell.Models;
using NY.Common.Delegates;
using NY.Common.WinForm.UserControls;
using NY.Common.Bus;
using GarroRa.Commands.Mbs;
using System.Web;
using NY.Common;
using NY.Common.Logging;
using Newtonsoft.Json;
using GarroRa.Forms.Common;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form
        , ICommandHandler<CloseUnitProjectCommand>
        , ICommandHandler<ShowAddTableCommand>
        , ICommandHandler<ShowAddPackageCommand>
        , ICommandHandler<ShowUnitProjectSelectCommand>
        , ICommandHandler<ReloadDataCommand>
        , ICommandHandler<ShowBuildBaoYanCommand>
        , ICommandHandler<ShowBuildYuanShiCommand>
        , ICommandHandler<ShowBuildCollectionCommand>
        , ICommandHandler<ShowUnitProjectInfoEditCommand>
        , ICommandHandler<TurnViewModeCommand>
        , ICommandHandler<GetInfoMbNodeIdsCommand>
        , ICommandHandler<GetInfoTablePackageIdsCommand>
        , ICommandHandler<OpenUnitProjectCommand>
        , ICommandHandler<PrintCommand>
        , ICommandHandler<ImportCommand>
        , ICommandHandler<ImportWbsCommand>
        , ICommandHandler<GetMbUsedCountCommand>
        , ICommandHandler<GetTablePackageUsedCountCommand>
        , ICommandHandler<ShowProjectSettingFormCommand>
        , ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>
        , ICommandHandler<ExportCommand>

        , ICommandHandler<GetPrintNodesCommand>
        , ICommandHandler<GetImportNodesCommand>
        , ICommandHandler<GetImportTemplateNodesCommand>
        , ICommandHandler<GetImportWbsMbNodesCommand>
        , ICommandHandler<GetImportWbsPackageNodesCommand>
        , ICommandHandler<RefreshAllTableCommand>

        , ICommandHandler<ShowCurrentNodePropertyEditCommand>

        , ICommandHandler<FastAddTableCommand>
        , ICommandHandler<FastAddPackageCommand>
        , ICommandHandler<ExportSummaryCommand>

        , ICommandHandler<GetInfoModelCommand>

        , ICommandHandler<GetQrCodeContentCommand>
        , ICommandHandler<ChangeAuthorityCommand>
        , ICommandHandler<ShowInfoSelectorCommand>

        , ICommandHandler<GetCurrentViewModeCommand>
        , ICommandHandler<GetInfoCellDataCommand>

        , ICommandHandler<QueryInfoPackageCommand>
        , IEventHandler<ChangeMbNodeEvent>
        , IEventHandler<ChangePackageNodeEvent>
        , IEventHandler<OpenUnitProjectEvent>
        , IEventHandler<CloseUnitProjectEvent>
        , IEventHandler<UpdateCellEvent>
        , IEventHandler<RefreshDataEvent>
    {
        #region 事件重写方法
        #region 单元格编辑之前的事件处理
        /// <summary>
        /// 处理表名
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cell"></param>
        /// <param name="position"></param>
        /// <param name="linkModel"></param>
        private bool HandlerCellEditForBaoYuanTableName(InfoModel info, AxCell cell, CellPosition position, LinkModel linkModel)
        {
            // Any other note returns false so the caller can try its other handlers. Returning
            // true means this edit is taken over, even though the dialog only appears later inside
            // the queued work.
            if (linkModel.Note != "e901")
                return false;
            // The current text is read now, before the queued work runs. The work writes it back
            // first, so the typed edit does not stay and the dialog decides the final text.
            var originalText = CellUtils.GetCellString(cell, position);
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                CellUtils.SetCellString(cell, position, originalText);
                cell.SaveEdit();
                // If no mb node is found, the table name is null and the part name falls back to
                // info.Title.
                var mbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }, c => c.ReturnInfo);
                string infoFbfxName = mbNode?.TableName;
                // The part name is empty for nodes where IsBuZhiXiang holds, and info.Title
                // otherwise.
                var infoPartName = mbNode != null && IsBuZhiXiang(mbNode.NodeType) ? string.Empty : info.Title;
                // A cell with no stored setting gets a fresh BaoYanModel, so the dialog always has
                // defaults.
                var baoYanSetting = BaoYanModel.GetBaoYanSetting(cell) ?? new
                BaoYanModel();

                // The dialog is shown through this.Invoke, so it is created on the form's thread
                // with the form as owner.
                this.Invoke(() =>
                {
                    using (var dialog = new TableNameSettingForm(
                        infoFbfxName,
                        baoYanSetting.TableNameAutoFill,
                        baoYanSetting.TableNameAutoFillSubffix,
                        baoYanSetting.TableNameAutoFill ? null : CellUtils.GetCellString(cell, position)
                        ))
                    {
                        dialog.StartPosition = FormStartPosition.CenterParent;
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            // With auto fill on, the cell text is left alone and
                            // FillBaoYanInfoCommand fills it from the captured table and part
                            // names.
                            if (!dialog.Result.AutoFill)
                            {
                                CellUtils.SetCellString(cell, position, dialog.Result.Text);
                            }
                            // The auto fill choice and its suffix are stored in the cell before
                            // the fill command runs, so the fill sees the new setting.
                            BaoYanModel.SaveTableNameSetting(cell, dialog.Result.AutoFill, dialog.Result.AutoFillSubFixx);
                            // The lambdas return the values captured above. The fill does not look
                            // up the mb node again.
                            _commandSender.Send(new FillBaoYanInfoCommand
                            {
                                Cell = cell,
                                GetPartFunc = () => infoPartName,
                                GetTableNameFunc = () => infoFbfxName
                            });
                        }
                    }
                });
            });

            return true;
        }

        private bool HandlerCellEditForBaoYuanTableName2(InfoModel info,AxCell cell,CellPosition position,LinkModel linkModel)
        {
            // Same note gate as HandlerCellEditForBaoYuanTableName, but the table-name settings
            // here are a BydTableNameDataSettings read from the cell.
            if (linkModel.Note != "e901") return false;

            var formerCellContent = CellUtils.GetCellString(cell, position);
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                CellUtils.SetCellString(cell, position, formerCellContent);
                cell.SaveEdit();
                var infoMbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }, r => r.ReturnInfo);
                string infoFbfxName = infoMbNode?.TableName;
                var infoPartName = infoMbNode != null && IsBuZhiXiang(infoMbNode.NodeType) ? string.Empty : info.Title;
                // When the cell holds no settings, defaults are built from the cell and the info's
                // part and table names by CreateBydDefaultDataSettingsViaDataCommand.
                var bydTableNameDataSettings = BraroRia.BaoYan.BydTableNameDataSettings.GetBaoYanSettingFromCell(cell);

                if (bydTableNameDataSettings is null)
                {
                    var createResult = _commandSender.SendAndGetResult<CreateBydDefaultDataSettingsViaDataCommand.ResultModel, CreateBydDefaultDataSettingsViaDataCommand>(
                        new CreateBydDefaultDataSettingsViaDataCommand
                        {
                            ParamModel = new CreateBydDefaultDataSettingsViaDataCommand.DefaultDataFromParm
                            {
                                Cell = cell,
                                PartNameFromInfo = infoPartName,
                                FbfxNameFromInfo = infoFbfxName
                            }
                        }, r => r.ReturnResult);
                    // If the create command also yields no settings, bydTableNameDataSettings
                    // stays null and no dialog is shown. The handler still returns true.
                    if (createResult.BydTableNameDataSettings != null)
                    {
                        bydTableNameDataSettings = createResult.BydTableNameDataSettings;
                    }

                }
                BydTableNameDataSettings afterFormSettings = null;

                if (bydTableNameDataSettings is not null)
                {
                    // Only this form type opens a dialog. For any other FormType the cell keeps
                    // its earlier text and nothing else happens.
                    if (bydTableNameDataSettings.FormType is TableNameSettingFormType.TableNameSettingsWithTableNameAndAdditionalContentForm)
                    {
                        // afterFormSettings is set inside the Invoke call and read right after it,
                        // so the code relies on the dialog having closed by the time Invoke
                        // returns.
                        this.Invoke(() =>
                        {
                            using var formTb = new TableNameSettingsWithTableNameAndAdditionalContentForm(bydTableNameDataSettings);
                            formTb.StartPosition = FormStartPosition.CenterParent;
                            if (formTb.ShowDialog(this) == DialogResult.OK)
                            {
                                afterFormSettings = formTb.Result;
                            }
                        });

                        // On OK the confirmed settings are written back into the cell. On cancel
                        // afterFormSettings is null and the cell's stored settings stay as they
                        // were.
                        afterFormSettings?.ResaveThisBaoYanSettings2Cell(cell);
                        // The fill uses the settings confirmed in the dialog and is skipped when
                        // the dialog was cancelled; the table title is not filled.
                        if (afterFormSettings is not null)
                        {
                            _commandSender.Send(new FillBydInfoCommand()
                            {
                                Cell = cell,
                                BydTableNameDataSettingsModel = afterFormSettings,
                                FillTableTitle = false
                            });
                        }
                    }
                }
            });

            return true;
        }


        /// <summary>
        /// 处理部件
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="position"></param>
        /// <param name="linkModel"></param>
        private bool HandlerCellEditForPart(AxCell cell, CellPosition position, LinkModel linkModel)
        {
            // The note is compared to "e3" and "e12" ignoring case, so "E3" also matches. The
            // other handlers use an exact comparison.
            if (!"e3".Equals(linkModel.Note, StringComparison.OrdinalIgnoreCase) && !"e12".Equals(linkModel.Note, StringComparison.OrdinalIgnoreCase))
                return false;
            var formerCellContent = CellUtils.GetCellString(cell, position);
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                // The earlier text is put back and saved. The cell is then saved through
                // SaveCellIfOpenCommand before the property editor is opened, so the edit itself
                // never changes the cell.
                CellUtils.SetCellString(cell, position, formerCellContent);
                cell.SaveEdit();
                _commandSender.Send(new SaveCellIfOpenCommand { });
                _commandSender.Send(new ShowCurrentNodePropertyEditCommand());
            });
            return true;
        }
        #endregion
        #region 加载树形表格
        /// <summary>
        /// 调整节点文本
        /// 如果节点上有附件，在文本前留出图标位置。
        /// </summary>
        /// <param name="node"></param>
        private void AdjustNodeText(TreeNode node)
        {
            // Nodes whose Tag is not an InfoModel, such as folder or package nodes, are left
            // untouched.
            var info = node.Tag as InfoModel;
            if (info != null)
            {
                // iconCount counts the icons to make room for; each icon takes three leading
                // spaces, e.g. "A1" with an attachment becomes "   A1".
                int iconCount = 0;
                if (info.HasAttachment)
                {
                    iconCount++;
                }
                // The padding is added to the text as it stands. Callers set a fresh text just
                // before calling this, so spaces do not pile up on repeated calls.
                node.Text = node.Text.PadLeft(node.Text.Length + iconCount * 3);
            }
        }
        /// <summary>
        /// 映射树形表格资料节点
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private TreeNode MappingInfoNode(InfoModel info)
        {
            var node = new TreeNode();
            // With isSigned the text starts with the state's display name in brackets. Printed
            // infos get "（已打印）" appended. For example, a printed "A1" gives "[<state>] A1（已打印）",
            // and an unsigned, unprinted one gives just "A1".
            if (isSigned)
            {
                if (info.Printed)
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + info.Title + "（已打印）";
                }
                else
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + info.Title;
                }
            }
            else
            {
                if (info.Printed)
                {
                    node.Text = info.Title + "（已打印）";
                }
                else
                {
                    node.Text = info.Title;
                }
            }
            // The Name uses GetInfoNodeId, so info 42 becomes "info_42" and cannot clash with
            // folder 42's "folder_42".
            node.Name = GetInfoNodeId(info.Id);
            node.Tag = info;
            node.ImageKey = "Table2";
            node.SelectedImageKey = "Table2";
            AdjustNodeText(node);
            return node;
        }
        /// <summary>
        /// 映射资料树形表格资料节点Id
        /// </summary>
        /// <param name="infoId"></param>
        /// <returns></returns>
        private string GetInfoNodeId(long infoId)
        {
            // The prefix keeps info and folder nodes apart in a tree whose two kinds share one id
            // range per key. A folder id should go through GetFolderNodeId instead.
            return string.Format("info_{0}", infoId);
        }
        /// <summary>
        /// 映射资料树形表格文件夹节点Id
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        private string GetFolderNodeId(long folderId)
        {
            return string.Format("folder_{0}", folderId);
        }
        /// <summary>
        /// 映射树形表格资料夹节点
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private TreeNode MappingFolderNode(FolderModel folder)
        {
            var node = new TreeNode();
            node.Text = folder.Name;
            node.Name = GetFolderNodeId(folder.Id);
            node.Tag = folder;
            node.ImageKey = "Node";
            node.SelectedImageKey = "Node";
            return node;
        }
        /// <summary>
        /// 映射套组节点
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        private TreeNode MappingPackageNode(InfoPackageModel package)
        {
            var node = new TreeNode();
            node.Text = package.Name;
            // Package nodes are named "p_" plus the id, e.g. "p_7".
            node.Name = "p_" + package.Id.ToString();
            node.Tag = package;
            node.ImageKey = "Folder";
            node.SelectedImageKey = "Folder";
            return node;
        }
        /// <summary>
        /// 映射发布模式资料节点
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private TreeNode MappingPackageViewModeInfoNode(InfoModel info)
        {
            // Each call sends one GetMbNodeInfoCommand, so building a tree of these nodes makes
            // one lookup per info.
            var mbNode = _commandSender.SendAndGetResult<UniteMbNodeModel, GetMbNodeInfoCommand>(new GetMbNodeInfoCommand { MbNodeId = info.MbNodeId, OfficialMb = info.OfficialMb }, r => r.ReturnInfo);
            string title = mbNode?.Title;
            // When the mb node is missing, the title is null and the node type falls back to
            // MbNodeType.Shi. String concatenation turns null into empty, so the text becomes
            // "(A1)".
            MbNodeType nodeType = mbNode?.NodeType ?? MbNodeType.Shi;
            var node = new TreeNode();
            if (isSigned)
            {
                if (info.Printed)
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + title + "(" + info.Title + ")（已打印）";
                }
                else
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + title + "(" + info.Title + ")";
                }
            }
            else
            {
                if (info.Printed)
                {
                    node.Text = title + "(" + info.Title + ")（已打印）";
                }
                else
                {
                    node.Text = title + "(" + info.Title + ")";
                }
            }
            // Unlike MappingInfoNode, the Name is the bare id, e.g. "42" with no "info_" prefix.
            node.Name = info.Id.ToString();
            node.Tag = info;
            // The image key is the node type's enum name, so the tree's image list needs an entry
            // for each MbNodeType name.
            node.ImageKey = nodeType.ToString();
            node.SelectedImageKey = nodeType.ToString();
            // This is the same attachment padding as AdjustNodeText, done inline: three spaces
            // when HasAttachment is set.
            int iconCount = 0;
            if (info.HasAttachment)
            {
                iconCount++;
            }
            node.Text = node.Text.PadLeft(node.Text.Length + iconCount * 3);
            return node;
        }
        /// <summary>
        /// 修改发布模式资料节点文本
        /// </summary>
        /// <param name="node"></param>
        /// <param name="info"></param>
        /// <param name="mbTitle"></param>
        private void ChangePackageViewModelInfoNodeText(TreeNode node, InfoModel info, string mbTitle)
        {
            // Uses the same text formats as MappingPackageViewModeInfoNode, but with a title
            // supplied by the caller instead of one looked up again.
            if (isSigned)
            {
                if (info.Printed)
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + mbTitle + "(" + info.Title + ")（已打印）";
                }
                else
                {
                    node.Text = "[" + EnumUtils.GetDisplay(info.State) + "] " + mbTitle + "(" + info.Title + ")";
                }
            }
            else
            {
                if (info.Printed)
                {
                    node.Text = mbTitle + "(" + info.Title + ")（已打印）";
                }
                else
                {
                    node.Text = mbTitle + "(" + info.Title + ")";
                }
            }
            // AdjustNodeText pads only if node.Tag is an InfoModel. This method does not set Tag,
            // so the node must already carry its info.
            AdjustNodeText(node);
        }
        /// <summary>
        /// 加载左侧资料树形表格
        /// </summary>
        private void LoadInfoTreeNodes()
        {
            // With no unit project open, the tree is left exactly as it is, not cleared.
            if (_unitProject == null)
            {
                return;
            }
            ProgressTaskForm.Start("正在加载已做列表,请稍候...", false,
                (progress, token, form) =>
                {
                    progress(-1, "");
                    // All tree changes are made inside this.Invoke, as they touch the form's
                    // controls.
                    this.Invoke(() =>
                    {
                        InfoTreeView.Nodes.Clear();
                        InfoTreeView.Visible = true;
                        // With no current mb node the tree is cleared and shown empty.
                        if (_currentMbNode2 != null)
                        {
                            // Infos and folders are matched on both MbNodeId and OfficialMb, so an
                            // id shared between official and non-official templates does not mix.
                            var infos = _infos.FindAll(m => m.MbNodeId == _currentMbNode2.Id && m.OfficialMb == _currentMbNode2.OfficialMb);
                            var folders = _folders.FindAll(m => m.MbNodeId == _currentMbNode2.Id && m.OfficialMb == _currentMbNode2.OfficialMb);
                            // Folders come first, each with its own infos. An info whose FolderId
                            // has a value but matches none of these folders is not added anywhere.
                            foreach (var folder in folders.OrderBy(m => m.SortNo, true))
                            {
                                var folderNode = MappingFolderNode(folder);
                                folderNode.EnsureVisible();
                                InfoTreeView.Nodes.Add(folderNode);

                                foreach (var info in infos.FindAll(m => m.FolderId == folder.Id).OrderBy(m => m.SortNo, true))
                                {
                                    var infoNode = MappingInfoNode(info);
                                    infoNode.EnsureVisible();
                                    folderNode.Nodes.Add(infoNode);
                                }
                            }
                            // Infos with no FolderId are added at the root after all folders.
                            var looseInfos = infos.FindAll(m => !m.FolderId.HasValue).OrderBy(m => m.SortNo, true);
                            foreach (var info in looseInfos)
                            {
                                var node = MappingInfoNode(info);
                                node.EnsureVisible();
                                InfoTreeView.Nodes.Add(node);
                            }
                            if (PackageTreeView.Nodes.Count > 0)
                            {
                                PackageTreeView.Nodes[0].Expand();
                                PackageTreeView.Nodes[0].EnsureVisible();
                                PackageTreeView.AutoScrollOffset = new Point(0, 0);
                            }
                            if (InfoTreeView.Nodes.Count > 0)
                            {
                                // The node selected is the first child of the first root node, or
                                // that root node itself when it has no children. For example, a
                                // first folder holding "A1" selects "A1", and a root info with no
                                // folders selects itself.
                                var firstNode = InfoTreeView.Nodes[0]?.FirstNode ?? InfoTreeView.Nodes.FirstOrDefault<TreeNode>();
                                InfoTreeView.SetCurrentNode(firstNode, false);
                            }
                            // The tree height is recomputed after filling, since the node count
                            // changes with each load.
                            InfoTreeView.Height = GetTreeViewHeight(InfoTreeView);
                        }
                    });
                    progress(100, "");
                }, null, null, null, _log, 500
            );
        }
        #endregion
        #region 中间格表
        /// <summary>
        /// 显示中间表
        /// </summary>
        private void ShowCenterPage()
        {
            // The mode is added as the URL's first query parameter with "?", set by
            // ClientLoginType.IsEnterpriseMode.
            var url = _commandSender.SendAndGetResult<string, GetCenterPageCommand>(new GetCenterPageCommand { }, m => m.ReturnUrl);
            if (ClientLoginType.IsEnterpriseMode)
            {
                url += "?mode=enterprise";
            }
            else
            {
                url += "?mode=personal";
            }
            _commandSender.Send(new OpenInfoCommand
            {
                Infos = new List<OpenInfoCommand.InfoModel>
                    {
                        new OpenInfoCommand.PageInfoModel
                        {
                            Title = "云上资料",
                            Url = url,
                            WebBrowserScriptObject=new CommonWebBrowserScriptObject(_commandSender,_eventPublisher,this)
                        }
                    }
            });
        }
        #endregion
        #region 加载单元格
        /// <summary>
        /// 加载前刷新结点对应的编辑数据
        /// </summary>
        /// <param name="currentNode"></param>
        /// <returns></returns>
        private byte[] RefreshBeforeOpenNode(InfoModel currentNode, InfoCellFileType cellType)
        {
            // The file id is chosen by cellType. BaoYan and YuanShi read .Value on nullable ids,
            // so the caller must only ask for those types when the id is set, or an
            // InvalidOperationException is thrown. For any other type, bytes stays null and is
            // passed to CellUtils.GetCell as it is.
            byte[] bytes = null;
            switch (cellType)
            {
                case InfoCellFileType.BaoYan:
                    bytes = GetFileData(currentNode.Id, InfoCellFileType.BaoYan, currentNode.BaoYanCellFileId.Value);
                    break;
                case InfoCellFileType.Table:
                    bytes = GetFileData(currentNode.Id, InfoCellFileType.Table, currentNode.TableCellFileId);
                    break;
                case InfoCellFileType.YuanShi:
                    bytes = GetFileData(currentNode.Id, InfoCellFileType.YuanShi, currentNode.YuanShiCellFileId.Value);
                    break;
            }

            AxCell tempCell = CellUtils.GetCell(bytes);
            var settingResult = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(new GetSettingsCommand(), r => r.ReturnSetting);
            // With AutoFillTableNumber on, the node's SerialNumber is written. With it off, null
            // is sent instead, so the fill command still runs for the cell.
            if (settingResult.AutoFillTableNumber)
            {
                _commandSender.Send(new FillSerialNumberCommand
                {
                    Cell = tempCell,
                    SerialNumber = currentNode.SerialNumber
                });
            }
            else
            {
                _commandSender.Send(new FillSerialNumberCommand
                {
                    Cell = tempCell,
                    SerialNumber = null
                });
            }
            // The bytes are taken from the temporary cell before it is released. The caller gets a
            // copy with the serial number applied, not the stored file unchanged.
            var tempBytes = CellUtils.GetContent(tempCell);
            CellUtils.Release(tempCell);
            return tempBytes;
        }


        #endregion
        #region 单元格
        /// <summary>
        /// 是否锁定单元格
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool IsLock(InfoState state)
        {
            // Only Submitting and Submitted lock the cell. Every other state, including states
            // added later, returns false.
            var states = new List<InfoState>() { InfoState.Submitting, InfoState.Submitted };
            if (states.Contains(state)) return true;
            return false;
        }
        #endregion
        #endregion
    }
}
