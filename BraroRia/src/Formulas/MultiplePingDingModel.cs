/*
 * Parses, serializes and runs the "MultiplePingDing{...}" link formula. Analyze accepts only that
 * type name, compared case-insensitively, and only exactly seven numeric parameters. It stores the
 * two allowed bounds in sorted order. Execute acts only for the selected cell. That cell is the
 * explicit MultiplePingDingPosition when one is given, otherwise the formula's own cell if it is
 * checked in the editor. In that case Execute hands the region to a SinglePingDingModel built from
 * these values.
 */
using System;
using BraroRia.Utils;
using NY.Cell;
using NY.Cell.Models;

namespace BraroRia.Formulas
{
    /// <summary>
    /// 多评定：一个评定区域对应多个可勾选的格子，每个勾选格子带一个 "MultiplePingDing{...}" 公式
    /// （c1;r1;c2;r2;sheet;min;max），勾选哪个格子就按哪个格子的范围生成该区域。
    /// </summary>
    public class MultiplePingDingModel : FormulaModelBase
    {
        public int StartCol { get; set; }

        public int StartRow { get; set; }

        public int EndCol { get; set; }

        public int EndRow { get; set; }

        public int Sheet { get; set; }

        public double AllowMinValue { get; set; }

        public double AllowMaxValue { get; set; }

        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;
            // Text that cannot be split into a type name and parameters is rejected here, so other
            // formula types fall through to their own prototypes.
            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }
            if (!"MultiplePingDing".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Exactly seven parameters are required: four region coordinates, the sheet, then the
            // minimum and maximum.
            if (parameters == null || parameters.Length != 7)
            {
                return null;
            }
            int startCol, startRow, endCol, endRow, sheet;
            double allowMinValue, allowMaxValue;
            // Both double.TryParse and the interpolation in SerializeFormula use the current
            // culture, so decimal bounds round-trip as long as the culture stays the same. Any
            // non-numeric part rejects the whole text.
            if (!int.TryParse(parameters[0], out startCol) || !int.TryParse(parameters[1], out startRow)
                || !int.TryParse(parameters[2], out endCol) || !int.TryParse(parameters[3], out endRow)
                || !int.TryParse(parameters[4], out sheet)
                || !double.TryParse(parameters[5], out allowMinValue) || !double.TryParse(parameters[6], out allowMaxValue))
            {
                return null;
            }
            // The bounds are normalised, so text with min 5 and max 2 is stored as AllowMinValue 2
            // and AllowMaxValue 5, and is written back in that order.
            return new MultiplePingDingModel
            {
                StartCol = startCol,
                StartRow = startRow,
                EndCol = endCol,
                EndRow = endRow,
                Sheet = sheet,
                AllowMinValue = Math.Min(allowMinValue, allowMaxValue),
                AllowMaxValue = Math.Max(allowMinValue, allowMaxValue)
            };
        }

        public override string SerializeFormula()
        {
            // The doubled braces produce literal "{" and "}", so the output matches the form
            // Analyze accepts.
            return $"MultiplePingDing{{{StartCol};{StartRow};{EndCol};{EndRow};{Sheet};{AllowMinValue};{AllowMaxValue}}}";
        }

        /// <summary>
        /// 只在公式所在格子被勾选时生成：指定了 MultiplePingDingPosition 时必须是该格子，
        /// 否则看该格子的勾选状态。生成方式同单评定（上下限不封顶）。
        /// </summary>
        public override void Execute(ExecuteParameter parameters1)
        {
            // The cast throws InvalidCastException if a plain ExecuteParameter is passed, so
            // callers must supply a RandomExecuteParameter.
            RandomExecuteParameter parameters = (RandomExecuteParameter)parameters1;
            var ownPosition = new CellPosition { Col = parameters.Col, Row = parameters.Row, Sheet = parameters.Sheet };
            // An explicit position takes precedence, and the checkbox state is then ignored. Every
            // other MultiplePingDing cell returns early, so only one region is generated.
            if (parameters.MultiplePingDingPosition != null)
            {
                if (!parameters.MultiplePingDingPosition.EqualPosition(ownPosition))
                {
                    return;
                }
            }
            else if (!CellUtils.GetCheckStatusInEditing(parameters.Cell, ownPosition))
            {
                return;
            }

            // The same parameters object is passed on, so the inner model sees the same cell and
            // random settings, with NoPassMultiple carried over as OverweightMultiples.
            new SinglePingDingModel
            {
                StartCol = StartCol,
                StartRow = StartRow,
                EndCol = EndCol,
                EndRow = EndRow,
                Sheet = Sheet,
                AllowMinValue = AllowMinValue,
                AllowMaxValue = AllowMaxValue,
                OverweightMultiples = parameters.NoPassMultiple
            }.Execute(parameters);
        }
    }
}
