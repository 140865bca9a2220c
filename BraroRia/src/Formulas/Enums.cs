/*
 * Declares two enums numbered implicitly from 0, so MoRen is 4 and SelectedCells is 1.
 */
namespace BraroRia.Formulas
{
    public enum RandomFailNumberIconType
    {
        ShanJiaoXing,
        YuanXing,
        FangXing,
        Kongbai,
        MoRen
    }

    public enum RandomFillingRangeType
    {
        All,
        SelectedCells,
        HasValueCells
    }
}
