/*
 * Defines the link-formula model. Each FormulaModelBase subclass parses its own text form in
 * Analyze, runs against a cell position in Execute, and writes itself back with SerializeFormula.
 * Analyzer finds every concrete subclass in this assembly once, keeps one default-constructed
 * instance of each as a prototype, and offers text to each prototype in turn. Execute receives an
 * ExecuteParameter locating the formula's cell, or the RandomExecuteParameter subclass when
 * random-generation settings are needed.
 */
using System;
using System.Collections.Generic;
using AxCELL50LibU;
using NY.Cell.Models;
using NY.Common.Delegates;

namespace BraroRia.Formulas
{
    /// <summary>
    /// 联动公式模型：由文本解析（Analyze），执行（Execute），再写回文本（SerializeFormula）
    /// </summary>
    public abstract class FormulaModelBase : IModelAnalyze<FormulaModelBase>, IModelSerialization
    {
        /// <summary>
        /// Implementations return a new model for text they recognise and null otherwise, because
        /// Analyzer treats any non-null result as a match.
        /// </summary>
        public abstract FormulaModelBase Analyze(string text);

        public abstract void Execute(ExecuteParameter parameters);

        public abstract string SerializeFormula();
    }

    /// <summary>
    /// 公式执行参数：公式所在的格子
    /// </summary>
    public class ExecuteParameter
    {
        /// <summary>
        /// Sheet, Row and Col give the position of the formula's own cell within Cell.
        /// </summary>
        public AxCell Cell { get; set; }
        public int Col { get; set; }
        public int Row { get; set; }
        public int Sheet { get; set; }
    }

    /// <summary>
    /// 生成随机数的执行参数
    /// </summary>
    public class RandomExecuteParameter : ExecuteParameter
    {
        public RandomFillingRangeType RandomFillingRange { get; set; }
        public XFunc<int> GetPassPercentFunc { get; set; }
        public int RandomPrecision { get; set; }
        public int RandomLess2Precision { get; set; }
        public int PassRateDecimalDigits { get; set; }
        /// <summary>
        /// This and FailNumberIcon correspond to the show-tag and icon options on
        /// FillRandomCommand.
        /// </summary>
        public bool UnPassRandomNumberShowTag { get; set; }
        public RandomFailNumberIconType FailNumberIcon { get; set; }
        public double NoPassMultiple { get; set; }
        /// <summary>
        /// 勾选的多评定格子
        /// </summary>
        public CellPosition MultiplePingDingPosition { get; set; }
    }

    /// <summary>
    /// 把公式文本解析成本程序集中的公式模型
    /// </summary>
    public static class Analyzer
    {
        private static readonly List<FormulaModelBase> _prototypes = new List<FormulaModelBase>();

        /// <summary>
        /// Runs once on first use of Analyzer. A concrete subclass without a public parameterless
        /// constructor makes Activator.CreateInstance throw, and that failure surfaces as a
        /// TypeInitializationException.
        /// </summary>
        static Analyzer()
        {
            foreach (var type in typeof(FormulaModelBase).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(FormulaModelBase).IsAssignableFrom(type))
                {
                    continue;
                }
                // Prototypes exist only to call Analyze on; each successful parse returns a fresh
                // model, so prototypes are never executed.
                _prototypes.Add((FormulaModelBase)Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// 不能识别的文本返回null
        /// </summary>
        public static FormulaModelBase AnalyzeModel(string text)
        {
            // The first prototype whose Analyze returns non-null wins, so two subclasses accepting
            // the same text would depend on reflection order.
            foreach (var prototype in _prototypes)
            {
                var model = prototype.Analyze(text);
                if (model != null)
                {
                    return model;
                }
            }
            return null;
        }
    }
}
