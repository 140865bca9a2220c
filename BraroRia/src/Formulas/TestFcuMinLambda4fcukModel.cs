/*
 * Formula model of type TestFcuMinLambda4fcuk, whose Analyze checks only the type name and ignores
 * parameters. Execute turns the nullable result of GetFcuMinLambda4fcuk into a sign and writes it
 * to the formula's own cell.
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
    /// 存放试块 TestFcuMinLambda4fcuk 值的函数
    /// </summary>
    public class TestFcuMinLambda4fcukModel : TestModelBase
    {

        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;

            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }

            if (!"TestFcuMinLambda4fcuk".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new TestFcuMinLambda4fcukModel();
        }

        public override void Execute(ExecuteParameter parameters)
        {
            string strValue;
            bool? b = GetFcuMinLambda4fcuk(parameters.Cell);
            if (b.HasValue)
            {
                // true gives "≥" and false gives "<"; a null result writes an empty string.
                strValue = b.Value ? "≥" : "<";
            }
            else
            {
                strValue = string.Empty;
            }
            WriteResult(parameters.Cell, parameters.Col, parameters.Row, strValue);
        }

        public override string SerializeFormula()
        {
            return "TestFcuMinLambda4fcuk" + "{}";
        }

    }
}
