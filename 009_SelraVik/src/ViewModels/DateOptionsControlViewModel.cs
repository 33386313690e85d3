using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using MIMICWPFLib.ViewModel;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Date options of the time-series basket settings: from/to dates, relative period (back and
    /// forward), today, as-of date and time, intraday hours, time zone and seasonal analysis. Read
    /// from the time series when the dialog opens and written back by UpdateTimeSeriesFromUi.
    /// </summary>
    public class DateOptionsControlViewModel : ViewModelBase
    {
        private static readonly string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        public DateOptionsControlModel Model { get; set; }

        public List<string> TimePeriods { get; private set; }
        public List<string> TimePeriodsForward { get; private set; }

        public DateOptionsControlViewModel(MpTimeSeries timeSeries)
        {
            Model = new DateOptionsControlModel();
            TimePeriods = Enum.GetNames(typeof(TimePeriod)).ToList();
            TimePeriodsForward = Enum.GetNames(typeof(TimePeriodForward)).ToList();
            Model.TimeZoneList = Utility4LDS.BuildTimeZoneStrings4Ui();
            Model.NumOfTimePeriodsMaxValue = 73000;
            Model.DateOptionsControlEnabled = true;
            LoadFromTimeSeries(timeSeries);
        }

        private static DateTime ParseTime(string value, DateTime fallback)
        {
            DateTime time;
            return !string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out time) ? time : fallback;
        }

        private void LoadFromTimeSeries(MpTimeSeries ts)
        {
            Model.FromDateTime = ts.FromDateTime == DateTime.MinValue ? DateTime.Today.AddYears(-1) : ts.FromDateTime;
            Model.ToDateTime = ts.ToDateTime == DateTime.MinValue ? DateTime.Today : ts.ToDateTime;
            Model.IntradayFromTime = ParseTime(ts.IntradayFromTime, DateTime.Today.AddHours(10));
            Model.IntradayToTime = ParseTime(ts.IntradayToTime, DateTime.Today.AddHours(22));
            Model.AsOfDateTime = ParseTime(ts.AsOfDateTime, DateTime.Today);
            Model.AsOfTime = ParseTime(ts.AsOfTime, DateTime.Today.AddHours(10));
            Model.SelectedTimeZone = ts.SelectedTimeZone;
            Model.SelectedNumOfTimePeriods = ts.RelativeTime > 0 ? ts.RelativeTime : 1;
            int periodIndex = TimePeriods.FindIndex(p => p.Equals(ts.SelectedPeriod, StringComparison.OrdinalIgnoreCase));
            Model.SelectedTimePeriodIndex = periodIndex >= 0 ? periodIndex : (int)TimePeriod.Years;
            Model.SelectedNumOfTimePeriodsForward = ts.RelativeTimeForward;
            int forwardIndex = TimePeriodsForward.FindIndex(p => p.Equals(ts.SelectedPeriodForward, StringComparison.OrdinalIgnoreCase));
            if (forwardIndex >= 0)
            {
                Model.SelectedTimePeriodIndexForward = forwardIndex;
            }
            Model.AllDayChecked = ts.AllDayChecked;
            Model.AsOfDateTimeSelected = ts.AsOfDateTimeChecked;
            Model.AsOfTimeChecked = ts.AsOfTimeChecked;
            Model.SeasonalAnalysisSelected = ts.SeasonalAnalysisChecked;
            Model.SeasonalAnalysisEnabled = ts.AllDailyFeeds;
            Model.RelativeSelected = ts.RelativeChecked;
            Model.TodaySelected = ts.TodayChecked;
            // All-day only matters for intraday feeds.
            Model.AllDayEnabled = !ts.AllDailyFeeds;
            // Corrections are shown as they came in, so no as-of date applies to them.
            Model.AsOfDateTimeEnabled = !ts.ShowCorrections;
            UpdateEnabledFlags();
        }

        /// <summary>
        /// Keeps the enabled state of the fields in line with the checkboxes: a relative range
        /// takes the period instead of the from date, today replaces the to date, the forward
        /// period needs both, and seasonal analysis uses fixed dates.
        /// </summary>
        private void UpdateEnabledFlags()
        {
            Model.RelativeEnabled = !Model.SeasonalAnalysisSelected;
            Model.TodayEnabled = !Model.SeasonalAnalysisSelected;
            bool relative = Model.RelativeSelected && Model.RelativeEnabled;
            bool today = Model.TodaySelected && Model.TodayEnabled;
            Model.AllDataSelected = relative && Model.SelectedTimePeriodIndex == (int)TimePeriod.AllData;
            Model.FromDateEnabled = !relative;
            Model.ToDateEnabled = !today;
            Model.TimePeriodsEnabled = relative;
            Model.NumOfTimePeriodsEnabled = relative && !Model.AllDataSelected;
            Model.IntradayFromTimeEnabled = Model.FromDateEnabled && !Model.AllDayChecked;
            Model.IntradayToTimeEnabled = Model.ToDateEnabled && !Model.AllDayChecked;
            Model.AsOfTimeEnabled = Model.AsOfDateTimeEnabled && Model.AsOfDateTimeSelected;
            foreach (var name in new[] { "RelativeEnabled", "TodayEnabled", "FromDateEnabled", "ToDateEnabled",
                "TimePeriodsEnabled", "NumOfTimePeriodsEnabled", "ForwardEnabled", "IntradayFromTimeEnabled",
                "IntradayToTimeEnabled", "AsOfTimeEnabled" })
            {
                OnPropertyChanged(name);
            }
        }

        #region Properties

        public bool DateOptionsControlEnabled { get { return Model.DateOptionsControlEnabled; } }
        public bool FromDateEnabled { get { return Model.FromDateEnabled; } }
        public bool ToDateEnabled { get { return Model.ToDateEnabled; } }
        public bool IntradayFromTimeEnabled { get { return Model.IntradayFromTimeEnabled; } }
        public bool IntradayToTimeEnabled { get { return Model.IntradayToTimeEnabled; } }
        public bool NumOfTimePeriodsEnabled { get { return Model.NumOfTimePeriodsEnabled; } }
        public bool TimePeriodsEnabled { get { return Model.TimePeriodsEnabled; } }
        public bool RelativeEnabled { get { return Model.RelativeEnabled; } }
        public bool TodayEnabled { get { return Model.TodayEnabled; } }
        public bool SeasonalAnalysisEnabled { get { return Model.SeasonalAnalysisEnabled; } }
        public bool AllDayEnabled { get { return Model.AllDayEnabled; } }
        public bool AsOfDateTimeEnabled { get { return Model.AsOfDateTimeEnabled; } }
        public bool AsOfTimeEnabled { get { return Model.AsOfTimeEnabled; } }
        public bool ForwardEnabled { get { return Model.RelativeSelected && Model.TodaySelected; } }
        public List<string> TimeZoneList { get { return Model.TimeZoneList; } }
        public int NumOfTimePeriodsMaxValue { get { return Model.NumOfTimePeriodsMaxValue; } }
        public int NumOfTimePeriodsMaxValueForward { get { return Model.NumOfTimePeriodsMaxValueForward; } }

        public DateTime FromDateTime
        {
            get { return Model.FromDateTime; }
            set { Model.FromDateTime = value; OnPropertyChanged("FromDateTime"); }
        }

        public DateTime ToDateTime
        {
            get { return Model.ToDateTime; }
            set { Model.ToDateTime = value; OnPropertyChanged("ToDateTime"); }
        }

        public DateTime IntradayFromTime
        {
            get { return Model.IntradayFromTime; }
            set { Model.IntradayFromTime = value; OnPropertyChanged("IntradayFromTime"); }
        }

        public DateTime IntradayToTime
        {
            get { return Model.IntradayToTime; }
            set { Model.IntradayToTime = value; OnPropertyChanged("IntradayToTime"); }
        }

        public DateTime AsOfDateTime
        {
            get { return Model.AsOfDateTime; }
            set { Model.AsOfDateTime = value; OnPropertyChanged("AsOfDateTime"); }
        }

        public DateTime AsOfTime
        {
            get { return Model.AsOfTime; }
            set { Model.AsOfTime = value; OnPropertyChanged("AsOfTime"); }
        }

        public string SelectedTimeZone
        {
            get { return Model.SelectedTimeZone; }
            set { Model.SelectedTimeZone = value; OnPropertyChanged("SelectedTimeZone"); }
        }

        public int SelectedNumOfTimePeriods
        {
            get { return Model.SelectedNumOfTimePeriods; }
            set { Model.SelectedNumOfTimePeriods = value; OnPropertyChanged("SelectedNumOfTimePeriods"); }
        }

        public int SelectedTimePeriodIndex
        {
            get { return Model.SelectedTimePeriodIndex; }
            set { Model.SelectedTimePeriodIndex = value; OnPropertyChanged("SelectedTimePeriodIndex"); UpdateEnabledFlags(); }
        }

        public int SelectedNumOfTimePeriodsForward
        {
            get { return Model.SelectedNumOfTimePeriodsForward; }
            set { Model.SelectedNumOfTimePeriodsForward = value; OnPropertyChanged("SelectedNumOfTimePeriodsForward"); }
        }

        public int SelectedTimePeriodIndexForward
        {
            get { return Model.SelectedTimePeriodIndexForward; }
            set { Model.SelectedTimePeriodIndexForward = value; OnPropertyChanged("SelectedTimePeriodIndexForward"); }
        }

        public bool RelativeSelected
        {
            get { return Model.RelativeSelected; }
            set { Model.RelativeSelected = value; OnPropertyChanged("RelativeSelected"); UpdateEnabledFlags(); }
        }

        public bool TodaySelected
        {
            get { return Model.TodaySelected; }
            set { Model.TodaySelected = value; OnPropertyChanged("TodaySelected"); UpdateEnabledFlags(); }
        }

        public bool SeasonalAnalysisSelected
        {
            get { return Model.SeasonalAnalysisSelected; }
            set { Model.SeasonalAnalysisSelected = value; OnPropertyChanged("SeasonalAnalysisSelected"); UpdateEnabledFlags(); }
        }

        public bool AllDayChecked
        {
            get { return Model.AllDayChecked; }
            set { Model.AllDayChecked = value; OnPropertyChanged("AllDayChecked"); UpdateEnabledFlags(); }
        }

        public bool AsOfDateTimeSelected
        {
            get { return Model.AsOfDateTimeSelected; }
            set { Model.AsOfDateTimeSelected = value; OnPropertyChanged("AsOfDateTimeSelected"); UpdateEnabledFlags(); }
        }

        public bool AsOfTimeChecked
        {
            get { return Model.AsOfTimeChecked; }
            set { Model.AsOfTimeChecked = value; OnPropertyChanged("AsOfTimeChecked"); }
        }

        #endregion

        /// <summary>
        /// Writes the options into the time series. Returns false, with a message and nothing
        /// written, when a fixed from date lies after the to date.
        /// </summary>
        public bool UpdateTimeSeriesFromUi(MpTimeSeries ts)
        {
            bool relative = Model.RelativeSelected && Model.RelativeEnabled;
            bool today = Model.TodaySelected && Model.TodayEnabled;
            DateTime toDate = today ? DateTime.Today : Model.ToDateTime.Date;
            if (!relative && !DateUtil.VerifyDateTimeSettings(Model.FromDateTime.Date, toDate))
            {
                System.Windows.MessageBox.Show(LDSConstants.ERROR_DATETIME_CURVE_MESSAGE, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            ts.RelativeChecked = relative;
            ts.TodayChecked = today;
            ts.SeasonalAnalysisChecked = Model.SeasonalAnalysisSelected;
            ts.RelativeTime = Model.SelectedNumOfTimePeriods;
            ts.SelectedPeriod = TimePeriods[Math.Max(0, Math.Min(Model.SelectedTimePeriodIndex, TimePeriods.Count - 1))];
            ts.RelativeTimeForward = Model.SelectedNumOfTimePeriodsForward;
            ts.SelectedPeriodForward = TimePeriodsForward[Math.Max(0, Math.Min(Model.SelectedTimePeriodIndexForward, TimePeriodsForward.Count - 1))];
            ts.ToDate = toDate.ToString("yyyy-MM-dd");
            ts.FromDate = (relative && !Model.AllDataSelected)
                ? HistorySettings.CalculateRelativeFromDate(ts.SelectedPeriod, ts.ToDate, ts.RelativeTime)
                : Model.FromDateTime.ToString("yyyy-MM-dd");
            ts.StartDate = ExcelService.GetStartDateStr(DateTime.Parse(ts.FromDate), DateTime.Parse(ts.ToDate));
            ts.EndDate = ExcelService.GetEndDateStr(DateTime.Parse(ts.ToDate));
            ts.AllDayChecked = Model.AllDayChecked;
            ts.IntradayFromTime = Model.IntradayFromTime.ToString(TIME_FORMAT);
            ts.IntradayToTime = Model.IntradayToTime.ToString(TIME_FORMAT);
            ts.AsOfDateTimeChecked = Model.AsOfDateTimeSelected && Model.AsOfDateTimeEnabled;
            ts.AsOfDateTime = Model.AsOfDateTime.ToString("yyyy-MM-dd");
            ts.AsOfTimeChecked = Model.AsOfTimeChecked;
            ts.AsOfTime = Model.AsOfTime.ToString(TIME_FORMAT);
            if (!string.IsNullOrWhiteSpace(Model.SelectedTimeZone))
            {
                ts.SelectedTimeZone = Model.SelectedTimeZone;
            }
            return true;
        }
    }
}
