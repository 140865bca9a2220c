/*
 * Formula model of type TestFcukLambda3, whose Analyze checks only the type name and ignores
 * parameters. Execute writes the nullable result of GetFcukLambda3 to the formula's own cell.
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
    /// 存放试块 TestFcukLambda3 值的函数
    /// </summary>
    public class TestFcukLambda3Model : TestModelBase
    {

        public override FormulaModelBase Analyze(string text)
        {
            string typeName;
            string[] parameters;

            if (!FormulaUtils.SplitTypeAndParameters(text, out typeName, out parameters))
            {
                return null;
            }

            if (!"TestFcukLambda3".Equals(typeName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new TestFcukLambda3Model();
        }

        public override void Execute(ExecuteParameter parameters)
        {
            // The value is passed on unrounded, and a null result goes to WriteResult as is.
            WriteResult(parameters.Cell, parameters.Col, parameters.Row, GetFcukLambda3(parameters.Cell));
        }

        public override string SerializeFormula()
        {
            return "TestFcukLambda3" + "{}";
        }

    }
}
