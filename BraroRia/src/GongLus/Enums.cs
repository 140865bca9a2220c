/*
 * Declares two public enums that both start at 1, so the default value 0 names no member of
 * either.
 */
using System;
using System.ComponentModel;

namespace BraroRia.GongLus
{
    public enum AmountSettingType
    {
        Multiple = 1,
        Amount,
        /// <summary>先不用！</summary>
        [Obsolete("先不用")]
        Tally,
        /// <summary>先不用！</summary>
        [Obsolete("先不用")]
        Between
    }

    public enum BaoGaoDangValueAreaType
    {
        [Description("实测值偏差值")]
        MeasuredDeviationValue = 1,
        [Description("实测值")]
        MeasuredValue,
        [Description("偏差值")]
        DeviationValue,
        [Description("设计值实测值偏差值")]
        DesignMeasuredDeviationValue
    }
}
