/*
 * Builds one collection command for a single node of type Xiang and sends it through the command
 * bus. Settings are read once before the command is built, while the names, number and item list
 * are passed as delegates that run only when the command invokes them. The item list is built from
 * the node's child nodes: each child's infos come from the shared `_folders` and `_infos` lists,
 * then each info is wrapped with a loader for its table file data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AxCELL50LibU;
using Newtonsoft.Json;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using BraroRia;
using BraroRia.Commands.Collects;
using GarroRa.Models;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.AppSettings;
using GarroRa.Events.Mbs;
using GarroRa.Utils;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Mains;
using GarroRa.Events.Packages;
using BraroRia.Commands;
using GarroRa.Events.Infos;
using GarroRa.Events.UnitProjects;
using Path = System.IO.Path;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form, ICommandHandler<CloseUnitProjectCommand>, ICommandHandler<ShowAddTableCommand>, ICommandHandler<ShowAddPackageCommand>, ICommandHandler<ShowUnitProjectSelectCommand>, ICommandHandler<ReloadDataCommand>, ICommandHandler<ShowBuildBaoYanCommand>, ICommandHandler<ShowBuildYuanShiCommand>, ICommandHandler<ShowBuildCollectionCommand>, ICommandHandler<ShowUnitProjectInfoEditCommand>, ICommandHandler<TurnViewModeCommand>, ICommandHandler<GetInfoMbNodeIdsCommand>, ICommandHandler<GetInfoTablePackageIdsCommand>, ICommandHandler<OpenUnitProjectCommand>, ICommandHandler<PrintCommand>, ICommandHandler<ImportCommand>, ICommandHandler<ImportWbsCommand>, ICommandHandler<GetMbUsedCountCommand>, ICommandHandler<GetTablePackageUsedCountCommand>, ICommandHandler<ShowProjectSettingFormCommand>, ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>, ICommandHandler<ExportCommand>, ICommandHandler<GetPrintNodesCommand>, ICommandHandler<GetImportNodesCommand>, ICommandHandler<GetImportTemplateNodesCommand>, ICommandHandler<GetImportWbsMbNodesCommand>, ICommandHandler<GetImportWbsPackageNodesCommand>, ICommandHandler<RefreshAllTableCommand>, ICommandHandler<ShowCurrentNodePropertyEditCommand>, ICommandHandler<FastAddTableCommand>, ICommandHandler<FastAddPackageCommand>, ICommandHandler<ExportSummaryCommand>, ICommandHandler<GetInfoModelCommand>, ICommandHandler<GetQrCodeContentCommand>, ICommandHandler<ChangeAuthorityCommand>, ICommandHandler<ShowInfoSelectorCommand>, ICommandHandler<GetCurrentViewModeCommand>, ICommandHandler<GetInfoCellDataCommand>, ICommandHandler<QueryInfoPackageCommand>, IEventHandler<ChangeMbNodeEvent>, IEventHandler<ChangePackageNodeEvent>, IEventHandler<OpenUnitProjectEvent>, IEventHandler<CloseUnitProjectEvent>, IEventHandler<UpdateCellEvent>, IEventHandler<RefreshDataEvent>
    {
        private void CollectionXiang(AxCell cell, UniteMbNodeModel xiang)
        {
            // Any other node type throws before settings are read or anything is sent.
            if (xiang.NodeType != MbNodeType.Xiang)
            {
                throw new InvalidProgramException();
            }

            // Settings are fetched eagerly here, and only the two decimal values are copied into
            // the command.
            var ret = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(new GetSettingsCommand(), x => x.ReturnSetting);

            // The delegates capture `xiang` and the form's fields, so they read `_folders` and
            // `_infos` as they are at call time, not as they were when the command was built.
            var command = new XiangCollectCommand()
            {
                Cell = cell,
                GetFbfxNameFunc = () => xiang.TableName,
                GetFbfxNumberFunc = () => xiang.TableNumber,
                GetFbfxBuZiNameFunc = () => _commandSender.SendAndGetResult<string, GetFbfxNameCommand>(new GetFbfxNameCommand() { MbNodeId = xiang.Id, OfficialMb = xiang.OfficialMb }, x => x.ReturnName),
                GetJianListFunc = () =>
                {
                    var jians = new List<XiangCollectCommand.JianItemModel>();
                    // A null child list becomes empty, so a node with no children yields an empty
                    // item list rather than an exception.
                    var childMbs = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand() { MbNodeId = xiang.Id, OfficialMb = xiang.OfficialMb }, x => x.ReturnChildNodes) ?? new List<UniteMbNodeModel>();
                    foreach (var jianMbNode in childMbs)
                    {
                        var jianInfos = new List<InfoModel>();
                        // A null result from the folder search becomes an empty list, so children
                        // without folders skip straight to the infos that have no folder.
                        var folders = _folders.XFindAll(m => m.MbNodeId == jianMbNode.Id)?.OrderByAsc(m => m.SortNo) ?? new List<FolderModel>();
                        foreach (var jianFolder in folders)
                        {
                            // If _infos is null, this and the loose-info query below yield an
                            // empty list.
                            var infos = _infos?.XFindAll(m => m.MbNodeId == jianMbNode.Id && m.FolderId == jianFolder.Id).OrderByAsc(m => m.SortNo) ?? new List<InfoModel>();
                            // Infos are appended folder by folder: the folders are in ascending
                            // SortNo order, and each folder's infos are also ascending by SortNo.
                            foreach (var info in infos)
                            {
                                jianInfos.Add(info);
                            }
                        }

                        // Infos with no folder come last. For example, folder A holds info 1,
                        // folder B holds info 2, and info 3 has no folder. The order is then 1, 2,
                        // 3, whatever SortNo info 3 has.
                        var infos2 = _infos?.XFindAll(m => m.MbNodeId == jianMbNode.Id && (!m.FolderId.HasValue)).OrderByAsc(m => m.SortNo) ?? new List<InfoModel>();
                        foreach (var info in infos2)
                        {
                            jianInfos.Add(info);
                        }

                        foreach (var jianInfo in jianInfos)
                        {
                            // Each item is built from the current `jianInfo` and `jianMbNode`,
                            // because foreach variables are captured fresh on each pass. Table
                            // file data is loaded only when the command calls the first delegate,
                            // using that info's Id and TableCellFileId.
                            jians.Add(new JianItemModel(
                                jianInfo,
                                () => GetFileData(jianInfo.Id, InfoCellFileType.Table, jianInfo.TableCellFileId),
                                () => jianMbNode.TableName,
                                () => jianMbNode.TableNumber));
                        }
                    }

                    // The list is rebuilt on every call of the delegate, so each call queries the
                    // child nodes and file loaders again.
                    return jians;
                },
                PassRateDecimalDigits = ret.PassRateDecimalDigits,
                DecimalPoint = ret.DecimalPoint
            };
            _commandSender.Send(command);
        }
    }
}
