/*
 * Builds the node trees offered by the export and import dialogs, and handles tree-node selection,
 * tree focus and info-menu clicks on the unit project form. Depending on the view mode, a tree is
 * either a template tree (official templates grouped by province and profession, then self-built
 * templates) or a table package tree with root packages the user chose to hide left out. When the
 * form is shown, it reads a config flag and the signature and permission flags to set menu
 * visibility, then opens any initial unit project. Opening a node from either tree runs inside a
 * ProgressTaskForm task and gives focus back to that tree afterwards. The info tree also stores
 * the checked option of a Jian table in the shared static JianUtils.JianPcz.
 */
#region 引用命名空间

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NY.Common.WinForm;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using BraroRia.Formulas;
using BraroRia.Jians;
using BraroRia.Jians.JianTF;
using BraroRia.Jians.JianUnity;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.Signature;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Forms.Common.ExportDialog;
using GarroRa.Models;
using GarroRa.Utils;

#endregion

namespace GarroRa.Forms
{
    /// <summary>
    /// 单项工程窗体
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
        #region 私有方法
        #region 函数
        #region 事件

        /// <summary>
        /// 表格包树用户表及表格节点
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="infos"></param>
        private void BuildTablePackageTree(List<NodeModel> datas, List<TablePackageModel> infos)
        {
            // 选择了不显示的表格包
            var file = PathUtils.GetTablePackageIdsFilePath();
            // When the hidden-package file is missing, empty text goes to the deserializer; the
            // null-conditional count check below also covers a null list.
            var text = File.Exists(file) ? File.ReadAllText(file) : "";
            var noShowPackagIds = JsonUtils.DeserializeObject<List<string>>(text);

            // Only root packages (ParentId null) become top-level folders here, ordered by SortNo
            // and then by Id; deeper levels are left to BuildTablePackageChildTree.
            var firstInfos = infos.FindAll(m => m.ParentId == null).OrderBy(m => m.SortNo, true, m => m.Id, true);
            foreach (var model in firstInfos)
            {
                // The node is built before the hidden check, but a hidden root is skipped with its
                // whole subtree, because neither its user table nor its child groups get added.
                var node = new NodeModel();
                node.Id = model.Id;
                node.Title = model.Name;
                node.NodeType = MbNodeType.Folder;
                // Ids are compared as strings, so the saved list must hold the ToString form of
                // each package Id.
                if (noShowPackagIds?.Count > 0 && noShowPackagIds.Contains(model.Id.ToString())) continue;
                // The root is added to the result first, then filled: user table entries come
                // before the group child nodes.
                datas.Add(node);

                //用户表
                AddTablePackageUserTable(node);

                //组节点
                BuildTablePackageChildTree(node, infos, noShowPackagIds);
            }
        }

        /// <summary>
        /// 获取导出的节点
        /// </summary>
        /// <returns></returns>
        private List<NodeModel> GetExportNodes()
        {
            var models = new List<NodeModel>();
            // The view mode picks the shape: template mode builds the official/self-built template
            // tree, otherwise the table package tree.
            if (_isMbViewMode)
            {
                // A single command returns the template list, the nodes of all official templates
                // and the self-built nodes together.
                var model = _commandSender.SendAndGetResult(new GetMbHasTableCommand(), m => m.ReturnMbs);
                //官方
                var officalNode = new NodeModel();
                // The official root is always added, even when no template has tables, so the
                // dialog always shows this folder.
                officalNode.Title = "官方模板";
                officalNode.NodeType = MbNodeType.Folder;
                models.Add(officalNode);
                //省份，专业
                foreach (var mbList in model.Mbs.Grouping(m => m.Province))
                {
                    var province = mbList.Key;
                    foreach (var list in mbList.Value.Grouping(m => m.Profession))
                    {
                        var profession = list.Key;
                        // Templates within a province/profession pair are listed by descending
                        // SortNo, so the highest SortNo comes first.
                        var mbs = list.Value.OrderByDesc(m => m.SortNo);
                        var professionNode = new NodeModel();
                        professionNode.Title = ((Province)province).GetDisplay() + ((Profession)profession).GetDisplay();
                        professionNode.NodeType = MbNodeType.Folder;
                        officalNode.ChildNodes.Add(professionNode);
                        foreach (var mb in mbs)
                        {
                            var mbNode = new NodeModel();
                            mbNode.Title = mb.Name;
                            mbNode.NodeType = MbNodeType.Folder;
                            professionNode.ChildNodes.Add(mbNode);
                            // Each template takes its nodes from the shared MbNodes list by MbId;
                            // a node whose MbId matches no listed template appears under no
                            // folder.
                            var mbNodes = model.MbNodes.FindAll(m => m.MbId == mb.MbId);
                            BuildMbTree(mbNode, mbNodes);
                        }
                    }
                }

                //自定义
                var selfNode = new NodeModel();
                // The self-built root is added after the official root, so the top level always
                // reads official first, then self-built.
                selfNode.Title = "自建模板";
                selfNode.NodeType = MbNodeType.Folder;
                BuildSelfMbTree(selfNode, model.SelfMbNodes);
                models.Add(selfNode);
            }
            else
            {
                var infos = _commandSender.SendAndGetResult(new GetTablePackageHasTableCommand(),
                    m => m.ReturnTablePackages);
                // In package mode the root package folders go straight into the result list, with
                // no wrapping folder.
                BuildTablePackageTree(models, infos);

            }


            return models;
        }

        /// <summary>
        /// 获取导入的节点
        /// </summary>
        /// <returns></returns>
        private List<NodeModel> GetImportNodes(bool isImportTemplate)
        {
            var models = new List<NodeModel>();
            // Only project or WBS mode produces nodes; in any other mode an empty list is
            // returned.
            if (_isProjectMode || _isWbsMode)
            {
                // Importing data uses the table package tree; importing a template builds the same
                // template tree as export does in template mode.
                if (!isImportTemplate)
                {
                    var infos = _commandSender.SendAndGetResult(new GetTablePackageHasTableCommand(),
                        m => m.ReturnTablePackages);
                    BuildTablePackageTree(models, infos);

                }
                else
                {
                    // Same command and grouping as the template branch of GetExportNodes, so both
                    // dialogs show the same template layout.
                    var model = _commandSender.SendAndGetResult(new GetMbHasTableCommand(), m => m.ReturnMbs);
                    //官方
                    var officalNode = new NodeModel();
                    officalNode.Title = "官方模板";
                    officalNode.NodeType = MbNodeType.Folder;
                    models.Add(officalNode);
                    //省份，专业
                    foreach (var mbList in model.Mbs.Grouping(m => m.Province))
                    {
                        var province = mbList.Key;
                        foreach (var list in mbList.Value.Grouping(m => m.Profession))
                        {
                            var profession = list.Key;
                            var mbs = list.Value.OrderByDesc(m => m.SortNo);
                            var professionNode = new NodeModel();
                            professionNode.Title = ((Province)province).GetDisplay() + ((Profession)profession).GetDisplay();
                            professionNode.NodeType = MbNodeType.Folder;
                            officalNode.ChildNodes.Add(professionNode);
                            foreach (var mb in mbs)
                            {
                                var mbNode = new NodeModel();

                                mbNode.Title = mb.Name;
                                mbNode.NodeType = MbNodeType.Folder;
                                professionNode.ChildNodes.Add(mbNode);
                                var mbNodes = model.MbNodes.FindAll(m => m.MbId == mb.MbId);
                                BuildMbTree(mbNode, mbNodes);
                            }
                        }
                    }

                    //自定义
                    var selfNode = new NodeModel();
                    selfNode.Title = "自建模板";
                    selfNode.NodeType = MbNodeType.Folder;
                    BuildSelfMbTree(selfNode, model.SelfMbNodes);
                    // The self-built root again comes after the official root.
                    models.Add(selfNode);
                }

            }



            return models;
        }

        /// <summary>
        /// 获取取乱数开关
        /// </summary>
        /// <param name="failNumberIcon"></param>
        /// <returns></returns>
        internal static RandomFailNumberIconType GetRandomFailNumberIcon(int failNumberIcon)
        {
            // The starting value is replaced in every case that does not throw, so it only matters
            // to readers of the switch.
            var type = RandomFailNumberIconType.ShanJiaoXing;
            switch (failNumberIcon)
            {
                // Stored values 0 and 4 both map to ShanJiaoXing, 1 to YuanXing, 2 to FangXing and
                // 3 to Kongbai.
                case 0:
                    type = RandomFailNumberIconType.ShanJiaoXing;
                    break;
                case 1:
                    type = RandomFailNumberIconType.YuanXing;
                    break;
                case 2:
                    type = RandomFailNumberIconType.FangXing;
                    break;
                case 3:
                    type = RandomFailNumberIconType.Kongbai;
                    break;

                case 4:
                    type = RandomFailNumberIconType.ShanJiaoXing;
                    break;
                // Any other value, such as 5 or -1, throws ArgumentOutOfRangeException instead of
                // falling back to a default icon.
                default:
                    throw new ArgumentOutOfRangeException("randomFailNumberIcon");
            }
            return type;
        }

        /// <summary>
        /// 是否是不值项
        /// </summary>
        /// <param name="mbNodeType"></param>
        /// <returns></returns>
        private bool IsBuZhiXiang(MbNodeType mbNodeType)
        {
            // True for the three node types Bu, Zhi and Xiang only; every other MbNodeType gives
            // false.
            return mbNodeType == MbNodeType.Bu || mbNodeType == MbNodeType.Zhi || mbNodeType == MbNodeType.Xiang;
        }

        /// <summary>
        ///   更新表格字体
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="tableFont">表格中字体</param>
        /// <param name="userFont">用户填写字体</param>
        private void UpdateCellFont(AxCell cell, string tableFont, string userFont)
        {
            // Every position in the table gets at most one font. UserFill cells take userFont and
            // all other cells take tableFont. An empty or null font leaves those cells as they are.
            var singlePositions = CellUtils.GetCellPositions(cell);

            foreach (var position in singlePositions)
            {
                // The input type is read for each sheet, column and row position, so cells on
                // different sheets are judged separately.
                var inputType = CellUtils.GetInputType(cell, position.Sheet, position.Col, position.Row);
                if (inputType != InputType.UserFill)
                {
                    //表中字体
                    if (!string.IsNullOrEmpty(tableFont))
                    {
                        CellUtils.SetFontFamily(cell, position.Sheet, position.Col, position.Row, tableFont);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(userFont))
                    {
                        CellUtils.SetFontFamily(cell, position.Sheet, position.Col, position.Row, userFont);
                    }
                }
            }
        }

        private void UnitProjectForm_Shown(object sender, EventArgs e)
        {

            var openConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The signatureFormVisible key must exist in the exe config, because its Value is read
            // directly from the indexer result.
            var setting = openConfig.AppSettings.Settings["signatureFormVisible"].Value;
            // The TryParse result is ignored, so text that does not parse leaves
            // _signatureFormVisible false.
            bool.TryParse(setting, out _signatureFormVisible);

            // The unique-signature flag from the project's signature auth check alone sets the
            // visibility of the info and package signature menu items and their separators.
            isSigned = _commandSender.SendAndGetResult(new GetSignatureAuthCommand() { ProjectId = _projectId },
                m => m.ReturnIsSigned);//唯一签名

            //信息模式
            InfoSignatureSettingMenuItem.Visible = InfoSubmitSignatureMenuItem.Visible = toolStripSeparator12.Visible = PackageSignatureSettingMenuItem.Visible = PackageSubmitSignatureMenuItem.Visible = toolStripSeparator10.Visible = isSigned;//唯一签名

            //自定义菜单 权限控制拥有权限方可显示
            UploadSpaceLiMenuItem.Visible = ClientLoginType.IsManager;
            // Each permission flag gates both the info-mode and the package-mode copy of its menu
            // item, so the two menus stay in step.
            PackageUploadSpaceLiMenuItem.Visible = ClientLoginType.IsManager;
            OutputXmlMenuItem.Visible = ClientLoginType.AllowStructed;
            PackageOutputXmlMenuItem.Visible = ClientLoginType.AllowStructed;
            OutputExcelMenuItem.Visible = ClientLoginType.IsOutputExcel;
            PackageOutputExcelMenuItem.Visible = ClientLoginType.IsOutputExcel;
            // The initial unit project opens only after the menus are set up, and only when one
            // was supplied.
            if (_initUnitProject != null)
            {
                OpenUnitProject(_initUnitProject, _initUnitProjectLinkContents);
            }
        }

        /// <summary>
        /// 设置简
        /// </summary>
        /// <param name="node"></param>
        private void SetJianPcz(TreeNode node)
        {
            // Folder nodes have no table to inspect, so JianPcz keeps its earlier value in that
            // case.
            if (node.Tag is FolderModel)
            {
                return;
            }

            // The cast is direct, so a Tag of any other non-null type throws here; a null Tag
            // passes the cast and returns below.
            var infoModel = (InfoModel)node.Tag;
            if (infoModel == null)
            {
                return;
            }

            // The shared value is cleared before the table is inspected, so a non-Jian table or
            // one with no checked box leaves it empty.
            GarroRa.Utils.JianUtils.JianPcz = "";
            // The table cell file is loaded into a separate cell object that is released at the
            // end of the method.
            var cell = CellUtils.GetCell(GetFileData(infoModel.Id, InfoCellFileType.Table, infoModel.TableCellFileId));
            GarroRa.Utils.JianUtils.JianPcz = "";
            if (BraroRia.Jians.JianUnity.JianUtils.IsJian(cell) || JianTFUtils.IsJian(cell))
            {
                //记录staffs所在工作表的内容
                var cols = cell.GetCols(0);
                var rows = cell.GetRows(0);
                var jianPcz = string.Empty;
                for (var col = 0; col < cols; col++)
                {
                    for (var row = 0; row < rows; row++)
                    {
                        var position = new CellPosition { Col = col, Row = row, Sheet = 0 };
                        var cellType = CellUtils.GetCellType(cell, position);
                        if (cellType == CellType.Check)
                        {
                            // The first checked box found wins, and the text is taken from the
                            // cell directly below it; a check at column 2, row 5 gives the text of
                            // column 2, row 6.
                            if (CellUtils.GetCheckStatusInEditing(cell, position))
                            {
                                jianPcz = GarroRa.Utils.JianUtils.JianPcz = CellUtils.GetCellString(cell, new CellPosition()
                                {
                                    Sheet = position.Sheet,
                                    Col = position.Col,
                                    Row = position.Row + 1
                                });

                                // This leaves only the row loop; the column loop also stops below
                                // only if the text was non-empty, so a checked box with an empty
                                // cell below lets scanning go on to the next column.
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(jianPcz))
                    {
                        break;
                    }
                }
            }
            // The loaded cell is released for each table node that reaches this point, whether it
            // is a Jian table or not.
            CellUtils.Release(cell);
        }

        /// <summary>
        /// 单项工程信息窗体激活事件
        /// 处理设置树获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoTreeView_Enter(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// 工作区域编制树点击事件
        /// 打开单元格的详情（表格、编制、评语）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="args"></param>
        private void InfoTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            // A null node, such as no selection, opens nothing.
            if (node == null)
            {
                return;
            }

            // Keeps the tree's current node in step with the changed node before the table is
            // opened.
            if (InfoTreeView.CurrentNode != node)
            {
                InfoTreeView.SetCurrentNode(node, false);
            }

            // Opening runs inside a progress task that reports -1 before the content opens and 100
            // after.
            ProgressTaskForm.Start("打开表格", false, (p, c, f) =>
            {
                p(-1);
                OpenNodeContent(node);
                // The focus check goes through the form's Invoke helper, so the tree gets focus
                // back after opening if it had lost it.
                NY.Common.Extensions.FormExtensions.Invoke(this, new XAction(() =>
                {
                    if (!InfoTreeView.Focused)
                    {
                        InfoTreeView.Focus();
                    }
                }));
                p(100);

                // SetJianPcz runs after the node's content is opened, so the shared value matches
                // the node just opened; it loads the table file again.
                SetJianPcz(node);
            }, null, null, null, _log);

        }

        /// <summary>
        /// 表格包节点改变
        /// 打开单元格的详情（表格、编制、评语）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="args"></param>
        private void PackageTreeView_TreeNodeChanged(TreeNode node, EventArgs args)
        {
            if (node == null)
            {
                return;
            }

            if (PackageTreeView.CurrentNode != node)
            {
                PackageTreeView.SetCurrentNode(node, false);
            }

            // A node with no Tag only becomes current; nothing is opened for it.
            if (node.Tag == null)
            {
                return;
            }

            ProgressTaskForm.Start("打开表格", false, (p, c, f) =>
            {
                p(-1);
                // Package nodes open as a package and info nodes open their content; any other Tag
                // type throws inside the task, and the task is given _log.
                if (node.Tag is InfoPackageModel)
                {
                    OpenPackageNode(node);
                }
                else
                {
                    if (node.Tag is InfoModel)
                    {
                        OpenNodeContent(node);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("node.Tag");
                    }
                }
                NY.Common.Extensions.FormExtensions.Invoke(this, new XAction(() =>
                {
                    if (!PackageTreeView.Focused)
                    {
                        PackageTreeView.Focus();
                    }
                }));
                p(100);
            }, null, null, null, _log);

        }

        /// <summary>
        /// 表格包树激活事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PackageTreeView_Enter(object sender, EventArgs e)
        {
            // Entering the tree reopens the current node, so focus coming back from another
            // control can refresh the center view.
            var node = PackageTreeView.CurrentNode;
            if (node == null || node.Tag == null)
            {
                return;
            }

            //点击的还是上次打开的文件
            if (node == _centerFormOpenNode)
            {
                _byDate = GetBaoYanDate(node.Tag as InfoModel);
                return;
            }

            // Otherwise the same opening path as a node change runs, including the exception for
            // an unknown Tag type.
            ProgressTaskForm.Start("打开表格", false, (p, c, f) =>
            {
                p(-1);
                if (node.Tag is InfoPackageModel)
                {
                    OpenPackageNode(node);
                }
                else
                {
                    if (node.Tag is InfoModel)
                    {
                        OpenNodeContent(node);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("node.Tag");
                    }
                }
                NY.Common.Extensions.FormExtensions.Invoke(this, new XAction(() =>
                {
                    if (!PackageTreeView.Focused)
                    {
                        PackageTreeView.Focus();
                    }
                }));
                p(100);
            }, null, null, null, _log);
        }

        /// <summary>
        /// 在当前信息模板下建表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoMenuCreateTable_Click(object sender, EventArgs e)
        {
            var node = InfoTreeView.CurrentNode;
            // When a folder is current, its Id is passed as the target for the new table;
            // otherwise the add-table dialog opens with its default arguments.
            if (node != null && node.Tag is FolderModel)
            {
                var folderModel = (FolderModel)node.Tag;
                ShowAddTable(null, false, folderModel.Id);
            }
            else
            {
                ShowAddTable();
            }
        }

        /// <summary>
        /// 工程信息树上菜单--复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoMenuCopy_Click(object sender, EventArgs e)
        {
            var node = InfoTreeView.CurrentNode;
            // Only info (table) nodes can be copied; folders and an empty selection are ignored.
            if (node == null || !(node.Tag is InfoModel))
            {
                return;
            }

            CopyNode(node);
        }
        #endregion
        #endregion
        #endregion
    }
}
