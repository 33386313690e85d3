/*
 * Holds the start, end and as-of date selections of an investment options panel. Each selection is
 * a preset name picked from a list, plus the concrete date or dash code that preset yields. The
 * constructor loads preset-to-code tables from UIOptions and builds the end list before the start
 * list, because relative start presets are measured back from EndDate; it then trims and clears
 * entries for particular parent panel types. Changing a Selected...Option property goes through
 * ShiftDateType to the matching Reset...Input method, which reads the preset's code and writes the
 * date or dash-code flag. The Get...Date methods turn the current state into text, either a short
 * date or a dash code.
 */
using ExcelAddIn.Utils;
using MIMICWPFLib.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utilities;
using MIMICShared;

namespace ExcelAddIn.UI.Investments.Models
{
    /// <summary>
    /// Every setter below calls ViewModelBase.OnPropertyChanged only when the value actually
    /// changes, so assigning the current value triggers no recomputation.
    /// </summary>
    public class DateRange : ViewModelBase
    {
        public static readonly DateTime INCEPTION_DATE = new DateTime(1901, 1, 1);

        /// <summary>
        /// These preset names must equal keys of the option tables loaded in the constructor.
        /// IndexOf and ContainsKey match them exactly, and a name missing from a table is either
        /// skipped or logged.
        /// </summary>
        public static readonly string OPTION_ENTER_DATE = "Enter Date";
        public static readonly string OPTION_ENTER_DASH_CODES = "Enter Dash Codes";
        private static readonly string OPTION_1_MONTH_AGO = "1 month ago";
        private static readonly string OPTION_1_YEAR_AGO = "1 year ago";
        private static readonly string OPTION_3_YEARS_AGO = "3 years ago";
        public static readonly string OPTION_INCEPTION_DATE = "Inception Date";

        private static readonly string LAST_MARKET_CLOSE_DATE = "Last Market Close";
        private static readonly string LAST_WEEK_END = "Last Week End";
        private static readonly string LAST_MONTH_END = "Last Month End";
        private static readonly string LAST_QUARTER_END = "Last Quarter End";
        private static readonly string LAST_YEAR_END = "Last Year End";

        /// <summary>
        /// Panel that owns this range. Its type decides trimming and clearing in the constructor,
        /// and its Is...DashCodeSelected flags are kept in step with the flags here. It may be
        /// null, which the reset methods check before clearing those flags.
        /// </summary>
        private CommonOptions parentPanel ;

        /// <summary>
        /// These initial values equal the non-Econ defaults. In non-Econ mode the init methods
        /// assign the same values, so the setters see no change and do not run ShiftDateType; the
        /// dates are therefore set explicitly there.
        /// </summary>
        private string _selectedStartDateOption = OPTION_1_MONTH_AGO;
        private string _selectedAsOfDateOption = LAST_MARKET_CLOSE_DATE;
        private string _selectedEndDateOption = LAST_MARKET_CLOSE_DATE;
        private bool IsEcon;

        /// <summary>
        /// Maps each as-of preset name to its code string. It is filled only in Econ mode, so
        /// AsOfDateOptions stays null otherwise.
        /// </summary>
        public Dictionary<string, string> asOfDateItems = new Dictionary<string, string>();
        private bool _isAsOfDateDashCode;
        private bool _isStartDashCode;
        private bool _isEndDashCode;
        private string _asOfDateDashCode;
        private string _startDateDashCode;
        private string _endDateDashCode;
        private DateTime? _asOfDate;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private string _dataOption;

        /// <summary>
        /// Preset-name-to-code tables for start and end. A code is split on '_' into a kind and an
        /// optional step count, e.g. "x_3" gives kind "x" and count 3.
        /// </summary>
        public Dictionary<string, string> startDateItems = new Dictionary<string, string>();
        public Dictionary<string, string> endDateItems = new Dictionary<string, string>();

        /// <summary>
        /// The three string arguments are option-table keys passed to UIOptions.GetOption. End
        /// options are built first so that a start preset fired during initStartDateOptions can
        /// measure back from the EndDate just set. Inception removal and holding-dialog clearing
        /// run last, so they override the defaults chosen before them.
        /// </summary>
        public DateRange(string startDate, string endDate, CommonOptions parentPanel, bool isEcon = false, string asOfDate = "")
        {
            this.parentPanel = parentPanel;
            IsEcon = isEcon;
            if (IsEcon)
            {
                asOfDateItems = UIOptions.GetInstance().GetOption(asOfDate);
                initAsOfDateOptions();
            }
            startDateItems = UIOptions.GetInstance().GetOption(startDate);
            endDateItems = UIOptions.GetInstance().GetOption(endDate);
            initEndDateOptions();

            initStartDateOptions();
            
            RemoveInception4AccountDPTSOrEcon();

            SetEmptyInOpenHoldingDialog();
        }

        public ObservableCollection<string> StartDateOptions { get; set; }

        /// <summary>
        /// Econ panels default to 3 years ago and others to 1 month ago, each only if that preset
        /// exists in the table. StartDate is assigned directly after the selection. In non-Econ
        /// mode the selection equals the field's initial value, so the setter does not recompute;
        /// in Econ mode this assignment overwrites what the setter computed.
        /// </summary>
        private void initStartDateOptions()
        {
            StartDateOptions = new ObservableCollection<string>();
            foreach (string optionName in startDateItems.Keys)
            {
                StartDateOptions.Add(optionName);
            }

            if (IsEcon)
            {
                int start3Years = StartDateOptions.IndexOf(OPTION_3_YEARS_AGO);
                if (start3Years != -1)
                {
                    SelectedStartDateOption = StartDateOptions[start3Years];
                    StartDate = DateTime.Now.AddYears(-3);
                }
            }
            else
            {
                int start1Month = StartDateOptions.IndexOf(OPTION_1_MONTH_AGO);
                if (start1Month != -1)
                {
                    SelectedStartDateOption = StartDateOptions[start1Month];
                    StartDate = DateTime.Now.AddMonths(-1);
                }
            }
        }

        /// <summary>
        /// Runs after initStartDateOptions and removes the inception preset from both the list and
        /// the table. A later selection of it is then logged by ResetStartDateInput and leaves
        /// StartDate unchanged.
        /// </summary>
        private void RemoveInception4AccountDPTSOrEcon()
        {
            if ((parentPanel as AccountDPTS) is AccountDPTS || IsEcon)
            {
                StartDateOptions.Remove(OPTION_INCEPTION_DATE);
                startDateItems.Remove(OPTION_INCEPTION_DATE);
            }
        }

        /// <summary>
        /// A different preset recomputes StartDate and the start dash-code flag before notifying,
        /// so bindings see the new option after the date has moved.
        /// </summary>
        public string SelectedStartDateOption
        {
            get { return _selectedStartDateOption; }
            set
            {
                if (_selectedStartDateOption != value)
                {
                    _selectedStartDateOption = value;
                    ShiftDateType(true, _selectedStartDateOption);
                    OnPropertyChanged("SelectedStartDateOption");
                }
            }
        }

        /// <summary>
        /// An as-of change only recomputes AsOfDate in Econ mode; in other modes just the name is
        /// stored.
        /// </summary>
        public string SelectedAsOfDateOption
        {
            get { return _selectedAsOfDateOption; }
            set
            {
                if (_selectedAsOfDateOption != value)
                {
                    _selectedAsOfDateOption = value;
                    ShiftDateType(false, _selectedAsOfDateOption);
                    OnPropertyChanged("SelectedAsOfDateOption");
                }
            }
        }

        public ObservableCollection<string> EndDateOptions { get; set; }

        /// <summary>
        /// Econ defaults to last month end and other modes to last market close, each computed from
        /// now through EPIDateUtil.MoveDashcodeDate. In non-Econ mode the selection equals the
        /// initial field value, so the explicit EndDate assignment is what sets the date.
        /// </summary>
        private void initEndDateOptions()
        {
            EndDateOptions = new ObservableCollection<string>();
            foreach (string optionName in endDateItems.Keys)
            {
                EndDateOptions.Add(optionName);
            }

            if (IsEcon)
            {
                int last_monthEnd = EndDateOptions.IndexOf(LAST_MONTH_END);
                if (last_monthEnd != -1)
                {
                    SelectedEndDateOption = EndDateOptions[last_monthEnd];
                    DateTime dt = DateTime.Now;
                    EPIDateUtil.MoveDashcodeDate(ref dt, "m", -1, 0);
                    EndDate = dt;
                }
            }
            else
            {
                int p_close = EndDateOptions.IndexOf(LAST_MARKET_CLOSE_DATE);
                if (p_close != -1)
                {
                    SelectedEndDateOption = EndDateOptions[p_close];
                    DateTime dt = DateTime.Now;
                    EPIDateUtil.MoveDashcodeDate(ref dt, "d", -1, 1);
                    EndDate = dt;
                }
            }
        }

        public ObservableCollection<string> AsOfDateOptions { get; set; }

        /// <summary>
        /// Called only in Econ mode. Selecting last month end differs from the field's initial
        /// value, so the setter already runs resetAsOfDateInput; AsOfDate is then assigned again
        /// from the MoveDashcodeDate result.
        /// </summary>
        private void initAsOfDateOptions()
        {
            AsOfDateOptions = new ObservableCollection<string>();
            foreach (string optionName in asOfDateItems.Keys)
            {
                AsOfDateOptions.Add(optionName);
            }

            int last_monthEnd = AsOfDateOptions.IndexOf(LAST_MONTH_END);
            if (last_monthEnd != -1)
            {
                SelectedAsOfDateOption = AsOfDateOptions[last_monthEnd];
                DateTime dt = DateTime.Now;
                EPIDateUtil.MoveDashcodeDate(ref dt, "m", -1, 0);
                AsOfDate = dt;
            }
        }

        /// <summary>
        /// Passes end=true so ShiftDateType takes the end branch; the start flag stays false.
        /// </summary>
        public string SelectedEndDateOption
        {
            get { return _selectedEndDateOption; }
            set
            {
                if (_selectedEndDateOption != value)
                {
                    _selectedEndDateOption = value;
                    ShiftDateType(false, _selectedEndDateOption, true);
                    OnPropertyChanged("SelectedEndDateOption");
                }
            }
        }

        /// <summary>
        /// Dispatches a preset change. Start is checked first, then end, and the remaining as-of
        /// case runs only in Econ mode. A null or empty preset does nothing.
        /// </summary>
        private void ShiftDateType(bool start, string option, bool end = false)
        {
            if (string.IsNullOrEmpty(option))
            {
                return;
            }
            if (start)
            {
                ResetStartDateInput(option);
                return;
            }
            if (end)
            {
                ResetEndDateInput(option);
                return;
            }
            if (IsEcon)
            {
                resetAsOfDateInput(option);
            }
        }

        /// <summary>
        /// Called with a typed start date and its text. Empty text clears the start and selects
        /// Enter Date, and a date different from StartDate switches the selection to Enter Date.
        /// The date itself is not stored here, and an equal date leaves a preset selection in
        /// place.
        /// </summary>
        public void SetStartOptionToEnterDate(DateTime startDate, string startDateTxt)
        {
            if (string.IsNullOrEmpty(startDateTxt))
            {
                ClearStartDate();
                return;
            }

            if (!startDate.Equals(StartDate))
            {
                SelectedStartDateOption = OPTION_ENTER_DATE;
            }
        }

        /// <summary>
        /// Same pattern as SetStartOptionToEnterDate, applied to the as-of date.
        /// </summary>
        public void SetAsOfDateOptionToEnterDate(DateTime asOfDate, string asOfDateTxt)
        {
            if (string.IsNullOrEmpty(asOfDateTxt))
            {
                ClearAsOfDate();
                return;
            }

            if (!asOfDate.Equals(AsOfDate))
            {
                SelectedAsOfDateOption = OPTION_ENTER_DATE;
            }
        }

        /// <summary>
        /// Handles an edited end date. Empty text clears the end and returns before the start is
        /// touched. Otherwise the current start preset is recomputed against the passed endDate, so
        /// a relative preset follows the new end.
        /// </summary>
        public void ResetStartDateByEndDate(DateTime endDate, string endDateTxt)
        {
            if (string.IsNullOrEmpty(endDateTxt))
            {
                ClearEndDate();
                return;
            }

            if (!endDate.Equals(EndDate))
            {
                SelectedEndDateOption = OPTION_ENTER_DATE;
            }

            ResetStartDateInput(SelectedStartDateOption, endDate);
        }

        /// <summary>
        /// Recomputes the start for a preset, anchored on the current EndDate.
        /// </summary>
        public void ResetStartDateInput(string option)
        {
            // MinValue stands for a missing end date. SetDateFromFreq later replaces it with the
            // last period end. If nothing replaces it, the end date is left empty again.
            bool noEndDate = !EndDate.HasValue;
            if (noEndDate)
            {
                EndDate = DateTime.MinValue;
            }
            ResetStartDateInput(option, EndDate.Value);      
            if (noEndDate && EndDate == DateTime.MinValue)
            {
                EndDate = null;
            }
        }

        /// <summary>
        /// Computes StartDate for a start preset from its code in startDateItems. An unknown preset
        /// is logged and leaves every value unchanged. The dash-code flags on this object and the
        /// panel are cleared first, so only code "1" leaves them set.
        /// </summary>
        private void ResetStartDateInput(string option, DateTime endDate)
        {
            if (!startDateItems.ContainsKey(option))
            {
                Helper.LogError(string.Format("Error occured while ResetStartDateInput, option={0}", option));
                return;
            }

            IsStartDashCode = false;
            if (parentPanel != null)
            {
                parentPanel.IsStartDashCodeSelected = false;
            }

            string dashcode = startDateItems[option];
            string[] tmp = dashcode.Split(new char[] { '_' });
            if (tmp.Length < 1)
            {
                return;
            }
            // The count defaults to 1 and is read only when the code has exactly two parts. A
            // non-numeric count makes TryParse set offset to 0.
            int offset = 1;
            if (tmp.Length == 2)
            {
                int.TryParse(tmp[1], out offset);
            }


            // s starts at the anchor end date, which may still be the MinValue placeholder until
            // SetDateFromFreq replaces it.
            DateTime s = endDate;

            switch (tmp[0])
            {
                // L codes are counted from now, not from the end date. The text after the first
                // two characters is split again, so "L_m_2" gives unit "m" and count 2, and the
                // start lands one day after the moved date.
                case "L"://Load to limit
                    string[] ss = dashcode.Substring(2).Split(new char[] { '_' });
                    DateTime dt = DateTime.Now;
                    if (ss.Length == 2)
                    {
                        int.TryParse(ss[1], out offset);
                    }
                    EPIDateUtil.MoveDashcodeDate(ref dt, ss[0], -1, offset, true);
                    StartDate = dt.AddDays(1);
                    break;
                // Code 0 leaves StartDate unchanged.
                case "0":
                    break;
                // Code 1 marks the start as a dash code on both this object and the panel; the
                // text itself lives in StartDateDashCode.
                case "1":
                    IsStartDashCode = true;
                    parentPanel.IsStartDashCodeSelected = true;
                    break;
                // Code 2 reads the inception date from the parent panel through its SecurityDPTS
                // type.
                case "2":

                    StartDate = (parentPanel as SecurityDPTS).GetInceptionDate();
                    break;
                // For the daily kind, the placeholder is filled first, then s is moved back offset
                // days through MoveDashcodeDate. No day is added afterwards, unlike the other
                // frequencies.
                case "d":
                    SetDateFromFreq(MsFrequency.Daily, ref s, ref endDate);
                    EPIDateUtil.MoveDashcodeDate(ref s, tmp[0], -1, offset, false);
                    StartDate = s;
                    break;
                // Other kinds map to a frequency, and the anchor is moved back offset periods. If
                // the end date is the last day of its period, the result snaps to that period's
                // end; otherwise a month-end end date snaps to month end unless the frequency is
                // weekly. One day is then added, e.g. a month-end result becomes the first day of
                // the following month.
                default:
                    MsFrequency shortFreqTmp = EPIDateUtil.getDashCodeFrequency(tmp[0]);
                    SetDateFromFreq(shortFreqTmp, ref s, ref endDate);
                    s = FrequencyUtil.DateMove(s, shortFreqTmp, -1 * offset);
                    if (EPIDateUtil.isLastDay(endDate, shortFreqTmp))
                    {
                        s = EPIDateUtil.getFreqEndDay(s, shortFreqTmp);
                    }
                    else
                    {
                        if (McDateUtil.IsMonthEndDate(endDate))
                        {
                            if (shortFreqTmp != MsFrequency.Weekly)
                            {
                                s = EPIDateUtil.getFreqEndDay(s, MsFrequency.Monthly);
                            }

                        }
                    }
                    StartDate = s.AddDays(1);
                    break;
            }

        }

        /// <summary>
        /// Replaces the MinValue placeholder with EPIDateUtil.getLastFreqEndDay(now, freq) in three
        /// places. These are the EndDate property (so the public wrapper sees it was filled and
        /// keeps it), the working start and the local end used for snapping. Values that are
        /// already set are kept.
        /// </summary>
        private void SetDateFromFreq(MsFrequency freq, ref DateTime start, ref DateTime endDate)
        {
            var now = DateTime.Now;
            now = EPIDateUtil.getLastFreqEndDay(now, freq);
            if (EndDate.Equals(DateTime.MinValue))
            {
                EndDate = now;
            }
            if (start.Equals(DateTime.MinValue))
            {
                start = now;
            }
            if (endDate.Equals(DateTime.MinValue))
            {
                endDate = now;
            }
        }

        /// <summary>
        /// Mirrors the start logic for end presets. Every code other than 0 and 1 is moved from
        /// datetime, or from now when datetime is left at its default DateTime.MinValue, and no day
        /// is added. There is no L, inception or period-snapping case here.
        /// </summary>
        public void ResetEndDateInput(string option, DateTime datetime = default(DateTime))
        {
            if (!endDateItems.ContainsKey(option))
            {
                Helper.LogError(string.Format("Error occured while ResetEndDateInput, option={0}", option));
                return;
            }

            IsEndDashCode = false;
            if (parentPanel != null)
            {
                parentPanel.IsEndDashCodeSelected = false;
            }

            string[] tmp = (endDateItems[option]).Split(new char[] { '_' });
            if (tmp.Length < 1)
            {
                return;
            }
            int offset = 1;
            if (tmp.Length == 2)
            {
                int.TryParse(tmp[1], out offset);
            }

            DateTime d;
            switch (tmp[0])
            {
                case "0":
                    break;
                case "1":
                    IsEndDashCode = true;
                    parentPanel.IsEndDashCodeSelected = true;
                    break;
                default:
                    d = datetime == DateTime.MinValue ? DateTime.Now : datetime;
                    EPIDateUtil.MoveDashcodeDate(ref d, tmp[0], -1, offset, true);
                    EndDate = d;
                    break;
            }
        }

       
        /// <summary>
        /// Same scheme for the as-of date, using asOfDateItems. That table is filled only in Econ
        /// mode, so outside Econ every preset is logged as unknown.
        /// </summary>
        public void resetAsOfDateInput(string option, DateTime datetime = default(DateTime))
        {
            if (!asOfDateItems.ContainsKey(option))
            {
                Helper.LogError(string.Format("Error occured while ResetAsOfDateInput, option={0}", option));
                return;
            }

            IsAsOfDateDashCode = false;
            if (parentPanel != null)
            {
                parentPanel.IsAsOfDateDashCodeSelected = false;
            }

            string[] tmp = (asOfDateItems[option]).Split(new char[] { '_' });
            if (tmp.Length < 1)
            {
                return;
            }
            int offset = 1;
            if (tmp.Length == 2)
            {
                int.TryParse(tmp[1], out offset);
            }

            DateTime d;
            switch (tmp[0])
            {
                case "0":
                    break;
                case "1":
                    IsAsOfDateDashCode = true;
                    parentPanel.IsAsOfDateDashCodeSelected = true;
                    break;
                default:
                    d = datetime == DateTime.MinValue ? DateTime.Now : datetime;
                    EPIDateUtil.MoveDashcodeDate(ref d, tmp[0], -1, offset, true);
                    AsOfDate = d;
                    break;
            }
        }

        /// <summary>
        /// Moves all three presets to the defaults for the new frequency. End is set before start,
        /// so the start setter measures back from the new EndDate. The as-of assignment only
        /// changes AsOfDate in Econ mode, and unlisted frequencies change nothing.
        /// </summary>
        public void OnFrequencyChange(IXTEVIKFreq freq)
        {
            // Snapshot taken before the switch, for the check after it.
            string startOption = SelectedStartDateOption;
            DateTime? endDate = EndDate;
            switch (freq)
            {
                case IXTEVIKFreq.Daily:
                case IXTEVIKFreq.BDay:
                    SelectedAsOfDateOption = LAST_MARKET_CLOSE_DATE;
                    SelectedEndDateOption = LAST_MARKET_CLOSE_DATE;
                    SelectedStartDateOption = OPTION_1_MONTH_AGO;
                    break;
                case IXTEVIKFreq.WEnd:
                    SelectedAsOfDateOption = LAST_WEEK_END;
                    SelectedEndDateOption = LAST_WEEK_END;
                    SelectedStartDateOption = OPTION_1_YEAR_AGO;
                    break;
                case IXTEVIKFreq.MEnd:
                    SelectedAsOfDateOption = LAST_MONTH_END;
                    SelectedEndDateOption = LAST_MONTH_END;
                    SelectedStartDateOption = OPTION_3_YEARS_AGO;
                    break;
                case IXTEVIKFreq.QEnd:
                    SelectedAsOfDateOption = LAST_QUARTER_END;
                    SelectedEndDateOption = LAST_QUARTER_END;
                    SelectedStartDateOption = OPTION_3_YEARS_AGO;
                    break;
                case IXTEVIKFreq.SEnd:
                case IXTEVIKFreq.YEnd:
                    SelectedAsOfDateOption = LAST_YEAR_END;
                    SelectedEndDateOption = LAST_YEAR_END;
                    SelectedStartDateOption = OPTION_INCEPTION_DATE;
                    break;
                default:
                    break;
            }
            // A start preset that stays the same does not fire its setter, so after the end date
            // moves the start is computed again here from the new end date.
            if (SelectedStartDateOption == startOption && EndDate != endDate)
            {
                ResetStartDateInput(startOption);
            }
        }

        /// <summary>
        /// These flags tell the Get...Date methods to return the dash-code text instead of a
        /// formatted date.
        /// </summary>
        public bool IsAsOfDateDashCode
        {
            get { return _isAsOfDateDashCode; }
            set
            {
                if (_isAsOfDateDashCode != value)
                {
                    _isAsOfDateDashCode = value;
                    OnPropertyChanged("IsAsOfDateDashCode");
                }
            }
        }

        public bool IsStartDashCode
        {
            get { return _isStartDashCode; }
            set
            {
                if (_isStartDashCode != value)
                {
                    _isStartDashCode = value;
                    OnPropertyChanged("IsStartDashCode");
                }
            }
        }

        public bool IsEndDashCode
        {
            get { return _isEndDashCode; }
            set
            {
                if (_isEndDashCode != value)
                {
                    _isEndDashCode = value;
                    OnPropertyChanged("IsEndDashCode");
                }
            }
        }

        /// <summary>
        /// Raw dash-code text, stored lower-cased when it is loaded by ResetDateRange.
        /// </summary>
        public string AsOfDateDashCode
        {
            get { return _asOfDateDashCode; }
            set
            {
                if (_asOfDateDashCode != value)
                {
                    _asOfDateDashCode = value;
                    OnPropertyChanged("AsOfDateDashCode");
                }
            }
        }

        public string StartDateDashCode
        {
            get { return _startDateDashCode; }
            set
            {
                if (_startDateDashCode != value)
                {
                    _startDateDashCode = value;
                    OnPropertyChanged("StartDateDashCode");
                }
            }
        }

        public string EndDateDashCode
        {
            get { return _endDateDashCode; }
            set
            {
                if (_endDateDashCode != value)
                {
                    _endDateDashCode = value;
                    OnPropertyChanged("EndDateDashCode");
                }
            }
        }

        public string DataOption
        {
            get { return _dataOption; }
            set
            {
                if (_dataOption != value)
                {
                    _dataOption = value;
                    OnPropertyChanged("DataOption");
                }
            }
        }


        /// <summary>
        /// Null means no date, and the matching Get...Date method then returns null.
        /// </summary>
        public DateTime? AsOfDate
        {
            get { return _asOfDate; }
            set
            {
                if (_asOfDate != value)
                {
                    _asOfDate = value;
                    OnPropertyChanged("AsOfDate");
                }
            }
        }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// Returns the end as text: the dash code if flagged, otherwise the date in the current
        /// culture's short date pattern, or null when there is none. A code starting with '-' is
        /// rewritten as "latest" plus its lower-case form and stored back, e.g. "-1M" becomes
        /// "latest-1m". The stored value no longer starts with '-', so later calls return it
        /// unchanged.
        /// </summary>
        public string GetEndDate()
        {
            if (IsEndDashCode)
            {
                if (EndDateDashCode.StartsWith("-"))
                {
                    EndDateDashCode = "latest" + EndDateDashCode.ToLower();
                }
                return EndDateDashCode;
            }
            return EndDate == null ? null : EndDate.Value.ToString("d");
        }

        /// <summary>
        /// Same as GetEndDate, but start codes get the prefix "ed", e.g. "-1Y" becomes "ed-1y".
        /// </summary>
        public string GetStartDate()
        {
            if (IsStartDashCode)
            {
                if (StartDateDashCode.StartsWith("-"))
                {
                    StartDateDashCode = "ed" + StartDateDashCode.ToLower();
                }
                return StartDateDashCode;
            }
            return StartDate == null ? null : StartDate.Value.ToString("d");
        }

        /// <summary>
        /// As-of codes take the same "latest" prefix as end codes.
        /// </summary>
        public string GetAsOfDate()
        {
            if (IsAsOfDateDashCode)
            {
                if (AsOfDateDashCode.StartsWith("-"))
                {
                    AsOfDateDashCode = "latest" + AsOfDateDashCode.ToLower();
                }
                return AsOfDateDashCode;
            }
            return AsOfDate == null ? null : AsOfDate.Value.ToString("d");
        }

        /// <summary>
        /// Null stays null; otherwise surrounding whitespace is trimmed.
        /// </summary>
        public string getDataOption()
        {
            if (DataOption == null)
                return null;
            else
                return DataOption.Trim().ToString();
        }

        /// <summary>
        /// Loads the dates back from a parsed formula. Text that DateTime.TryParse accepts in the
        /// current culture becomes an Enter Date selection with that date, and other non-empty text
        /// becomes a lower-cased dash code. The option is set before the value because its setter
        /// reruns the reset logic, which clears the dash-code flag and may overwrite the date; the
        /// assignments after it win. An empty start or end is cleared, but an empty as-of falls
        /// back to last month end.
        /// </summary>
        public void ResetDateRange(FormulaInput input)
        {
            DateTime date;

            if (!string.IsNullOrEmpty(input.StartDate))
            {
                if (DateTime.TryParse(input.StartDate, out date))
                {
                    SelectedStartDateOption = OPTION_ENTER_DATE;
                    StartDate = date;
                }
                else
                {
                    SelectedStartDateOption = OPTION_ENTER_DASH_CODES;
                    IsStartDashCode = true;
                    StartDateDashCode = input.StartDate.ToLower();
                }
            }
            else
            {
                SelectedStartDateOption = OPTION_ENTER_DATE;
                StartDate = null;
            }

            if (!string.IsNullOrEmpty(input.EndDate))
            {
                if (DateTime.TryParse(input.EndDate, out date))
                {
                    SelectedEndDateOption = OPTION_ENTER_DATE;
                    EndDate = date;
                }
                else
                {
                    SelectedEndDateOption = OPTION_ENTER_DASH_CODES;
                    IsEndDashCode = true;
                    EndDateDashCode = input.EndDate.ToLower();
                }
            }
            else
            {
                SelectedEndDateOption = OPTION_ENTER_DATE;
                EndDate = null;
            }

            if (!string.IsNullOrEmpty(input.AsOfDate))
            {
                if (DateTime.TryParse(input.AsOfDate, out date))
                {
                    SelectedAsOfDateOption = OPTION_ENTER_DATE;
                    AsOfDate = date;
                }
                else
                {
                    SelectedAsOfDateOption = OPTION_ENTER_DASH_CODES;
                    IsAsOfDateDashCode = true;
                    AsOfDateDashCode = input.AsOfDate.ToLower();
                }
            }
            else
            {
                SelectedAsOfDateOption = LAST_MONTH_END;
            }
        }

        /// <summary>
        /// Holding dialogs open with a blank start and end, overriding the defaults chosen earlier
        /// in the constructor.
        /// </summary>
        private void SetEmptyInOpenHoldingDialog()
        {
            if ((parentPanel as SecurityHolding) is SecurityHolding)
            {
                ClearStartDate();
                ClearEndDate();
            }
        }

        /// <summary>
        /// Enter Date is selected before the date is nulled, because the setter may run that
        /// preset's reset code; the null assigned afterwards is what remains.
        /// </summary>
        private void ClearStartDate()
        {
            SelectedStartDateOption = OPTION_ENTER_DATE;
            StartDate = null;
        }

        private void ClearEndDate()
        {
            SelectedEndDateOption = OPTION_ENTER_DATE;
            EndDate = null;
        }

        private void ClearAsOfDate()
        {
            SelectedAsOfDateOption = OPTION_ENTER_DATE;
            AsOfDate = null;
        }
    }
}
