/*
 * Creates new info tables for the open unit project and keeps the form's shared _infos list in
 * step with the server. AddTableWithFillInfo picks the next sort and serial numbers among sibling
 * infos, fills a template cell from the user settings, serializes it and passes it to AddTable.
 * AddTable uploads that cell, can also derive BaoYan and YuanShi copies from a source info (read
 * through GetFileData and gated by the isCopyBy and isCopyYs fields), registers the info with
 * AddInfoCommand and appends the result to _infos under a lock. Cell bytes come from three stores
 * in turn: changed-cell data, the local file cache, then a download that is cached again unless
 * the login is read-only.
 */
using System;
using System.Net;
using System.Windows.Forms;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Extensions;
using NY.Common.Securitys;
using NY.Common.Utils;
using BraroRia.BaoYan;
using BraroRia.Commands.Common;
using BraroRia.Formulas;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.InfoCells;
using GarroRa.Commands.MbCells;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;

namespace GarroRa.Forms
{
    public partial class UnitProjectForm : Form,
         ICommandHandler<CloseUnitProjectCommand>, ICommandHandler<ShowAddTableCommand>
        , ICommandHandler<ShowAddPackageCommand>, ICommandHandler<ShowUnitProjectSelectCommand>, ICommandHandler<ReloadDataCommand>
        , ICommandHandler<ShowBuildBaoYanCommand>, ICommandHandler<ShowBuildYuanShiCommand>, ICommandHandler<ShowBuildCollectionCommand>
        , ICommandHandler<ShowUnitProjectInfoEditCommand>, ICommandHandler<TurnViewModeCommand>
        , ICommandHandler<GetInfoMbNodeIdsCommand>, ICommandHandler<GetInfoTablePackageIdsCommand>, ICommandHandler<OpenUnitProjectCommand>
        , ICommandHandler<PrintCommand>, ICommandHandler<ImportCommand>, ICommandHandler<ImportWbsCommand>
        , ICommandHandler<GetMbUsedCountCommand>, ICommandHandler<GetTablePackageUsedCountCommand>, ICommandHandler<ShowProjectSettingFormCommand>, ICommandHandler<GarroRa.Commands.UnitProjects.RefreshDataCommand>
        , ICommandHandler<ExportCommand>, ICommandHandler<GetPrintNodesCommand>, ICommandHandler<GetImportNodesCommand>
        , ICommandHandler<GetImportTemplateNodesCommand>, ICommandHandler<GetImportWbsMbNodesCommand>, ICommandHandler<GetImportWbsPackageNodesCommand>
        , ICommandHandler<RefreshAllTableCommand>, ICommandHandler<ShowCurrentNodePropertyEditCommand>, ICommandHandler<FastAddTableCommand>
        , ICommandHandler<FastAddPackageCommand>, ICommandHandler<ExportSummaryCommand>, ICommandHandler<GetInfoModelCommand>, ICommandHandler<GetQrCodeContentCommand>
        , ICommandHandler<ChangeAuthorityCommand>, ICommandHandler<ShowInfoSelectorCommand>, ICommandHandler<GetCurrentViewModeCommand>, ICommandHandler<GetInfoCellDataCommand>, ICommandHandler<QueryInfoPackageCommand>
        , IEventHandler<ChangeMbNodeEvent>, IEventHandler<ChangePackageNodeEvent>, IEventHandler<OpenUnitProjectEvent>, IEventHandler<CloseUnitProjectEvent>
        , IEventHandler<UpdateCellEvent>, IEventHandler<RefreshDataEvent>
    {
        // Tries the sources in a fixed order and returns at the first hit. Changed-cell data is
        // returned as stored, with no DecryptCell call. Cached file data is decrypted before it is
        // returned. Only when both lookups return null is the file URL fetched and downloaded.
        private byte[] GetFileData(long infoId, InfoCellFileType cellFileType, long fileId)
        {
            var cellData = _commandSender.SendAndGetResult(new GarroRa.Commands.InfoChangedCells.GetFileDataCommand
            {
                UnitProjectId = _unitProject.Id,
                InfoId = infoId,
                CellFileType = cellFileType
            }, m => m.ReturnFileData);
            if (cellData != null)
            {
                return cellData;
            }
            cellData = _commandSender.SendAndGetResult(new GarroRa.Commands.InfoCells.GetFileDataCommand
            {
                FileId = fileId
            }, m => m.ReturnFileData);
            if (cellData != null)
            {
                return SecurityHelper.DecryptCell(cellData);
            }
            var fileUrl = _commandSender.SendAndGetResult(new GetFileUrlCommand
            {
                FileId = fileId
            }, m => m.ReturnFileUrl);
            using (var w = new WebClient())
            {
                cellData = w.DownloadData(fileUrl);
            }
            if (cellData == null)
            {
                return null;
            }
            // A read-only login never writes the cache, so each later call for the same fileId
            // downloads the file again.
            if (!ClientLoginType.ReadOnly)
            {
                _commandSender.Send(new SaveFileDataCommand
                {
                    FileId = fileId,
                    FileData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.FZBG)
                });
            }
            // The cache holds the FZBG-encrypted form, while the caller gets the decrypted bytes,
            // just as on the cached-store path.
            return SecurityHelper.DecryptCell(cellData);
        }

        // When AutoAddQrCodeToPdf is on, the content is the project, unit project and info ids
        // joined by pipes, for example project 5, unit 12, info 300 gives "5|12|300". Otherwise it
        // returns null.
        private string GetQrCode(long infoId, InfoCellFileType cellFileType)
        {
            var userSetting = _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
            return userSetting.AutoAddQrCodeToPdf ? $"{_projectId}|{_unitProject.Id}|{infoId}" : null;
        }

        // The local template store is read first. On a miss, the template is fetched through the
        // Mb API command and saved under the same templateId, so later calls are served locally.
        private string GetMbXmlTemplate(long templateId)
        {
            var xmlTemplate = _commandSender.SendAndGetResult(new GetXmlTemplateCommand { TemplateId = templateId }, m => m.ReturnTemplate);
            if (xmlTemplate == null)
            {
                xmlTemplate = _commandSender.SendAndGetResult(new GarroRa.Commands.Apis.Mb.GetXmlTemplateCommand { TemplateId = templateId }, m => m.ReturnTemplate);
                _commandSender.Send(new SaveXmlTemplateCommand
                {
                    TemplateId = templateId,
                    Template = xmlTemplate
                });
            }
            return xmlTemplate;
        }

        // Returns 0 for an info id that is not in _infos, so callers can't tell a missing info
        // from one whose serial number is 0.
        private int GetInfoSerialNumber(long infoId)
        {
            var infoModel = _infos.XFind(m => m.Id == infoId);
            if (infoModel == null)
            {
                return 0;
            }
            return infoModel.SerialNumber;
        }

        // sortNo and serialNumber come from the caller. When sourceInfo is given, its BaoYan and
        // YuanShi cells are copied and renumbered with serialNumber, each only if its file id
        // exists and its copy flag is set.
        private InfoModel AddTable(UniteMbNodeModel mb, long? folderId, string title, byte[] cellData, int sortNo,
            int serialNumber, InfoModel sourceInfo = null)
        {
            // The main table cell is uploaded unchanged on every call, whether or not a source
            // info is given.
            var path = UploadData(cellData);
            // These paths stay empty when there is no source info or no source file. A false copy
            // flag turns them into null in AddInfoCommand below.
            var pathBy = "";
            var pathYs = "";
            if (sourceInfo != null)
            {
                //获取源实测实量表格数据
                var sourceInfoMbNode = _commandSender.SendAndGetResult(new GetMbNodeInfoCommand
                {
                    MbNodeId = sourceInfo.MbNodeId,
                    OfficialMb = sourceInfo.OfficialMb
                }, m => m.ReturnInfo);

                //获取新的报验单
                if (sourceInfo.BaoYanCellFileId != null && isCopyBy)
                {
                    // This branch only runs when the file id is non-null.
                    var cellBy = CellUtils.GetCell(GetFileData(sourceInfo.Id, InfoCellFileType.BaoYan, sourceInfo.BaoYanCellFileId.Value));
                    // The copied report carries the new serial number before its settings are read
                    // back.
                    _commandSender.Send(new FillSerialNumberCommand { Cell = cellBy, SerialNumber = serialNumber });

                    //查找报验单自定义数据
                    var tabelNameModel = BydTableNameDataSettings.GetBaoYanSettingFromCell(cellBy);
                    // Both settings are read from the copied cell. Defaults are created only if
                    // either one is missing, and they fill only the slot that is still null.
                    var workNameModel = BydWorkNameDataSettings.GetBaoYanSettingFromCell(cellBy);

                    //补全报验单自定义数据
                    if (tabelNameModel == null || workNameModel == null)
                    {
                        var appCellResult = _commandSender.SendAndGetResult(new CreateBydDefaultDataSettingsViaDataCommand()
                        {
                            ParamModel = new CreateBydDefaultDataSettingsViaDataCommand
                                .DefaultDataFromParm()
                            {
                                Cell = cellBy,
                                PartNameFromInfo = title,
                                FbfxNameFromInfo = sourceInfoMbNode?.TableName
                            }
                        }, m => m.ReturnResult);


                        if (workNameModel == null && appCellResult.BydWorkNameDataSettings != null)
                        {
                            workNameModel = appCellResult.BydWorkNameDataSettings;
                        }
                        if (tabelNameModel == null && appCellResult.BydTableNameDataSettings != null)
                        {
                            tabelNameModel = appCellResult.BydTableNameDataSettings;
                        }
                    }

                    // PartNameDefault is set to the new title, so the copied report names the new
                    // part and not the source part.
                    if (workNameModel != null)
                    {
                        //修改默认分部工程名称
                        workNameModel.PartNameDefault = title;
                    }

                    _commandSender.Send(new FillBydInfoCommand
                    {
                        Cell = cellBy,
                        BydWorkNameDataSettingsModel = workNameModel,
                        BydTableNameDataSettingsModel = tabelNameModel,
                        FillTableTitle = true,
                        TableTitle = sourceInfoMbNode?.Title
                    });

                    // The cell is serialized and released before the upload, so the native cell is
                    // freed even though the upload works only on the byte array.
                    var cellDataBy = CellUtils.GetContent(cellBy);
                    CellUtils.Release(cellBy);
                    pathBy = UploadData(cellDataBy);
                }

                //获取新的源资料档案
                if (sourceInfo.YuanShiCellFileId != null && isCopyYs)
                {
                    var cellYs = CellUtils.GetCell(GetFileData(sourceInfo.Id, InfoCellFileType.YuanShi, sourceInfo.YuanShiCellFileId.Value));

                    // Scans every variable for the one named in strTj and keeps its position. If
                    // no variable matches, positionTjph stays a default CellPosition and the
                    // writes below use its Col and Row.
                    var allVars = CellUtils.GetAllVars(cellYs);
                    CellPosition positionTjph = new CellPosition();
                    string strTj = "检验批编号[]";
                    foreach (var varinfo in allVars)
                    {
                        if (varinfo.Name == strTj)
                        {
                            positionTjph = CellUtils.GetCellPositionByCellVar(cellYs, strTj);
                        }
                    }

                    // The same Col and Row are written on every sheet, whichever sheet the
                    // variable was found on.
                    for (var i = 0; i < CellUtils.GetSheetCount(cellYs); i++)
                    {
                        var position = new CellPosition
                        {
                            Col = positionTjph.Col,
                            Row = positionTjph.Row,
                            Sheet = i
                        };
                        // The value is the table number followed by the serial padded to three
                        // digits, for example "A01" and 7 give "A01007". When sourceInfoMbNode is
                        // null, the null prefix concatenates as empty, giving "007".
                        CellUtils.SetCellString(cellYs, position, sourceInfoMbNode?.TableNumber + serialNumber.ToString("D3"));
                    }

                    var cellDataYs = CellUtils.GetContent(cellYs);
                    CellUtils.Release(cellYs);
                    pathYs = UploadData(cellDataYs);
                }
            }

            // The server creates the info and returns the new info id and file ids. These ids are
            // used both for the local model and as the cache key below.
            var outMoel = _commandSender.SendAndGetResult(new AddInfoCommand
            {
                OfficialMb = mb.OfficialMb,
                MbId = mb.Id,
                FolderId = folderId,
                SortNo = sortNo,
                SerialNumber = serialNumber,
                Title = title,
                TableCellFilePath = path,
                BaoYanCellFilePath = isCopyBy ? pathBy : null,
                YuanShiCellFilePath = isCopyYs ? pathYs : null,
                UnitProjectId = _unitProject.Id
            }, m => m.ReturnResult);

            // The local model mirrors what was sent. The BaoYan and YuanShi file ids are kept only
            // when the matching copy flag was set.
            var info = new InfoModel
            {
                FolderId = folderId,
                Id = outMoel.Id,
                Title = title,
                MbNodeId = mb.Id,
                OfficialMb = mb.OfficialMb,
                SortNo = sortNo,
                SerialNumber = serialNumber,
                TableCellFileId = outMoel.TableCellFileId,
                BaoYanCellFileId = isCopyBy ? outMoel.BaoYanCellFileId : null,
                YuanShiCellFileId = isCopyYs ? outMoel.YuanShiCellFileId : null,
            };

            // Other code may read or change _infos at the same time, so the append is made under
            // the lock.
            lock (_infos)
            {
                _infos.Add(info);
            }

            // Only the main table is cached under its new file id, so GetFileData later finds it
            // in the local store. The BaoYan and YuanShi copies are not cached here.
            if (!ClientLoginType.ReadOnly)
            {
                //保存编辑状态数据
                _commandSender.Send(new SaveFileDataCommand
                {
                    FileId = info.TableCellFileId,
                    FileData = SecurityHelper.EncryptCell(cellData, SecurityHelper.EncryptCellVersion.FZBG)
                });
            }

            return info;
        }

        // Invoke runs the activation on the UI thread, so this may be called from a worker thread.
        private void SetCurrentFormActive()
        {
            this.Invoke(() =>
            {
                ParentForm.ActiveControl = Parent;
            });
        }

        /// <summary>
        /// 添加实测实量表
        /// </summary>
        private InfoModel AddTableWithFillInfo(UniteMbNodeModel mb, long? folderId, string title, byte[] cellData
            , bool fillAllProjectInfo, RandomFillingRangeType? randomFillingRangeType = null, InfoModel info = null)
        {
            // Siblings are infos with the same mb node id, the same OfficialMb flag and the same
            // folder. A null folderId matches only infos whose FolderId is also null.
            var list = _infos.XFindAll(m => (m.MbNodeId == mb.Id && m.OfficialMb == mb.OfficialMb) && m.FolderId == folderId);
            int sortNo;
            int serialNumber;
            if (list?.Count > 0)
            {
                // Sort and serial numbers are maximized separately. For example, sort numbers 1,
                // 2, 5 and serial numbers 1, 3 give sortNo 6 and serialNumber 4. With no siblings,
                // both start at 1.
                sortNo = CollectionUtils.Max(list, m => m.SortNo) + 1;
                serialNumber = CollectionUtils.Max(list, m => m.SerialNumber) + 1;
            }
            else
            {
                sortNo = 1;
                serialNumber = 1;
            }

            //获取用户设置是否填写名称与编号
            var userSettings = _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);

            // The cell opened here is filled in place by the commands below and released only
            // after it is serialized again.
            var cell = CellUtils.GetCell(cellData);

            CellFillDefaultInfo(cell, fillAllProjectInfo);
            if (userSettings.AutoFillCurrentDataTime)
            {
                //填写日期
                _commandSender.Send(new FillDateTimeCommand
                {
                    Cell = cell,
                    DateTime = DateTime.Now
                });
            }

            // The name and number are passed as delegates. The Fbfx sub-name query is sent only if
            // the handler calls it.
            _commandSender.Send(new FillInfoForCreatePrimaryTableCommand()
            {
                Cell = cell,
                PartName = title,
                GetProjectInfoFbfxBuZiName = () => _commandSender.SendAndGetResult(new GetFbfxNameCommand { MbNodeId = mb.Id, OfficialMb = mb.OfficialMb }, m => m.ReturnName),
                GetProjectInfoFbfxName = () => mb.TableName,
                GetProjectInfoFbfxNumber = () => mb.TableNumber
            });

            // The serial number is written only when AutoFillTableNumber is set, but it still goes
            // to AddTable and the server either way.
            if (userSettings.AutoFillTableNumber)
            {
                //填写名称与编号
                _commandSender.Send(new FillSerialNumberCommand
                {
                    Cell = cell,
                    SerialNumber = serialNumber
                });
            }

            _commandSender.Send(new FillPartNameCommand
            {
                Cell = cell,
                PartName = title
            });

            // Random filling needs both the AutoFillRandom setting and a range type. When
            // randomFillingRangeType is null, no random data, pass-rate update or recalculation
            // happens.
            if (userSettings.AutoFillRandom && randomFillingRangeType != null)
            {
                //随机数据填写
                var appCellSettings = GetRandomFailNumberIcon(userSettings.FailNumberIcon);
                // Each delegate draws a new value from its configured start and end percentages
                // every time it is called. The end value is passed plus one. RandomPassPercentEnd
                // > 0 goes in as a separate flag.
                _commandSender.Send(new FillRandomCommand(cell, randomFillingRangeType.Value,
                    () => RandomUtils.CreateRandom().Next(userSettings.RandomPassPercentStart, userSettings.RandomPassPercentEnd + 1), userSettings.RandomDecimalDigits, userSettings.RandomLess2DecimalDigits, userSettings.PassRateDecimalDigits,
                    userSettings.JianCheckRecordFormat, userSettings.RandomPassPercentEnd > 0, userSettings.JianTFCheckRecordFormat,
                    () => RandomUtils.CreateRandom().Next(userSettings.TFPrimaryProjectRandomQualifiedPercentStart,
                        userSettings.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                    () => RandomUtils.CreateRandom().Next(userSettings.TFCommonProjectRandomQualifiedPercentStart,
                        userSettings.TFCommonProjectRandomQualifiedPercentEnd + 1), appCellSettings,
                    userSettings.NoPassMultiple,
                    userSettings.JianCheckRecordAllCapacityFormat));

                //更新合格率
                _commandSender.Send(new UpdatePZHGLCommand(cell, userSettings.PassRateDecimalDigits));
                //强行计算自动计算的合格率
                cell.CalculateAll();
            }
            //TableFont或UserFont不为空时，创建实测实量表时将该字体应用到该表中
            if (!string.IsNullOrEmpty(userSettings.TableFont) || !string.IsNullOrEmpty(userSettings.UserFont))
            {
                // Runs when either font setting is non-empty. Both values are passed, so one of
                // them may be empty.
                UpdateCellFont(cell, userSettings.TableFont, userSettings.UserFont);
            }

            // The filled cell replaces the caller's cellData. From here on, AddTable uploads and
            // caches the filled cell and not the original template.
            cellData = CellUtils.GetContent(cell);
            CellUtils.Release(cell);

            // The optional info is passed on as the source info, so its BaoYan and YuanShi cells
            // are copied with this new serial number.
            return AddTable(mb, folderId, title, cellData, sortNo, serialNumber, info);
        }
    }
}
