/*
 * Internal enum numbered 0 to 2, so Full is the default value.
 */
namespace BraroRia.Jians.Jian
{
    enum AmountParameterType
    {
        Full,
        Multiple,
        Amount
    }
}
