/*
 * Builds a BuZiCollectCommand summary for a Bu or Zhi template node and sends it, giving the
 * command callbacks to run rather than numbers worked out in advance. Those callbacks walk the
 * template tree with GetChildMbsCommand queries. Most of them filter nodes against the id list
 * from GetMbIdsCommand. The list callbacks also read the form's _folders and _infos to collect the
 * info records under each Jian node. JianItemModel reads capacity and pass rate from a table cell
 * file as soon as it is built. XiangItemModel and ZiItemModel put their Jian lists behind Lazy and
 * average the pass rates through AveragePassRate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AxCELL50LibU;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Mbs;
using GarroRa.Commands.UnitProjects;
using GarroRa.Events.Infos;
using GarroRa.Events.Mains;
using GarroRa.Events.Mbs;
using GarroRa.Events.Packages;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using BraroRia.Commands.Collects;

namespace GarroRa.Forms
{
    /// <summary>
    /// 资料编制管理界面
    /// </summary>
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

        // Accepts only Bu or Zhi nodes. The callbacks capture mbNode, the id list and the form
        // itself, so they read _infos and _folders at the moment the collect handler invokes them,
        // not when this method runs.
        private void CollectionBuZi(AxCell cell, UniteMbNodeModel mbNode)
        {
            // Any other node type stops here with InvalidProgramException, before any command is
            // sent.
            if (mbNode.NodeType != MbNodeType.Bu
                && mbNode.NodeType != MbNodeType.Zhi)
            {
                throw new InvalidProgramException();
            }

            // Settings are fetched once, and only the two pass-rate formatting values are copied
            // into the command.
            var setting = _commandSender.SendAndGetResult<GetSettingsCommand.Setting, GetSettingsCommand>(
                new GetSettingsCommand(), m => m.ReturnSetting);

            // This id list is the filter used by most callbacks below: a Zhi, Xiang or Jian node
            // takes part in the counts only if its Id appears here.
            var mbs = _commandSender.SendAndGetResult<List<long>, GetMbIdsCommand>(new GetMbIdsCommand(), m => m.ReturnNodes);

            var command = new BuZiCollectCommand
            {
                Cell = cell,
                GetZiAmountFunc = () =>
                {
                    // For a Zhi node this stays 0, because only the Bu branch below adds to it.
                    // For a Bu with Zhi children, each listed Zhi counts once when a listed Jian
                    // sits directly under it or one level below its children. Example: Zhi A is
                    // listed and has Xiang X with listed Jian J, while Zhi B is not listed, so the
                    // result is 1.
                    var amount = 0;

                    if (mbNode.NodeType == MbNodeType.Bu)
                    {
                        //部的孩子
                        var mbsChildNodes = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                        {
                            MbNodeId = mbNode.Id,
                            OfficialMb = mbNode.OfficialMb
                        }, m => m.ReturnChildNodes);

                        //部的子目录
                        var bu3Nodes = mbsChildNodes?.XFindAll(m => m.NodeType == MbNodeType.Zhi);

                        // If the Bu has no Zhi children, the else branch counts its qualifying
                        // Xiang children instead.
                        if (bu3Nodes?.Count > 0)
                        {
                            //部有子目录
                            foreach (var zi in bu3Nodes)
                            {
                                // A Zhi missing from the id list is skipped without any child
                                // queries.
                                if (!mbs.XAny(m => m == zi.Id))
                                {
                                    continue;
                                }

                                // The flag is reset for each Zhi, so every Zhi adds at most one to
                                // the amount.
                                var isExistJian = false;
                                var xiangs1 = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                                {
                                    MbNodeId = zi.Id,
                                    OfficialMb = mbNode.OfficialMb
                                }, m => m.ReturnChildNodes);

                                // A null or empty child list leaves the flag false, so this Zhi is
                                // not counted.
                                if (xiangs1?.Count > 0)
                                {
                                    foreach (var xiang in xiangs1)
                                    {
                                        // A listed Jian that is a direct child of the Zhi is
                                        // enough, and scanning of the remaining children stops.
                                        if (xiang.NodeType == MbNodeType.Jian
                                            && mbs.XAny(m => m == xiang.Id))
                                        {
                                            //部-子目录-简
                                            isExistJian = true;
                                            break;
                                        }

                                        // Otherwise the grandchildren are queried. This query is
                                        // made for every child that is not a listed Jian, whatever
                                        // its node type.
                                        var xiangs2 = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                                        {
                                            MbNodeId = xiang.Id,
                                            OfficialMb = mbNode.OfficialMb
                                        }, m => m.ReturnChildNodes);

                                        if (xiangs2?.Count > 0)
                                        {
                                            foreach (var jian in xiangs2)
                                            {
                                                if (jian.NodeType == MbNodeType.Jian
                                                    && mbs.XAny(m => m == jian.Id))
                                                {
                                                    //部-子目录-项-简
                                                    isExistJian = true;
                                                    // This break leaves only the grandchild loop. The
                                                    // outer loop goes on over the remaining children,
                                                    // but the flag stays true, so the Zhi still counts
                                                    // once.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Example: Zhi A has children X1 (no Jian) and X2 (with a listed
                                // Jian), so the flag ends true and the amount grows by 1.
                                if (isExistJian)
                                {
                                    amount++;
                                }
                            }
                        }
                        else
                        {
                            //部没有子目录
                            var xiangs = mbsChildNodes?.XFindAll(m => m.NodeType == MbNodeType.Xiang);

                            // With no Zhi level, listed Xiang children of the Bu are counted here,
                            // each checked by IsExistJian with this Bu node and the id list.
                            if (xiangs?.Count > 0)
                            {
                                foreach (var xiang in xiangs)
                                {
                                    if (mbs.XAny(m => m == xiang.Id))
                                    {
                                        // IsExistJian gets the outer Bu node as its second
                                        // argument, not the Xiang's parent.
                                        if (IsExistJian(xiang, mbNode, mbs))
                                        {
                                            amount++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return amount;
                },
                GetXiangAmountFunc = () =>
                {
                    // Counts qualifying Xiang nodes. For a Zhi, these are its own listed Xiang
                    // children. For a Bu, they are the Xiang under each Zhi child, or under the Bu
                    // itself when it has no Zhi children.
                    var amount = 0;

                    if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        // A null child list becomes null through ?., and the Count check below
                        // then treats it as empty.
                        var xiangs = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                        {
                            MbNodeId = mbNode.Id,
                            OfficialMb = mbNode.OfficialMb
                        }, m => m.ReturnChildNodes)
                            ?.XFindAll(m => m.NodeType == MbNodeType.Xiang);

                        if (xiangs?.Count > 0)
                        {
                            foreach (var xiang in xiangs)
                            {
                                if (mbs.XAny(m => m == xiang.Id))
                                {
                                    if (IsExistJian(xiang, mbNode, mbs))
                                    {
                                        amount++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //有无子目录
                        var zis = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                        {
                            MbNodeId = mbNode.Id,
                            OfficialMb = mbNode.OfficialMb
                        }, m => m.ReturnChildNodes)
                            ?.XFindAll(m => m.NodeType == MbNodeType.Zhi);

                        // Unlike GetZiAmountFunc, the Zhi children here are not checked against
                        // the id list; only their Xiang children are.
                        if (zis?.Count > 0)
                        {
                            foreach (var zi in zis)
                            {
                                // Each Zhi's children are queried with that Zhi's OfficialMb
                                // value.
                                var xiangs = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                                {
                                    MbNodeId = zi.Id,
                                    OfficialMb = zi.OfficialMb
                                }, m => m.ReturnChildNodes)
                                    ?.XFindAll(m => m.NodeType == MbNodeType.Xiang);

                                if (xiangs?.Count > 0)
                                {
                                    foreach (var xiang in xiangs)
                                    {
                                        if (mbs.XAny(m => m == xiang.Id))
                                        {
                                            // IsExistJian receives the Bu node here as well, even
                                            // though the Xiang sits under a Zhi.
                                            if (IsExistJian(xiang, mbNode, mbs))
                                            {
                                                amount++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Fallback for a Bu with no Zhi children: it counts the Xiang directly
                            // under the Bu.
                            var xiangs = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                            {
                                MbNodeId = mbNode.Id,
                                OfficialMb = mbNode.OfficialMb
                            }, m => m.ReturnChildNodes)
                                ?.XFindAll(m => m.NodeType == MbNodeType.Xiang);

                            if (xiangs?.Count > 0)
                            {
                                foreach (var xiang in xiangs)
                                {
                                    if (mbs.XAny(m => m == xiang.Id))
                                    {
                                        if (IsExistJian(xiang, mbNode, mbs))
                                        {
                                            amount++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return amount;
                },
                GetZiListFunc = () =>
                {
                    // Only a Bu produces a Zi list. For a Zhi node the callback returns null, as
                    // seen further down.
                    if (mbNode.NodeType == MbNodeType.Bu)
                    {
                        // Every Zhi child becomes an item, whether or not it is in the id list. A
                        // Bu without Zhi children gives an empty list, not null.
                        var items = new List<BuZiCollectCommand.ZiItemModel>();

                        var zis = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                        {
                            MbNodeId = mbNode.Id,
                            OfficialMb = mbNode.OfficialMb
                        }, m => m.ReturnChildNodes)
                            ?.XFindAll(m => m.NodeType == MbNodeType.Zhi);

                        if (zis?.Count > 0)
                        {
                            foreach (var ziMbNode in zis)
                            {
                                // The Jian-gathering callback is stored, not run. ZiItemModel
                                // wraps it in Lazy, so it runs at most once per item, on the first
                                // Jian count or pass-rate request.
                                items.Add(new ZiItemModel(_commandSender, ziMbNode, _infos, zi =>
                                {
                                    var jians = new List<JianItemModel>();

                                    // A null child list is replaced with an empty one, so a Zhi
                                    // with no Xiang yields no Jian items.
                                    var xiangs = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                                    {
                                        MbNodeId = zi.Id,
                                        OfficialMb = zi.OfficialMb
                                    }, m => m.ReturnChildNodes)?.XFindAll(m => m.NodeType == MbNodeType.Xiang) ?? new List<UniteMbNodeModel>();

                                    foreach (var xiang in xiangs)
                                    {
                                        // Every child of a Xiang is treated as a Jian node here,
                                        // with no NodeType filter and no id-list check.
                                        var jianMbNodes = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                                        {
                                            MbNodeId = xiang.Id,
                                            OfficialMb = xiang.OfficialMb
                                        }, m => m.ReturnChildNodes) ?? new List<UniteMbNodeModel>();

                                        foreach (var jianMbNode in jianMbNodes)
                                        {
                                            // Infos are ordered folder by folder (folders by
                                            // SortNo, infos within each folder by SortNo), and
                                            // unfiled infos follow by SortNo. Example: folder F1
                                            // holds a, folder F2 holds b, and c has no folder, so
                                            // the order is a, b, c.
                                            var jianInfos = new List<InfoModel>();

                                            // Folders are matched on the Jian node's Id; when
                                            // there are none, only the unfiled pass below adds
                                            // infos.
                                            var jianFolders = _folders.XFindAll(m => m.MbNodeId == jianMbNode.Id)?.OrderByAsc(m => m.SortNo) ?? new List<FolderModel>();
                                            foreach (var jianFolder in jianFolders)
                                            {
                                                var infos = _infos?.XFindAll(m =>
                                                    m.MbNodeId == jianMbNode.Id
                                                    && m.FolderId == jianFolder.Id)
                                                    .OrderByAsc(m => m.SortNo);

                                                foreach (var jianInfo in infos)
                                                {
                                                    jianInfos.Add(jianInfo);
                                                }
                                            }

                                            // Infos whose FolderId is empty are added after all
                                            // folder contents.
                                            var infos1 = _infos?.XFindAll(m =>
                                                m.MbNodeId == jianMbNode.Id
                                                && !m.FolderId.HasValue)
                                                .OrderByAsc(m => m.SortNo);

                                            foreach (var jianInfo in infos1)
                                            {
                                                jianInfos.Add(jianInfo);
                                            }

                                            foreach (var jianInfo in jianInfos)
                                            {
                                                // Building JianItemModel calls GetFileData at once,
                                                // so each info's table cell file is loaded and read
                                                // here. Table name and number come from the Jian
                                                // node, not from the info.
                                                jians.Add(new JianItemModel(jianInfo,
                                                    () => GetFileData(jianInfo.Id,
                                                        InfoCellFileType.Table, jianInfo.TableCellFileId),
                                                    () => jianMbNode.TableName,
                                                    () => jianMbNode.TableNumber));
                                            }
                                        }
                                    }

                                    return jians;
                                }));
                            }
                        }

                        // Items hold only deferred work; no Jian data is read until the collect
                        // handler asks an item for its count or pass rate.
                        return items;
                    }

                    return null;
                },
                GetXiangListFunc = () =>
                {
                    // The Xiang set comes from helper methods chosen by node type, and each Xiang
                    // is mapped to one XiangItemModel.
                    List<UniteMbNodeModel> xiangs;

                    if (mbNode.NodeType == MbNodeType.Zhi)
                    {
                        //子目录下查询存在资料的项
                        xiangs = GetWithTableXiangByZhi(mbNode);
                    }
                    else
                    {
                        //查所有
                        xiangs = GetWithTableXiangByBu(mbNode);
                    }

                    // Each XiangItemModel gets the same Jian-gathering logic as the Zi items,
                    // starting from a single Xiang instead of a Zhi.
                    return xiangs.Mapping<UniteMbNodeModel, BuZiCollectCommand.XiangItemModel>(model => new XiangItemModel(_commandSender, model, _infos, xiang =>
                    {
                        var jians = new List<JianItemModel>();

                        // Children of the Xiang are all treated as Jian nodes, and a null result
                        // becomes an empty list.
                        var jianMbNodes = _commandSender.SendAndGetResult<List<UniteMbNodeModel>, GetChildMbsCommand>(new GetChildMbsCommand
                        {
                            MbNodeId = xiang.Id,
                            OfficialMb = xiang.OfficialMb
                        }, m => m.ReturnChildNodes) ?? new List<UniteMbNodeModel>();

                        foreach (var jianMbNode in jianMbNodes)
                        {
                            // Same order as in the Zi callback: foldered infos by folder SortNo
                            // and then info SortNo, followed by unfiled infos.
                            var jianInfos = new List<InfoModel>();

                            var jianFolders = _folders.XFindAll(m => m.MbNodeId == jianMbNode.Id)?.OrderByAsc(m => m.SortNo) ?? new List<FolderModel>();
                            foreach (var jianFolder in jianFolders)
                            {
                                var infos = _infos?.XFindAll(m =>
                                    m.MbNodeId == jianMbNode.Id
                                    && m.FolderId == jianFolder.Id)
                                    .OrderByAsc(m => m.SortNo);

                                foreach (var jianInfo in infos)
                                {
                                    jianInfos.Add(jianInfo);
                                }
                            }

                            var infos1 = _infos?.XFindAll(m =>
                                m.MbNodeId == jianMbNode.Id
                                && !m.FolderId.HasValue)
                                .OrderByAsc(m => m.SortNo);

                            foreach (var jianInfo in infos1)
                            {
                                jianInfos.Add(jianInfo);
                            }

                            // One JianItemModel is created per info, and each reads its cell file
                            // when it is constructed.
                            foreach (var jianInfo in jianInfos)
                            {
                                jians.Add(new JianItemModel(jianInfo,
                                    () => GetFileData(jianInfo.Id,
                                        InfoCellFileType.Table, jianInfo.TableCellFileId),
                                    () => jianMbNode.TableName,
                                    () => jianMbNode.TableNumber));
                            }
                        }

                        return jians;
                    }));
                },
                PassRateDecimalDigits = setting.PassRateDecimalDigits,
                DecimalPoint = setting.DecimalPoint
            };

            // The command is sent only after every callback is wired. The handler decides which
            // callbacks to call and when, so all the tree queries happen during this call.
            _commandSender.Send(command);
        }

        #endregion

        #region 汇总项

        /// <summary>
        /// 汇总中的一个检验批：表格的部位、编号、检验批容量和合格率
        /// </summary>
        private class JianItemModel : XiangCollectCommand.JianItemModel
        {
            /// <summary>
            /// Reads the cell file once. Capacity and pass rate are captured as fixed values, while
            /// the name and number delegates are called again each time they are used. If
            /// getCellData returns null, both capacity and pass rate stay null.
            /// </summary>
            public JianItemModel(InfoModel info, Func<byte[]> getCellData, Func<string> getFbfxName, Func<string> getFbfxNumber)
            {
                // The serial number is copied when the item is built.
                SerialNumber = info.SerialNumber;
                // The wrapping lambdas forward each call to the supplied delegates, so the Fbfx
                // name and number are read only when requested.
                GetFbfxNameFunc = () => getFbfxName();
                GetFbfxNumberFunc = () => getFbfxNumber();
                // The part name is info.Title, read each time the delegate is called.
                GetPartNameFunc = () => info.Title;
                string capacity = null;
                double? passRate = null;
                var cellData = getCellData();
                if (cellData != null)
                {
                    // A cell object is created from the file bytes. It is released only after the
                    // capacity and pass rate have been read, so any new read has to go before the
                    // Release call.
                    var cell = NY.Cell.CellUtils.GetCell(cellData);
                    // The JianUnity lookup is tried first. The JianTF lookup is used when the
                    // first returns no Jian or a null CapacityPosition.
                    var capacityPosition = BraroRia.Jians.JianUnity.JianUtils.GetJian(cell)?.CapacityPosition ?? BraroRia.Jians.JianTF.JianTFUtils.GetJian(cell)?.CapacityPosition;
                    // With no capacity position, capacity stays null while the pass rate is still
                    // read.
                    if (capacityPosition != null)
                    {
                        capacity = NY.Cell.CellUtils.GetCellString(cell, capacityPosition);
                    }
                    passRate = GetAveragePassRate(cell);
                    // The captured values are plain strings and numbers, so they remain usable
                    // after the cell is released.
                    NY.Cell.CellUtils.Release(cell);
                }
                // The delegates return the values captured above and do not read the cell again.
                GetCapacityFunc = () => capacity;
                GetPassRateFunc = () => passRate;
            }

            /// <summary>
            /// 表格的平均合格率（百分数），没有时为 null
            /// </summary>
            private static double? GetAveragePassRate(AxCell cell)
            {
                // The first cell variable name is tried, and the second is used only when the
                // first gives no position.
                var position = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, "平均合格率位置[0]") ?? NY.Cell.CellUtils.GetCellPositionByCellVar(cell, "平均合格率[]");
                // Surrounding spaces and trailing percent signs are removed. Example: " 95.5 % "
                // becomes "95.5 %", then "95.5 ", then "95.5".
                var text = position == null ? null : NY.Cell.CellUtils.GetCellString(cell, position)?.Trim().TrimEnd('%').Trim();
                // Parsing uses the current culture's number format. Null, empty or non-numeric
                // text gives null rather than 0.
                return double.TryParse(text, out var value) ? value : (double?)null;
            }
        }

        /// <summary>
        /// 汇总中的一个分项：其下有表格的检验批
        /// </summary>
        private class XiangItemModel : BuZiCollectCommand.XiangItemModel
        {
            /// <summary>
            /// One Lazy list feeds both the Jian count and the pass rate, so getJians runs at most
            /// once, on whichever is requested first.
            /// </summary>
            public XiangItemModel(ICommandSender commandSender, UniteMbNodeModel xiang, List<InfoModel> infos, Func<UniteMbNodeModel, List<JianItemModel>> getJians)
            {
                var jians = new Lazy<List<JianItemModel>>(() => getJians(xiang) ?? new List<JianItemModel>());
                GetFbfxNameFunc = () => xiang.TableName;
                GetZiFbfxNameFunc = () =>
                {
                    // A Xiang without a parent has no Zi name.
                    if (xiang.ParentNodeId == null)
                    {
                        return null;
                    }
                    // The parent lookup is sent on every call to this delegate; its result is not
                    // cached.
                    var parent = commandSender.SendAndGetResult(new GetMbNodeInfoCommand { MbNodeId = xiang.ParentNodeId.Value, OfficialMb = xiang.OfficialMb }, m => m.ReturnInfo);
                    // The name is given only when the parent is a Zhi; a Bu parent or a missing
                    // parent gives null.
                    return parent?.NodeType == MbNodeType.Zhi ? parent.TableName : null;
                };
                GetJianAmountFunc = () => jians.Value.Count;
                // The pass rate is the plain mean over the Jian items that have one.
                GetPassRateFunc = () => AveragePassRate(jians.Value);
            }
        }

        /// <summary>
        /// 汇总中的一个子分部：其下有表格的分项和检验批
        /// </summary>
        private class ZiItemModel : BuZiCollectCommand.ZiItemModel
        {
            /// <summary>
            /// The Jian list is gathered lazily, once, when the count or the pass rate is first
            /// needed.
            /// </summary>
            public ZiItemModel(ICommandSender commandSender, UniteMbNodeModel zi, List<InfoModel> infos, Func<UniteMbNodeModel, List<JianItemModel>> getJians)
            {
                var jians = new Lazy<List<JianItemModel>>(() => getJians(zi) ?? new List<JianItemModel>());
                GetFbfxNameFunc = () => zi.TableName;
                GetJianAmountFunc = () => jians.Value.Count;
                // Recomputed with fresh queries on every call. It counts the Xiang children of
                // this Zhi that have at least one child with an info in infos. Example: X1 has
                // child J1 with an info and X2 has none, so the result is 1. When infos is null,
                // nothing counts.
                GetXiangAmountFunc = () =>
                {
                    // A null child list becomes an empty list, which gives a count of 0.
                    var xiangs = commandSender.SendAndGetResult(new GetChildMbsCommand { MbNodeId = zi.Id, OfficialMb = zi.OfficialMb }, m => m.ReturnChildNodes)
                        ?.XFindAll(m => m.NodeType == MbNodeType.Xiang) ?? new List<UniteMbNodeModel>();
                    // 只数其下有表格的分项
                    return xiangs.XFindAll(xiang => (commandSender.SendAndGetResult(new GetChildMbsCommand { MbNodeId = xiang.Id, OfficialMb = xiang.OfficialMb }, m => m.ReturnChildNodes)
                        ?? new List<UniteMbNodeModel>()).XAny(jian => infos?.XAny(info => info.MbNodeId == jian.Id) == true)).Count;
                };
                // Shares the Lazy Jian list with GetJianAmountFunc, so asking for both reads each
                // cell file only once.
                GetPassRateFunc = () => AveragePassRate(jians.Value);
            }
        }

        // Unweighted mean of the Jian pass rates; items without a pass rate are left out. Example:
        // 90, null and 80 give 85. An empty list, or one where every value is null, gives null
        // instead of dividing by zero.
        private static double? AveragePassRate(List<JianItemModel> jians)
        {
            // Each GetPassRateFunc is invoked here; for JianItemModel these return values captured
            // at construction.
            var passRates = jians.Mapping(m => m.GetPassRateFunc()).XFindAll(m => m.HasValue);
            if (passRates.Count <= 0)
            {
                return null;
            }
            var sum = 0.0;
            foreach (var passRate in passRates)
            {
                sum += passRate.Value;
            }
            return sum / passRates.Count;
        }

        #endregion
    }
}
