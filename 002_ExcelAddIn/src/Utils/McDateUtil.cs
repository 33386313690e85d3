using System;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Date helpers that work out period boundaries, offsets and period counts by frequency for the
    /// add-in's date parameters.
    /// </summary>
    public static class McDateUtil
    {
        /// <summary>
        /// Origin for date indexes: GetDateIndex(BASE_DATE) is 0 and 1900-01-02 is 1.
        /// </summary>
        public static readonly DateTime BASE_DATE = new DateTime(1900, 1, 1);

        /// <summary>
        /// DateTime's default value, 0001-01-01, used as the "no date" marker.
        /// </summary>
        public static readonly DateTime NULL_DATE = new DateTime();

        public static DateTime GetNextDayOfWeek(this DateTime refDate, int dayOfWeek)
        {
            // Zero (Sunday) is rejected here; only 1..6 reach the DayOfWeek overload.
            if (dayOfWeek > 0)
            {
                return refDate.GetNextDayOfWeek((DayOfWeek)dayOfWeek);
            }

            throw new ArgumentOutOfRangeException();
        }

        public static DateTime GetNextDayOfWeek(this DateTime refDate, DayOfWeek dayOfWeek)
        {
            // A target weekday equal to refDate's moves a full week ahead, so the result is always
            // after refDate.
            if (refDate.DayOfWeek == dayOfWeek)
            {
                return refDate.AddDays(7);
            }

            // Adding 7 before the modulo keeps the offset in 0..6 when the target weekday precedes
            // refDate's.
            return refDate.AddDays((((int)dayOfWeek - (int)refDate.DayOfWeek) + 7) % 7);
        }

        public static DateTime GetNextDayOfMonth(this DateTime refDate, int dayOfMonth)
        {
            if (dayOfMonth > 0)
            {
                var nextRefDate = new DateTime(refDate.Year, refDate.Month, 1);

                // When refDate is already on or past the target day this month, the search starts
                // from next month.
                if (refDate.Day >= dayOfMonth)
                {
                    nextRefDate = nextRefDate.AddMonths(1);
                }

                // Skips months too short for the target day, e.g. day 31 from April goes to May
                // 31.
                while (DateTime.DaysInMonth(nextRefDate.Year, nextRefDate.Month) < dayOfMonth)
                {
                    nextRefDate = nextRefDate.AddMonths(1);
                }

                return new DateTime(nextRefDate.Year, nextRefDate.Month, dayOfMonth);
            }

            // -1 means the last day of the month strictly after refDate; e.g. Jan 31 returns Feb
            // 28 or 29.
            if (dayOfMonth == -1)
            {
                var nextMonthDate = refDate.GetNextDayOfMonth(1);
                var lastDayOfMonth = nextMonthDate.AddDays(-1);

                // If refDate is already the month's last day, the following month's last day is
                // returned instead.
                if (refDate.Day < lastDayOfMonth.Day)
                {
                    return lastDayOfMonth;
                }

                return nextMonthDate.GetNextDayOfMonth(1).AddDays(-1);
            }

            throw new ArgumentOutOfRangeException();
        }

        public static DateTime GetNextDayOfCalendarQuarter(this DateTime refDate, int dayOfQuarter)
        {
            if (dayOfQuarter > 0)
            {
                // Day N of a quarter is counted from the previous quarter end, so day 1 is the
                // quarter's first day.
                var lastQuarterEndDate = GetLastQuarterEndDate(refDate);

                if (GetDateDifference(lastQuarterEndDate, refDate, MsFrequency.Daily) < dayOfQuarter)
                {
                    // Adding days by index lets dayOfQuarter run past the first month, e.g. day
                    // 45.
                    return McDateUtil.GetDateFromIndex(McDateUtil.GetDateIndex(lastQuarterEndDate) + dayOfQuarter);
                }

                // Day N has already passed this quarter, so it is taken from the next quarter
                // start.
                var quarterStartDate = lastQuarterEndDate.AddDays(1);
                quarterStartDate = quarterStartDate.AddMonths(3);

                return McDateUtil.GetDateFromIndex(McDateUtil.GetDateIndex(quarterStartDate.AddDays(-1)) + dayOfQuarter);
            }

            if (dayOfQuarter == -1)
            {
                // -1 means the next quarter end after refDate; a refDate that is a quarter end
                // moves on one quarter.
                var quarterEndDate = GetQuarterEndDate(refDate);

                if (quarterEndDate > refDate)
                {
                    return quarterEndDate;
                }

                return GetQuarterEndDate(quarterEndDate.AddDays(1));
            }

            throw new ArgumentOutOfRangeException();
        }


        /// <summary>
        /// Whole days since BASE_DATE; dates before 1900 give negative indexes.
        /// </summary>
        public static int GetDateIndex(DateTime date)
        {
            return (date - McDateUtil.BASE_DATE).Days;
        }

        public static DateTime GetDateFromIndex(int index)
        {
            DateTime dt = new DateTime();
            // Smallest index that maps back to a valid DateTime; anything lower returns NULL_DATE
            // instead of throwing.
            int baseNumber = (dt - McDateUtil.BASE_DATE).Days;
            if (index >= baseNumber)
            {
                dt = McDateUtil.BASE_DATE;
                return dt.AddDays(index);
            }
            else
            {
                return new DateTime();
            }
        }

        public static int GetDailyDifference(DateTime date1, DateTime date2)
        {
            return GetDateDifference(date1, date2, MsFrequency.Daily);
        }
        public static int GetMonthlyDifference(DateTime date1, DateTime date2)
        {
            return GetDateDifference(date1, date2, MsFrequency.Monthly);
        }


        public static int GetDateDifference(int dateIndex1, int dateIndex2, MsFrequency frequency)
        {
            return GetDateDifference(McDateUtil.GetDateFromIndex(dateIndex1), McDateUtil.GetDateFromIndex(dateIndex2), frequency);
        }

        public static int GetDateDifference(DateTime date1, DateTime date2, MsFrequency frequency)
        {
            switch (frequency)
            {
                case MsFrequency.Annually:
                case MsFrequency.AnnuallyIncludingYearToDate:
                    return date2.Year - date1.Year;
                case MsFrequency.Quarterly:
                    // Calendar quarters only, not elapsed time, e.g. Nov 2020 to Feb 2021 gives 4 +
                    // (0 - 3) = 1.
                    return (date2.Year - date1.Year) * 4 + ((date2.Month - 1) / 3 - (date1.Month - 1) / 3);
                case MsFrequency.Monthly:
                    return (date2.Year - date1.Year) * 12 + (date2.Month - date1.Month);
                case MsFrequency.Weekly:
                    // Whole weeks, truncated toward zero; 13 days gives 1.
                    return (int)(date2 - date1).TotalDays / 7;
                case MsFrequency.SemiAnnually:
                    // Counts calendar half-years, so January and July of the same year give 1.
                    return 2 * (date2.Year - date1.Year) + ((date2.Month - 1) / 6 - (date1.Month - 1) / 6);
                default:
                    // Daily and any other frequency count whole days, truncated toward zero.
                    return (int)(date2 - date1).TotalDays; ;
            }
        }

        /// <summary>
        /// Upper-bound day counts per period, such as 366 for a leap year, usable for sizing a day
        /// span.
        /// </summary>
        public static int GetDateCountDuringAPeriod(MsFrequency frequency)
        {
            switch (frequency)
            {
                case MsFrequency.Annually:
                case MsFrequency.AnnuallyIncludingYearToDate:
                    return 366;
                case MsFrequency.SemiAnnually:
                    return 184;
                case MsFrequency.Quarterly:
                    return 91;
                case MsFrequency.Monthly:
                    return 30;
                case MsFrequency.Weekly:
                    return 7;
                default:
                    return 1;
            }
        }

        public static int GetMonthDifference(DateTime endDate, DateTime startDate)
        {
            // Counts calendar months only, ignoring days; Jan 31 to Feb 1 gives 1.
            return (endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month;
        }

        /// <summary>
        /// The most recent Saturday on or before date; a Saturday returns itself.
        /// </summary>
        public static DateTime GetLastWeekEndDate(DateTime date)
        {
            if (date.DayOfWeek != DayOfWeek.Saturday)
            {
                // Stepping back a week first keeps the result at or before date, since the next
                // step always moves forward to Saturday.
                date = date.AddDays(-7);
            }

            date = date.AddDays(6 - (int)date.DayOfWeek);
            return date;
        }

        public static DateTime GetLastMonthEndDate(DateTime date)
        {
            // A month-end date is its own last month end; any earlier day falls back to the
            // previous month's end.
            if (date.Day < DateTime.DaysInMonth(date.Year, date.Month))
            {
                date = date.AddMonths(-1);
            }
            return GetMonthlyEndDate(date);
        }
        public static DateTime GetLastQuarterEndDate(DateTime date)
        {
            // For getting december in case of fiscal year end on december
            return GetLastQuarterEndDate(date, 12);
        }

        public static DateTime GetLastQuarterEndDate(DateTime date, int fiscalYearEndMonth)
        {
            // Months past the latest quarter-end month for that fiscal year; 0 means date is in a
            // quarter-end month.
            var delta = (date.Month + 12 - fiscalYearEndMonth) % 3;

            // In a quarter-end month but before its last day, so the previous quarter end is three
            // months back.
            if (date.Day < DateTime.DaysInMonth(date.Year, date.Month) && delta == 0)
            {
                date = date.AddMonths(-3);
            }
            else if (date.Day < DateTime.DaysInMonth(date.Year, date.Month) || delta > 0)
            {
                date = date.AddMonths(-delta);
            }

            return GetMonthlyEndDate(date);
        }

        /// <summary>
        /// Dec 31 returns itself; any other date gives Dec 31 of the previous year.
        /// </summary>
        public static DateTime GetLastYearEndDate(DateTime date)
        {
            if (date.Day < 31 || date.Month < 12)
            {
                date = new DateTime(date.Year - 1, 12, 31);
            }

            return date;
        }

        public static DateTime AllGetLastWeekEndDate(DateTime date)
        {
            // Last Saturday from today excluding today itself
            date = date.AddDays(-7);
            date = date.AddDays(6 - (int)date.DayOfWeek);
            return date;
        }

        public static DateTime AllGetLastMonthEndDate(DateTime date)
        {

            // Always the previous month's end, even when date is a month end itself.
            date = date.AddMonths(-1);

            return GetMonthlyEndDate(date);
        }
        public static DateTime AllGetLastQuarterEndDate(DateTime date)
        {
            date = date.AddMonths(-3);
            // Rounds the month up to the calendar quarter-end month (3, 6, 9, 12) of three months
            // earlier.
            return GetMonthlyEndDate(new DateTime(date.Year, date.Month % 3 == 0 ? date.Month : date.Month + (3 - date.Month % 3), 1));
        }

        public static DateTime AllGetLastYearEndDate(DateTime date)
        {
            date = new DateTime(date.Year - 1, 12, 31);
            return date;
        }

        public static DateTime GetWeekStartDate(DateTime date)
        {
            // The Sunday that begins the week ending on the GetWeekEndDate Saturday.
            return GetWeekEndDate(date).AddDays(-6);
        }

        public static DateTime GetWeekEndDate(DateTime date)
        {
            // Gives the Saturday on or after date, so a Saturday maps to itself.
            date = date.AddDays(6 - (int)date.DayOfWeek);
            return date;
        }

        public static DateTime GetMonthlyStartDate(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1);
        }

        public static DateTime GetMonthlyEndDate(DateTime dt)
        {
            // The first of the next month minus one day handles 28- to 31-day months without a
            // lookup.
            dt = dt.AddMonths(1);
            dt = GetMonthlyStartDate(dt);
            return dt.AddDays(-1);
        }

        public static DateTime GetQuerterStartDate(DateTime dt)
        {
            switch (dt.Month)
            {
                case 1:
                case 2:
                case 3:
                    return new DateTime(dt.Year, 1, 1);
                case 4:
                case 5:
                case 6:
                    return new DateTime(dt.Year, 4, 1);
                case 7:
                case 8:
                case 9:
                    return new DateTime(dt.Year, 7, 1);
                case 10:
                case 11:
                case 12:
                    return new DateTime(dt.Year, 10, 1);
                // Unreachable, because Month is always between 1 and 12.
                default:
                    return GetYearStartDate(dt);
            }
        }

        public static DateTime GetQuarterEndDate(DateTime dt)
        {
            // Going three months ahead and back to that quarter's start, minus a day, lands on the
            // current quarter's end.
            var tmpDt = dt.AddMonths(3);
            tmpDt = GetQuerterStartDate(tmpDt);
            return tmpDt.AddDays(-1);
        }

        public static DateTime GetHalfYearEndDate(DateTime dateTime)
        {
            // Rounds the month up to 6 or 12, e.g. May gives 6 - 5 = 1 extra month, so June 30.
            int extraMonthsNeeded = (int)Math.Ceiling(((double)dateTime.Month) / 6) * 6 - dateTime.Month;
            return GetMonthlyEndDate(dateTime.AddMonths(extraMonthsNeeded));
        }

        public static DateTime GetYearStartDate(DateTime dt)
        {
            return new DateTime(dt.Year, 1, 1);
        }

        public static DateTime GetYearEndDate(DateTime dt)
        {
            return new DateTime(dt.Year, 12, 31);
        }

        public static bool IsYearEndDate(DateTime dt)
        {
            return GetYearEndDate(dt) == dt;
        }

        public static bool IsQuarterEndDate(DateTime dt)
        {
            return GetQuarterEndDate(dt) == dt;
        }

        public static bool IsMonthEndDate(DateTime dt)
        {
            return GetMonthlyEndDate(dt) == dt;
        }

        public static DateTime GetPeriodStart(DateTime date, MsFrequency dateFrequency)
        {
            switch (dateFrequency)
            {
                case MsFrequency.Weekly:
                    return GetWeekStartDate(date);
                case MsFrequency.Monthly:
                    return GetMonthlyStartDate(date);
                case MsFrequency.Quarterly:
                    return GetQuerterStartDate(date);
                case MsFrequency.Annually:
                    return GetYearStartDate(date);
                // Daily and any unlisted frequency are their own period start; SemiAnnually is
                // included here.
                default:
                    return date;
            }
        }

        public static DateTime GetPeriodEnd(DateTime date, MsFrequency frequency)
        {
            switch (frequency)
            {
                case MsFrequency.Weekly:
                    return GetWeekEndDate(date);
                case MsFrequency.Monthly:
                    return GetMonthlyEndDate(date);
                case MsFrequency.Quarterly:
                    return GetQuarterEndDate(date);
                case MsFrequency.SemiAnnually:
                    return GetHalfYearEndDate(date);
                case MsFrequency.Annually:
                case MsFrequency.AnnuallyIncludingYearToDate:
                    return GetYearEndDate(date);
                default:
                    return date;
            }
        }

        public static DateTime GetLastPeriodEnd(DateTime date, MsFrequency frequency)
        {
            switch (frequency)
            {
                case MsFrequency.Weekly:
                    return GetLastWeekEndDate(date);
                case MsFrequency.Monthly:
                    return GetLastMonthEndDate(date);
                case MsFrequency.Quarterly:
                    return GetLastQuarterEndDate(date);
                case MsFrequency.SemiAnnually:
                    // The half-year end six months before the current one, e.g. Mar 15 gives Dec
                    // 31 of the previous year.
                    return GetMonthlyEndDate(GetHalfYearEndDate(date).AddMonths(-6));
                case MsFrequency.Annually:
                case MsFrequency.AnnuallyIncludingYearToDate:
                    return GetLastYearEndDate(date);

                default:
                    return date;
            }
        }

        public static System.Collections.Generic.IEnumerable<DateTime> GetPeriods(DateTime startDate, DateTime endDate, MsFrequency frequency)
        {
            // Yields period ends newest first, from the period containing endDate back to
            // startDate.
            DateTime resultDate = GetPeriodEnd(endDate, frequency);
            while (resultDate >= startDate)
            {
                yield return resultDate;
                // Stepping back a day before the lookup means a period end never returns itself,
                // so the loop always moves.
                resultDate = GetLastPeriodEnd(resultDate.AddDays(-1), frequency);
            }
        }

        public static int PeriodCount(DateTime startDate, DateTime endDate, MsFrequency freq)
        {
            int diff = GetDateDifference(startDate, endDate, freq);
            // Inclusive of both the start and end periods for every frequency, including Quarterly
            // eg. between 01-11-2020 to 01-02-2021
            diff++;
            return diff;
        }

        public static bool IsMarketOpenDate(DateTime date)
        {
            // Only weekends are treated as closed; holidays are not considered.
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }
    }
}
