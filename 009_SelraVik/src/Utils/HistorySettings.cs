/*
 * Keeps one process-wide snapshot of the query dialog's choices for time series and curves in
 * static properties, so a later dialog can start from the last saved settings. SaveHistorySettings
 * copies values out of an MpTimeSeries or MpCurve and its Caller into the snapshot, and
 * ApplyHistorySettings copies them back. Both are extension methods over the same static fields,
 * so search-tab state saved from one kind is restored into the other. Two flags gate the flow: a
 * save runs only while NeedCacheFunction is true, then clears it and sets IsSaved, and an apply
 * needs both to be true. NeedCacheFunction must therefore be set again before each save or apply.
 * CalculateRelativeFromDate rebuilds a relative start date from a period name, a count and the end
 * date.
 */
using System;
using SelraVik.Class;
using Utilities;
using SelraVik.Services;
using System.Windows;
using SelraVik.Models;
using ExcelDna.Integration;


namespace SelraVik.Utils
{
    /// <summary>
    /// All members are static, so there is a single snapshot per process, and each save overwrites
    /// the previous one field by field.
    /// </summary>
    public static class HistorySettings
    {
        #region CacheProperty

        /// <summary>
        /// Gives StepType a starting value from the third entry of MpCurve.StepTypesDisplay. A
        /// curve that is applied after a snapshot taken only from a time series therefore still
        /// receives this step type and not null.
        /// </summary>
        static HistorySettings()
        {
            StepType = MpCurve.StepTypesDisplay[2];
        }

        /// <summary>
        /// Search-dialog state shared by both query kinds. A curve save and a time-series save
        /// write the same fields.
        /// </summary>
        private static bool IsSearchByKey { get; set; }

        private static bool IsFavorite { get; set; }

        private static bool IsHistory { get; set; }

        private static bool IsProfile { get; set; }

        /// <summary>
        /// Saved tab index. Tab 0 also keeps the feed name and search text, and tabs 1, 2 and 3
        /// decide which single one of IsHistory, IsFavorite and IsProfile is copied.
        /// </summary>
        private static int TabIndex { get; set; }

        /// <summary>
        /// Public switch that arms the next save or apply. A save clears it again, so callers set
        /// it right before each SaveHistorySettings or ApplyHistorySettings call.
        /// </summary>
        public static bool NeedCacheFunction { get; set; }

        /// <summary>
        /// Set only by a completed save and cleared only by ResetHistorySettingSavingFlag. While it
        /// is false, both ApplyHistorySettings overloads return at once.
        /// </summary>
        private static bool IsSaved { get; set; }


        #region Search       
        /// <summary>
        /// Written only when the saved tab index is 0. Saves made on another tab keep whatever an
        /// earlier tab-0 save stored.
        /// </summary>
        private static string PreSearchText { get; set; }

        private static string SelectFeedName { get; set; }

        private static int PreSourceIndex { get; set; }

        private static int PreFeedIndex { get; set; }
        #endregion

        #region Display
        /// <summary>
        /// As-of date and time are kept as the strings the time series holds and are handed back
        /// unchanged, with no parsing or format check.
        /// </summary>
        private static string AsofDate { get; set; }

        private static string AsOfTime { get; set; }

        private static bool AsOfTimeCheck { get; set; }

        private static string SelectedTimeZone { get; set; }

        private static bool SeasonalAnalysis { get; set; }

        private static bool AsOfDateChecked { get; set; }

        private static bool ShowCorrection { get; set; }

        private static bool LatestValue { get; set; }

        private static bool SeparateDateAndTime { get; set; }
        #endregion

        #region settings 

        /// <summary>
        /// Missing-data and cell-clearing options for time series, copied in both directions
        /// without validation.
        /// </summary>
        private static bool ClearCellChecked { get; set; }

        private static string ClearCellsRange { get; set; }

        private static string MissingDataFill { get; set; }

        private static int TimeUnitsNum { get; set; }

        private static string TimeUnitType { get; set; }


        private static bool ForceTradingDaysChecked { get; set; }

        /// <summary>
        /// Nullable, so a time series with no trading-pattern day count restores null and not zero.
        /// </summary>
        private static int? ForceTradingDays { get; set; }

        #endregion

        #region ts

        /// <summary>
        /// FromDateTs doubles as the marker for a usable saved range: ApplyHistorySettings compares
        /// its date part with AddinConstants.InitDateTime before restoring any date or display
        /// option.
        /// </summary>
        private static DateTime FromDateTs { get; set; }

        private static DateTime ToDateTs { get; set; }


        /// <summary>
        /// Count and period name passed to CalculateRelativeFromDate when RelativeTs is set. The
        /// period name must parse as a TimePeriod member.
        /// </summary>
        private static int ChangePeriodNumTs { get; set; }

        private static string ChangePeriodTs { get; set; }

        private static bool RelativeTs { get; set; }

        /// <summary>
        /// When set, apply takes today's date as the end date instead of ToDateTs.
        /// </summary>
        private static bool IsTodayTs { get; set; }

        private static bool AllDayChecked { get; set; }

        /// <summary>
        /// Intraday window. On apply it is turned into strings with DateTime.ToString(), which uses
        /// the current culture's default format.
        /// </summary>
        private static DateTime IntradayFromTime { get; set; }

        private static DateTime IntradayToTime { get; set; }

        private static bool DisplayHourEndingTs { get; set; }

        private static bool HourTableTs { get; set; }

        private static bool PlotHorizontalTs { get; set; }


        private static bool ClearWorksheetTs { get; set; }

        private static bool SortAscendingTs { get; set; }

        private static bool AutoFitTs { get; set; }

        private static string PreSourceName { get; set; }

        private static string PreFeedName { get; set; }
        #endregion

        #region curve

        /// <summary>
        /// Holds the value of the caller's selected step-type option. It starts from the static
        /// constructor's default until a curve save replaces it.
        /// </summary>
        private static string StepType { get; set; }

        /// <summary>
        /// Caller's method index, restored as is and also used with Basic to derive the curve
        /// method.
        /// </summary>
        private static Int32 MethodIndex { get; set; }

        /// <summary>
        /// Recomputed on every curve save. Apply derives the method again from MethodIndex and
        /// Basic rather than reading this property.
        /// </summary>
        private static CurveMethod CurveMethod { get; set; }

        private static bool Basic { get; set; }

        private static bool LastCurve { get; set; }

        private static bool LimitContractsChecked { get; set; }

        private static int ContractsLimitNum { get; set; }

        private static bool DisplayNaNs { get; set; }

        private static bool CompactDataPlot { get; set; }


        /// <summary>
        /// The curve's from-date gates whether all date and report options below are restored.
        /// </summary>
        private static DateTime FromDateCurve { get; set; }

        private static DateTime ToDateCurve { get; set; }


        private static int ChangePeriodNumCurve { get; set; }

        private static string ChangePeriodCurve { get; set; }

        private static bool RelativeCurve { get; set; }

        private static bool IsTodayCurve { get; set; }

        private static bool DisplayHourEndingCurve { get; set; }

        private static bool IncludeWeekend { get; set; }

        private static bool HourTableCurve { get; set; }

        private static bool PlotHorizontalCurve { get; set; }


        private static bool ClearWorksheetCurve { get; set; }

        private static bool SortAscendingCurve { get; set; }

        private static bool AutoFitCurve { get; set; }

        private static bool DisplayContinuousContractsCurve { get; set; }

        /// <summary>
        /// Decimal places for curve reports. Like every report option, it is restored only when a
        /// curve from-date was saved.
        /// </summary>
        private static int DecimalPrecision { get; set; }

        #endregion

        #endregion


        #region Public

        /// <summary>
        /// Restores the snapshot onto a time series in two stages. The search-tab state is written
        /// first, then, only when a real from-date was saved, the date range and every display and
        /// fill option. The order inside the second stage matters, because later values are derived
        /// from strings set earlier.
        /// </summary>
        public static void ApplyHistorySettings(this MpTimeSeries timeseries)
        {
            // Needs both an armed request and an earlier save. Otherwise the time series keeps its
            // own values.
            if ((!NeedCacheFunction) || (!IsSaved)) return;
            timeseries.Caller.IsSearchByKey = IsSearchByKey;
            timeseries.Caller.TabIndex = TabIndex;
            // Only the part of the tab state that belongs to the saved tab is written back. The
            // other tab flags on the caller stay as they were.
            if (timeseries.Caller.TabIndex == 0)
            {
                // The feed name goes into the time series' own FeedName, while the save reads it
                // from Caller.SelectedFeedName.
                timeseries.FeedName = SelectFeedName;
                timeseries.Caller.PreSearchKey = PreSearchText;
            }

            if (timeseries.Caller.TabIndex == 1)
                timeseries.Caller.IsHistory = IsHistory;

            if (timeseries.Caller.TabIndex == 2)
                timeseries.Caller.IsFavorite = IsFavorite;

            if (timeseries.Caller.TabIndex == 3)
                timeseries.Caller.IsProfile = IsProfile;

            // A saved from-date equal to AddinConstants.InitDateTime marks a snapshot without a
            // usable range. Only the tab state above has been restored at this point.
            if (FromDateTs.Date.Equals(AddinConstants.InitDateTime))
            {
                return;
            }

            // The end date is set first because the relative start date below is computed back
            // from this string. With IsTodayTs the saved end date is ignored, so a relative range
            // slides forward with the calendar.
            timeseries.ToDate = IsTodayTs ? DateTime.Today.ToString("yyyy-MM-dd") : ToDateTs.ToString("yyyy-MM-dd");
            // Relative mode recomputes the start from the saved period and count: for example,
            // Weeks with 2 gives the end date minus 14 days. Otherwise the saved absolute
            // from-date is used.
            timeseries.FromDate = RelativeTs
                ? CalculateRelativeFromDate(ChangePeriodTs, timeseries.ToDate, ChangePeriodNumTs)
                : FromDateTs.ToString("yyyy-MM-dd");

            timeseries.IntradayFromTime = IntradayFromTime.ToString();
            timeseries.IntradayToTime = IntradayToTime.ToString();
            timeseries.AllDayChecked = AllDayChecked;
            // Derived by parsing back the yyyy-MM-dd strings just assigned, so these must come
            // after FromDate and ToDate. A string that fails to parse would surface here.
            timeseries.StartDate =
                ExcelService.GetStartDateStr(
                    DateTimeFormatConverter.StringToDateTime(timeseries.FromDate, "yyyy-MM-dd"),
                    DateTimeFormatConverter.StringToDateTime(timeseries.ToDate, "yyyy-MM-dd"));
            timeseries.EndDate =
                ExcelService.GetEndDateStr(
                    DateTimeFormatConverter.StringToDateTime(timeseries.ToDate, "yyyy-MM-dd"));
            timeseries.AsOfDateTime = AsofDate;
            timeseries.AsOfTime = AsOfTime;
            timeseries.AsOfTimeChecked = AsOfTimeCheck;
            timeseries.SelectedTimeZone = SelectedTimeZone;
            // The relative settings are copied back as well, so the dialog shows the same mode
            // that produced the dates above.
            timeseries.RelativeTime = ChangePeriodNumTs;
            timeseries.SelectedPeriod = ChangePeriodTs;
            timeseries.RelativeChecked = RelativeTs;
            timeseries.TodayChecked = IsTodayTs;
            timeseries.SeasonalAnalysisChecked = SeasonalAnalysis;

            timeseries.AsOfDateTimeChecked = AsOfDateChecked;
            timeseries.ShowCorrections = ShowCorrection;
            timeseries.ShowMostRecentValueOnly = LatestValue;
            timeseries.DisplayHourEnding = DisplayHourEndingTs;
            timeseries.SeparateDateTime = SeparateDateAndTime;
            timeseries.DateHourCross = HourTableTs;
            timeseries.SortAscending = SortAscendingTs;
            timeseries.AutoFit = AutoFitTs;
            timeseries.PlotHorizontal = PlotHorizontalTs;
            timeseries.ClearWorksheet = ClearWorksheetTs;

            // Fill and trading-day options are restored exactly as saved. TradingPatternDays may
            // be null.
            timeseries.ClearCells = ClearCellChecked;
            timeseries.ClearCellRange = ClearCellsRange;
            timeseries.SelectedFillOption = MissingDataFill;
            timeseries.SelectedFillOptionNumUnits = TimeUnitsNum;
            timeseries.SelectedFillOptionTimeUnits = TimeUnitType;
            timeseries.ForceTradingPatternDays = ForceTradingDaysChecked;
            timeseries.TradingPatternDays = ForceTradingDays;
        }

        /// <summary>
        /// Restores curve settings. Tab state, step type and method are always written. Date and
        /// report options are written only when the saved curve from-date is not
        /// AddinConstants.InitDateTime.
        /// </summary>
        public static void ApplyHistorySettings(this MpCurve mpCurve)
        {
            // Same gate as the time-series overload. IsSaved is shared, so a save from either kind
            // lets both overloads apply.
            if ((!NeedCacheFunction) || (!IsSaved)) return;
            mpCurve.Caller.IsSearchByKey = IsSearchByKey;
            mpCurve.Caller.TabIndex = TabIndex;
            if (mpCurve.Caller.TabIndex == 0)
            {
                // Unlike the time-series overload, the feed name goes back to
                // Caller.SelectedFeedName, the same place the save reads it from.
                mpCurve.Caller.SelectedFeedName = SelectFeedName;
                mpCurve.Caller.PreSearchKey = PreSearchText;
            }

            if (mpCurve.Caller.TabIndex == 1)
                mpCurve.Caller.IsHistory = IsHistory;

            if (mpCurve.Caller.TabIndex == 2)
                mpCurve.Caller.IsFavorite = IsFavorite;

            if (mpCurve.Caller.TabIndex == 3)
                mpCurve.Caller.IsProfile = IsProfile;


            // Always written. If the snapshot came only from a time series, this is the static
            // default or the value of an earlier curve save.
            mpCurve.StepType = StepType;
            mpCurve.Caller.MethodIndex = MethodIndex;
            mpCurve.Caller.IsBasicArbitrageFree = Basic;
            // Index 0 means the plain method. Any other index means arbitrage-free, with the Basic flag
            // choosing between basic and full.
            mpCurve.CurveMethod = (MethodIndex == 0)
                ? (CurveMethod.PlainArbitrage)
                : (Basic)
                    ? (CurveMethod.ArbitrageFreeBasic)
                    : (CurveMethod.ArbitrageFree);

            // Dates go back as DateTime values into dateOpt. Unlike the time-series path, today
            // and relative ranges are not recomputed here; only their flags are copied.
            if (!FromDateCurve.Date.Equals(AddinConstants.InitDateTime))
            {
                mpCurve.dateOpt.FromDateTime = FromDateCurve;
                mpCurve.dateOpt.ToDateTime = ToDateCurve;
                mpCurve.dateOpt.SelectedNumOfTimePeriods = ChangePeriodNumCurve;
                mpCurve.dateOpt.SelectedPeriod = ChangePeriodCurve;
                mpCurve.dateOpt.RelativeSelected = RelativeCurve;
                mpCurve.dateOpt.TodaySelected = IsTodayCurve;
                mpCurve.dateOpt.LastCurveSelected = LastCurve;
                mpCurve.dateOpt.DisplayHourEnding = DisplayHourEndingCurve;
                mpCurve.dateOpt.HourlyTable = HourTableCurve;
                mpCurve.dateOpt.IncludeWeekend = IncludeWeekend;

                // Report options sit inside the same check, so a snapshot without a curve
                // from-date leaves them untouched too.
                mpCurve.reportOpt.SortContractsAscending = SortAscendingCurve;
                mpCurve.reportOpt.AutoFit = AutoFitCurve;
                mpCurve.reportOpt.DisplayContinuousContracts = DisplayContinuousContractsCurve;
                mpCurve.reportOpt.DecimalPrecision = DecimalPrecision;
                mpCurve.reportOpt.PlotHorizontal = PlotHorizontalCurve;
                mpCurve.reportOpt.ClearWorksheet = ClearWorksheetCurve;
                mpCurve.reportOpt.CsLimitContracts = LimitContractsChecked;
                mpCurve.reportOpt.NumOfContracts = ContractsLimitNum;
                mpCurve.reportOpt.CompactPlot = CompactDataPlot;
                mpCurve.reportOpt.DisplayNaNs = DisplayNaNs;
            }

        }

        /// <summary>
        /// Disarms caching and forgets that a save happened. The stored values stay in memory, but
        /// no apply uses them until another save sets IsSaved.
        /// </summary>
        public static void ResetHistorySettingSavingFlag()
        {
            NeedCacheFunction = false;
            IsSaved = false;
    }

        /// <summary>
        /// Copies the time-series state into the snapshot only when NeedCacheFunction is set, then
        /// disarms it and sets IsSaved. Each arming therefore captures at most one save.
        /// </summary>
        public static void SaveHistorySettings(this MpTimeSeries timeseries)
        {
            if (!NeedCacheFunction)
                return;
            IsSearchByKey = timeseries.Caller.IsSearchByKey;
            TabIndex = timeseries.Caller.TabIndex;

            // Tab-specific values are captured only for the current tab. Values for other tabs
            // keep what an earlier save stored.
            if (TabIndex == 0)
            {
                SelectFeedName = timeseries.Caller.SelectedFeedName;
                PreSearchText = timeseries.Caller.PreSearchKey;
            }

            if (TabIndex == 1)
                IsHistory = timeseries.Caller.IsHistory;

            if (TabIndex == 2)
                IsFavorite = timeseries.Caller.IsFavorite;

            if (TabIndex == 3)
                IsProfile = timeseries.Caller.IsProfile;

            // Reads the DateTime forms of the range, while apply writes back the yyyy-MM-dd string
            // forms FromDate and ToDate.
            FromDateTs = timeseries.FromDateTime;
            ToDateTs = timeseries.ToDateTime;
            IntradayFromTime = timeseries.IntradayFrom;
            IntradayToTime = timeseries.IntradayTo;
            AllDayChecked = timeseries.AllDayChecked;
            AsofDate = timeseries.AsOfDateTime;
            AsOfTime = timeseries.AsOfTime;
            AsOfTimeCheck = timeseries.AsOfTimeChecked;
            AsOfDateChecked = timeseries.AsOfDateTimeChecked;
            SelectedTimeZone = timeseries.SelectedTimeZone;
            ChangePeriodNumTs = timeseries.RelativeTime;
            ChangePeriodTs = timeseries.SelectedPeriod;
            RelativeTs = timeseries.RelativeChecked;
            IsTodayTs = timeseries.TodayChecked;
            SeasonalAnalysis = timeseries.SeasonalAnalysisChecked;

            ShowCorrection = timeseries.ShowCorrections;
            LatestValue = timeseries.ShowMostRecentValueOnly;
            DisplayHourEndingTs = timeseries.DisplayHourEnding;
            SeparateDateAndTime = timeseries.SeparateDateTime;
            HourTableTs = timeseries.DateHourCross;
            SortAscendingTs = timeseries.SortAscending;
            AutoFitTs = timeseries.AutoFit;
            PlotHorizontalTs = timeseries.PlotHorizontal;
            ClearWorksheetTs = timeseries.ClearWorksheet;
            
            ClearCellChecked = timeseries.ClearCells;
            ClearCellsRange = timeseries.ClearCellRange;
            MissingDataFill = timeseries.SelectedFillOption;
            TimeUnitsNum = timeseries.SelectedFillOptionNumUnits;
            TimeUnitType = timeseries.SelectedFillOptionTimeUnits;
            ForceTradingDaysChecked = timeseries.ForceTradingPatternDays;
            ForceTradingDays = timeseries.TradingPatternDays;

            // Clearing the flag means a second save needs a new arming, and so does any following
            // apply.
            NeedCacheFunction = false;
            IsSaved = true;
        }

        /// <summary>
        /// Curve counterpart of the time-series save. It has the same arming rule and shares the
        /// tab fields, and it records the step type, method, date options and report options.
        /// </summary>
        public static void SaveHistorySettings(this MpCurve mpCurve)
        {
            if (!NeedCacheFunction)
                return;
            IsSearchByKey = mpCurve.Caller.IsSearchByKey;
            TabIndex = mpCurve.Caller.TabIndex;

            if (TabIndex == 0)
            {
                SelectFeedName = mpCurve.Caller.SelectedFeedName;
                PreSearchText = mpCurve.Caller.PreSearchKey;
            }

            if (TabIndex == 1)
                IsHistory = mpCurve.Caller.IsHistory;

            if (TabIndex == 2)
                IsFavorite = mpCurve.Caller.IsFavorite;
            if (TabIndex == 3)
                IsProfile = mpCurve.Caller.IsProfile;

            // Stores the selected option value of the caller's StepTypes, which apply later writes
            // to mpCurve.StepType.
            StepType = mpCurve.Caller.StepTypes.GetSelectedOptionValue();
            MethodIndex = mpCurve.Caller.MethodIndex;
            Basic = mpCurve.Caller.IsBasicArbitrageFree;
            // Derived by the same rule as in ApplyHistorySettings, so the stored CurveMethod
            // always matches the MethodIndex and Basic saved with it.
            CurveMethod = (mpCurve.Caller.MethodIndex == 0)
                ? (CurveMethod.PlainArbitrage)
                : (Basic)
                    ? (CurveMethod.ArbitrageFreeBasic)
                    : (CurveMethod.ArbitrageFree);

            // Date and report options are copied without any check. The InitDateTime comparison
            // happens only when applying.
            FromDateCurve = mpCurve.dateOpt.FromDateTime;
            ToDateCurve = mpCurve.dateOpt.ToDateTime;
            ChangePeriodNumCurve = mpCurve.dateOpt.SelectedNumOfTimePeriods;
            ChangePeriodCurve = mpCurve.dateOpt.SelectedPeriod;
            RelativeCurve = mpCurve.dateOpt.RelativeSelected;
            IsTodayCurve = mpCurve.dateOpt.TodaySelected;
            LastCurve = mpCurve.dateOpt.LastCurveSelected;
            DisplayHourEndingCurve = mpCurve.dateOpt.DisplayHourEnding;
            HourTableCurve = mpCurve.dateOpt.HourlyTable;
            IncludeWeekend = mpCurve.dateOpt.IncludeWeekend;

            SortAscendingCurve = mpCurve.reportOpt.SortContractsAscending;
            AutoFitCurve = mpCurve.reportOpt.AutoFit;
            DisplayContinuousContractsCurve = mpCurve.reportOpt.DisplayContinuousContracts;
            DecimalPrecision = mpCurve.reportOpt.DecimalPrecision;
            PlotHorizontalCurve = mpCurve.reportOpt.PlotHorizontal;
            ClearWorksheetCurve = mpCurve.reportOpt.ClearWorksheet;
            LimitContractsChecked = mpCurve.reportOpt.CsLimitContracts;
            ContractsLimitNum = mpCurve.reportOpt.NumOfContracts;
            CompactDataPlot = mpCurve.reportOpt.CompactPlot;
            DisplayNaNs = mpCurve.reportOpt.DisplayNaNs;

            // Disarms and marks the snapshot saved, exactly as the time-series save does.
            NeedCacheFunction = false;
            IsSaved = true;
        }

        /// <summary>
        /// Returns the end date moved back by the count of the named period, as a yyyy-MM-dd
        /// string. A count of 0 returns the end date itself, and a negative count moves the date
        /// forward.
        /// </summary>
        public static string CalculateRelativeFromDate(string SelectedPeriod, string getToDateTime,
            Int32 SelectedNumOfTimePeriods)
        {
            DateTime _relativeFromDate = default(DateTime);
            // Holds the parsed end date that the offset is subtracted from.
            var fromDate = DateTimeFormatConverter.StringToDateTime(getToDateTime, "yyyy-MM-dd");
            // Enum.Parse ignores case here, so "weeks" and "Weeks" both match. A name that is not
            // a TimePeriod member throws ArgumentException, and a null name throws
            // ArgumentNullException.
            switch ((TimePeriod) Enum.Parse(typeof (TimePeriod), SelectedPeriod, true))
            {
                case TimePeriod.Years:
                    // AddYears and AddMonths keep the day of month when it exists and otherwise
                    // clamp to the month's last day. One month back from the 31st can therefore
                    // land on the 30th or earlier.
                    _relativeFromDate = fromDate.AddYears(SelectedNumOfTimePeriods*-1);
                    break;
                case TimePeriod.Months:
                    _relativeFromDate = fromDate.AddMonths(SelectedNumOfTimePeriods*-1);
                    break;
                case TimePeriod.Weeks:
                    // Weeks become days at 7 each: 3 weeks back is AddDays(-21).
                    _relativeFromDate = fromDate.AddDays(SelectedNumOfTimePeriods*-7);
                    break;
                case TimePeriod.Days:
                    _relativeFromDate = fromDate.AddDays(SelectedNumOfTimePeriods*-1);
                    break;
            }
            // A TimePeriod value with no case above leaves the default DateTime, which formats as
            // 0001-01-01.
            return _relativeFromDate.ToString("yyyy-MM-dd");
        }

        #endregion
    }
}
