/*
 * Describes when a workbook is refreshed: on open, at a set time, or repeatedly every IntervalInt
 * units between StartTime and EndTime. GetCount turns the unit and count into a TimeSpan, moves
 * the start forward to the first slot not before now, and counts the slots left up to EndTime.
 * Times are compared through Helper.CompareTimesIgnoreSeconds.
 */
using System;
using System.Collections.Generic;

namespace MIMICShared
{
    /// <summary>Refresh interval or time, or when worksheet is open.</summary>
    public class RefreshIntervalOrTime
    {
        /// <summary>
        /// Static, so one dictionary is shared by the whole process.
        /// </summary>
        public static Dictionary<string, RefreshIntervalOrTime> WbRefreshList = new Dictionary<string, RefreshIntervalOrTime>();
        /// <summary>
        /// Index order matters: CalculateIntervalSpan maps indices 0, 1 and 2 to minutes, hours and
        /// days, and FindIntervalIdx returns these indices.
        /// </summary>
        public static string[] IntervalUnits = { "Minutes", "Hours", "Days" };

        public DateTimeOffset StartTime;
        public DateTimeOffset EndTime;
        public DateTime AdjustedStartTime;
        public TimeSpan Interval;

        public int IntervalInt;
        public string IntervalUnit;
        public DateTimeOffset RefreshTime;
        public bool RefreshWhenOpen;
        public bool RefreshAtCertainTime;
        public bool RefreshAtInterval;

        public IDisposable Observable4Interval;
        public IDisposable Observable4CertainTime;
        public string WorkbookNameToRefresh;

        public RefreshIntervalOrTime(string wbName)
        {
            WorkbookNameToRefresh = wbName;
            // All three times start at the current local time, and the default interval is one
            // day.
            RefreshTime = EndTime = StartTime = DateTime.Now;
            IntervalInt = 1;
            IntervalUnit = "Days";
        }

        /// <summary>
        /// Returns how many refresh slots remain from now to EndTime, or 0 when the window is
        /// reversed or already over. Example: start 09:00, end 12:00, every 1 hour, now 10:30; the
        /// adjusted start is 11:00, the gap to the end is 60 minutes, so 1 + 60/60 = 2 (11:00 and
        /// 12:00).
        /// </summary>
        public int GetCount()
        {
            if ((StartTime > EndTime) || Helper.CompareTimesIgnoreSeconds(EndTime.DateTime, DateTime.Now) < 0)
            {
                return 0;
            }
            
            CalculateIntervalSpan();
            // A non-positive interval with a past start would make AdjustStartTime loop forever,
            // since adding zero minutes never reaches now.
            if (Interval <= TimeSpan.Zero && Helper.CompareTimesIgnoreSeconds(StartTime.DateTime, DateTime.Now) < 0)
            {
                return 0;
            }
            AdjustStartTime(DateTime.Now);
            if (Helper.CompareTimesIgnoreSeconds(AdjustedStartTime, EndTime.DateTime) > 0)
            {
                return 0;
            }
            TimeSpan difference = EndTime.DateTime - AdjustedStartTime;
            
            // Integer truncation drops a partial final interval; the 1 counts the adjusted start
            // itself.
            return 1 + (int) (difference.TotalMinutes/Interval.TotalMinutes);
        }

        /// <summary>
        /// Steps the start forward one interval at a time until it is no longer before now; a start
        /// already at or after now is kept unchanged.
        /// </summary>
        private void AdjustStartTime(DateTime now)
        {
            var dtStart = StartTime.DateTime;
            if (Helper.CompareTimesIgnoreSeconds(dtStart, now) >= 0)
            {
                AdjustedStartTime = dtStart;
                return;
            }
            
            do
            {
                dtStart = dtStart.AddMinutes(Interval.TotalMinutes);
            } while (Helper.CompareTimesIgnoreSeconds(dtStart, now) < 0);
            
            AdjustedStartTime = dtStart;
        }

        /// <summary>
        /// Returns the index of IntervalUnit in IntervalUnits, ignoring case; an empty or unknown
        /// unit gives 1, the hours entry.
        /// </summary>
        public int FindIntervalIdx()
        {
            if (string.IsNullOrEmpty(IntervalUnit))
            {
                return 1;
            }
            
            for (var i = 0; i < IntervalUnits.Length; i++)
            {
                if (IntervalUnit != null && IntervalUnit.Equals(IntervalUnits[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            
            return 1;
        }

        /// <summary>
        /// A unit matching none of the three leaves Interval at its previous value.
        /// </summary>
        private void CalculateIntervalSpan()
        {
            if (IntervalUnit.Equals(IntervalUnits[0], StringComparison.CurrentCultureIgnoreCase))
            {
                Interval = TimeSpan.FromMinutes(IntervalInt);
            }
            else if (IntervalUnit.Equals(IntervalUnits[1], StringComparison.CurrentCultureIgnoreCase))
            {
                Interval = TimeSpan.FromHours(IntervalInt);
            }
            else if (IntervalUnit.Equals(IntervalUnits[2], StringComparison.CurrentCultureIgnoreCase))
            {
                Interval = TimeSpan.FromDays(IntervalInt);
            }
        }

    }

}
