/*
 * Creates new table records (infos) under the selected template node of a unit project, along with
 * folders, packages and package items, keeping the form's local lists (_infos, _folders,
 * _infoPackages) in step with the commands sent through _commandSender. ShowAddTable collects part
 * names from a dialog. A progress task then fills one shared cell per part through
 * AddTableForFill2, which writes each filled table to a temp file. A background thread then hands
 * each template to AddTableForUpload2, which reads and deletes those files, uploads them,
 * registers the info and updates the tree. Filling must finish before uploading starts, and
 * TrialLimitReached can stop the whole flow before the dialog appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using BraroRia.Commands.Common;
using BraroRia.Formulas;
using NYAppCommon.Forms;
using NYAppCommon.Forms.Common;
using NY.Cell;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Securitys;
using NY.Common.Utils;
using NY.Common.WinForm.Dialogs;
using NY.Common.WinForm.Forms;
using NY.Common.WinForm.UserControls;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Apis;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.TablePackages;
using GarroRa.Commands.InfoCells;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.Mains;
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
        ICommandHandler<GarroRa.Commands.UnitProjects.ShowProjectSettingFormCommand>,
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
        // Uploads the temp files of one filled template, registers the info through AddInfoCommand
        // and appends the resulting InfoModel to _infos. It runs on the adding background thread
        // once per template. ReadAddingDataFromFile deletes each file, so a template can be
        // uploaded only once; a second call fails on the missing primary file.
        private InfoModel AddTableForUpload2(AddingModel.AddingTemplateModel model)
        {
            // The primary bytes are kept in cellData because they are needed again after the
            // upload, for SaveFileDataCommand.
            var cellData = ReadAddingDataFromFile(model.PrimaryFilePath);

            string tableCellFilePath = UploadData(cellData);
            // These stay empty when the template has no ByFilePath or YsFilePath file, and the
            // command below then receives null instead of an empty path.
            string baoYanCellFilePath = "";
            string yuanShiCellFilePath = "";
            if (!string.IsNullOrEmpty(model.ByFilePath))
            {
                byte[] baoYanCellData = ReadAddingDataFromFile(model.ByFilePath);
                baoYanCellFilePath = UploadData(baoYanCellData);
            }
            if (!string.IsNullOrEmpty(model.YsFilePath))
            {
                byte[] yuanShiCellData = ReadAddingDataFromFile(model.YsFilePath);
                yuanShiCellFilePath = UploadData(yuanShiCellData);
            }

            // The returned ReturnResult supplies the new info id and the uploaded file ids that
            // the local model is built from.
            var result = _commandSender.SendAndGetResult<AddInfoCommand.ResultModel, AddInfoCommand>(new AddInfoCommand
            {
                OfficialMb = model.Mb.OfficialMb,
                MbId = model.Mb.Id,
                FolderId = model.FolderId,
                SortNo = model.SortNo,
                SerialNumber = model.SerialNumber,
                Title = model.PartName,
                TableCellFilePath = tableCellFilePath,
                BaoYanCellFilePath = string.IsNullOrEmpty(model.ByFilePath) ? null : baoYanCellFilePath,
                YuanShiCellFilePath = string.IsNullOrEmpty(model.YsFilePath) ? null : yuanShiCellFilePath,
                UnitProjectId = _unitProject.Id
            }
            , m => m.ReturnResult);

            // The optional file ids are forced to null when no file was given, whatever the result
            // holds. copyByCallback and copyYsCallback in ShowAddTable therefore find a file id
            // only when one was really uploaded.
            var info = new InfoModel
            {
                FolderId = model.FolderId,
                Id = result.Id,
                Title = model.PartName,
                MbNodeId = model.Mb.Id,
                OfficialMb = model.Mb.OfficialMb,
                SortNo = model.SortNo,
                SerialNumber = model.SerialNumber,
                TableCellFileId = result.TableCellFileId,
                BaoYanCellFileId = string.IsNullOrEmpty(model.ByFilePath) ? (long?)null : result.BaoYanCellFileId,
                YuanShiCellFileId = string.IsNullOrEmpty(model.YsFilePath) ? (long?)null : result.YuanShiCellFileId
            };

            // Once added here, the new info counts toward TrialLimitReached and toward the sortNo
            // and serialNumber maximums computed by the next ShowAddTable call.
            _infos.Add(info);

            // Under a read-only login this save is skipped and only the upload and registration
            // above happen. Otherwise the primary cell, encrypted with the named version, is
            // stored under the table file id just returned.
            if (!ClientLoginType.ReadOnly)
            {
                _commandSender.Send(new SaveFileDataCommand
                {
                    FileId = info.TableCellFileId,
                    FileData = cellData.EncryptCell(SecurityHelper.EncryptCellVersion.TelBetween3And5_1_0)
                });
            }

            return info;
        }

        /// <summary>
        /// 读取新建表格时暂存的表格文件，读后删除
        /// </summary>
        private byte[] ReadAddingDataFromFile(string filePath)
        {
            // The file is removed right after reading, so a second read of the same path throws.
            // File.ReadAllBytes also throws if the path was never written.
            var data = System.IO.File.ReadAllBytes(filePath);
            System.IO.File.Delete(filePath);
            return data;
        }

        /// <summary>
        /// 新建表格的准备：填写主表（及复制来的报验单、原始记录），内容暂存到文件，由 AddTableForUpload2 上传。
        /// 三个取表回调可能共用一个单元格，所以每张表取出后先写入文件再取下一张。
        /// </summary>
        private AddingModel.AddingTemplateModel AddTableForFill2(UniteMbNodeModel mb, long? folderId, string part, int sortNo, int serialNumber,
            XFunc<AxCELL50LibU.AxCell> tableCellFunc, XFunc<AxCELL50LibU.AxCell> byCellFunc, XFunc<AxCELL50LibU.AxCell> ysCellFunc,
            bool autoFill, RandomFillingRangeType? randomRangeType)
        {
            // Settings are fetched once per template, so every fill step for this part sees the
            // same values.
            var userSettings = _commandSender.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting);
            var model = new AddingModel.AddingTemplateModel
            {
                Mb = mb,
                FolderId = folderId,
                PartName = part,
                SortNo = sortNo,
                SerialNumber = serialNumber
            };

            // In ShowAddTable this callback reloads the shared cell with the template content, so
            // each part starts from the clean template and not from the previous part's filled
            // cell.
            var cell = tableCellFunc();
            // autoFill carries ShowAddTable's fillAllProjectInfo flag.
            CellFillDefaultInfo(cell, autoFill);
            if (userSettings.AutoFillCurrentDataTime)
            {
                _commandSender.Send(new FillDateTimeCommand { Cell = cell, DateTime = DateTime.Now });
            }
            // The project-info values are passed as lambdas, so GetFbfxNameCommand is sent only if
            // the fill command actually asks for the sub-item name.
            _commandSender.Send(new FillInfoForCreatePrimaryTableCommand()
            {
                Cell = cell,
                PartName = part,
                GetProjectInfoFbfxBuZiName = () => _commandSender.SendAndGetResult(new GetFbfxNameCommand { MbNodeId = mb.Id, OfficialMb = mb.OfficialMb }, m => m.ReturnName),
                GetProjectInfoFbfxName = () => mb.TableName,
                GetProjectInfoFbfxNumber = () => mb.TableNumber
            });
            if (userSettings.AutoFillTableNumber)
            {
                _commandSender.Send(new FillSerialNumberCommand { Cell = cell, SerialNumber = serialNumber });
            }
            _commandSender.Send(new FillPartNameCommand { Cell = cell, PartName = part });
            // Random filling needs both the setting and a range type. Each percent lambda adds 1
            // to the end because Next's upper bound is exclusive: with start 85 and end 95 it
            // returns 85 through 95. The boolean argument is true only when the end percent is
            // above 0.
            if (userSettings.AutoFillRandom && randomRangeType != null)
            {
                _commandSender.Send(new FillRandomCommand(cell, randomRangeType.Value,
                    () => RandomUtils.CreateRandom().Next(userSettings.RandomPassPercentStart, userSettings.RandomPassPercentEnd + 1), userSettings.RandomDecimalDigits, userSettings.RandomLess2DecimalDigits, userSettings.PassRateDecimalDigits,
                    userSettings.JianCheckRecordFormat, userSettings.RandomPassPercentEnd > 0, userSettings.JianTFCheckRecordFormat,
                    () => RandomUtils.CreateRandom().Next(userSettings.TFPrimaryProjectRandomQualifiedPercentStart, userSettings.TFPrimaryProjectRandomQualifiedPercentEnd + 1),
                    () => RandomUtils.CreateRandom().Next(userSettings.TFCommonProjectRandomQualifiedPercentStart, userSettings.TFCommonProjectRandomQualifiedPercentEnd + 1),
                    GetRandomFailNumberIcon(userSettings.FailNumberIcon), userSettings.NoPassMultiple, userSettings.JianCheckRecordAllCapacityFormat));
                // After random values are written, the pass-rate update and CalculateAll recompute
                // dependent cells so the content captured below matches the new values.
                _commandSender.Send(new UpdatePZHGLCommand(cell, userSettings.PassRateDecimalDigits));
                cell.CalculateAll();
            }
            // Fonts are applied when either of the two font settings is non-empty.
            if (!string.IsNullOrEmpty(userSettings.TableFont) || !string.IsNullOrEmpty(userSettings.UserFont))
            {
                UpdateCellFont(cell, userSettings.TableFont, userSettings.UserFont);
            }
            // The primary content must be saved to a file before byCellFunc runs, because the
            // callbacks in ShowAddTable all return the same cell object. Invoking byCellFunc first
            // would overwrite the filled primary table.
            model.PrimaryFilePath = WriteAddingDataToFile(CellUtils.GetContent(cell));

            // 报验单、原始记录：回调返回 null 表示不建
            var byCell = byCellFunc?.Invoke();
            // The report table gets both the serial number and the part name, while ysCell below
            // gets only the part name. Each is written to its own temp file at once, before the
            // next callback reuses the cell.
            if (byCell != null)
            {
                _commandSender.Send(new FillSerialNumberCommand { Cell = byCell, SerialNumber = serialNumber });
                _commandSender.Send(new FillPartNameCommand { Cell = byCell, PartName = part });
                model.ByFilePath = WriteAddingDataToFile(CellUtils.GetContent(byCell));
            }
            // ysCellFunc is invoked only after the report content is on disk, for the same
            // shared-cell reason.
            var ysCell = ysCellFunc?.Invoke();
            if (ysCell != null)
            {
                _commandSender.Send(new FillPartNameCommand { Cell = ysCell, PartName = part });
                model.YsFilePath = WriteAddingDataToFile(CellUtils.GetContent(ysCell));
            }
            // The model now holds one to three temp paths, which AddTableForUpload2 consumes and
            // deletes.
            return model;
        }

        // Stores one cell's bytes under the temp directory and returns the path that
        // ReadAddingDataFromFile later reads back.
        private string WriteAddingDataToFile(byte[] data)
        {
            // Interlocked.Increment gives every call a distinct number even across threads: with
            // addingFileId at 41, the file is <temp>/GarroRa/adding/42.data. The directory is
            // created if missing, and WriteAllBytes overwrites any existing file with that name.
            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GarroRa", "adding", Interlocked.Increment(ref addingFileId) + ".data");
            IOUtils.CreateDirectoryForFileIfNot(filePath);
            System.IO.File.WriteAllBytes(filePath, data);
            return filePath;
        }

        // Registers a new folder under a template node and appends it to _folders. The sort number
        // is one past the highest among folders with the same mbNodeId: existing SortNo values 1
        // and 3 give 4, and no folders give 1.
        private FolderModel AddFolder(long mbNodeId, bool officialMb, string title)
        {
            int sortNo;
            var folders = _folders.XFindAll(m => m.MbNodeId == mbNodeId);
            if (folders?.Count > 0)
            {
                sortNo = folders.Max(m => m.SortNo) + 1;
            }
            else
            {
                sortNo = 1;
            }

            // The server-assigned id comes back through ReturnId, and the local FolderModel
            // repeats the values that were sent.
            var id = _commandSender.SendAndGetResult<long, AddFolderCommand>(new AddFolderCommand
            {
                OfficialMb = officialMb,
                MbNodeId = mbNodeId,
                SortNo = sortNo,
                UnitProjectId = _unitProject.Id,
                Name = title
            }, m => m.ReturnId);
            var folder = new FolderModel
            {
                Id = id,
                Name = title,
                MbNodeId = mbNodeId,
                OfficialMb = officialMb,
                SortNo = sortNo
            };
            _folders.Add(folder);
            return folder;
        }

        // Registers an info package under a table package, optionally with initial info ids, and
        // appends it to _infoPackages with the same sort number it sent.
        private InfoPackageModel AddPackage(long tablePackageId, string name, List<long> infoIds = null)
        {
            var packages = _infoPackages.XFindAll(m => m.TablePackageId == tablePackageId);
            // The first package for this table package starts at 1; otherwise one past the highest.
            int sortNo = packages?.Count > 0 ? packages.Max(m => m.SortNo) + 1 : 1;

            var id = _commandSender.SendAndGetResult<long, AddPackageCommand>(
                new AddPackageCommand
                {
                    UnitProjectId = _unitProject.Id,
                    TablePackageId = tablePackageId,
                    Name = name,
                    SortNo = sortNo,
                    InfoIds = infoIds
                }, m => m.ReturnId);
            // Items are numbered from 1 in the order Mapping visits infoIds, so ids [7, 9, 4] get
            // SortNo 1, 2 and 3. Unlike items added by AddPackageItem, these carry no MbNodeId.
            int itemSortNo = 1;
            var package = new InfoPackageModel
            {
                Id = id,
                Name = name,
                TablePackageId = tablePackageId,
                SortNo = sortNo,
                Items = infoIds.Mapping(m => new InfoPackageModel.ItemModel
                {
                    InfoId = m,
                    SortNo = itemSortNo++
                })
            };
            _infoPackages.Add(package);
            return package;
        }

        // Appends one info to an existing package, both on the server and in the package's local
        // Items list, using one past the highest existing item SortNo.
        private void AddPackageItem(long packageId, long infoId, long mbNodeId)
        {
            var package = _infoPackages.Find(m => m.Id == packageId);
            // An empty or missing item list starts at 1; Find also returns null for an unknown id.
            int sortNo = package.Items?.Count > 0 ? package.Items.Max(m => m.SortNo) + 1 : 1;

            var itemId = _commandSender.SendAndGetResult<long, AddPackageItemCommand>(
                new AddPackageItemCommand
                {
                    PackageId = package.Id,
                    InfoId = infoId,
                    SortNo = sortNo
                }, m => m.ReturnItemId);

            // The server call has already been made at this point; the list is created here only
            // so the local copy can hold its first item.
            if (package.Items == null)
            {
                package.Items = new List<InfoPackageModel.ItemModel>();
            }

            package.Items.Add(new InfoPackageModel.ItemModel
            {
                InfoId = infoId,
                MbNodeId = mbNodeId,
                SortNo = sortNo
            });
        }

        // Removes an info from a package. The server command is sent first and the local item is
        // dropped afterwards; if the info is not in the local list, only the server command takes
        // effect.
        private void RemovePackageItem(long packageId, long infoId)
        {
            var package = _infoPackages.Find(m => m.Id == packageId);

            _commandSender.Send(new RemovePackageItemCommand
            {
                PackageId = packageId,
                InfoId = infoId
            });

            var item = package.Items?.Find(m => m.InfoId == infoId);
            if (item != null)
            {
                package.Items.Remove(item);
            }
        }

        // Runs the two-phase add for the selected template node. getCellDataFunc can supply the
        // base content instead of the node's own, folderId places the new tables in a folder, and
        // info is the source whose report and original record may be copied.
        private void ShowAddTable(XFunc<byte[]> getCellDataFunc = null, bool fillAllProjectInfo = false, long? folderId = null, InfoModel info = null)
        {
            // With no selection or a folder node selected, the method quietly does nothing,
            // whereas a closed unit project raises an exception.
            if (_currentMbNode2 == null)
            {
                return;
            }
            if (_currentMbNode2.NodeType == MbNodeType.Folder)
            {
                return;
            }
            if (_unitProject == null)
            {
                throw new UnOpenUnitProjectException();
            }
            // TrialLimitReached shows its own prompt, so this branch only returns.
            if (TrialLimitReached())
            {
                return;
            }
            //1、显示设置窗体，获取名称
            var parts = this.Invoke(() =>
            {
                // The dialog runs inside Invoke on the UI thread, and the stored IsCopyBy setting
                // presets its checkbox. Cancelling returns null, which the parts check below
                // treats the same as no parts.
                var setting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(new GetSettingsCommand(), m => m.ReturnSetting);
                //20200330更改业务：加载配置文件，并且保存复选框选中内容
                bool? isCopyBy = setting.IsCopyBy;

                using (var f = new PartBuilderDialog(isCopyBy))
                {
                    f.StartPosition = FormStartPosition.CenterParent;
                    f.Text = "新建表格：" + _currentMbNode2.Title;
                    if (f.ShowDialog(this) != DialogResult.OK)
                    {
                        return null;
                    }
                    //20200330更改业务：加载配置文件，并且保存复选框选中内容
                    this.isCopyBy = f.IsCopyBy;
                    // The dialog flags are kept in fields because copyByCallback and
                    // copyYsCallback read isCopyBy and isCopyYs later, from the progress task.
                    // Only IsCopyBy is saved back to settings.
                    this.isCopyYs = f.IsCopyYs;
                    this.isRefresh = f.IsRefresh;
                    this.isDelete = f.IsDelete;
                    this.isCopyResourceTable = f.IsCopyResourceTable;
                    _commandSender.Send(new SaveSettingsCommand
                    {
                        IsCopyBy = this.isCopyBy
                    });//保存设置
                    // Blank part names are dropped, so a dialog holding only empty entries adds
                    // nothing.
                    return f.ReturnResult.Parts.XFindAll(m => !string.IsNullOrEmpty(m));
                }
            });
            // The condition is true for both a null list and an empty list.
            if (!(parts?.Count > 0))
            {
                return;
            }

            //2、初始化任务模型
            byte[] mbCellData;
            RandomFillingRangeType randomFillingRangeType;
            // Content supplied by the caller is random-filled only in cells that already hold
            // values (HasValueCells), while the node's own template content is random-filled in
            // all cells.
            if (getCellDataFunc != null)
            {
                mbCellData = getCellDataFunc();

                randomFillingRangeType = RandomFillingRangeType.HasValueCells;
            }
            else
            {
                mbCellData = _commandSender.SendAndGetResult<byte[], GetMbNodeCellDataCommand>(new GetMbNodeCellDataCommand
                {
                    MbNodeId = _currentMbNode2.Id,
                    OfficialMb = _currentMbNode2.OfficialMb
                }, m => m.ReturnCellData);
                randomFillingRangeType = RandomFillingRangeType.All;
            }

            // addingModel collects the filled templates. Current counts the templates already
            // uploaded, and Total is the number of parts.
            var addingModel = new AddingModel("Table2")
            {
                Mb = new UniteMbNodeModel
                {
                    OfficialMb = _currentMbNode2.OfficialMb,
                    Id = _currentMbNode2.Id,
                    ParentNodeId = _currentMbNode2.ParentNodeId,
                    NodeType = _currentMbNode2.NodeType,
                    Title = _currentMbNode2.Title,
                    TableName = _currentMbNode2.TableName,
                    TableNumber = _currentMbNode2.TableNumber
                },
                Current = 0,
                Total = parts.Count
            };

            // The first lambda fills every template inside the progress dialog; the second starts
            // the background upload thread.
            ProgressTaskForm.Start("正在初始化新建表格数据...", false, (progressReport, checkCancel, f) =>
            {
                progressReport(-1, "");
                int sortNo;
                int serialNumber;
                List<InfoModel> infos = null;
                // _infos is read under its lock because this code runs off the UI thread.
                lock (_infos)
                {
                    infos = _infos.XFindAll(m => m.MbNodeId == addingModel.Mb.Id &&
                        m.OfficialMb == addingModel.Mb.OfficialMb &&
                        m.FolderId == folderId);
                }

                // Numbering continues past the tables that share the same template node,
                // officialMb and folder, each number from its own maximum. With a SortNo maximum
                // of 4 and a SerialNumber maximum of 7, three parts get SortNo 5, 6, 7 and serials
                // 8, 9, 10.
                if (infos?.Count > 0)
                {
                    sortNo = infos.Max(m => m.SortNo) + 1;
                    serialNumber = infos.Max(m => m.SerialNumber) + 1;
                }
                else
                {
                    sortNo = 1;
                    serialNumber = 1;
                }

                // One cell instance serves all three callbacks and every part. It is released once
                // after the loop, when all contents are already in temp files.
                var cell = CellUtils.GetCell(null);
                // The lambdas capture the local sortNo variable rather than its value, and the
                // loop below increments it, so YunnNanMaterialNoProcess receives each part's own
                // sort number.
                XFunc<AxCELL50LibU.AxCell> fillAllProjectInfoCallback = () =>
                {
                    CellUtils.SetContent(cell, mbCellData);

                    YunnNanMaterialNoProcess(cell, sortNo);
                    return cell;
                };

                // Returns null, meaning no report table, unless a source info exists, has that
                // file and the dialog's copy flag is set. In that case the cell is loaded from the
                // info's stored file.
                XFunc<AxCELL50LibU.AxCell> copyByCallback = () =>
                {
                    if (info != null && info.BaoYanCellFileId != null && isCopyBy)
                    {
                        CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.BaoYan, info.BaoYanCellFileId.Value));

                        YunnNanMaterialNoProcess(cell, sortNo);
                        return cell;
                    }
                    else
                    {
                        return null;
                    }
                };

                // Follows the same rule for the original record using isCopyYs; unlike the report
                // copy, it is not passed through YunnNanMaterialNoProcess.
                XFunc<AxCELL50LibU.AxCell> copyYsCallback = () =>
                {
                    if (info != null && info.YuanShiCellFileId != null && isCopyYs)
                    {
                        CellUtils.SetContent(cell, GetFileData(info.Id, InfoCellFileType.YuanShi, info.YuanShiCellFileId.Value));
                        return cell;
                    }
                    else
                    {
                        return null;
                    }
                };
                // Each part yields one template backed by temp files, and sortNo and serialNumber
                // advance together per part.
                foreach (var part in parts)
                {
                    var template = AddTableForFill2(addingModel.Mb, folderId, part, sortNo, serialNumber, fillAllProjectInfoCallback, copyByCallback, copyYsCallback, fillAllProjectInfo, randomFillingRangeType);
                    addingModel.Templates.Add(template);
                    sortNo++;
                    serialNumber++;
                }
                CellUtils.Release(cell);
                progressReport(100, "");
            }, form =>
            {
                // Adding stays disabled from here until the finally block of the upload thread
                // re-enables it.
                _commandSender.Send(new StartAddingMbCommand { Enabled = false });

                _addingTasks.Add(addingModel.Mb.Id, addingModel);

                // The thread uploads the templates in order and touches controls only through
                // Invoke.
                addingModel.Task = new Thread(() =>
                {
                    TreeNode folderNode = null;
                    try
                    {
                        // folderNode is looked up once. Find with false searches only the
                        // top-level nodes of InfoTreeView, and [0] takes the first match.
                        if (folderId != null)
                        {
                            folderNode = InfoTreeView.Nodes.Find(GetFolderNodeId(folderId.Value), false)[0];
                        }
                        foreach (var template in addingModel.Templates)
                        {
                            // The placeholder node and progress bar appear only while template
                            // view mode shows this same node. The check runs per template, so
                            // switching nodes during an upload takes effect from the next
                            // template.
                            if (_isMbViewMode && _currentMbNode2 != null && addingModel.Mb.Id == _currentMbNode2.Id)
                            {
                                this.Invoke(() =>
                                {
                                    if (folderId != null)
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
                                    // The bar shows Current, the number of templates already
                                    // uploaded, as a percentage of Total.
                                    AddingProgressBar.Value = addingModel.Current.GetPercentage(addingModel.Total);
                                    AddingProgressBar.Visible = true;
                                });
                            }

                            // The upload itself runs on this background thread, outside Invoke.
                            var newInfo = AddTableForUpload2(template);
                            this.Invoke(() =>
                            {
                                // The placeholder is swapped for the real node only if the view
                                // still shows this template node; otherwise the upload is recorded
                                // in _infos without touching the tree.
                                if (_isMbViewMode && _currentMbNode2 != null && addingModel.Mb.Id == _currentMbNode2.Id)
                                {
                                    if (folderId != null)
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
                                    // Current is incremented only after this block, so the last
                                    // template is the one where Current equals Total - 1. With
                                    // Total 3, the bar hides while handling the third template,
                                    // when Current is 2.
                                    if (addingModel.Current >= addingModel.Total - 1)
                                    {
                                        AddingProgressBar.Visible = false;
                                    }
                                    var node = MappingInfoNode(newInfo);
                                    if (folderId != null)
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
                                    // Only the first new node is selected. _isShowCurrent stays
                                    // true until every adding task has finished, so later uploads
                                    // do not keep moving the selection.
                                    if (!_isShowCurrent)
                                    {
                                        InfoTreeView.SetCurrentNode(node, true);
                                        _isShowCurrent = true;
                                    }
                                }
                            });
                            addingModel.Current++;
                        }
                        // The used-count event is published only when every template uploaded; a
                        // failure jumps to the catch and skips it.
                        _eventPublisher.Publish(new ChangeMbUsedCountEvent { Id = addingModel.Mb.Id });
                    }
                    catch (Exception ex)
                    {
                        // The first failure stops the remaining templates. The placeholder is
                        // removed and the bar hidden before the message is shown, and folderNode
                        // is null-checked because the failure may come from its lookup.
                        _log.Error(ex);
                        this.Invoke(() =>
                        {
                            if (folderId != null)
                            {
                                if (folderNode != null && folderNode.Nodes.Contains(addingModel.TreeNode))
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
                            AddingProgressBar.Visible = false;
                            MessageBox.Show("应用程序异常：" + ex.Message, "异常提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                    finally
                    {
                        // Runs after both success and failure: adding is re-enabled and this
                        // node's task entry is removed.
                        _commandSender.Send(new StartAddingMbCommand { Enabled = true });

                        if (_addingTasks.ContainsKey(addingModel.Mb.Id))
                        {
                            _addingTasks.Remove(addingModel.Mb.Id);
                        }
                        // _isShowCurrent resets only when no other adding task remains, which
                        // re-arms the first-node selection for the next batch.
                        if (_addingTasks.Count <= 0)
                        {
                            _isShowCurrent = false;
                        }
                    }
                });
                // As a background thread it does not keep the process alive when the application
                // exits.
                addingModel.Task.IsBackground = true;
                addingModel.Task.Start();
            }, null, null, _log, 500);
        }

        /// <summary>
        /// 试用期间表格数已满时提示续费，返回 true：不再新建表格
        /// </summary>
        private bool TrialLimitReached()
        {
            // Blocks adding while on trial with a positive limit once the count of all loaded
            // infos, across every node, reaches it. With a limit of 20 and 20 infos, any further
            // add is refused; a limit of 0 disables the check.
            if (_onTrail && _trialTimes > 0 && _infos.Count >= _trialTimes)
            {
                // Invoke shows the dialog on the UI thread; it returns the code of the chosen
                // button.
                var result = this.Invoke(() => MessageDialog.ShowMessageAndGetResultCode(this, string.Format("试用期间只能新建{0}张表格！", _trialTimes), new MessageDialog.ButtonItem
                {
                    Code = "1",
                    Text = "点击续费"
                }, new MessageDialog.ButtonItem
                {
                    Code = "2",
                    Text = "取消",
                    Key = Keys.Escape
                }));

                // Code "1" opens _buyPageUrl. Either choice, including Escape, returns true, so no
                // table is added by this call.
                if (result == "1")
                {
                    System.Diagnostics.Process.Start(_buyPageUrl);
                }
                return true;
            }
            return false;
        }
    }
}
