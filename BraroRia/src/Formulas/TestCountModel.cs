/*
 * Formula model of type TestCount, whose Analyze checks only the type name. Execute writes the
 * number of values GetMZJDZList returns to the formula's own cell.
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
    /// 存放试块数量的函数
    /// </summary>
    public class TestCountModel : TestModelBase
    {
        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;

            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }

            if (!"TestCount".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new TestCountModel();
        }

        public override void Execute(ExecuteParameter parameters)
        {
            double[] mzjdzList = GetMZJDZList(parameters.Cell);
            int count = mzjdzList.Length;
            // An empty list passes null to WriteResult instead of 0.
            double? result = count > 0 ? (double?)count : (double?)null;
            WriteResult(parameters.Cell, parameters.Col, parameters.Row, result);
        }

        public override string SerializeFormula()
        {
            return "TestCount" + "{}";
        }
    }
}
