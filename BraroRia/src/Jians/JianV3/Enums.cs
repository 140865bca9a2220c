/*
 * Declares two internal enums; ProjectType starts at 1 and gives each member Description text.
 */
using System.ComponentModel;

namespace BraroRia.Jians.JianV3
{
    enum ProjectType
    {
        [Description("主控项目")] Primary = 1,
        [Description("一般项目")] Common = 2
    }

    enum AmountSettingType
    {
        Full,
        Multiple,
        Amount
    }
}
