/*
 * Backs the date-range part of a curve panel by wrapping a CurveDateOptions model, filling it from
 * a curve's saved dateOpt and writing it back through UpdateCurveFromUi. Each bound property
 * writes straight into Model and raises change notifications, including for the derived enabled
 * flags. In relative mode the from date is recomputed as the to date minus the chosen count of
 * days, weeks, months or years whenever the to date, the count, the period or the relative flag
 * changes. A child CurveTimePeriodOption calls ProcessSelectedTimePeriod when a period is picked,
 * and the Last curve and Today checkboxes clear each other.
 */
using System;

using DevExpress.Mvvm;
using SelraVik.Models;
using SelraVik.Utils;
using MIMICShared;
using SelraVik.Class;

namespace SelraVik.ViewModels
{
    public class CurveDateRange : ViewModelBase
    {
        /// <summary>
        /// Holds every persisted setting; the properties below read and write it directly, so it
        /// must exist before any of them are used.
        /// </summary>
        public CurveDateOptions Model { get; set; }

        /// <summary>
        /// Period names compared case-insensitively against the selected time-period short name in
        /// each period switch below.
        /// </summary>
        public static readonly string CURVE_TIMEPERIOD_DAYS = "Days";
        public static readonly string CURVE_TIMEPERIOD_WEEKS = "Weeks";
        public static readonly string CURVE_TIMEPERIOD_MONTHS = "Months";
        public static readonly string CURVE_TIMEPERIOD_YEARS = "Years";

        /// <summary>
        /// The from picker is locked when the last curve is used or when relative mode derives the
        /// from date; the empty setter ignores writes, so only the flags drive this value.
        /// </summary>
        public bool FromDateEnabled
        {
            get { return !(LastCurveSelected || RelativeSelected); }
            private set { }
        }
        /// <summary>
        /// The to picker is locked for the last curve or when Today pins the to date.
        /// </summary>
        public bool ToDateEnabled
        {
            get { return !(LastCurveSelected || TodaySelected); }
            private set { }
        }
        public DateTime FromDateTime
        {
            get { return this.Model.FromDateTime; }
            set
            {
                // No equality check here, so each relative recalculation raises a change even when
                // the date stays the same.
                Model.FromDateTime = value;

                RaisePropertyChanged("FromDateTime");
            }
        }
        public DateTime ToDateTime
        {
            get { return this.Model.ToDateTime; }
            set
            {
                // Only a real change recalculates: in relative mode the from date follows the new
                // to date using the currently selected period and count.
                if (this.Model.ToDateTime != value)
                {
                    this.Model.ToDateTime = value;
                    CalculateRelativeFromDate(CurveTimePeriod.GetSelectedOptionValue(), SelectedNumOfTimePeriods);
                    RaisePropertyChanged("ToDateTime");
                }
            }
        }

        private TimeZoneOption _timeZone = null;
        public CurveDateRange(MpCurve mpCurve) 
        {
            // Starts from default options and copies the saved ones only when a period was saved.
            Model = new CurveDateOptions();

            //SelectedPeriod would be null when it was object creation, "CopyFrom(mpCurve.dateOpt)" could avoid this null value issue.
            if (null != mpCurve.dateOpt
                && !string.IsNullOrEmpty(mpCurve.dateOpt.SelectedPeriod))
            {
                Model.CopyFrom(mpCurve.dateOpt);
            }

            // Forces a count of at least 1. It is written to Model directly rather than through
            // SelectedNumOfTimePeriods, whose setter calls CurveTimePeriod before that object
            // exists.
            if (Model.SelectedNumOfTimePeriods <= 0)
            {
                Model.SelectedNumOfTimePeriods = 1;
            }

            // The list starts at index 1; during its base construction the parent is not yet
            // attached, so that default pick does not call ProcessSelectedTimePeriod.
            _curveTimePeriod = new CurveTimePeriodOption("CurveTimePeriod", 1, this);
            // Restores the saved period silently (false), so neither the model nor the from date
            // is touched; an empty saved period keeps index 1. NumOfTimePeriodsMaxValue keeps its
            // initial value because ProcessSelectedTimePeriod does not run.
            _curveTimePeriod.ResetSelectedOption(Model.SelectedPeriod, false);

            _timeZone = new TimeZoneOption("TimeZone", Model.SelectedTimeZone, this);
        }

        public void ProcessSelectedTimeZone(string value)
        {
            Model.SelectedTimeZone = value;
        }

        /// <summary>
        /// Starts at the Weeks cap and changes only when a period is picked through
        /// ProcessSelectedTimePeriod.
        /// </summary>
        private int _numOfTimePeriodsMaxValue = 10400;
        public int NumOfTimePeriodsMaxValue
        {
            get { return _numOfTimePeriodsMaxValue; }
            set { _numOfTimePeriodsMaxValue = value; RaisePropertyChanged("NumOfTimePeriodsMaxValue"); }
        }
        public void ProcessSelectedTimePeriod(string value)
        {
            // Order matters: the cap is updated, then the from date is recomputed with the new
            // period passed in explicitly, and only then is the period saved to Model. The current
            // count is not adjusted to the new cap.
            NumOfTimePeriodsMaxValue = SetNumOfTimePeriodsMaxValue(value);            
            CalculateRelativeFromDate(value, SelectedNumOfTimePeriods);
            Model.SelectedPeriod = value;
        }

        public static int SetNumOfTimePeriodsMaxValue(string value)
        {
            // Each cap equals 200 years in its unit: 200×365 days, 200×52 weeks, 200×12 months, or
            // 200 years. A blank or unknown period falls back to 200.
            int MaxValue = 200;
            if (string.IsNullOrWhiteSpace(value))
            {
                return MaxValue;
            }

            if (string.Compare(CURVE_TIMEPERIOD_DAYS, value, true) == 0)
            {
                MaxValue = 73000;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_WEEKS, value, true) == 0)
            {
                MaxValue = 10400;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_MONTHS, value, true) == 0)
            {
                MaxValue = 2400;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_YEARS, value, true) == 0)
            {
                MaxValue = 200;
            }
            return MaxValue;
        }

        /// <summary>
        /// Turns the selected period and count into an approximate day span with fixed 7-, 30- and
        /// 365-day units. For example, 3 Months gives 90. A blank or unknown period gives 0.
        /// </summary>
        private int GetRelativeDays()
        {
            string TimePeriod = CurveTimePeriod.GetSelectedOptionValue();
            int NumOfTimePeriods = SelectedNumOfTimePeriods;

            int NumOfDays = 0;
            if (string.IsNullOrWhiteSpace(TimePeriod))
            {
                return NumOfDays;
            }

            if (string.Compare(CURVE_TIMEPERIOD_DAYS, TimePeriod, true) == 0)
            {
                NumOfDays = NumOfTimePeriods;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_WEEKS, TimePeriod, true) == 0)
            {
                NumOfDays = NumOfTimePeriods * 7;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_MONTHS, TimePeriod, true) == 0)
            {
                NumOfDays = NumOfTimePeriods * 30;
            }
            else if (string.Compare(CURVE_TIMEPERIOD_YEARS, TimePeriod, true) == 0)
            {
                NumOfDays = NumOfTimePeriods * 365;
            }
            return NumOfDays;
        }
        public void CalculateRelativeFromDate(string TimePeriod, int NumOfTimePeriods)
        {
            // Does nothing unless relative mode is on. Assigning FromDateTime goes through its
            // setter, so the model is updated and a change is raised. Months and years step by
            // calendar, so a to date on the 31st minus one month lands on the last day of a
            // shorter month rather than exactly 30 days back.
            if (!this.RelativeSelected || string.IsNullOrWhiteSpace(TimePeriod))
            {
                return;
            }

            if (string.Compare(CURVE_TIMEPERIOD_DAYS, TimePeriod, true) == 0)
            {
                // With a count of 3, Days sets from to the to date minus 3 days, and Weeks sets it
                // to the to date minus 21 days.
                this.FromDateTime = this.ToDateTime.AddDays(NumOfTimePeriods * -1);
            }
            else if (string.Compare(CURVE_TIMEPERIOD_WEEKS, TimePeriod, true) == 0)
            {
                this.FromDateTime = this.ToDateTime.AddDays(NumOfTimePeriods * -7);
            }
            //Use DateTime.AddMonths(), DateTime.AddYears() can handle the relative dates
            //https://msdn.microsoft.com/en-us/library/system.datetime.addmonths(v=vs.110).aspx
            else if (string.Compare(CURVE_TIMEPERIOD_MONTHS, TimePeriod, true) == 0)
            {
                this.FromDateTime = this.ToDateTime.AddMonths(NumOfTimePeriods*-1);
            }
            else if (string.Compare(CURVE_TIMEPERIOD_YEARS, TimePeriod, true) == 0)
            {
                this.FromDateTime = this.ToDateTime.AddYears(NumOfTimePeriods * -1);
            }
        }

        public TimeZoneOption TimeZone
        {
            get { return _timeZone; }
            set{ _timeZone = value; }
        }

        private CurveTimePeriodOption _curveTimePeriod;
        public CurveTimePeriodOption CurveTimePeriod
        {
            get { return _curveTimePeriod; }
            set{ _curveTimePeriod = value; }
        }

        public int SelectedNumOfTimePeriods
        {
            get{ return Model.SelectedNumOfTimePeriods;}
            set
            {
                // Every count change recomputes the from date in relative mode; the value is not
                // checked against NumOfTimePeriodsMaxValue here.
                Model.SelectedNumOfTimePeriods = value;
                CalculateRelativeFromDate(CurveTimePeriod.GetSelectedOptionValue(), value);
                RaisePropertyChanged("SelectedNumOfTimePeriods");
            }
        }

        public bool LastCurveSelected
        {
            get { return Model.LastCurveSelected; }
            set
            {
                Model.LastCurveSelected = value;
                // Checking Last curve unchecks Today; the enabled flags of both pickers are
                // re-raised because both depend on this flag.
                ProcessLastCurveCheckboxSelection(value);
                RaisePropertyChanged("LastCurveSelected");
                RaisePropertyChanged("ToDateEnabled");
                RaisePropertyChanged("FromDateEnabled");
            }
        }
        public bool RelativeSelected
        {
            get { return Model.RelativeSelected; }
            set
            {
                Model.RelativeSelected = value;
                // Turning relative mode on immediately derives the from date; turning it off
                // leaves the last derived date in place.
                ProcessRelativeCheckboxSelection(value);
                RaisePropertyChanged("RelativeSelected");                    
                RaisePropertyChanged("TimePeriodsEnabled");
                RaisePropertyChanged("FromDateEnabled");
            }
        }
        public bool TodaySelected
        {
            get { return Model.TodaySelected; }
            set
            {
                Model.TodaySelected = value;
                // Checking Today unchecks Last curve and sets the to date to today at midnight,
                // which in relative mode also moves the from date. The Process methods act only on
                // true, so these setters do not recurse.
                ProcessTodayCheckboxSelection(value);
                RaisePropertyChanged("TodaySelected");
                RaisePropertyChanged("ToDateEnabled");
            }
        }
        public bool DisplayHourEnding
        {
            get { return Model.DisplayHourEnding; }
            set
            {
                Model.DisplayHourEnding = value;
                RaisePropertyChanged("DisplayHourEnding");
            }
        }
        public bool IncludeWeekend
        {
            get { return Model.IncludeWeekend; }
            set
            {
                Model.IncludeWeekend = value;
                RaisePropertiesChanged(new string[] { "IncludeWeekend" });
            }
        }
        public bool HourlyTable
        {
            get { return Model.HourlyTable; }
            set
            {
                Model.HourlyTable = value;
                // Without hourly rows, hour-ending display is switched off as well, which raises
                // its own change.
                if (!value)
                {
                    this.DisplayHourEnding = false;
                }
                RaisePropertyChanged("HourlyTable");
            }
        }

        public bool TimePeriodsEnabled
        {
            // Mirrors RelativeSelected, whose setter raises this property name.
            get { return Model.RelativeSelected; }
            private set { }
        }

        public void ProcessLastCurveCheckboxSelection(bool selected)
        {
            if (selected)
            {
                TodaySelected = false;
            }
        }
        public void ProcessRelativeCheckboxSelection(bool selected)
        {
            if (selected)
            {
                CalculateRelativeFromDate(CurveTimePeriod.GetSelectedOptionValue(), SelectedNumOfTimePeriods);
            }
        }
        public void ProcessTodayCheckboxSelection(bool selected)
        {
            if (selected)
            {
                LastCurveSelected = false;
                ToDateTime = DateTime.Today;
            }
        }

        public bool UpdateCurveFromUi(MpCurve mpCurve)
        {
            // Copies the model into mpCurve.dateOpt before validating, so the curve receives the
            // settings even when the returned check fails. Unlike the constructor, this line needs
            // dateOpt to be non-null.
            mpCurve.dateOpt.CopyFrom(Model);

            return DateUtil.VerifyDateTimeSettings(Model.FromDateTime, Model.ToDateTime);
        }
    }
}
