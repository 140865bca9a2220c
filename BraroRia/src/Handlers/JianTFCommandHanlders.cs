/*
 * Fills the quantity, check-count, pass/fail, record and result cells of a TF-format inspection
 * lot from its capacity cell. Handle reacts to a changed cell. A capacity change rebuilds every
 * project through BuildProjectData. A check-count change rebuilds only the project that owns that
 * cell, using the entered count. BuildProject computes and writes one project from the
 * part-to-amount map built by JianV41CommandHanlders.GenerateCapacityAmounts. The pass percentage
 * functions are called only when random results are generated.
 */
using System;
using System.Collections.Generic;
using AxCELL50LibU;
using BraroRia.Commands.Jians;
using BraroRia.Jians.JianTF;
using BraroRia.Utils;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;

namespace BraroRia.Handlers
{
    /// <summary>
    /// 检验批（TF 格式）：由容量按各项目关联的部位算出数量、检查数量，
    /// 并按主控/一般项目的合格率生成合格数、不合格数、检查记录和检查结果。
    /// </summary>
    public class JianTFCommandHanlders : ICommandHandler<JianTFCellChangeCommand>
    {
        internal enum BuildRange
        {
            Full,
            HasContext,
            Selected
        }

        /// <summary>
        /// 按范围重建各项目：Full 全部；HasContext 已有检查数量、记录或结果的项目；Selected 检查记录在选中区域内的项目。
        /// 容量为空或无法解析时不做任何修改。
        /// </summary>
        internal static void BuildProjectData(BuildRange range, AxCell cell, JianTF jian, bool random, string recordFormat
            , XFunc<int> getPrimaryProjectQualifiedPercentFunc, XFunc<int> getCommonProjectQualifiedPercentFunc)
        {
            if (jian?.CapacityPosition == null || jian.Projects == null)
            {
                return;
            }
            // The capacity is read from the cell being edited. A null map means the text could not
            // be turned into capacities, and then nothing is written.
            var capacityAmounts = JianV41CommandHanlders.GenerateCapacityAmounts(CellUtils.GetCellStringInEditing(cell, jian.CapacityPosition));
            if (capacityAmounts == null)
            {
                return;
            }
            // The selection is read only for the Selected range, and only once for all projects.
            CellArea selectedArea = range == BuildRange.Selected ? CellUtils.GetSelectedArea(cell) : null;
            foreach (var project in jian.Projects)
            {
                bool allowBuild;
                switch (range)
                {
                    case BuildRange.Full:
                        allowBuild = true;
                        break;
                    case BuildRange.HasContext:
                        allowBuild = HasContext(cell, project.CheckAmountPosition) || HasContext(cell, project.RecordPosition) || HasContext(cell, project.ResultPosition);
                        break;
                    case BuildRange.Selected:
                        // A project without a record cell is never picked by selection.
                        allowBuild = project.RecordPosition != null && selectedArea != null && CellUtils.CheckAreaIncludePostion(selectedArea, project.RecordPosition);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(range));
                }
                if (allowBuild)
                {
                    BuildProject(cell, project, capacityAmounts, null, random, recordFormat, getPrimaryProjectQualifiedPercentFunc, getCommonProjectQualifiedPercentFunc);
                }
            }
        }

        /// <summary>
        /// 数量 = 关联部位（没有关联部位时为全部部位）容量之和；检查数量：全数检查时为数量，
        /// 否则为给定的检查数量，没有时按容量取最小抽样数量（不超过数量）。
        /// </summary>
        private static void BuildProject(AxCell cell, Project project, Dictionary<string, double> capacityAmounts, int? checkAmount, bool random, string recordFormat
            , XFunc<int> getPrimaryProjectQualifiedPercentFunc, XFunc<int> getCommonProjectQualifiedPercentFunc)
        {
            double amount = 0;
            foreach (var pair in capacityAmounts)
            {
                // A capacity counts for this project when its key is empty, when the project has
                // no related parts, or when its key is among them. Example: capacities {"": 2, A:
                // 3.5, B: 4} give 5.5 for a project related to A and 9.5 for a project without
                // related parts.
                if (string.IsNullOrEmpty(pair.Key) || !(project.RelationParts?.Count > 0) || project.RelationParts.Contains(pair.Key))
                {
                    amount += pair.Value;
                }
            }
            // The sum is rounded up, so 5.5 becomes 6. This total also caps both check counts
            // below.
            int total = Convert.ToInt32(Math.Ceiling(amount));
            // The minimum sample is taken by GetTallyAmount from the amount before rounding, and
            // it never exceeds the total.
            int minCheckAmount = project.IsCheckAll ? total : Math.Min(CommonUtils.GetTallyAmount(amount), total);
            // An explicit checkAmount replaces the minimum but is still capped, so entering 50
            // against a total of 6 writes 6.
            int check = project.IsCheckAll ? total : Math.Min(checkAmount ?? minCheckAmount, total);

            SetText(cell, project.AmountPosition, total.ToString());
            SetText(cell, project.AmountTotalPosition, total.ToString());
            // Check-all projects show 全 in the per-item cells and the number in the total cells.
            SetText(cell, project.MinCheckAmountPosition, project.IsCheckAll ? "全" : minCheckAmount.ToString());
            SetText(cell, project.CheckAmountPosition, project.IsCheckAll ? "全" : check.ToString());
            SetText(cell, project.CheckAmountTotalPosition, check.ToString());

            if (random)
            {
                var percent = project.IsPrimary ? getPrimaryProjectQualifiedPercentFunc() : getCommonProjectQualifiedPercentFunc();
                // Passes are rounded up. Check 10 at 85% gives ceil(8.5) = 9 passes, 1 failure and
                // a rate of 90%.
                int pass = Convert.ToInt32(Math.Ceiling(check * percent / 100.0));
                int noPass = check - pass;
                // A check count of zero gives 0% instead of a division by zero.
                string rate = (check == 0 ? 0 : Math.Round(pass * 100.0 / check, 1)) + "%";
                SetText(cell, project.UnqualifiedAmountPosition, noPass.ToString());
                // When recordFormat is null, the whole Replace chain is null.
                SetText(cell, project.RecordPosition, recordFormat?.Replace(JianCheckResultUtils.FORMAT_ZS, check.ToString()).Replace(JianCheckResultUtils.FORMAT_HGS, pass.ToString())
                    .Replace(JianCheckResultUtils.FORMAT_BHGS, noPass.ToString()).Replace(JianCheckResultUtils.FORMAT_HGL, rate));
                // With no failures the result is the qualified text or √. Otherwise it is the
                // unqualified text, falling back to the rate.
                SetText(cell, project.ResultPosition, noPass == 0 ? (project.ResultFormat?.QualifiedContent ?? "√") : (project.ResultFormat?.UnqualifiedContent ?? rate));
            }
            else
            {
                SetText(cell, project.UnqualifiedAmountPosition, string.Empty);
                // Only the total is filled in. The other placeholders become a single space, and
                // the fail and result cells are cleared.
                SetText(cell, project.RecordPosition, recordFormat?.Replace(JianCheckResultUtils.FORMAT_ZS, check.ToString()).Replace(JianCheckResultUtils.FORMAT_HGS, " ")
                    .Replace(JianCheckResultUtils.FORMAT_BHGS, " ").Replace(JianCheckResultUtils.FORMAT_HGL, " "));
                SetText(cell, project.ResultPosition, string.Empty);
            }
        }

        private static void SetText(AxCell cell, CellPosition position, string text)
        {
            if (position != null)
            {
                CellUtils.SetCellString(cell, position, text);
            }
        }

        private static bool HasContext(AxCell cell, CellPosition position)
        {
            // Text made only of whitespace counts as empty.
            return position != null && !string.IsNullOrWhiteSpace(CellUtils.GetCellString(cell, position));
        }

        /// <summary>
        /// 容量变化时重建全部项目；某项目的检查数量变化时按新的检查数量重建该项目。
        /// </summary>
        public void Handle(JianTFCellChangeCommand command)
        {
            var jian = JianTFUtils.GetJian(command.Cell);
            if (jian?.CapacityPosition == null || !(jian.Projects?.Count > 0))
            {
                return;
            }
            // A capacity change rebuilds everything and stops here, so the check-count branch
            // handles only other cells.
            if (jian.CapacityPosition.EqualPosition(command.ChangePosition))
            {
                BuildProjectData(BuildRange.Full, command.Cell, jian, command.BuildRandom, command.CheckRecordFormatContent
                    , command.GetPrimaryProjectQualifiedPercentFunc, command.GetCommonProjectQualifiedPercentFunc);
                return;
            }
            // Here the capacity's stored text is read, while the check count below is read from
            // the cell being edited.
            var capacityAmounts = JianV41CommandHanlders.GenerateCapacityAmounts(CellUtils.GetCellString(command.Cell, jian.CapacityPosition));
            if (capacityAmounts == null)
            {
                return;
            }
            foreach (var project in jian.Projects)
            {
                // Edits to a check-all project's count are ignored, because BuildProject always
                // sets that count to the total.
                if (project.IsCheckAll || !command.ChangePosition.EqualPosition(project.CheckAmountPosition))
                {
                    continue;
                }
                int checkAmount;
                // Text that is not a whole number, or is negative, leaves the project's cells
                // unchanged.
                if (int.TryParse(CellUtils.GetCellStringInEditing(command.Cell, project.CheckAmountPosition)?.Trim(), out checkAmount) && checkAmount >= 0)
                {
                    BuildProject(command.Cell, project, capacityAmounts, checkAmount, command.BuildRandom, command.CheckRecordFormatContent
                        , command.GetPrimaryProjectQualifiedPercentFunc, command.GetCommonProjectQualifiedPercentFunc);
                }
            }
        }
    }
}
