/*
 * Holds the date choices for a curve request and turns them into formula date arguments and result
 * column headers. Three modes share the object: last curve (LastCurveSelected), today-relative
 * (TodaySelected with RelativeSelected), and a fixed From/To range. The start, end and count
 * getters test these flags in sequence and the first match wins, so flag order matters. The
 * relative span comes from SelectedPeriod and SelectedNumOfTimePeriods through GetRelativeDays,
 * and NumOfDates4Cs decides how many headers GetResultDateHeader emits. Shared Helper methods
 * count and step business days, with IncludeWeekend passed through.
 */
using System;
using System.Collections.Generic;
using MIMICShared;

using static SelraVik.Class.AppConstants;
using static MIMICShared.Helper;

namespace SelraVik.Models
{
    public class CurveDateOptions
    {
        /// <summary>
        /// Defaults to last-curve mode with a one-week relative span and no weekends. The fixed
        /// range runs from seven days before today through today, and the time zone is read from
        /// the shared LDS settings at construction.
        /// </summary>
        public CurveDateOptions()
        {
            FromDateTime = DateTime.Today.AddDays(-7);
            ToDateTime = DateTime.Today;

            RelativeSelected = false;
            TodaySelected = false;
            LastCurveSelected = true;
            SelectedNumOfTimePeriods = 1;
            SelectedPeriod = "Weeks";

            DisplayHourEnding = false;
            HourlyTable = false;

            IncludeWeekend = false;
            SelectedTimeZone = EvdaNex.RTD.RTDHelper.LDSSettings.DefaultTimeZone;
        }

        /// <summary>
        /// Copies every settable property, so the copy produces the same date strings and headers;
        /// the derived string properties need no copying. opt must be non-null.
        /// </summary>
        public void CopyFrom(CurveDateOptions opt)
        {
            this.SelectedPeriod = opt.SelectedPeriod;
            this.SelectedNumOfTimePeriods = opt.SelectedNumOfTimePeriods;
            this.TodaySelected = opt.TodaySelected;
            this.RelativeSelected = opt.RelativeSelected;
            this.LastCurveSelected = opt.LastCurveSelected;
            this.HourlyTable = opt.HourlyTable;
            this.DisplayHourEnding = opt.DisplayHourEnding;
            this.IncludeWeekend = opt.IncludeWeekend;
            this.FromDateTime = opt.FromDateTime;
            this.ToDateTime = opt.ToDateTime;
            this.SelectedTimeZone = opt.SelectedTimeZone;
        }

        public string SelectedPeriod { get; set; }
        public int SelectedNumOfTimePeriods { get; set; }

        public bool TodaySelected { get; set; }
        public bool RelativeSelected { get; set; }
        public bool LastCurveSelected { get; set; }

        public bool HourlyTable { get; set; }
        public bool DisplayHourEnding { get; set; }
        public bool IncludeWeekend { get; set; }
        public string SelectedTimeZone { get; set; }

        public DateTime FromDateTime { get; set; }
        public DateTime ToDateTime { get; set; }

        /// <summary>
        /// FromDate and ToDate always use the fixed range, whatever mode is selected; StartDate and
        /// EndDate are the mode-aware forms.
        /// </summary>
        public string FromDate => FromDateTime.ToString("yyyy-MM-dd");
        public string ToDate => ToDateTime.ToString("yyyy-MM-dd");
        public string StartDate => GetStartDateStr();
        public string EndDate => GetEndDateStr();

        /// <summary>
        /// Passes the fixed range and the weekend flag to the shared GetFirstDay helper and formats
        /// its result as yyyy-MM-dd.
        /// </summary>
        public string GetFirstDate()
        {
            return GetFirstDay(FromDateTime, ToDateTime, IncludeWeekend).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Branches are checked in order. With Weeks and 2 periods (14 days), last curve alone
        /// gives "LAST", last curve plus relative gives "LAST-14", and today plus relative gives
        /// TODAY()-14. Today without relative, or no mode flag, falls through to the quoted
        /// FromDateTime.
        /// </summary>
        private string GetStartDateStr()
        {
            if (LastCurveSelected && !RelativeSelected)
            {
                return "\"LAST\"";
            }
            if (LastCurveSelected && RelativeSelected)
            {
                // A zero span collapses to the plain form instead of producing LAST-0 or
                // TODAY()-0.
                if (GetRelativeDays() == 0)
                {
                    return "\"LAST\"";
                }
                return "\"LAST-" + GetRelativeDays().ToString() + "\"";
            }
            // The TODAY() forms are left unquoted, unlike the LAST and date strings.
            if (RelativeSelected && TodaySelected)
            {
                if (GetRelativeDays() == 0)
                {
                    return "TODAY()";
                }
                return "TODAY()-" + GetRelativeDays().ToString();
            }
            return  "\"" +  FromDateTime.ToString("yyyy-MM-dd") + "\"" ;
        }

        /// <summary>
        /// The end ignores RelativeSelected: last curve wins over today, and otherwise the quoted
        /// ToDateTime is used.
        /// </summary>
        private string GetEndDateStr()
        {
            if (LastCurveSelected)
            {
                return "\"LAST\"";
            }
            if (TodaySelected)
            {
                return "TODAY()";
            }
            return  "\"" +  ToDateTime.ToString("yyyy-MM-dd") + "\"" ;
        }

        /// <summary>
        /// True when only one date is needed, for example last curve without a relative span.
        /// </summary>
        public bool SingleDayCs => NumOfDates4Cs == 1;

        /// <summary>
        /// Converts the span to calendar days using fixed lengths, so 3 Months gives 90 and 2 Years
        /// gives 730. An unrecognized period treats the count as days.
        /// </summary>
        private int GetRelativeDays()
        {
            switch (SelectedPeriod)
            {
                case "Days":
                    return SelectedNumOfTimePeriods;
                case "Weeks":
                    return SelectedNumOfTimePeriods * 7;
                case "Months":
                    return SelectedNumOfTimePeriods * 30;
                case "Years":
                    return SelectedNumOfTimePeriods * 365;
                default:
                    return SelectedNumOfTimePeriods;
            }
        }

        /// <summary>
        /// Last curve alone needs 1 date. A relative span of N days needs N+1 (the anchor plus N
        /// back), so 1 Week gives 8. Otherwise the shared helper counts business days between From
        /// and To, honoring IncludeWeekend.
        /// </summary>
        public int NumOfDates4Cs
        {
            get
            {
                if (LastCurveSelected)
                {
                    if (!RelativeSelected)
                    {
                        return 1; // only 'LAST' is needed.
                    }
                    return GetRelativeDays()+1; // day 'LAST-?' plus 'LAST'
                }
                if (TodaySelected && RelativeSelected)
                {
                    return GetRelativeDays() + 1; // add 1 for column "1 Day Back" as description.
                }
                return GetBusinessDayCount(FromDateTime, ToDateTime, IncludeWeekend);
            }
        }

        /// <summary>
        /// Drops the time of day from ToDateTime by formatting to yyyy-MM-dd and parsing back; if
        /// parsing fails the result is default(DateTime).
        /// </summary>
        internal DateTime ToDateCs
        {
            get
            {
                DateTime toDateCs;
                DateTime.TryParse(this.ToDate, out toDateCs);
                return toDateCs;
            }
        }

        /// <summary>
        /// Builds one header per date, NumOfDates4Cs in total, starting with the anchor date.
        /// </summary>
        public List<object> GetResultDateHeader(string lastCurveDate)
        {
            List<object> savedDateTime = new List<object>();
            if (LastCurveSelected)
            {
                // Without a known last-curve date the headers are symbolic: LAST, LAST - 1, LAST -
                // 2, and so on.
                if (string.IsNullOrWhiteSpace(lastCurveDate))
                {
                    savedDateTime.Add("LAST");
                    for (int i = 1; i < this.NumOfDates4Cs; i++)
                    {
                        savedDateTime.Add(string.Format("{0} - {1}", "LAST", i));
                    }
                }
                else
                {
                    savedDateTime.Add(lastCurveDate);
                    for (int i = 1; i < this.NumOfDates4Cs; i++)
                    {
                        DateTime tmp;
                        // The anchor is re-parsed on every pass and the helper is asked for the
                        // day i steps back from that same anchor, so each header is computed
                        // independently. An unparsable anchor yields the symbolic name for that
                        // slot.
                        if (DateTime.TryParse(lastCurveDate, out tmp))
                        {
                            tmp = Helper.GetPreviousBusinessDayWhenLastChecked(tmp, i, IncludeWeekend);
                            savedDateTime.Add(tmp.ToString(Utilities.AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                        }
                        else
                        {
                            // If cant cal with yyyy-MM-dd, we have to add old column names.
                            savedDateTime.Add(string.Format("{0} - {1}", "LAST", i));
                        }
                    }
                }
            }
            else
            {
                // Range mode starts at ToDateCs and steps back one business day from the previous
                // header each time, so each date depends on the one before it.
                savedDateTime.Add(this.ToDateCs.ToString(Utilities.AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                DateTime previousDate = this.ToDateCs;
                for (int i = 1; i < this.NumOfDates4Cs; i++)
                {
                    previousDate = GetPreviousBusinessDay(previousDate, IncludeWeekend);
                    savedDateTime.Add(previousDate.ToString(Utilities.AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                }
            }
            return savedDateTime;
        }
    }
}
