/*
 * Date helpers for EPI requests: ISO and locale formatting, mapping single-letter dash-code
 * frequencies to MsFrequency, weekend skipping, period bounds from McDateUtil, parsing OLE
 * Automation numbers, and moving dates by dash-code periods. MoveDashcodeDate combines
 * getDashCodeFrequency, FrequencyUtil.DateMove and getFreqEndDay, with separate rules for each
 * letter. IsValidDateAndDateRange checks user-entered ranges and reports problems in message
 * boxes.
 */
using System;
using System.Linq;
using Utilities;
using ExcelAddIn.UI.Investments.Models;

namespace ExcelAddIn.Utils
{
    public static class EPIDateUtil
    {
        public static readonly string ISOfmt = "yyyy-MM-dd";

        /**
         * Convert Date object into EPi api/ iso string (yyyy-mm-dd)
         */

        public static string getISODate(DateTime dt)
        {
            return dt.ToString(ISOfmt);
        }

        /// <summary>
        /// Uses the date pattern from LocaleInfo, so the output follows the user's locale rather
        /// than ISO.
        /// </summary>
        public static string getLocalDate(DateTime dt)
        {
            return dt.ToString(LocaleInfo.getDateFormat());
        }

        /// <summary>
        /// Several letters share one enum value ("c" gives Monthly; "g", "y" and "x" give
        /// Annually), which is why MoveDashcodeDate branches on the letter itself. Unknown letters,
        /// uppercase letters and null give None.
        /// </summary>
        public static MsFrequency getDashCodeFrequency(string freq)
        {
            MsFrequency cse;
            // DH FREQUENCY explanation.
            // ws_freq - d = daily, w = weekly, m = monthly, q = quarterly, s = semi, c = cyclical, g = triennial, y = annual, x = yrend
            switch (freq)
            {
                case "d":
                    cse = MsFrequency.Daily;
                    break;
                case "w":
                    cse = MsFrequency.Weekly;
                    break;
                case "m":
                    cse = MsFrequency.Monthly;
                    break;
                case "q":
                    cse = MsFrequency.Quarterly;
                    break;
                case "s":
                    cse = MsFrequency.SemiAnnually;
                    break;
                case "c":
                    cse = MsFrequency.Monthly; //cyclical
                    break;
                case "g":
                    cse = MsFrequency.Annually; //tri
                    break;
                case "y":
                    cse = MsFrequency.Annually;
                    break;
                case "x":
                    cse = MsFrequency.Annually;
                    break;
                default:
                    cse = MsFrequency.None;
                    break;
            }
            return cse;
        }

        public static bool isWeekend(DateTime dt)
        {
            if (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday)
                return true;
            return false;
        }

        /// <summary>
        /// Weekdays are left as they are. Sunday moving backward takes two steps to reach Friday;
        /// Saturday moving forward takes two steps to reach Monday.
        /// </summary>
        public static void skipWeekend(ref DateTime dt, bool backward)
        {
            // When backward is true, a Saturday moves back to Friday; otherwise it moves forward to
            // Monday.
            while (isWeekend(dt))
            {
                if (backward)
                    dt = dt.AddDays(-1);
                else
                    dt = dt.AddDays(1);
            }
        }

        /// <summary>
        /// True when the date equals the period end that McDateUtil gives for it.
        /// </summary>
        public static bool isLastDay(DateTime from, MsFrequency freq)
        {
            return getFreqEndDay(from, freq).Equals(from);
        }

        public static DateTime getFreqStartDay(DateTime from, MsFrequency freq)
        {
            return McDateUtil.GetPeriodStart(from, freq);
        }

        public static DateTime getFreqEndDay(DateTime from, MsFrequency freq)
        {
            return McDateUtil.GetPeriodEnd(from, freq);
        }

        public static DateTime getLastFreqEndDay(DateTime from, MsFrequency freq)
        {
            return McDateUtil.GetLastPeriodEnd(from, freq);
        }

        /**
         * -Returns true if string is a valid number and can be converted to date,
         * as stored in {@code dt}
         */

        public static bool parseFromTimestamp(string date, out DateTime dt)
        {
            dt = DateTime.Now;
            if (RegexUtils.isDateNumber(date))
            {
                double d = 0;

                if (Double.TryParse(date, out d))
                {
                    dt = DateTime.FromOADate(d);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// sign gives the direction and step size, and count the number of periods. A sign of zero
        /// or less makes weekend skipping move backward.
        /// </summary>
        public static void MoveDashcodeDate(ref DateTime from, string dashcodeFreq, int sign, int count, bool skipWeekend = true)
        {
            bool backward = (sign <= 0);

            MsFrequency dashCodeFreq = getDashCodeFrequency(dashcodeFreq);

            if (dashcodeFreq.CompareTo("d") == 0)
            {
                // Weekends are skipped after every step, so from Friday with sign 1 and count 2,
                // the first step goes Saturday to Monday and the second reaches Tuesday.
                for (int i = 0; i < count; i++)
                {
                    from = FrequencyUtil.DateMove(from, dashCodeFreq, sign);
                    if (skipWeekend)
                        EPIDateUtil.skipWeekend(ref from, backward);
                }
            }
            else if (dashcodeFreq.CompareTo("w") == 0)
            {
                // Weeks move all at once and then snap to the week end, with no weekend skipping.
                int totSign = (count * sign);
                from = FrequencyUtil.DateMove(from, dashCodeFreq, totSign);
                from = getFreqEndDay(from, dashCodeFreq);
            }
            else if (dashcodeFreq.CompareTo("m") == 0 || dashcodeFreq.CompareTo("q") == 0
                || dashcodeFreq.CompareTo("x") == 0)
            {
                // A start on the period end, or a negative sign, adds one period; a mid-period
                // start moving forward removes one. For example, mid-month with sign 1 and count 1
                // moves 0 months and lands on the current month's end.
                if (isLastDay(from, dashCodeFreq) || sign < 0)
                    count++;
                else if (!isLastDay(from, dashCodeFreq) && sign > 0)
                    count--;
                from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                from = getFreqEndDay(from, dashCodeFreq);
            }
            else if (dashcodeFreq.CompareTo("s") == 0)
            {
                // Unlike "m", a start on the period end leaves count unchanged in both directions.
                if (!isLastDay(from, dashCodeFreq) && sign < 0)
                    count++;
                else if (!isLastDay(from, dashCodeFreq) && sign > 0)
                    count--;
                from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                from = getFreqEndDay(from, dashCodeFreq);
            }
            else if (dashcodeFreq.CompareTo("c") == 0)
            {
                // Snaps to the month end only when the start was a month end; otherwise the day of
                // month from DateMove is kept.
                if (isLastDay(from, dashCodeFreq))
                {
                    from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                    from = getFreqEndDay(from, dashCodeFreq);
                }
                else
                {
                    from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                }
            }
            else if (dashcodeFreq.CompareTo("y") == 0)
            {
                // Month-end status is taken before moving. A start not on a month end steps back
                // one month before snapping, so it lands on the end of the month before the one
                // DateMove reached.
                bool isLastMonthDay = isLastDay(from, MsFrequency.Monthly);
                from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                if (!isLastMonthDay)
                {
                    from = FrequencyUtil.DateMove(from, MsFrequency.Monthly, -1);
                }
                from = getFreqEndDay(from, MsFrequency.Monthly);
            }
            else if (dashcodeFreq.CompareTo("g") == 0)
            {
                // Moves count*sign Annually steps with no snapping to a period end.
                from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
            }
            else
            {
                // Covers unknown letters, which map to None, and snaps the result to a month end.
                from = FrequencyUtil.DateMove(from, dashCodeFreq, (count * sign));
                from = getFreqEndDay(from, MsFrequency.Monthly);
            }
        }

        /// <summary>
        /// If either string is empty, the input counts as valid. isTest suppresses the message
        /// boxes so the check can run without UI.
        /// </summary>
        public static bool IsValidDateAndDateRange(string startDate, string endDate, CommonOptions commonOptions, bool isTest = false)
        {
            bool isValid = true;
            if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
            {
                if (commonOptions.IsStartDashCodeSelected || commonOptions.IsEndDashCodeSelected)
                {

                    // When a dash code is selected, the strings are not parsed; only a trailing
                    // "/" makes them invalid.
                    if (startDate.EndsWith("/") || endDate.EndsWith("/"))
                    {
                        if(!isTest)
                        System.Windows.MessageBox.Show("Invalid DateTime Format", "Pelvefen Add-In");
                        return isValid = false;

                    }
                    return true;
                }

                DateTime dtStart, dtEnd, dtDummy;
                dtStart = dtEnd = dtDummy = DateTime.Now;

                // TryParse runs first, so the Parse calls below cannot throw for these strings.
                // Equal start and end dates are valid.
                if (!DateTime.TryParse(startDate, out dtDummy) || !DateTime.TryParse(endDate, out dtDummy))
                {
                    if (!isTest)
                        System.Windows.MessageBox.Show("Invalid DateTime Format", "Pelvefen Add-In");
                    return isValid = false;
                }

                dtStart = DateTime.Parse(startDate);
                dtEnd = DateTime.Parse(endDate);
                if (dtStart > dtEnd)
                {
                    if (!isTest)
                        System.Windows.MessageBox.Show(XMLSetting.getTextInfo("LPT_TIME_END_AFTER_START"), "Pelvefen Add-In");
                    isValid = false;
                }
                else
                    isValid = true;
            }
            return isValid;
        }
    }
}
