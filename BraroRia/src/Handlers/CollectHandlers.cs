/*
 * Fills two kinds of summary tables in an AxCell workbook from command data. Each row item goes
 * into fixed slots on a page, and further pages are copied from the first sheet as needed; totals
 * and averages then go into linked cells on every page. Each Handle resolves named areas on the
 * template and checks that their slot counts match the serial area. It then deletes every sheet
 * after the first, clears old values, copies the template once per extra page and writes item i
 * into slot i % capacity on page i / capacity. Pass-rate sums and counts gathered in the item loop
 * feed the averaged rate written afterwards, so the loop must run before the linked writes.
 */
using System;
using System.Collections.Generic;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Delegates;
using NY.Common.Utils;
using BraroRia.Commands.Collects;
using CellVars=NY.Cell.CellVars;
using AxCELL50LibU;
using BraroRia.Utils;
using BraroRia.Links;

namespace BraroRia.Handlers
{
    /// <summary>
    /// Stateless handler for two command types through the bus handler interface; every call works
    /// only on the command's Cell and the data providers it carries.
    /// </summary>
    public class CollectHandlers : NY.Common.Bus.ICommandHandler<BuZiCollectCommand>
        , NY.Common.Bus.ICommandHandler<XiangCollectCommand>
    {
        /// <summary>
        /// 获取指定联动代码以及区域变量名称对应的格子位置；
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="linkCode"></param>
        /// <param name="cellVarName"></param>
        /// <returns></returns>
        private List<CellPosition> GetLinkPositions(AxCell cell, string linkCode, string cellVarName)
        {
            // Collects every cell that should receive one linked summary value: the cell
            // variable's position first, when it is found, then every position registered under
            // the link code. The result is never null but may be empty.
            List<CellPosition> positions = new List<CellPosition>();
            // Callers pass an empty name when a link has no cell variable, as for the jian amount
            // link, so only the link-code lookup runs.
            if (!string.IsNullOrEmpty(cellVarName))
            {
                // A position that cannot be resolved adds nothing instead of putting a null into
                // the list.
                CellPosition position1 = NY.Cell.CellUtils.GetCellPositionByCellVar(cell, cellVarName);
                if (position1 != null)
                {
                    positions.Add(position1);
                }
            }
            // The null-conditional count treats both a null list and an empty list as nothing to
            // add.
            List<CellPosition> positions2 = BraroRia.Links.LinkUtils.GetLinkPositions(cell, linkCode);
            if (positions2?.Count > 0)
            {
                positions.AddRange(positions2);
            }
            return positions;
        }

        /// <summary>
        /// 填写分部（子分部）工程统计表；
        /// </summary>
        /// <param name="command"></param>
        /// <exception cref="NY.Common.Exceptions.BizException"></exception>
        public void Handle(BuZiCollectCommand command)
        {
            // Every read and write below goes to this one control; sheet 0 of it is the template
            // page.
            AxCell cell = command.Cell;

            // 填写通用数据；
            // 格式化小数；
            string decimalString = "0";
            if (command.DecimalPoint == 0)
            {
                decimalString = "0";
            }
            else if (command.DecimalPoint == 1)
            {
                decimalString = "0.0";
            }
            else if (command.DecimalPoint == 2)
            {
                decimalString = "0.00";
            }
            else if (command.DecimalPoint == 3)
            {
                decimalString = "0.000";
            }
            else
            {
                decimalString = "0";
            }
            // 格式化小数；
            string passRateString = "0";
            if (command.PassRateDecimalDigits == 0)
            {
                passRateString = "0";
            }
            else if (command.PassRateDecimalDigits == 1)
            {
                passRateString = "0.0";
            }
            else if (command.PassRateDecimalDigits == 2)
            {
                passRateString = "0.00";
            }
            else if (command.PassRateDecimalDigits == 3)
            {
                passRateString = "0.000";
            }
            else
            {
                passRateString = "0";
            }

            // Each per-row area is resolved into its list of slot cells on the template. An area
            // with a count of zero is treated as not set, and its column is skipped everywhere
            // below.
            List<CellPosition> xhPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_XH));
            List<CellPosition> ziPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_ZI));
            List<CellPosition> xiangPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_XIANG));
            List<CellPosition> xiangAmountPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_JIAN_AMOUNT));
            List<CellPosition> xiangAmountPositions1 = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_XIANG_AMOUNT));
            List<CellPosition> jianCheckResultPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.BuZiCollectionVars.AREAVAR_CHECK_RESULT));
            // The two pass-rate areas are looked up by literal area-variable names. One holds the
            // value with a percent sign and the other without, and either or both may exist.
            List<CellPosition> passRatePositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, "合格率[]"));
            List<CellPosition> passRatePositions1 = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, "合格率不带百分号[]"));
            // Linked positions receive one summary value per page. The jian amount link has no
            // cell variable, so only its link code is used.
            List<CellPosition> xiangAmountLinkPositions = GetLinkPositions(cell, "e6020502", "分项工程数量[]");
            List<CellPosition> ziAmountLinkPositions = GetLinkPositions(cell, "e6020501", "子分部工程数量[]");
            List<CellPosition> passRateLinkPositions = GetLinkPositions(cell, "e6030709", "汇总表平均合格率[]");
            List<CellPosition> passRateLinkPositions1 = GetLinkPositions(cell, "e6030710", "汇总表平均合格率不带百分号[]");
            List<CellPosition> jianAmountLinkPositions = GetLinkPositions(cell, "e6020503", string.Empty);

            // Without serial slots there is no page capacity, so the method returns before any
            // sheet is deleted or cleared and leaves the workbook as it was.
            if (xhPositions.Count == 0)
            {
                return;
            }
            // The serial area sets how many rows a page holds, and after the return above this is
            // at least 1, so the page-count division cannot divide by zero. sheetStart 0 means the
            // first sheet is the template.
            int needItemCount = xhPositions.Count;
            int sheetStart = 0;

            // 统计页序号区域必须设置；
            if (xhPositions.Count == 0)
            {
                throw new NY.Common.Exceptions.BizException("统计页未设置“序号[]”区域");
            }
            // 统计页子分部工程名称和分项工程名称区域必须设置；
            if (ziPositions.Count == 0 && xiangPositions.Count == 0)
            {
                throw new NY.Common.Exceptions.BizException("统计页必须设置“子分部工程名称[]”或“分项工程名称[]”");
            }
            // 统计页子分部工程名称区域个数必须设置；
            if (ziPositions.Count != 0 && ziPositions.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“子分部工程名称[]”区域设定错误");
            }
            // 统计页分项工程名称区域个数必须设置；
            if (xiangPositions.Count != 0 && xiangPositions.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“分项工程名称[]”区域设定错误");
            }
            if (xiangAmountPositions.Count != 0 && xiangAmountPositions.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“检验批数量[]”区域设定错误");
            }
            if (xiangAmountPositions1.Count != 0 && xiangAmountPositions1.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“分项工程数量[]”区域设定错误");
            }
            if (jianCheckResultPositions.Count != 0 && jianCheckResultPositions.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“施工单位检查评定结果[]”区域设定错误");
            }
            if (passRatePositions.Count != 0 && passRatePositions.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“合格率[]”区域设定错误");
            }
            if (passRatePositions1.Count != 0 && passRatePositions1.Count != needItemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“合格率不带百分号[]”区域设定错误");
            }

            // 删除多余的页；
            while (true)
            {
                // Deletes the last sheet until only sheet 0 remains, since the loop stops once
                // total sheets minus 1 is less than 1. With 4 sheets it deletes 3, 2 and 1,
                // discarding pages from an earlier run before the new page count is worked out.
                if (cell.GetTotalSheets() - 1 < sheetStart + 1)
                {
                    break;
                }
                CommonUtils.DeleteSheet(cell, cell.GetTotalSheets() - 1);
            }

            // 清空数据；
            string[] clearAreaVarList = new[] { CellVars.BuZiCollectionVars.AREAVAR_CHECK_RESULT, CellVars.BuZiCollectionVars.AREAVAR_JIAN_AMOUNT, CellVars.BuZiCollectionVars.AREAVAR_XIANG_AMOUNT, CellVars.BuZiCollectionVars.AREAVAR_XIANG, CellVars.BuZiCollectionVars.AREAVAR_ZI, CellVars.BuZiCollectionVars.AREAVAR_XH, "合格率[]", "合格率不带百分号[]" };
            // Blanks every per-row slot on the template. This must happen before CopySheet below,
            // because copies take the template's contents and would otherwise carry old rows onto
            // the new pages.
            foreach (string clearAreaVar in clearAreaVarList)
            {
                List<CellPosition> positions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, clearAreaVar));
                foreach (CellPosition position in positions)
                {
                    NY.Cell.CellUtils.SetCellString(cell, position, string.Empty);
                }
            }

            // These names are single cells set through their cell variable rather than areas, so
            // they are cleared one call each.
            string[] clearNoAreaVarList = new string[] { "分项工程数量[]", "子分部工程数量[]" };
            foreach (string clearNoAreaVar in clearNoAreaVarList)
            {
                NY.Cell.CellUtils.SetCellStringByCellVar(cell, clearNoAreaVar, string.Empty);
            }

            // Accumulators shared by both branches. The linked writes after the branches read
            // them, so they hold totals over all pages.
            double passRateSum = 0;
            int passRateCount = 0;
            int xiangAmountSum = 0;
            // Assigned in each branch and then bounds every per-page loop of linked writes.
            int itemSheetCount;

            // Choosing the row source: with a xiang-name area, each xiang item from
            // GetXiangListFunc fills one row; otherwise each zi item that has a positive jian
            // amount does.
            if (xiangPositions.Count > 0)
            {
                List<BuZiCollectCommand.XiangItemModel> xiangItems = command.GetXiangListFunc.Invoke();
                // Ceiling division for the page count. For example, 23 items with 10 slots gives
                // (23 + 9) / 10 = 3 pages. With 0 items it gives 0 pages, so nothing is copied and
                // the linked loops below write nothing.
                itemSheetCount = (xiangItems.Count + needItemCount - 1) / needItemCount;
                // The template is labelled as page 1 even when no copy follows.
                cell.SetSheetLabel(sheetStart, $"第1页");
                if (itemSheetCount > 1)
                {
                    for (int i = 1; i < itemSheetCount; i++)
                    {
                        // Each extra page is a copy of the cleared template, placed at the next
                        // index and labelled with its 1-based page number.
                        CommonUtils.CopySheet(cell, sheetStart, sheetStart + i);
                        cell.SetSheetLabel(sheetStart + i, $"第{i + 1}页");
                    }
                }

                for (int i = 0; i < xiangItems.Count; i++)
                {
                    var xiangItem = xiangItems[i];
                    // Page and slot come from the item index. For example, with 10 slots, i = 23
                    // goes to page 2, slot 3, and its serial is 24.
                    int itemSheetIndex = i / needItemCount;
                    int itemXiangIndex = i % needItemCount;
                    int sheetIndexNow = sheetStart + itemSheetIndex;
                    if (xhPositions.Count > 0)
                    {
                        CellPosition position = xhPositions[itemXiangIndex];
                        // The slot object from the list is reused: its Sheet is set to the current
                        // page just before the write, and its row and column stay as on the
                        // template.
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, (i + 1).ToString());
                    }
                    if (ziPositions.Count > 0)
                    {
                        CellPosition position = ziPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        // In xiang mode the zi-name column shows the parent zi name that each
                        // xiang item supplies.
                        NY.Cell.CellUtils.SetCellString(cell, position, xiangItem.GetZiFbfxNameFunc.Invoke());
                    }
                    if (xiangPositions.Count > 0)
                    {
                        CellPosition position = xiangPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, xiangItem.GetFbfxNameFunc.Invoke());
                    }
                    if (xiangAmountPositions.Count > 0)
                    {
                        CellPosition position = xiangAmountPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        // The jian amount is added to xiangAmountSum only inside this branch. The
                        // jian amount link therefore gets 0 when the template has no such area.
                        int xiangAmount = xiangItem.GetJianAmountFunc.Invoke();
                        xiangAmountSum += xiangAmount;
                        NY.Cell.CellUtils.SetCellString(cell, position, xiangAmount.ToString());
                    }
                    if (jianCheckResultPositions.Count > 0)
                    {
                        CellPosition position = jianCheckResultPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, xiangItem.CheckResult);
                    }
                    // Either or both pass-rate areas are filled from one rate. A null rate blanks
                    // the cells and is left out of the average; for example, rates 100, 90 and
                    // null give a sum of 190 and a count of 2.
                    if (passRatePositions.Count > 0 || passRatePositions1.Count > 0)
                    {
                        CellPosition position = null;
                        if (passRatePositions.Count > 0)
                        {
                            position = passRatePositions[itemXiangIndex];
                            position.Sheet = sheetIndexNow;
                        }
                        CellPosition position1 = null;
                        if (passRatePositions1.Count > 0)
                        {
                            position1 = passRatePositions1[itemXiangIndex];
                            position1.Sheet = sheetIndexNow;
                        }
                        // The per-row rate is rounded to DecimalPoint places and formatted with
                        // decimalString. For example, DecimalPoint 1 turns 87.46 into 87.5, shown
                        // as "87.5%" or "87.5".
                        double? xiangPassRate = xiangItem.GetPassRateFunc.Invoke();
                        if (xiangPassRate.HasValue)
                        {
                            passRateSum += xiangPassRate.Value;
                            passRateCount++;
                            if (position != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position, $"{Math.Round(xiangPassRate.Value, command.DecimalPoint).ToString(decimalString)}%");
                            }
                            if (position1 != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position1, $"{Math.Round(xiangPassRate.Value, command.DecimalPoint).ToString(decimalString)}");
                            }
                        }
                        else
                        {
                            if (position != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position, string.Empty);
                            }
                            if (position1 != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position1, string.Empty);
                            }
                        }
                    }
                }
            }
            else
            {
                // Zi mode: rows come from zi items, and the xiang-amount area can be filled
                // because each zi item reports its own xiang count.
                List<BuZiCollectCommand.ZiItemModel> ziItems = command.GetZiListFunc.Invoke();
                // Only zi items with a jian amount above zero count toward pages, which matches
                // the skip inside the loop. For example, 12 items of which 3 have zero leave 9,
                // and with 10 slots that is one page.
                itemSheetCount = (ziItems.FindAll(m => m.GetJianAmountFunc.Invoke() > 0).Count + needItemCount - 1) / needItemCount;
                cell.SetSheetLabel(sheetStart, $"第1页");
                if (itemSheetCount > 1)
                {
                    for (int i = 1; i < itemSheetCount; i++)
                    {
                        CommonUtils.CopySheet(cell, sheetStart, sheetStart + i);
                        cell.SetSheetLabel(sheetStart + i, $"第{i + 1}页");
                    }
                }

                // itemIndex counts only the rows actually written, so serials and slot positions
                // stay consecutive when items are skipped, unlike the loop's i.
                int itemIndex = 0;
                for (int i = 0; i < ziItems.Count; i++)
                {
                    var ziItem = ziItems[i];
                    int xiangAmount = ziItem.GetJianAmountFunc.Invoke();
                    // A zero or negative jian amount skips the item entirely, so it takes no slot
                    // and no serial.
                    if (xiangAmount <= 0)  // 如果子分部没有发起验收批次，不生成空白检验批内容；
                    {
                        continue;
                    }
                    int itemSheetIndex = itemIndex / needItemCount;
                    int itemXiangIndex = itemIndex % needItemCount;
                    int sheetIndexNow = sheetStart + itemSheetIndex;
                    if (xhPositions.Count > 0)
                    {
                        CellPosition position = xhPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, (itemIndex + 1).ToString());
                    }
                    if (ziPositions.Count > 0)
                    {
                        CellPosition position = ziPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, ziItem.GetFbfxNameFunc.Invoke());
                    }
                    if (xiangAmountPositions.Count > 0)
                    {
                        CellPosition position = xiangAmountPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        int xiangAmount1 = ziItem.GetJianAmountFunc.Invoke();
                        xiangAmountSum += xiangAmount1;
                        NY.Cell.CellUtils.SetCellString(cell, position, xiangAmount1.ToString());
                    }
                    if (xiangAmountPositions1.Count > 0)
                    {
                        CellPosition position = xiangAmountPositions1[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        // The xiang count is nullable, and the null-conditional ToString passes
                        // null through to the cell instead of throwing.
                        NY.Cell.CellUtils.SetCellString(cell, position, ziItem.GetXiangAmountFunc.Invoke()?.ToString());
                    }
                    if (jianCheckResultPositions.Count > 0)
                    {
                        CellPosition position = jianCheckResultPositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                        NY.Cell.CellUtils.SetCellString(cell, position, ziItem.CheckResult);
                    }
                    if (passRatePositions.Count > 0 || passRatePositions1.Count > 0)
                    {
                        CellPosition position = null;
                        if (passRatePositions.Count > 0)
                        {
                            position = passRatePositions[itemXiangIndex];
                            position.Sheet = sheetIndexNow;
                        }
                        CellPosition position1 = null;
                        if (passRatePositions1.Count > 0)
                        {
                            position1 = passRatePositions1[itemXiangIndex];
                            position1.Sheet = sheetIndexNow;
                        }
                        double? xiangPassRate = ziItem.GetPassRateFunc.Invoke();
                        if (xiangPassRate.HasValue)
                        {
                            passRateSum += xiangPassRate.Value;
                            passRateCount++;
                            if (position != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position, $"{Math.Round(xiangPassRate.Value, command.DecimalPoint).ToString(decimalString)}%");
                            }
                            if (position1 != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position1, $"{Math.Round(xiangPassRate.Value, command.DecimalPoint).ToString(decimalString)}");
                            }
                        }
                        else
                        {
                            if (position != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position, string.Empty);
                            }
                            if (position1 != null)
                            {
                                NY.Cell.CellUtils.SetCellString(cell, position1, string.Empty);
                            }
                        }
                    }
                    // Advances only after a row is written, so the skipped items above never leave
                    // a gap.
                    itemIndex++;
                }
            }

            // 赋值分项工程数量-自动联系；
            if (xiangAmountLinkPositions?.Count > 0)
            {
                // The xiang count comes from the command rather than from the rows. It is written
                // at each linked position on every page, using fresh positions so the linked lists
                // keep their own Sheet values.
                string itemCountString = command.GetXiangAmountFunc.Invoke().ToString();
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in xiangAmountLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Row = item.Row,
                            Col = item.Col,
                        }, itemCountString);
                    }
                }
            }
            // 赋值子分部工程数量-自动联系；
            if (ziAmountLinkPositions?.Count > 0)
            {
                int itemCount = command.GetZiAmountFunc.Invoke();
                // A count of zero or below is shown as "/" instead of a number.
                string itemCountString = itemCount > 0 ? itemCount.ToString() : "/";
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in ziAmountLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Row = item.Row,
                            Col = item.Col,
                        }, itemCountString);
                    }
                }
            }

            // 赋值子分部合格率-自动联系；
            if (passRateLinkPositions?.Count > 0 || passRateLinkPositions1?.Count > 0)
            {
                // Averages the per-row rates gathered in the loop, rounded to
                // PassRateDecimalDigits. For example, 190 / 2 = 95 with 1 digit gives "95.0". With
                // no rates the string is empty, so the percent cell receives just "%".
                string passRatePercentString = passRateCount > 0 ? Math.Round(passRateSum / passRateCount, command.PassRateDecimalDigits).ToString(passRateString) : string.Empty;
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    if (passRateLinkPositions?.Count > 0)
                    {
                        foreach (var item in passRateLinkPositions)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                            {
                                Sheet = i,
                                Row = item.Row,
                                Col = item.Col,
                            }, $"{passRatePercentString}%");
                        }
                    }
                    if (passRateLinkPositions1?.Count > 0)
                    {
                        foreach (var item in passRateLinkPositions1)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                            {
                                Sheet = i,
                                Row = item.Row,
                                Col = item.Col,
                            }, $"{passRatePercentString}");
                        }
                    }
                }
            }

            // 赋值检验批数量-自动联系；
            if (jianAmountLinkPositions.Count > 0)
            {
                // Total of the jian amounts summed while rows were written, repeated on every
                // page.
                string itemString = xiangAmountSum.ToString();
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in jianAmountLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Row = item.Row,
                            Col = item.Col,
                        }, itemString);
                    }
                }
            }
        }

        /// <summary>
        /// 填写分项工程检验批汇总表；
        /// </summary>
        /// <param name="command"></param>
        /// <exception cref="NY.Common.Exceptions.BizException"></exception>
        public void Handle(XiangCollectCommand command)
        {
            // The same flow as the other Handle, over jian items; the row source is a single list
            // here, so there is no mode choice.
            AxCell cell = command.Cell;

            // 填写通用数据；
            // 格式化小数；
            string decimalString = "0";
            if (command.DecimalPoint == 0)
            {
                decimalString = "0";
            }
            else if (command.DecimalPoint == 1)
            {
                decimalString = "0.0";
            }
            else if (command.DecimalPoint == 2)
            {
                decimalString = "0.00";
            }
            else if (command.DecimalPoint == 3)
            {
                decimalString = "0.000";
            }
            else
            {
                decimalString = "0";
            }
            // 格式化小数；
            string passRateString = "0";
            if (command.PassRateDecimalDigits == 0)
            {
                passRateString = "0";
            }
            else if (command.PassRateDecimalDigits == 1)
            {
                passRateString = "0.0";
            }
            else if (command.PassRateDecimalDigits == 2)
            {
                passRateString = "0.00";
            }
            else if (command.PassRateDecimalDigits == 3)
            {
                passRateString = "0.000";
            }
            else
            {
                passRateString = "0";
            }

            List<CellPosition> xhPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_XH));
            // Alternative serial area whose cells get a composed serial instead of a plain running
            // number.
            List<CellPosition> gdfjXhPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_GUANGDONG_FANGJIAN_XH));
            List<CellPosition> nameStartPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_JYPMC));
            List<CellPosition> numberAreaPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_JYPRL));
            List<CellPosition> partAreaPositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_PART));
            List<CellPosition> checkResultAreaPositions1 = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT1));
            List<CellPosition> checkResultAreaPositions2 = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT2));
            List<CellPosition> passRatePositions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, "合格率[]"));
            List<CellPosition> passRatePositions1 = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, "合格率不带百分号[]"));
            // Linked single values: parent name, quantity total, jian count, two number forms and
            // two averaged pass-rate forms.
            List<CellPosition> jxgclLinkPositions = GetLinkPositions(cell, "e6020601", "分部(子分部)工程名称[]");
            List<CellPosition> gclLinkPositions = GetLinkPositions(cell, "e6020602", "分项工程工程量[]");
            List<CellPosition> jypLinkPositions = GetLinkPositions(cell, "e6020603", "检验批数量[]");
            List<CellPosition> bh97LinkPositions = GetLinkPositions(cell, "e6020604", "编号[]");
            List<CellPosition> bh52LinkPositions = GetLinkPositions(cell, "e6020605", "编号二[]");
            List<CellPosition> hzbPassRateLinkPositions = GetLinkPositions(cell, "e6030809", "汇总表平均合格率[]");
            List<CellPosition> hzbPassRateLinkPositions1 = GetLinkPositions(cell, "e6030810", "汇总表平均合格率不带百分号[]");

            // Without either serial area there is no page capacity, so the method returns with the
            // workbook untouched.
            if (xhPositions.Count == 0 && gdfjXhPositions.Count == 0)
            {
                return;
            }
            // Page capacity comes from the plain serial area, but the alternative area's count
            // overrides it when present. For example, 10 plain and 12 alternative slots give 12,
            // and the checks below compare against 12. Either way it is at least 1 here.
            int itemCount = xhPositions.Count;
            if (gdfjXhPositions.Count > 0)
            {
                itemCount = gdfjXhPositions.Count;
            }
            int sheetStart = 0;

            // 统计页序号区域必须设置；
            if (xhPositions.Count == 0 && gdfjXhPositions.Count == 0)
            {
                throw new NY.Common.Exceptions.BizException("统计页未设置“序号[]”或“ 广东房建序号[]”区域");
            }
            // 统计页检验批名称区域个数必须设置；
            if (nameStartPositions.Count != 0 && nameStartPositions.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“检验批名称[]”区域设定错误");
            }
            if (numberAreaPositions.Count != 0 && numberAreaPositions.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“检验批容量[]”区域设定错误");
            }
            if (partAreaPositions.Count != 0 && partAreaPositions.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“部位/区段[]”区域设定错误");
            }
            if (checkResultAreaPositions1.Count != 0 && checkResultAreaPositions1.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“施工单位检查评定结果[]”区域设定错误");
            }
            if (checkResultAreaPositions2.Count != 0 && checkResultAreaPositions2.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“施工单位检查结果[]”区域设定错误");
            }
            if (passRatePositions.Count != 0 && passRatePositions.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“合格率[]”区域设定错误");
            }
            if (passRatePositions1.Count != 0 && passRatePositions1.Count != itemCount)
            {
                throw new NY.Common.Exceptions.BizException("统计页“合格率不带百分号[]”区域设定错误");
            }

            // The jian list is fetched once and reused for paging, row values, the quantity total
            // and the count.
            List<XiangCollectCommand.JianItemModel> jianItems = command.GetJianListFunc.Invoke();

            // 删除多余的页；
            while (true)
            {
                // Deletes sheets from the end until only the template at index 0 remains, so the
                // page count below starts fresh.
                if (cell.GetTotalSheets() - 1 < sheetStart + 1)
                {
                    break;
                }
                CommonUtils.DeleteSheet(cell, cell.GetTotalSheets() - 1);
            }

            // 清空数据；
            string[] clearAreaVarList = new[] { CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT1, CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT2, CellVars.XiangCollectionVars.AREAVAR_JYPMC, CellVars.XiangCollectionVars.AREAVAR_JYPRL, CellVars.XiangCollectionVars.AREAVAR_PART, CellVars.XiangCollectionVars.AREAVAR_XH, CellVars.XiangCollectionVars.AREAVAR_GUANGDONG_FANGJIAN_XH, "合格率[]", "合格率不带百分号[]" };
            // Blanks every per-row slot on the template before copying, so copied pages start
            // empty.
            foreach (string clearAreaVar in clearAreaVarList)
            {
                List<CellPosition> positions = NY.Cell.CellUtils.GetCellPositions(cell, NY.Cell.CellUtils.GetAreaVarArea(cell, clearAreaVar));
                foreach (CellPosition position in positions)
                {
                    NY.Cell.CellUtils.SetCellString(cell, position, string.Empty);
                }
            }

            // Single-cell linked values are cleared by cell variable name.
            string[] clearNoAreaVarList = new string[] { "分部(子分部)工程名称[]", "检验批数量[]", "分项工程工程量[]" };
            foreach (string clearNoAreaVar in clearNoAreaVarList)
            {
                NY.Cell.CellUtils.SetCellStringByCellVar(cell, clearNoAreaVar, string.Empty);
            }

            // Ceiling division, so 25 jian items with 12 slots gives 3 pages. An empty list gives
            // 0 pages, so the linked loops below write nothing.
            int itemSheetCount = (jianItems.Count + itemCount - 1) / itemCount;
            cell.SetSheetLabel(sheetStart, $"第1页");
            if (itemSheetCount > 1)
            {
                for (int i = 1; i < itemSheetCount; i++)
                {
                    CommonUtils.CopySheet(cell, sheetStart, sheetStart + i);
                    cell.SetSheetLabel(sheetStart + i, $"第{i + 1}页");
                }
            }
            // True when the jian items carry more than one distinct name from GetFbfxNameFunc. It
            // decides below whether part names need the item name added.
            bool multiKJP = CollectionUtils.GroupBy<XiangCollectCommand.JianItemModel, string>(jianItems, m => m.GetFbfxNameFunc.Invoke()).Count > 1;

            double passRateSum = 0;
            int passRateCount = 0;
            for (int i = 0; i < jianItems.Count; i++)
            {
                var jianItem = jianItems[i];
                int itemSheetIndex = i / itemCount;
                int itemXiangIndex = i % itemCount;
                int sheetIndexNow = sheetStart + itemSheetIndex;
                // When both serial areas exist, both are written for the same row.
                if (xhPositions.Count > 0)
                {
                    CellPosition position = xhPositions[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, (i + 1).ToString());
                }
                if (gdfjXhPositions.Count > 0)
                {
                    CellPosition position = gdfjXhPositions[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, (i + 1).ToString());
                    // The alternative serial joins the item's number from GetFbfxNumberFunc with
                    // its SerialNumber padded to 3 digits. For example, "0102" with serial 7 gives
                    // "0102007".
                    NY.Cell.CellUtils.SetCellString(cell, position, jianItem.GetFbfxNumberFunc.Invoke() + jianItem.SerialNumber.ToString().PadLeft(3, '0'));
                }
                if (nameStartPositions.Count > 0)
                {
                    CellPosition position = nameStartPositions[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, jianItem.GetFbfxNameFunc.Invoke());
                }
                if (numberAreaPositions.Count > 0)
                {
                    CellPosition position = numberAreaPositions[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    // The capacity text is written as given; the quantity total below parses
                    // numbers out of these same strings.
                    NY.Cell.CellUtils.SetCellString(cell, position, jianItem.GetCapacityFunc.Invoke());
                }
                if (partAreaPositions.Count > 0)
                {
                    string partName;
                    // GetPartNameFunc may be null, and the null-conditional call then yields a
                    // null part name.
                    string capacityName = jianItem.GetPartNameFunc?.Invoke();
                    // When there is no name column and the items span several names, the name is
                    // appended so rows stay distinguishable. For example, part "3F" and name "X"
                    // give "3F(X)".
                    if (nameStartPositions.Count == 0 && multiKJP)
                    {
                        partName = $"{capacityName}({jianItem.GetFbfxNameFunc.Invoke()})";
                    }
                    else
                    {
                        partName = capacityName;
                    }
                    CellPosition position = partAreaPositions[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, partName);
                    // The control call takes column, row, then sheet, read from the slot just
                    // moved to the current page.
                    cell.SetCellFontAutoZoom(position.Col, position.Row, position.Sheet, 1);
                }


                // The same check result goes into both result areas when both exist.
                if (checkResultAreaPositions1.Count > 0)
                {
                    CellPosition position = checkResultAreaPositions1[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, jianItem.CheckResult);
                }
                if (checkResultAreaPositions2.Count > 0)
                {
                    CellPosition position = checkResultAreaPositions2[itemXiangIndex];
                    position.Sheet = sheetIndexNow;
                    NY.Cell.CellUtils.SetCellString(cell, position, jianItem.CheckResult);
                }
                // As in the other handler, a null rate blanks the cells and is left out of the
                // average, while a present rate is rounded with DecimalPoint.
                if (passRatePositions.Count > 0 || passRatePositions1.Count > 0)
                {
                    CellPosition position = null;
                    if (passRatePositions.Count > 0)
                    {
                        position = passRatePositions[itemXiangIndex];
                        position.Sheet = sheetIndexNow;
                    }
                    CellPosition position1 = null;
                    if (passRatePositions1.Count > 0)
                    {
                        position1 = passRatePositions1[itemXiangIndex];
                        position1.Sheet = sheetIndexNow;
                    }
                    double? jianItemPassRate = jianItem.GetPassRateFunc.Invoke();
                    if (jianItemPassRate.HasValue)
                    {
                        passRateSum += jianItemPassRate.Value;
                        passRateCount++;
                        if (position != null)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, position, $"{Math.Round(jianItemPassRate.Value, command.DecimalPoint).ToString(decimalString)}%");
                        }
                        if (position1 != null)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, position1, $"{Math.Round(jianItemPassRate.Value, command.DecimalPoint).ToString(decimalString)}");
                        }
                    }
                    else
                    {
                        if (position != null)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, position, string.Empty);
                        }
                        if (position1 != null)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, position1, string.Empty);
                        }
                    }
                }
            }

            // 赋值分部（子分部）工程名称-自动联系；
            if (jxgclLinkPositions?.Count > 0)
            {
                // The parent name from the command is repeated at each linked position on every
                // page.
                string itemString = command.GetFbfxBuZiNameFunc.Invoke();
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in jxgclLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Col = item.Col,
                            Row = item.Row,
                        }, itemString);
                    }
                }
            }
            // 赋值分项工程工程量-自动联系；
            if (gclLinkPositions.Count > 0)
            {
                // Adds the numbers that TotalNumberInString finds in each capacity string,
                // skipping null results. For example, results of 12.5 and 7.5 give 20, written as
                // "20"; a total of zero or below is written as "/".
                double allSum = 0;
                foreach (XiangCollectCommand.JianItemModel jianItemModel in jianItems)
                {
                    double? sum = CommonUtils.TotalNumberInString(jianItemModel.GetCapacityFunc.Invoke());
                    if (sum.HasValue)
                    {
                        allSum += sum.Value;
                    }
                }
                string itemString = allSum > 0 ? allSum.ToString() : "/";
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in gclLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Col = item.Col,
                            Row = item.Row,
                        }, itemString);
                    }
                }
            }
            // 赋值检验批数量；
            if (jypLinkPositions.Count > 0)
            {
                // The count covers every jian item in the list, whether or not it has a pass rate.
                string itemString = jianItems.Count.ToString();
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in jypLinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Col = item.Col,
                            Row = item.Row,
                        }, itemString);
                    }
                }
            }

            // 赋值“编号”前缀；
            if (bh97LinkPositions?.Count > 0)
            {
                // A number of 10 or more characters keeps its first 8, and a shorter one keeps its
                // first 6. For example, a 9-character number yields its first 6 characters.
                string bhString = command.GetFbfxNumberFunc.Invoke();
                string itemString;
                if (bhString.Length >= 10)
                {
                    itemString = StringUtils.Left(bhString, 8);
                }
                else
                {
                    itemString = StringUtils.Left(bhString, 6);
                }
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in bh97LinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Col = item.Col,
                            Row = item.Row,
                        }, itemString);
                    }
                }
            }
            // 赋值“编号二”；
            if (bh52LinkPositions?.Count > 0)
            {
                // The second number link gets the full number from the command, without trimming.
                string itemString = command.GetFbfxNumberFunc.Invoke();
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    foreach (var item in bh52LinkPositions)
                    {
                        NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                        {
                            Sheet = i,
                            Col = item.Col,
                            Row = item.Row,
                        }, itemString);
                    }
                }
            }

            // 赋值通过率-自动联系；
            if (hzbPassRateLinkPositions?.Count > 0 || hzbPassRateLinkPositions1?.Count > 0)
            {
                // The average over the rows that had a rate, rounded to PassRateDecimalDigits.
                // With no rates it is empty, so the percent form becomes "%".
                string passRatePercentString = passRateCount > 0 ? Math.Round(passRateSum / passRateCount, command.PassRateDecimalDigits).ToString(passRateString) : string.Empty;
                for (int i = sheetStart; i < itemSheetCount + sheetStart; i++)
                {
                    if (hzbPassRateLinkPositions?.Count > 0)
                    {
                        foreach (var item in hzbPassRateLinkPositions)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                            {
                                Sheet = i,
                                Col = item.Col,
                                Row = item.Row,
                            }, $"{passRatePercentString}%");
                        }
                    }
                    if (hzbPassRateLinkPositions1?.Count > 0)
                    {
                        foreach (var item in hzbPassRateLinkPositions1)
                        {
                            NY.Cell.CellUtils.SetCellString(cell, new CellPosition()
                            {
                                Sheet = i,
                                Col = item.Col,
                                Row = item.Row,
                            }, $"{passRatePercentString}");
                        }
                    }
                }
            }
        }
    }
}
