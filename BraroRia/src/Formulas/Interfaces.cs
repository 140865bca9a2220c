/*
 * Declares internal contracts: one returns a formula string, the other builds a
 * FormulaModelBase-derived T from text.
 */
namespace BraroRia.Formulas
{
    internal interface IModelSerialization
    {
        string SerializeFormula();
    }

    internal interface IModelAnalyze<T> where T : FormulaModelBase
    {
        T Analyze(string text);
    }
}
