/*
 * Adjusts jian capacities from a summary sheet. The handler loads the summary content and reads
 * name, capacity and part per row of the area variables across sheets. It checks that list against
 * the jian models supplied by the command. For each jian whose capacity differs, it loads that
 * jian's content, writes the new capacity, sends a change command and saves the content back. The
 * command's continue check runs before the comparison and before each jian, and a false result
 * returns without error.
 */
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Utils;
using BraroRia.Commands.Jians;
using BraroRia.Commands.Others;
using BraroRia.Jians.JianUnity;
using System;
using System.Collections.Generic;

namespace BraroRia.Handlers
{
    public class OtherHandlers : ICommandHandler<CapationUpdateCommand>
    {
        /// <summary>
        /// Sends the change command after a capacity has been rewritten.
        /// </summary>
        private ICommandSender _commandSender;

        public OtherHandlers(ICommandSender commandSender)
        {
            _commandSender = commandSender;
        }

        public void Handle(CapationUpdateCommand command)
        {
            var cell = command.Cell;

            CellUtils.SetContent(cell, command.XiangCellContent);
            var xhArea = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_XH);
            var xhPoss = CellUtils.GetCellPositions(cell, xhArea);

            //检验批名
            var jybmcArea = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_JYPMC);
            var jybmcPoss = CellUtils.GetCellPositions(cell, jybmcArea);

            //检验批容量
            var jybrlArea = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_JYPRL);
            var jybrlPoss = CellUtils.GetCellPositions(cell, jybrlArea);

            //部位/区段
            var bwArea = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_PART);
            var bwPoss = CellUtils.GetCellPositions(cell, bwArea);

            //判定结果1
            var check1Area = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT1);
            var check1Poss = CellUtils.GetCellPositions(cell, check1Area);

            //判定结果2
            var check2Area = CellUtils.GetAreaVarArea(cell, CellVars.XiangCollectionVars.AREAVAR_CHECK_RESULT2);
            var check2Poss = CellUtils.GetCellPositions(cell, check2Area);

            //检验批数量判定
            var jianNumber = xhPoss.Count;
            // When the first sheet's label equals 报验单 that sheet is skipped, so reading starts at
            // sheet 1 instead of 0.
            var isCat = cell.GetSheetLabel(0) == "报验单" ? 1 : 0;

            // The 序号[] area fixes the rows per sheet; the other areas must be absent or the same
            // size, and a size mismatch is reported before a missing required area.
            if (xhPoss.Count == 0) throw new BizException("统计页未设置“序号[]”区域");

            //验证表格区域是否正确
            if (jybmcPoss.Count != 0 && jybmcPoss.Count != jianNumber) throw new BizException("统计页“检验批名称[]”区域设定错误");
            if (jybrlPoss.Count != 0 && jybrlPoss.Count != jianNumber) throw new BizException("统计页“检验批容量[]”区域设定错误");
            if (bwPoss.Count != 0 && bwPoss.Count != jianNumber) throw new BizException("统计页“部位/区段[]”区域设定错误");

            if (jybrlPoss.Count == 0) throw new BizException("该表格不支持容量调整(未包含检验批容量)");
            if (jybmcPoss.Count == 0) throw new BizException("该表格不支持容量调整(未包含检验批名称)");
            if (bwPoss.Count == 0) throw new BizException("该表格不支持容量调整(未包含部位/区段)");


            List<CapationXiangJianItem> xjList = new List<CapationXiangJianItem>();

            // Each sheet contributes jianNumber items in row order, so two sheets with five rows
            // give ten items; the i-th position of each area is taken as the same row.
            for (var sheetId = isCat; sheetId < cell.GetTotalSheets(); sheetId++)
            {
                for (var rowId = 0; rowId < jianNumber; rowId++)
                {
                    var jybmcPos = jybmcPoss[rowId];
                    var jybrlPos = jybrlPoss[rowId];
                    var bwPos = bwPoss[rowId];
                    var jian = new CapationXiangJianItem
                    {
                        JianName = cell.GetCellString(jybmcPos.Col, jybmcPos.Row, sheetId),
                        Capacity = cell.GetCellString(jybrlPos.Col, jybrlPos.Row, sheetId),
                        Part = cell.GetCellString(bwPos.Col, bwPos.Row, sheetId)
                    };


                    xjList.Add(jian);
                }
            }
            //移除末尾为空的检验批
            while (true)
            {
                if (xjList.Count == 0) break;
                var lastItem = xjList[xjList.Count - 1];
                if (string.IsNullOrEmpty(lastItem.Capacity) && string.IsNullOrEmpty(lastItem.Part) && string.IsNullOrEmpty(lastItem.JianName))
                {
                    xjList.Remove(lastItem);
                }
                else
                {
                    break;
                }
            }

            if (!command.CheckContinuteFunc()) return;

            var jianModels = command.GetJianListFunc();
            // The lists must match in count and, position by position, Name against the part and
            // FbfxName against the jian name; any mismatch aborts before any capacity changes.
            if (xjList.Count != jianModels.Count) throw new BizException("检验批数据不一致，请重新汇总后再调整容量。");

            //检验批内容不一致
            for (var i = 0; i < jianModels.Count; i++)
            {
                var jian = jianModels[i];
                var xj = xjList[i];
                if (jian.Name != xj.Part || jian.FbfxName != xj.JianName)
                {
                    throw new BizException("检验批数据不一致，请重新汇总后再调整容量。");
                }
            }

            for (var i = 0; i < jianModels.Count; i++)
            {
                // Returning here keeps capacities already changed for earlier items.
                if (!command.CheckContinuteFunc()) return;

                var jian = jianModels[i];
                var xj = xjList[i];
                if (jian.Name == xj.Part && jian.FbfxName == xj.JianName)
                {
                    //需要进行容量调整
                    var cellContent = jian.GetCellContentFunc();
                    // Loads this item's own content into the same cell control the summary was
                    // read from.
                    CellUtils.SetContent(cell, cellContent);
                    if (JianUtils.IsJian(cell))
                    {
                        var jianCell = JianUtils.GetJian(cell);
                        if (jianCell != null && jianCell.CapacityPosition != null)
                        {
                            // Only a differing capacity is written; equal values send no command
                            // and save nothing.
                            if (xj.Capacity != CellUtils.GetCellString(cell, jianCell.CapacityPosition))
                            {
                                CellUtils.SetCellString(cell, jianCell.CapacityPosition, xj.Capacity);
                                // The pass percent is drawn from RandomPassPercent to 100
                                // inclusive, since Next excludes its upper bound of 101.
                                _commandSender.Send(new JianV4CellChangeCommand
                                {
                                    Cell = cell,
                                    BuildRandom = command.BuildRandom,
                                    GetPassPercentFunc = () => RandomUtils.CreateRandom().Next(command.RandomPassPercent, 101),
                                    CheckRecordFormatContent = command.JianCheckRecordFormat,
                                    ChangePosition = jianCell.CapacityPosition
                                });
                                // Saves the cell content as it stands after the change command is
                                // sent.
                                jian.SaveCellContentAction(CellUtils.GetContent(cell));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one row's jian name, capacity and part text as read from a sheet, for comparison
        /// with the jian models.
        /// </summary>
        class CapationXiangJianItem
        {
            public string JianName { get; set; }

            public string Capacity { get; set; }

            public string Part { get; set; }
        }
    }
}
