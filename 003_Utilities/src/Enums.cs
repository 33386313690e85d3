/*
 * Enumerations with no behaviour of their own; members count up from zero in declaration order
 * unless they are given an explicit value.
 */
using System.ComponentModel.DataAnnotations;

namespace Utilities
{
    /// <summary>
    /// The default IXTEVIKFreq is DayToDay (0), and None is 7.
    /// </summary>
    public enum IXTEVIKFreq
    {
        DayToDay,
        Daily,
        Weekly,
        Monthly,
        Quarterly,
        SemiAnnually,
        Yearly,
        None,
        Auto,
        BDay,
        WEnd,
        MEnd,
        QEnd,
        SEnd,
        YEnd,
        /// <summary>
        /// CURRENT and NONE share None's value, and the upper-case names below alias earlier
        /// members, so they add no new values and ToString on such a value may print either name.
        /// </summary>
        CURRENT = None,
        DAILY = Daily,
        MONTHLY = Monthly,
        QUARTERLY = Quarterly,
        YEARLY = Yearly,
        NONE = None
    }

    public enum IXTEVIKPorY
    {
        P,
        Y,
    }

    public enum IXTEVIKDays
    {
        C,
        W,
        T
    }

    public enum IXTEVIKFill
    {
        B,
        C,
        P,
        Z
    }

    public enum IXTEVIKSort
    {
        A,
        D,
        C,
        R
    }

    public enum IXTEVIKCorR
    {
        C,
        R
    }

    public enum IXTEVIKDateFmt
    {
        T,
        N,
        R
    }

    public enum IXTEVIKQuote
    {
        C,
        A,
        G
    }

    public enum StepTypeEnum
    {
        Monthly,
        Hourly,
        Daily,
        /// <summary>
        /// The Display attribute gives Minute the label "30-Minute" for code that reads
        /// DataAnnotations names; the member's own name and value are unchanged.
        /// </summary>
        [Display(Name = "30-Minute")]
        Minute,
        Quarter,
        Season,
        Year,
        Biannual,
        Intraday,
        /// <summary>
        /// Seasonal and Yearly reuse the values of Season (5) and Year (6), so they are aliases,
        /// not new steps.
        /// </summary>
        Seasonal = Season,
        Yearly = Year
    }

    public enum MSHoldingFreq
    {
        All,
        Daily,
        Monthly,
        Quarterly,
        Yearly
    }

    public enum MSHoldingType
    {
        ALL,
        CASH,
        STOCKS,
        BONDS,
        OTHER
    }
}
