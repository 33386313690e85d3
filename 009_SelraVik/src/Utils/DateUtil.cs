using System;
using SelraVik.ViewModels;

namespace SelraVik.Utils
{
    /// <summary>
    /// Checks of the date settings of time series and curves.
    /// </summary>
    public static class DateUtil
    {
        /// <summary>
        /// The from date must not come after the to date (one day is allowed).
        /// </summary>
        public static bool VerifyDateTimeSettings(DateTime from, DateTime to)
        {
            return from <= to;
        }

        /// <summary>
        /// A curve must span less than one year.
        /// </summary>
        public static bool VerifyDateTimeLessThan1Year(DateTime from, DateTime to)
        {
            return to < from.AddYears(1);
        }

        /// <summary>
        /// A relative curve period ("3 Months") must be less than one year, counted back from
        /// today the way the curve dates count it (AddDays, AddMonths, AddYears).
        /// </summary>
        public static bool VerifyDatePeriodForYears(int numOfTimePeriods, string period)
        {
            DateTime to = DateTime.Today;
            DateTime from;
            if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_WEEKS, period, true) == 0)
            {
                from = to.AddDays(numOfTimePeriods * -7);
            }
            else if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_MONTHS, period, true) == 0)
            {
                from = to.AddMonths(numOfTimePeriods * -1);
            }
            else if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_YEARS, period, true) == 0)
            {
                from = to.AddYears(numOfTimePeriods * -1);
            }
            else
            {
                from = to.AddDays(numOfTimePeriods * -1);
            }
            return VerifyDateTimeLessThan1Year(from, to);
        }
    }
}
