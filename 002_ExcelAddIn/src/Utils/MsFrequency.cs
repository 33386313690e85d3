/*
 * Numbers twelve frequencies from 0 (None, the default) to 11 (AnnuallyIncludingYearToDate) in
 * declaration order.
 */
namespace ExcelAddIn.Utils
{
    public enum MsFrequency
    {
        None,
        Daily,
        Weekly,
        QuarterMonthly,
        SemiMonthly,
        Monthly,
        Bimonthly,
        Quarterly,
        SemiAnnually,
        Annually,
        Irregular,
        AnnuallyIncludingYearToDate
    }
}
