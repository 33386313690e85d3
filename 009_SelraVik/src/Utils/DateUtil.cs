using System;
using SelraVik.ViewModels;

namespace SelraVik.Utils
{
    /// <summary>
    /// Checks of the date settings of time series and curves.
    /// </summary>
    public static class DateUtil
    {
        private const int DaysPerYear = 365;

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
        /// A relative curve period ("3 Months") must be less than one year, counted the way the
        /// curve dates count it: a week is 7 days, a month 30, a year 365, anything else days.
        /// </summary>
        public static bool VerifyDatePeriodForYears(int numOfTimePeriods, string period)
        {
            int days;
            if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_WEEKS, period, true) == 0)
            {
                days = numOfTimePeriods * 7;
            }
            else if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_MONTHS, period, true) == 0)
            {
                days = numOfTimePeriods * 30;
            }
            else if (string.Compare(CurveDateRange.CURVE_TIMEPERIOD_YEARS, period, true) == 0)
            {
                days = numOfTimePeriods * DaysPerYear;
            }
            else
            {
                days = numOfTimePeriods;
            }
            return days < DaysPerYear;
        }
    }
}
