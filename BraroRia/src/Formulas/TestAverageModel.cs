/*
 * Formula model of type TestAverage. Analyze accepts that type name in any letter case and ignores
 * its parameters. Execute writes the mean of the GetMZJDZList values to the formula's own cell
 * through WriteResult, or an empty string when no mean is available.
 */
using NY.Common.Utils;
using NY.Common;
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using System;
using BraroRia.Utils;

namespace BraroRia.Formulas
{
    public class TestAverageModel : TestModelBase
    {
        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;

            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }

            if (!"TestAverage".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new TestAverageModel();
        }

        public override void Execute(ExecuteParameter parameters)
        {
            double[] mzjdzList = GetMZJDZList(parameters.Cell);
            double? mean = CollectionUtils.Average(mzjdzList, m => m);
            string strValue = null;
            if (mean.HasValue)
            {
                // Rounds to one decimal with banker's rounding, so 30.25 becomes 30.2.
                strValue = Math.Round(mean.Value, 1).ToString();
            }
            else
            {
                strValue = string.Empty;
            }

            WriteResult(parameters.Cell, parameters.Col, parameters.Row, strValue);
        }

        public override string SerializeFormula()
        {
            return "TestAverage" + "{}";
        }
    }
}
