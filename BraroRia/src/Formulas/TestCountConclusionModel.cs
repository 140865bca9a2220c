/*
 * Formula model of type TestCountConclusion, whose Analyze checks only the type name. Execute
 * builds a two-line text comparing the mean and the minimum of the GetMZJDZList values against
 * thresholds from the base methods, showing each side rounded to two decimals with ≥ or < between
 * them. Fewer than 10 values use the Lambda3 and Lambda4 thresholds; 10 or more use Lambda1Sfcu
 * and Lambda2.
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
    /// <summary>
    /// 存放试块八度值的试算函数结论。比较用，无其他意义
    /// </summary>
    public class TestCountConclusionModel : TestModelBase
    {
        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;

            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }

            if (!"TestCountConclusion".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new TestCountConclusionModel();
        }

        public override void Execute(ExecuteParameter parameters)
        {
            string strValue = string.Empty;

            double[] mzjdzList = GetMZJDZList(parameters.Cell);
            // An empty value list skips everything and writes an empty string.
            if (CollectionUtils.HasLength(mzjdzList))
            {
                double? mean = CollectionUtils.Average(mzjdzList, m => m);
                double fcuMin = CollectionUtils.Min(mzjdzList, m => m);

                // The count alone picks the threshold pair; with exactly 10 values the second
                // branch is taken.
                if (mzjdzList.Length < 10)
                {
                    double? fcuK_Lambda3 = GetFcukLambda3(parameters.Cell);
                    double? fcuK_Lambda4 = GetFcukLambda4(parameters.Cell);
                    // If the mean or either threshold has no value, the text stays empty instead
                    // of showing a partial conclusion.
                    if (mean.HasValue && fcuK_Lambda3.HasValue && fcuK_Lambda4.HasValue)
                    {
                        // The sign compares unrounded values, so a mean of 25.004 against a
                        // threshold of 25.0049 shows "25<…25" even though both display as 25.
                        string conclusion = $"mfcu={Math.Round(mean.Value, 2)}{(mean.Value >= fcuK_Lambda3.Value ? "≥" : "<")}λ\uE032fcu,k={Math.Round(fcuK_Lambda3.Value, 2)}";
                        conclusion += Environment.NewLine;
                        conclusion += $"fcu,min={Math.Round(fcuMin, 2)}{(fcuMin >= fcuK_Lambda4.Value ? "≥" : "<")}λ\uE033fcu,k={Math.Round(fcuK_Lambda4.Value, 2)}";
                        strValue = conclusion;
                    }
                }
                else
                {
                    double? fcuK_Lambda1Sfcu = GetFcukLambda1Sfcu(parameters.Cell);
                    double? fcuK_Lambda2 = GetFcukLambda2(parameters.Cell);
                    if (mean.HasValue && fcuK_Lambda1Sfcu.HasValue && fcuK_Lambda2.HasValue)
                    {
                        string conclusion = $"mfcu={Math.Round(mean.Value, 2)}{(mean.Value >= fcuK_Lambda1Sfcu.Value ? "≥" : "<")}fcu,k+λ\uE030Sfcu={Math.Round(fcuK_Lambda1Sfcu.Value, 2)}";
                        conclusion += Environment.NewLine;
                        conclusion += $"fcu,min={Math.Round(fcuMin, 2)}{(fcuMin >= fcuK_Lambda2.Value ? "≥" : "<")}λ\uE031fcu,k={Math.Round(fcuK_Lambda2.Value, 2)}";
                        strValue = conclusion;
                    }

                }
            }

            WriteResult(parameters.Cell, parameters.Col, parameters.Row, strValue);
        }

        public override string SerializeFormula()
        {
            return "TestCountConclusion" + "{}";
        }
    }
}
