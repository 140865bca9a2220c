/*
 * Internal enum with Full, Multiple and Amount numbered 0 to 2.
 */
namespace BraroRia.Jians.JianV4
{
    enum AmountSettingType
    {
        Full,
        Multiple,
        Amount
    }
}
