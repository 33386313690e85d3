/*
 * Holds a basket report's settings as bindable models. BasketDateOptions holds the date window,
 * BasketReportOptions holds output and layout flags, and BasketSheetOptions holds fill and
 * execution choices. Most setters store the value and raise OnPropertyChanged for that property
 * and for any Enable* flag that depends on it. BasketDateOptions turns its period choice into a
 * StartDate and into strings such as "TODAY()-365". When counting days back it reads ForceTP and
 * NumOfDaysPerWeek from its BasketReportOptions. BasketReportOptions copies the user's settings
 * when it is created, and again on each PreferencesLoaded event while UseDefaultValues is true.
 */
using MIMICShared.ViewModel;
using MIMICShared.Model;
using Unity;

using System;
using System.Collections.Generic;

namespace MIMICWPFLib.Model
{
	/// <summary>
	/// Date window made of EndDate plus a StartDate that is either explicit or derived from
	/// RelativeTimeValue units of SelectedItem. Its virtual members let subclasses change how the
	/// window is shown and enabled.
	/// </summary>
	public class BasketDateOptions : ModelBase
	{
        private bool _seasonalAnalysis;
		/// <summary>
		/// These fields are protected, and CurveSurfaceDateOptions reads selectedItem and
		/// todayChecked directly. Writing them directly, as Init does, skips the notifications and
		/// the StartDate recalculation that the properties perform.
		/// </summary>
		protected DateTime startDate;
		protected DateTime endDate;
		protected bool relativeChecked;
		protected string selectedItem;
		protected int relativetimevalue;

		private bool _useExplicitDates = true;
		private string _startDateRefCell = "";
		private string _endDateRefCell = "";
        protected bool _limitContracts = false;
        protected int _noOfContractsValue;
		private DateTime startTime;

		private DateTime endTime;
        /// <summary>
        /// Supplies ForceTP and NumOfDaysPerWeek to CalculateRelativeStartDateForDays; it is
        /// assigned only as the last step of Init.
        /// </summary>
        BasketReportOptions _basketReportOptions;

        /// <summary>
        /// Each instance has its own list, so CurveSurfaceDateOptions removing "All Data" affects
        /// only that instance. The strings must match the case labels in GetRelativeDays and
        /// SetRelativeStartDate and the test in AllDataSelected.
        /// </summary>
        public readonly List<string> allDatePeriods = new List<string>()

         {  "Days",
			"Weeks",
			"Months",
			"Years",
            "All Data",

		};

        /// <summary>
        /// Init is not virtual, so this constructor runs BasketDateOptions.Init even for a
        /// CurveSurfaceDateOptions, whose own constructor then runs its Init.
        /// </summary>
        public BasketDateOptions()
        {
            Init();

        }
        public BasketDateOptions(BasketReportOptions basketReportOptions)
        {
            Init(basketReportOptions);
        }


        public void Init() 
        {
            // The new BasketReportOptions resolves UserSettingsViewModel and IEventAggregator from
            // Utilities.UnityUtils.UnityContainer, so both must be registered first.
            Init(new BasketReportOptions());            
        }
        public void Init(BasketReportOptions basketReportOptions) 
        {
            // set to defaults for now
            todayChecked = true;
            // No notification fires until SetRelativeStartDate assigns StartDate. With EndDate set
            // to now, a value of 1 and "Years", StartDate becomes one year before now.
            endDate = DateTime.Now;
            relativetimevalue = 1;
            selectedItem = "Years";
            relativeChecked = true;
            // This runs before _basketReportOptions is assigned. The Years branch does not read
            // that field, but the Days branch does.
            SetRelativeStartDate();
            // AllDataSelected has no setter, so writing selectedItem directly needs this explicit
            // notification.
            OnPropertyChanged("AllDataSelected");
            SeasonalAnalysis = false;
            AllDaySpecified = true;
            startTime = endTime = DateTime.Today;
            TwentyFourHourAverage = true;
            _basketReportOptions = basketReportOptions;
        }
		public virtual DateTime StartDate
		{
			get
			{
				return startDate;
			}
			set
			{
				startDate = value;
				OnPropertyChanged("StartDate");
			}

		}
		public virtual DateTime EndDate
		{
			get
			{
				return endDate;
			}
			set
			{
				endDate = value;
				OnPropertyChanged("EndDate");
			}

		}

        public List<string> AllDatePeriods
        {
            get{return allDatePeriods;}
        }

        /// <summary>
        /// Turning this on enables both date pickers and disables Today and Relative. It does not
        /// recompute StartDate, and while it is on StartDateStr and EndDateStr return explicit
        /// dates.
        /// </summary>
        public bool SeasonalAnalysis
        { 
            get {return _seasonalAnalysis;}
            set 
            {
                _seasonalAnalysis = value;
                OnPropertyChanged("SeasonalAnalysis");
                OnPropertyChanged("EnableRelative");
                OnPropertyChanged("EnableToday");
                OnPropertyChanged("EnableReverse");
                OnPropertyChanged("EnableStartDate");
                OnPropertyChanged("EnableEndDate");
            }
        }

        public virtual DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
                OnPropertyChanged("StartTime");
            }

        }
        public virtual DateTime EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                endTime = value;
                OnPropertyChanged("EndTime");
            }

        }

        private bool _24HourAverage = true;
        public bool TwentyFourHourAverage
        {
            get
            {
                return _24HourAverage;
            }
            set
            {
                _24HourAverage = value;
                OnPropertyChanged("TwentyFourHourAverage");
            }

        }
        private bool _allDaySpecified = true;

        /// <summary>
        /// Setting this overwrites TwentyFourHourAverage with the same value; set
        /// TwentyFourHourAverage afterwards if it must differ.
        /// </summary>
        public bool AllDaySpecified
        {
            get { 

                return _allDaySpecified;
            }
            set
            { 
                _allDaySpecified = value;
                OnPropertyChanged("AllDaySpecified");
                TwentyFourHourAverage = value;
                OnPropertyChanged("TwentyFourHourAverage");
            }
        }

		/// <summary>
		/// Returns the window length used in "TODAY()-N". "Days" measures EndDate minus StartDate
		/// truncated to whole days, so it includes any weekday adjustment. Other units use fixed
		/// sizes of 7, 30 or 365 days, so 2 "Months" gives 60 even though StartDate moved back two
		/// calendar months. "All Data" and unknown items give 0.
		/// </summary>
		public int GetRelativeDays()
		{
			int days = 0;
			switch (this.SelectedItem)
			{
				case "Days":
					days = (int)EndDate.Subtract(StartDate).TotalDays;
					break;
				case "Weeks":
					days = relativetimevalue * 7;
					break;
				case "Months":
					days = relativetimevalue * 30;
					break;
				case "Years":
					days = relativetimevalue * 365;
					break;
				case "All Data":
					break;

			}

			return days;
		}


		public string StartDateRefCell
		{
			get
			{
				return _startDateRefCell;
			}

			set
			{
				_startDateRefCell = value;
				OnPropertyChanged("StartDateRefCell");
			}

		}
		public string EndDateRefCell
		{
			get
			{
				return _endDateRefCell;
			}

			set
			{
				_endDateRefCell = value;
				OnPropertyChanged("EndDateRefCell");
			}

		}

		public bool UseExplicitDates
		{
			get
			{
				return _useExplicitDates;
			}

			set
			{
				_useExplicitDates = value;
				OnPropertyChanged("UseExplicitDates");
			}

		}
        protected bool todayChecked = true;
        /// <summary>
        /// Turning this on resets EndDate to now but does not move StartDate. A later
        /// SetRelativeStartDate, run through RelativeChecked or SelectedItem, re-derives it.
        /// </summary>
        public virtual bool TodayChecked
        {
            get { return todayChecked; }
            set
            {
                todayChecked = value;
                OnPropertyChanged("TodayChecked");
                OnPropertyChanged("EnableEndDate");
                if (todayChecked)
                {
                    this.EndDate = DateTime.Now;
                }
            }

        }
        /// <summary>
        /// Every set recomputes StartDate. Turning it off keeps the last derived StartDate as the
        /// editable explicit date.
        /// </summary>
        public bool RelativeChecked
        {
            get
            {
                return relativeChecked;
            }

            set
            {
                relativeChecked = value;
                OnPropertyChanged("RelativeChecked");
                OnPropertyChanged("EnableStartDate");
                SetRelativeStartDate();
            }

        }
        /// <summary>
        /// The start picker is editable only for a non-relative window that is not "All Data", or
        /// at any time in seasonal mode.
        /// </summary>
        public virtual bool EnableStartDate
        {
            get
            {
                return (!RelativeChecked && !AllDataSelected) || SeasonalAnalysis;
            }
        }
        public virtual bool EnableEndDate
        {
            get
            {
                return (!TodayChecked && !AllDataSelected) || SeasonalAnalysis;
            }
        }

        public virtual bool EnableRelative
        {
            get
            {
                return EnableToday;
            }
        }
        public virtual bool EnableToday
        {
            get
            {
                // Today and Relative are disabled for "All Data" and in seasonal mode.
                return !AllDataSelected && !SeasonalAnalysis;
            }
        }

        public virtual bool EnableReverse
        {
            get
            {
                return SeasonalAnalysis;
            }
        }

        /// <summary>
        /// The setter raises every Enable* flag that depends on AllDataSelected and then recomputes
        /// StartDate. CurveSurfaceDateOptions seals an override that delegates here.
        /// </summary>
        public virtual string SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
                OnPropertyChanged("AllDataSelected");
                OnPropertyChanged("EnableToday");
                OnPropertyChanged("EnableReverse");
                OnPropertyChanged("EnableRelative");
                OnPropertyChanged("EnableStartDate");
                OnPropertyChanged("EnableEndDate");
                SetRelativeStartDate();

            }

        }

        public bool AllDataSelected
        {
            get
            {
                // This is an exact, case-sensitive match, and null or empty counts as not "All
                // Data".
                return !string.IsNullOrEmpty(selectedItem) && selectedItem.Equals("All Data");
            }

        }

        /// <summary>
        /// Derives StartDate from EndDate only when the item is not "All Data", RelativeChecked is
        /// on and seasonal mode is off; otherwise StartDate is left unchanged. Months and Years use
        /// calendar arithmetic, so 31 March minus one month gives the last day of February.
        /// </summary>
        public virtual void SetRelativeStartDate()
        {
            if (!AllDataSelected && RelativeChecked && !SeasonalAnalysis)
            {
                switch (SelectedItem)
                {
                    case "Days":
                        {
                            this.StartDate = CalculateRelativeStartDateForDays();
                        }
                        break;
                    case "Weeks":
                        {
                            this.StartDate = EndDate.AddDays(-7 * relativetimevalue);
                        }
                        break;
                    case "Months":
                        {
                            this.StartDate = EndDate.AddMonths(-1 * relativetimevalue);
                        }
                        break;
                    case "Years":
                        {
                            this.StartDate = EndDate.AddYears(-1 * relativetimevalue);
                        }
                        break;
                    case "All Data":
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// With ForceTP on and 5 days per week, this steps back RelativeTimeValue weekdays by
        /// adding 2 days for every 5 counted. Otherwise it steps back RelativeTimeValue calendar
        /// days. It dereferences _basketReportOptions.
        /// </summary>
        public DateTime CalculateRelativeStartDateForDays()
        {
            if (this._basketReportOptions.ForceTP && this._basketReportOptions.NumOfDaysPerWeek == 5)
            {
                int days = this.RelativeTimeValue;
                // DayOfWeek runs from 0 (Sunday) to 6 (Saturday), and C# % keeps the dividend's
                // sign. After the next line, Friday gives 0, Thursday −1 and so on down to Sunday
                // −5, while Saturday gives −6.
                int dayOfWeekDelta = (int)EndDate.DayOfWeek - 12;
                dayOfWeekDelta = dayOfWeekDelta % 7;
                if (dayOfWeekDelta == 6)
                {
                    days += 1;
                }
                else if (dayOfWeekDelta == -6)
                {
                    // A Saturday end counts one day fewer, so 1 day becomes 0.
                    days -= 1;
                }
                // Integer division truncates toward zero. For a Monday end and 1 day, delta is −4
                // and (−1−4)/5·2 is −2, so AddDays(−3) lands on Friday. For a Friday end and 5
                // days, (−5)/5·2 is −2, so AddDays(−7) gives the previous Friday.
                return EndDate.AddDays(-days + (-days + dayOfWeekDelta) / 5 * 2);
            }
            else
            {
                return EndDate.AddDays(-1 * RelativeTimeValue);
            }
        }

        /// <summary>
        /// Returns "TODAY()-N" only for a relative window that ends today outside seasonal mode, so
        /// 1 Year gives "TODAY()-365". Otherwise it returns StartDate formatted with
        /// UTC_DATE_FORMAT.
        /// </summary>
        public virtual string StartDateStr
        {
            get
            {
                if (RelativeChecked && TodayChecked && !SeasonalAnalysis)
                {
                    return "TODAY()-" + GetRelativeDays();
                }
                else
                {
                    return StartDate.ToString(Utilities.AddinConstants.UTC_DATE_FORMAT);
                }
            }
        }

        /// <summary>
        /// Returns "TODAY()" when the window ends today outside seasonal mode; otherwise it returns
        /// EndDate formatted with UTC_DATE_FORMAT.
        /// </summary>
        public virtual string EndDateStr
        {
            get
            {
                if (TodayChecked && !SeasonalAnalysis)
                {
                    return "TODAY()";
                }
                else
                {
                    return EndDate.ToString(Utilities.AddinConstants.UTC_DATE_FORMAT);
                }
            }

        }

        /// <summary>
        /// The setter raises no notification and does not recompute StartDate. Set SelectedItem or
        /// RelativeChecked, or call SetRelativeStartDate, afterwards to apply a new count.
        /// </summary>
        public int RelativeTimeValue
        {

            get
            {
                return relativetimevalue;
            }
            set
            {
                relativetimevalue = value;
            }

        }

        public bool LimitContracts
        {
            get
            {
                return _limitContracts;
            }
            set
            {
                _limitContracts = value;
                OnPropertyChanged("LimitContracts");
            }
        }

        public int NoOfContractsValue
        {
            get
            {
                return _noOfContractsValue;
            }
            set
            {
                _noOfContractsValue = value;
            }
        }
	}

	/// <summary>
	/// Holds output and layout flags plus the output offset exposed through IOutputOffset. Several
	/// setters also change other flags, as noted at each property.
	/// </summary>
	public class BasketReportOptions : ModelBase, MIMICShared.Model.IOutputOffset
    {
        public bool RefreshTodayOnly { get; set; }

        public bool OffsetSpecified { get; set; }
        public int OutputOffCol { get; set; }
        public int OutputOffRow { get; set; }

        /// <summary>
        /// The row comes first, so row 2 and column 3 give "loc=2/3". The result is empty when no
        /// offset is specified.
        /// </summary>
        public string OutputOffSetString
        {
            get
            {
                if (OffsetSpecified)
                    return "loc=" + (OutputOffRow) + "/" + (OutputOffCol);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// While this is true, each PreferencesLoaded event overwrites the copied flags; set it
        /// false to keep edits made on this instance.
        /// </summary>
        public bool UseDefaultValues { get; set; }

        /// <summary>
        /// Copies the current settings, then subscribes so that later preference loads are copied
        /// as well.
        /// </summary>
        public BasketReportOptions()
        {
            var userViewModel = Utilities.UnityUtils.UnityContainer.Resolve<MIMICShared.ViewModel.UserSettingsViewModel>();
            UseDefaultValues = true;
            UpdateBasketSettingsWPreferences(userViewModel);
            Utilities.UnityUtils.UnityContainer.Resolve<Microsoft.Practices.Composite.Events.IEventAggregator>()
                .GetEvent<MIMICWPFLib.Infrastructure.PreferencesLoaded>().Subscribe(
                    UpdateBasketSettingsWPreferences);
        }

        /// <summary>
        /// Copy order matters because some setters change other flags. HideHeader comes after
        /// IsAutoFit, so a true HideHeader leaves IsAutoFit false. SeparateDateTime comes after
        /// DisplayHourEnding, so it ends at its preference value even when DisplayHourEnding forced
        /// it on. CompactPlot, HourlyTable and the clear-cell fields are not copied.
        /// </summary>
        private void UpdateBasketSettingsWPreferences(UserSettingsViewModel userViewModel)
        {
            if(UseDefaultValues)
            {
                SortAscending = userViewModel.AscendingSort;
                ShowSummary = userViewModel.ShowSummary;
                IsAutoFit = userViewModel.IsAutoFit;
                ClearWorksheet = userViewModel.ClearWorksheet;
                DisplayHourEnding = userViewModel.DisplayHourEnding;
                ForceTP = userViewModel.ForceTP;
                NumOfDaysPerWeek = userViewModel.NumOfDaysPerWeek;
                ShowHorizontalPlot = userViewModel.ShowHorizontalPlot;
                HideDateTime = userViewModel.HideDateTime;
                HideHeader = userViewModel.HideHeader;
                ApplyFormat = userViewModel.ApplyFormat;
                SeparateDateTime = userViewModel.SeparateDateTime;
                SelectedPrecision = userViewModel.SelectedPrecision;
                ReverseSeasonal = userViewModel.ReverseSeasonal;
            }
        }

        public List<int> Precisions
        {
            get
            {
                return Utilities.AddinConstants.PRECISIONS;
            }

        }

        private int _precision;
        public int SelectedPrecision
        {
            get
            {
                return _precision;
            }
            set
            {
                _precision = value;
                OnPropertyChanged("SelectedPrecision");
            }

        }

        private bool _sortAscending = false;
        public bool SortAscending
        {
            get { return _sortAscending; }
            set
            {
                _sortAscending = value;

                OnPropertyChanged("SortAscending");
            }
        }
        private bool _showSummary = false;
        public bool ShowSummary
        {
            get { return _showSummary; }
            set
            {
                _showSummary = value;

                OnPropertyChanged("ShowSummary");
            }
        }
        private bool _forceTP;
        public bool ForceTP
        {
            get { return _forceTP; }
            set
            {
                _forceTP = value;

                OnPropertyChanged("ForceTP");
            }
        }

        public List<int> NumOfDaysPerWeekOptions
        {
            get
            {
                return Utilities.AddinConstants.NUMOFDAYSPERWEEKOPTIONS;
            }

        }

        private int _numOfDaysPerWeek;
        /// <summary>
        /// Notifies only on a real change. A value of 5 with ForceTP on makes BasketDateOptions
        /// count days in weekdays.
        /// </summary>
        public int NumOfDaysPerWeek
        {
            get
            {
                return _numOfDaysPerWeek;
            }
            set
            {
                if (value != _numOfDaysPerWeek)
                {
                    _numOfDaysPerWeek = value;
                    OnPropertyChanged("NumOfDaysPerWeek");
                }
            }

        }
        private bool _showHorizontalPlot;
        public bool ShowHorizontalPlot
        {
            get { return _showHorizontalPlot; }
            set
            {
                _showHorizontalPlot = value;

                OnPropertyChanged("ShowHorizontalPlot");
            }
        }
        private bool _compactPlot = false;
        public bool CompactPlot
        {
            get { return _compactPlot; }
            set
            {
                _compactPlot = value;

                OnPropertyChanged("CompactPlot");
            }
        }

        private bool _hideDateTime = false;
        public bool HideDateTime
        {
            get { return _hideDateTime; }
            set
            {
                _hideDateTime = value;

                OnPropertyChanged("HideDateTime");

            }
        }
        private bool _separateDateTime = false;
        public bool SeparateDateTime
        {
            get { return _separateDateTime; }
            set
            {
                _separateDateTime = value;

                OnPropertyChanged("SeparateDateTime");

            }
        }

        private bool _reverseSeasonal = false;
        public bool ReverseSeasonal
        {
            get { return _reverseSeasonal; }
            set
            {
                _reverseSeasonal = value;

                OnPropertyChanged("ReverseSeasonal");

            }
        }


        private bool _autofitHeader = false;
        public bool IsAutoFit
        {
            get { return _autofitHeader; }
            set
            {
                _autofitHeader = value;
                OnPropertyChanged("IsAutoFit");
            }
        }

        private bool _clearWorksheet = false;
        public bool ClearWorksheet
        {
            get { return _clearWorksheet; }
            set
            {
                _clearWorksheet = value;
                OnPropertyChanged("ClearWorksheet");
            }
        }

        private bool _clearWorksheetCellSpecified = false;
        /// <summary>
        /// Turning this on turns ClearWorksheet off; turning ClearWorksheet on later leaves this
        /// flag set.
        /// </summary>
        public bool ClearWorksheetCellSpecified
        {
            get { return _clearWorksheetCellSpecified; }
            set
            {
                _clearWorksheetCellSpecified = value;
                OnPropertyChanged("ClearWorksheetCellSpecified");
                if (value)
                {
                    ClearWorksheet = false;
                }
            }
        }

        string _clearWorksheetCellStr;
        public string ClearWorksheetCellStr
        {
            get { return _clearWorksheetCellStr; }
            set
            {
                _clearWorksheetCellStr = value;
               OnPropertyChanged("ClearWorksheetCellStr");
            }
        }
        private bool _formatData = false;
        public bool ApplyFormat
        {
            get
            {
                return _formatData;
            }
            set
            {
                _formatData = value;
                OnPropertyChanged("ApplyFormat");
            }
        }


        private bool _hideHeader = false;
        /// <summary>
        /// Turning this on turns IsAutoFit off; turning it off leaves IsAutoFit unchanged.
        /// </summary>
        public bool HideHeader
        {
            get { return _hideHeader; }
            set
            {
                _hideHeader = value;
                OnPropertyChanged("HideHeader");
                if (value)
                {
                    IsAutoFit = false;
                }
            }
        }
        private bool _displayHourEnding = false;
        /// <summary>
        /// Turning this on forces SeparateDateTime on first; turning it off does not undo that.
        /// </summary>
        public bool DisplayHourEnding
        {
            get { return _displayHourEnding; }
            set
            {
                if (value)
                {
                    SeparateDateTime = true;
                }
                _displayHourEnding = value;
                OnPropertyChanged("DisplayHourEnding");
            }
        }
        private bool _HourlyTable = false;
        public bool HourlyTable
        {
            get { return _HourlyTable; }
            set
            {
                if (value)
                {
                    SeparateDateTime = true;
                }
                _HourlyTable = value;
                OnPropertyChanged("HourlyTable");
            }
        }
    }
    public class BasketSheetOptions : ModelBase
    {
        public BasketSheetOptions()
        {
            Init();

        }


        /// <summary>
        /// Defaults are 1 "Days" unit, "Skip All NaN", weekends kept and sparse data filled; each
        /// is set through its property, so each raises a notification.
        /// </summary>
        public void Init()
        {
            SkipAllWeekEnds = false;
            FillSparseData = true;

            SelectedExecUnit = "Days";
            SelectedNaNFill = "Skip All NaN";
            SelectedExecUnitCount = 1;
        }

        public string SelectedNaNFill
        {
            get
            {
                return selectedNaNFill;
            }
            set
            {
                selectedNaNFill = value;

                OnPropertyChanged("SelectedNaNFill");

            }

        }
        public string SelectedExecUnit
        {
            get
            {
                return selectedExecUnit;
            }
            set
            {
                selectedExecUnit = value;
                OnPropertyChanged("SelectedExecUnit");

            }

        }

        /// <summary>
        /// Values above 999 are ignored with no notification, while zero and negative values are
        /// accepted.
        /// </summary>
        public int SelectedExecUnitCount
        {
            get
            {
                return selectedExecUnitCount;
            }
            set
            {
                if (value <= 999)
                {
                    selectedExecUnitCount = value;
                    OnPropertyChanged("SelectedExecUnitCount");
                }

            }
        }
        private bool skipAllWeekEnds;
        public bool SkipAllWeekEnds
        {
            get
            {
                return skipAllWeekEnds;
            }
            set
            {
                skipAllWeekEnds = value;

                OnPropertyChanged("SkipAllWeekEnds");

            }
        }
        private bool fillSparseData = true;
        public bool FillSparseData
        {
            get
            {
                return fillSparseData;
            }
            set
            {
                fillSparseData = value;

                OnPropertyChanged("FillSparseData");

            }
        }

        public List<string> Filloptions
        {
            get
            {
                return Utilities.AddinConstants.FILLOPTIONS;
            }

        }

        public List<string> ExecutionUnits
        {
            get
            {
                return Utilities.AddinConstants.EXECUNITS;
            }

        }

        private string selectedNaNFill;
        private string selectedExecUnit;
        private int selectedExecUnitCount;

    }
}
