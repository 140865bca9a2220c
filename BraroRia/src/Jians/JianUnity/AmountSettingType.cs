/*
 * Public enum numbered 0 to 4 with Full at 0, unlike the GongLus enum of this name, which starts
 * at Multiple = 1.
 */
namespace BraroRia.Jians.JianUnity
{
    public enum AmountSettingType
    {
        Full,
        Multiple,
        Amount,
        Tally,
        Between
    }
}
