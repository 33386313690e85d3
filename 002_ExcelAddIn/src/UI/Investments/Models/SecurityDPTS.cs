/*
 * Holds the state behind a form that builds a worksheet formula for one security and one data
 * point, and can rebuild that state from an existing formula. Changing the security empties the
 * data-point list, a search refills CandidateDataPoints, and picking a data point fetches its
 * extended info, resets every option flag and then switches options on to match that info.
 * Frequency, return-type, source and return-period changes come in through the OnXxxChange methods
 * and decide which options are enabled or checked. GenerateFormula turns the selection, the date
 * range and the flags into a parameter string. FindAndResetGeneralOptions goes the other way, and
 * the info field from the last data-point change feeds the frequency, rolling and type-list logic.
 */
using Utilities;
using ExcelAddIn.UI.Investments.Utils;
using System.Linq;
using ExcelAddIn.DataObject;
using ExcelAddIn.Utils;
using System;
using System.Collections.Generic;
using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;
using System.Text;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Concurrency;

namespace ExcelAddIn.UI.Investments.Models
{
    public class SecurityDPTS : CommonOptions
    {
        /// <summary>
        /// Name given to the ObjectType list box built in the constructor.
        /// </summary>
        public static readonly string SOURCE_LISTBOX_NAME = "Object";

        /// <summary>
        /// Definition id that ShowDPDefinition opens in place of the data point's own id whenever
        /// IsReturn is set.
        /// </summary>
        private static readonly string DIRECT_RETURN_DEFINITION = "42";
        /// <summary>
        /// These names label option controls, and their text is the parameter name that appears in
        /// the generated formula; getAdditionalParameters uppercases the whole string, so case here
        /// does not reach the output.
        /// </summary>
        public static readonly string TOP_OWNERSHIP_NAME = "top";
        public static readonly string Scaling_NAME = "Scval";
        public static readonly string Confidence_NAME = "Cfval";
        public static readonly string TimeHorzion_Name = "Thzon";
        public static readonly string AnnualizeYearDays = "ANNMULT";
        /// <summary>
        /// Compared against the upper-cased return-period choice in getRollingSetting; a match
        /// means rolling returns.
        /// </summary>
        private static readonly string RETURN_PEROID_TYPE_ROLLING = "R";
        public static readonly string RETURN_PEROID_TYPE_NAME = "Roll";
        /// <summary>
        /// Benchmark and risk-free names are written by GenerateParameter in
        /// getAdditionalParameters and read back, uppercased, as "BENCHMARK" and "RFP" in
        /// ResetBenchmarkRiskFree.
        /// </summary>
        private static readonly string BENCHMARK_OPTION_NAME = "Benchmark";
        private static readonly string RISKFREE_OPTION_NAME = "RFP";
        public static readonly string SOURCE_NAME = "Source";
        public static readonly string ROLLING_WINDOW_NAME = "Win";
        public static readonly string WINDOW_SHIFT_NAME = "Shift";
        public static readonly string _type = "Type";
        /// <summary>
        /// A data point whose trimmed, upper-cased short name equals this value gets the
        /// return-period selector enabled (see checkReturnPeroidTypeEnable).
        /// </summary>
        private static readonly string DATA_POINT_ENABLE_RETURN_PEROID_TYPE = "RETURN";

        #region members
        private bool _popupSecSelection = false;
        private bool _popupDPSelection = false;
        /// <summary>
        /// Created in the constructor with this object as parent; every date read for a time-series
        /// formula comes from here.
        /// </summary>
        private DateRange _inputDateRange;

        private bool _isTimeSeries = false;
        private ListboxBase _objectType = null;
        private bool _isCurrencyActive = false;
        private bool _isReturn = false;
        private bool _isCloudDataPoint = false;
        private bool _isSkipHoliday = false;

        #endregion

        /// <summary>
        /// Bound per row of the data-point list; runs ShowDPDefinition for the row's data point.
        /// </summary>
        public System.Windows.Input.ICommand DataPointRowCommand { get; private set; }

        /// <summary>
        /// The candidate collections must exist before anything reads them, so they are created
        /// first; AddOptions then registers the option objects, and the selectors that need their
        /// parent are bound to this instance.
        /// </summary>
        public SecurityDPTS()
            : base()
        {
            this.CandidateSecrities = new ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security>();
            this.CandidateDataPoints = new ObservableCollection<ExcelAddIn.DataObject.ExcelDataPointObj>();
            this.CandidateBenchmarks = new ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security>();
            this.CandidateRiskFrees = new ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security>();
            AddOptions();


            this._objectType = new ListboxBase(SOURCE_LISTBOX_NAME, 0, this);

            // Frequency, return-period type, return type and source get this instance as parent,
            // while the other list boxes are built with a null parent in their field initialisers.
            _frequency.BindParentOptions(this);
            _returnPeriodType.BindParentOptions(this);
            _returnType.BindParentOptions(this);
            _inputDateRange = new DateRange("StartDate", "EndDate", this);
            _source.BindParentOptions(this);

            this.DataPointRowCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<ExcelAddIn.DataObject.ExcelDataPointObj>(this.ShowDPDefinition);
            // The field already starts false, so the change-guarded setter raises no notification
            // here.
            IsCloudDataPoint = false;
        }

        /// <summary>
        /// Registers each option object with the base class once at construction; the Reset...
        /// methods later register replacement text-edit objects the same way.
        /// </summary>
        protected void AddOptions()

        {
            AddOption(CommonOptions.Layout);
            AddOption(CommonOptions.ShowHeaders);
            AddOption(Sort);
            AddOption(ShowDates);
            AddOption(ReturnPeriodType);
            AddOption(Frequency);
            AddOption(Source);
            AddOption(Days);
            AddOption(Fill);
            AddOption(FitType);

            AddOption(ScType);
            AddOption(Scaling);
            AddOption(ConfidenceLevel);
            AddOption(TimeHorzion);

            AddOption(Currency);
            AddOption(ReturnType);
            AddOption(Annualize);
            AddOption(RollingResult);
            AddOption(RollingWindow);
            AddOption(WindowShift);
            AddOption(RequireContinSource);
            AddOption(Comp);
            AddOption(Statistics);
            AddOption(DaysInAnnualizeYear);
            AddOption(ProductAreaType);
            AddOption(RiskLevelType);
            AddOption(RiskScoreType);
            AddOption(CalculationType);
            AddOption(CarbonInvolvementType);
            AddOption(SkipHoliday);
            AddOption(TopOwnership);
            AddOption(V2DataPointType);

        }

        #region Security

        public static int SearchIndex { get; set; }

        /// <summary>
        /// Any security change empties the data-point candidates and clears the selection, since a
        /// data point chosen for one universe may not apply to another.
        /// </summary>
        public override void SelectedSecChanged()
        {   //always clear dps every time when security changed
            ClearCandidateDataPoints(true);
            OnPropertyChanged("SelectedSec");
        }


        public bool PopupSecSelection
        {
            get
            {
                return _popupSecSelection;
            }
            set
            {
                _popupSecSelection = value;
                OnPropertyChanged("PopupSecSelection");
            }
        }
        #endregion

        #region DataPoint

        /// <summary>
        /// Filled by RefactToUI and emptied by ClearCandidateDataPoints; SelectPrevDataPoints scans
        /// it to pick the data point named in an existing formula.
        /// </summary>
        public ObservableCollection<ExcelAddIn.DataObject.ExcelDataPointObj> CandidateDataPoints { get; set; }

        private ExcelAddIn.DataObject.ExcelDataPointObj _selectedDataPoint = new ExcelAddIn.DataObject.ExcelDataPointObj();
        /// <summary>
        /// Setting a new data point is the trigger for the whole option refresh:
        /// RegetAddtionalOptions resets every flag and then applies the new point's info before the
        /// listeners hear of the change.
        /// </summary>
        public ExcelAddIn.DataObject.ExcelDataPointObj SelectedDataPoint
        {
            get
            {
                return _selectedDataPoint;
            }
            set
            {
                if ((_selectedDataPoint != value))
                {
                    _selectedDataPoint = value;
                    //Get additional options
                    RegetAddtionalOptions();

                    // These derived properties read SelectedDataPoint, so they are raised here as
                    // well; the bindings would otherwise keep showing the state of the previous
                    // point.
                    OnPropertyChanged("SelectedDataPoint");
                    OnPropertyChanged("IsFormulaReady");
                    OnPropertyChanged("IsValueAtRisk");
                    OnPropertyChanged("IsRFMDP");
                    OnPropertyChanged("IsNumericDCS");
                }
            }
        }

        /// <summary>
        /// True only when both a security and a data point with a short name exist and every
        /// validation flag holds. A start or end dash code blocks the formula only when that code
        /// is selected and invalid. Example: data point set, Time Horizon "0" leaves
        /// IsTimeHorzionValid false, so the result is false until a non-zero value is validated.
        /// </summary>
        public override bool IsFormulaReady
        {
            get
            {
                return SelectedDataPoint != null
                    && SelectedSec != null
                    && !string.IsNullOrEmpty(SelectedDataPoint.ShortName)
                    && IsTimeHorzionValid
                    && IsScalingValid
                    && IsAnnualizeDaysValid
                    && IsConfidenceLevelValid
                    && (!IsStartDashCodeSelected || IsValidDashCodeStart)
                    && (!IsEndDashCodeSelected || IsValidDashCodeEnd)
                    ;
            }
        }

        public bool PopupDPSelection
        {
            get { return _popupDPSelection; }
            set
            {
                _popupDPSelection = value;
                OnPropertyChanged("PopupDPSelection");
            }
        }

        /// <summary>
        /// Removes entries one at a time from the front, so the collection raises one remove
        /// notification per entry. Passing false keeps SelectedDataPoint, which RefactToUI relies
        /// on when it refills the list.
        /// </summary>
        public void ClearCandidateDataPoints(bool clearSelected = true)
        {
            while (CandidateDataPoints.Count > 0)
            {
                CandidateDataPoints.RemoveAt(0);
            }
            // Setting null goes through the property setter, which raises the change events for
            // the selection and for every flag derived from it.
            if (clearSelected)
            {
                SelectedDataPoint = null;
            }

        }

        /// <summary>
        /// Uses the selected security's universe; with no security selected the list is left as it
        /// is.
        /// </summary>
        public virtual void RegetCandidateDataPoints(string key)
        {
            if (SelectedSec != null)
            {
                RegetCandidateDataPoints(SelectedSec.UniverseType, key);
            }
        }

        protected void RegetCandidateDataPoints(string univ, string key)
        {
            List<ExcelDataPointObj> dps = GetSearchResult(univ, key);
            RefactToUI(dps);
        }

        /// <summary>
        /// Empty key: returns every data point of the universe. Non-empty key: short-name and
        /// full-name matches are collected separately, merged and sorted, with short-name matches
        /// first. Ownership forces universe "MP" and skips the "ALL" merge and the custom data
        /// points.
        /// </summary>
        public List<ExcelDataPointObj> GetSearchResult(string univ, string key)
        {
            if (IsOwnership)
            {
                univ = "MP";
            }
            List<ExcelDataPointObj> dps;
            ExcelDatapoints dpList = ExcelDatapoints.GetInstance();
            if (key.IsNotNullOrEmpty())
            {
                var result = dpList.GetSearchKeyResults(univ, key);
                List<ExcelDataPointObj> shotNameSD = result.Item1;
                List<ExcelDataPointObj> fullNameSD = result.Item2;
                // For universe "BM" or "MD" (any case), "CM" results are merged in. A "CM" entry
                // is skipped when it is already in the list or shares its full or short name with
                // an entry there. Example: "BM" holds X, and "CM" holds X and Y, so only Y is
                // added.
                if (univ.Equals("BM", StringComparison.OrdinalIgnoreCase) || univ.Equals("MD", StringComparison.OrdinalIgnoreCase))
                {
                    var resultCM = dpList.GetSearchKeyResults("CM", key);
                    List<ExcelDataPointObj> shotNameCM = resultCM.Item1;
                    List<ExcelDataPointObj> fullNameCM = resultCM.Item2;
                    addNotComtainsDp(shotNameSD, shotNameCM);
                    addNotComtainsDp(fullNameSD, fullNameCM);
                }
                if (!IsOwnership)
                {
                    var resultALL = dpList.GetSearchKeyResults("ALL", key);
                    List<ExcelDataPointObj> shotNameSDAll = resultALL.Item1;
                    List<ExcelDataPointObj> fullNameSDAll = resultALL.Item2;
                    addNotComtainsDp(shotNameSD, shotNameSDAll);
                    addNotComtainsDp(fullNameSD, fullNameSDAll);
                }
                // Each list is sorted on its own name before concatenation, so every short-name
                // match comes before every full-name match, however the names compare.
                shotNameSD.Sort(ExcelDataPointObj.CompareShortName);
                fullNameSD.Sort(ExcelDataPointObj.CompareFullName);
                dps = new List<ExcelDataPointObj>();
                dps.AddRange(shotNameSD);
                dps.AddRange(fullNameSD);
                if (!IsOwnership)
                {
                    // Runs after sorting, with the key upper-cased, so whatever GetCustomDataPoint
                    // places in dps stays out of the sorted order.
                    dpList.GetCustomDataPoint(key.ToUpper(), dps);
                }
            }
            else
            {
                dps = ExcelAddIn.Utils.ExcelDatapoints.GetInstance().GetDataPoints(univ);
            }
            return dps;
        }

        /// <summary>
        /// Rebinds the candidate list from dps without clearing the current selection; a null list
        /// leaves the candidates empty.
        /// </summary>
        public void RefactToUI(List<ExcelDataPointObj> dps)
        {
            //clear old IFormulaReadyable selected, because rebind will cause SelectedChange
            ClearCandidateDataPoints(false);
            if (dps == null)
            {
                return;
            }
            foreach (var dp in dps)
            {
                // Adds a new ExcelDataPointObj built from each search result rather than the
                // result object itself.
                CandidateDataPoints.Add(new ExcelDataPointObj(dp));
            }
        }
        /// <summary>
        /// Appends each entry of listObj that is not already in list by reference or equality, by
        /// full name or by short name. The two name lists are captured before anything is appended.
        /// </summary>
        private void addNotComtainsDp(List<ExcelDataPointObj> list, List<ExcelDataPointObj> listObj)
        {
            List<String> listFullName = list.Select(o => o.FullName).ToList();
            List<String> listShortName = list.Select(o => o.ShortName).ToList();
            IEnumerable<ExcelDataPointObj> lstDpFilter = listObj.Where(o => !list.Contains(o) && !listFullName.Contains(o.FullName) && !listShortName.Contains(o.ShortName));
            list.AddRange(lstDpFilter);
        }

        #region ConfidenceLevel

        private bool _isConfidenceLevelValid = true;

        /// <summary>
        /// The setter raises IsFormulaReady rather than its own name, because only the
        /// formula-ready state is bound to this flag.
        /// </summary>
        public bool IsConfidenceLevelValid
        {
            get { return _isConfidenceLevelValid; }
            set { _isConfidenceLevelValid = value; OnPropertyChanged("IsFormulaReady"); }
        }

        /// <summary>
        /// The Confidence Level must be a whole number from 90 to 99 inclusive. An empty value is
        /// invalid. Text that is not a whole number is invalid.
        /// </summary>
        public void ValidConfideceLevel(string text, bool isConfidenceLevel)
        {
            if (StringUtil.IsNotNullOrEmpty(text))
            {
                int level;
                // Example: "95" passes; "89", "100" and "95.5" fail, the last because it is not a
                // whole number.
                if (!Int32.TryParse(text, out level) || level < 90 || level > 99)
                {
                    IsConfidenceLevelValid = false;
                    MessageBox.Show("Users only can enter any value from 90-99% for Confidence Level", "Pelvefen Add-In");
                }
                else
                {
                    IsConfidenceLevelValid = true;
                }
            }
            else
            {
                IsConfidenceLevelValid = false;
                MessageBox.Show("Users only can enter any value from 90-99% for Confidence Level", "Pelvefen Add-In");
            }

        }
        #endregion

        /// <summary>
        /// Reselects the data point named in an existing formula. The upper-cased name is used as
        /// the search key, the selection is cleared, and the candidates are scanned in order. Each
        /// candidate is tested on its id first, then on its short or full name, so an earlier
        /// candidate matching by name wins over a later one matching by id. Returns false on a null
        /// name or when nothing matches.
        /// </summary>
        protected bool SelectPrevDataPoints(string univ, string dpName, string dpId)
        {
            if (dpName == null)
            {
                return false;
            }
            dpName = dpName.Trim().ToUpper();
            RegetCandidateDataPoints(univ, dpName);
            // Clearing first matters, because the setter only reacts to a changed value; selecting
            // the match afterwards then always triggers a fresh option refresh.
            SelectedDataPoint = null;
            foreach (ExcelDataPointObj obj in CandidateDataPoints)
            {
                if (obj.ID.ToUpper().CompareTo(dpId) == 0)
                {
                    SelectedDataPoint = obj; return true;
                }
                else if ((obj.ShortName.ToUpper().CompareTo(dpName) == 0) || (obj.FullName.ToUpper().CompareTo(dpName) == 0))
                {
                    SelectedDataPoint = obj; return true;

                }
            }
            return false;
        }


        /// <summary>
        /// Opens the definition page for a data point, with the id URL-encoded into the query
        /// string. A return data point always shows the fixed definition id, and an empty id opens
        /// nothing.
        /// </summary>
        public void ShowDPDefinition(ExcelDataPointObj obj)
        {
            string definitionURL = ExcelAddIn.Utils.XMLSetting.getDefinitionPage();
            string dpID = obj.ID;
            if (IsReturn)
            {
                dpID = DIRECT_RETURN_DEFINITION;
            }
            if (string.IsNullOrEmpty(dpID))
                return;
            System.Diagnostics.Process.Start("iexplore.exe", string.Format("{0}&definitionId={1}&dateformat=M/d/yyyy&productcode=EPI", definitionURL, System.Web.HttpUtility.UrlEncode(dpID)));
        }
        #endregion

        #region Date
        public virtual DateRange InputDateRange
        {
            get { return _inputDateRange; }
            set { _inputDateRange = value; OnPropertyChanged("InputDateRange"); }
        }


        /// <summary>
        /// Only non-rolling direct returns are affected. Daily frequency enables Annualize; any
        /// other frequency unchecks it and disables it, which also makes DaysInAnnualizeYearEnabled
        /// read false.
        /// </summary>
        private void SetAnnualizeOnFrequencyChange(Utilities.IXTEVIKFreq freq)
        {
            if (!IsReturn)//only direct return can be affected by annualize
            {
                return;
            }
            if (IsRollingReturn)
            {
                return;
            }
            if (freq == Utilities.IXTEVIKFreq.Daily)
            {
                IsAnnualizeEnable = true;
                return;
            }
            else
            {
                ResetAnnualize();
                IsAnnualizeEnable = false;
            }
        }

        /// <summary>
        /// For a non-rolling direct return at daily frequency, the D2D flag, the days-in-year field
        /// and the skip-holiday option are turned on. Skip-holiday is pre-checked only for a data
        /// point listed in specialCustomDataPoints. Any other case turns them off and blanks the
        /// days value.
        /// </summary>
        private void SetIsReturnAndFreqD2DOnFrequencyChange(Utilities.IXTEVIKFreq freq)
        {
            if (!IsReturn || IsRollingReturn)
            {
                IsReturnAndFreqD2D = false;
                return;
            }
            if (freq == Utilities.IXTEVIKFreq.Daily)
            {
                IsReturnAndFreqD2D = true;
                DaysInAnnualizeYearEnabled = true;
                IsSkipHoliday = true;
                // Requires a selected data point; the id is upper-cased before the lookup, so
                // specialCustomDataPoints is matched on upper-case ids.
                if (specialCustomDataPoints.Contains(SelectedDataPoint.ID.ToUpper()))
                {
                    SkipHoliday.IsChecked = true;
                }
                else
                {
                    SkipHoliday.IsChecked = false;
                }
            }
            else
            {
                IsReturnAndFreqD2D = false;
                DaysInAnnualizeYearEnabled = false;
                DaysInAnnualizeYear.Value = "";
                IsSkipHoliday = false;
            }
        }

        /// <summary>
        /// Applies only to DCS or rolling-return data points. Weekly enables the days-in-year field
        /// and skip-holiday, and checks skip-holiday for special data points or for a GROSS return
        /// type. Any other frequency disables both and blanks the days value.
        /// </summary>
        public void SetDaysInAnnualizeYearEnabledByFrequency(Utilities.IXTEVIKFreq frequency)
        {
            if (!IsDCS && !IsRollingReturn)
            {
                return;
            }
            if (frequency == Utilities.IXTEVIKFreq.Weekly)
            {
                DaysInAnnualizeYearEnabled = true;
                IsSkipHoliday = true;
                if (specialCustomDataPoints.Contains(SelectedDataPoint.ID.ToUpper()) || ReturnType.SelectedOption.ShortName.ToUpper() == Utilities.RetType.GROSS.ToString())
                {
                    SkipHoliday.IsChecked = true;
                }
                else
                {
                    SkipHoliday.IsChecked = false;
                }
            }
            else
            {
                DaysInAnnualizeYearEnabled = false;
                DaysInAnnualizeYear.Value = "";
                IsSkipHoliday = false;
            }
        }

        //called when demanded by clients
        public void OnFrequencyChange(string frequency)
        {
            if (string.IsNullOrEmpty(frequency))
            {
                return;
            }
            var freq = IXTEVIKFreqConv.Parse(frequency);
            InputDateRange.OnFrequencyChange(freq);
            SetAnnualizeOnFrequencyChange(freq);
            SetIsReturnAndFreqD2DOnFrequencyChange(freq);
            SetDaysInAnnualizeYearEnabledByFrequency(freq);
            // The return-type list depends on universe, frequency and rolling mode, so it is
            // rebuilt once a data point's info is loaded.
            if (IsReturn && info != null)
            {
                _returnType.ResetDropDownItems(info.Universe, frequency, IsRollingReturn);
            }
        }

        //called when demanded by clients
        public void OnRetTypeChange(string returnType)
        {
            if (string.IsNullOrEmpty(returnType))
                return;
            this.SetSkipHolidayOnReturnTypeChange(_returnType.SelectedOption.ShortName.ToUpper().ToString());
        }

        /// <summary>
        /// Maps a source to its frequency through the Source option and runs the full
        /// frequency-change path. An empty source or an unmapped frequency changes nothing.
        /// </summary>
        public void OnFrequencyChangebySource(string source)
        {
            if (string.IsNullOrEmpty(source))
                return;
            var newFreq = Source.GetFrequency(source);
            if (string.IsNullOrEmpty(newFreq))
                return;
            OnFrequencyChange(newFreq);
        }

        /// <summary>
        /// Requires a selected security, because its key is dereferenced directly.
        /// </summary>
        public DateTime GetInceptionDate()
        {
            return ServerAction.GetInceptionDate(SelectedSec.Key);
        }

        #endregion


        private ListboxBase _sort = new ListboxBase("Ascending", 1, null);
        public ListboxBase Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }



        private CheckboxBase _showDates = new CheckboxBase("Dates", false);
        public CheckboxBase ShowDates
        {
            get { return _showDates; }
            set { _showDates = value; }
        }


        /// <summary>
        /// IsDays and IsTimeSeriesNoCloudPoints are computed from this flag, so their change events
        /// are raised with it.
        /// </summary>
        public bool IsTimeSeries
        {
            get { return _isTimeSeries; }
            set
            {
                if (_isTimeSeries != value)
                {
                    _isTimeSeries = value;
                    OnPropertyChanged("IsTimeSeries");
                    OnPropertyChanged("IsDays");
                    OnPropertyChanged("IsTimeSeriesNoCloudPoints");
                }
            }
        }

        /// <summary>
        /// Time-series options are hidden for cloud data points and for the data point with id
        /// "RFMDP".
        /// </summary>
        public bool IsTimeSeriesNoCloudPoints
        {
            get { return IsTimeSeries && !IsCloudDataPoint && !IsRFMDP; }
        }

        public ListboxBase ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        private MemberList _accountList = new MemberList("");
        public MemberList AccountList
        {
            get { return _accountList; }
            set { _accountList = value; }
        }

        private CurrencySelection _currency = new CurrencySelection();
        public CurrencySelection Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        /// <summary>
        /// Set in SetAddtionalOptionsOnDPChange from the info's currency flag or its DCS flag;
        /// getAdditionalParameters only emits the Currency option while this is true.
        /// </summary>
        public bool IsCurrencyActive
        {
            get { return _isCurrencyActive; }
            set { if (_isCurrencyActive != value) { _isCurrencyActive = value; OnPropertyChanged("IsCurrencyActive"); } }
        }

        private ListboxBase _fill = new ListboxBase("Fill", 0, null);
        public ListboxBase Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
        private ListboxBase _days = new ListboxBase("Days", 0, null);
        public ListboxBase Days
        {
            get { return _days; }
            set { _days = value; }
        }

        private ListboxBase _fitType = new ListboxBase("FitType", 0, null);
        public ListboxBase FitType
        {
            get { return _fitType; }
            set { _fitType = value; }
        }


        private ListboxBase _productAreaType = new ListboxBase("ProductAreaType", 0, null);
        public ListboxBase ProductAreaType
        {
            get { return _productAreaType; }
            set { _productAreaType = value; }
        }

        private ListboxBase _riskLevelType = new ListboxBase("RiskLevelType", 0, null);
        public ListboxBase RiskLevelType
        {
            get { return _riskLevelType; }
            set { _riskLevelType = value; }
        }

        private ListboxBase _calculationType = new ListboxBase("CalculationType", 0, null);
        public ListboxBase CalculationType
        {
            get { return _calculationType; }
            set { _calculationType = value; }
        }

        private ListboxBase _riskScoreType = new ListboxBase("RiskScoreType", 0, null);
        public ListboxBase RiskScoreType
        {
            get { return _riskScoreType; }
            set { _riskScoreType = value; }
        }

        private ListboxBase _carbonInvolvementType = new ListboxBase("CarbonInvolvementType", 0, null);
        public ListboxBase CarbonInvolvementType
        {
            get { return _carbonInvolvementType; }
            set { _carbonInvolvementType = value; }
        }

        private ListboxBase _BenchMark = new ListboxBase("BenchMark", 0, null);
        public ListboxBase BenchMark
        {
            get { return _BenchMark; }
            set { _BenchMark = value; }
        }
        private ListboxBase _scType = new ListboxBase("ScType", 0, null);
        public ListboxBase ScType
        {
            get { return _scType; }
            set { _scType = value; }
        }

        protected FrequencySelection _frequency = new FrequencySelection();
        public FrequencySelection Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }

        #region AnnualizeDays
        private bool _isAnnualizeDaysValid = true;

        /// <summary>
        /// Set by ValidDaysInAnnualizeYear; like the other validity flags it raises IsFormulaReady
        /// on every set.
        /// </summary>
        public bool IsAnnualizeDaysValid
        {
            get { return _isAnnualizeDaysValid; }
            set { _isAnnualizeDaysValid = value; OnPropertyChanged("IsFormulaReady"); }
        }
        #endregion

        #region Scaling

        private bool _isScalingValid = true;

        public bool IsScalingValid
        {
            get { return _isScalingValid; }
            set { _isScalingValid = value; OnPropertyChanged("IsFormulaReady"); }
        }

        /// <summary>
        /// Only emptiness is checked; any non-empty text is accepted as a Scaling value.
        /// </summary>
        public void ValidScaling(string text, bool isScaling)
        {
            if (StringUtil.IsNullorEmpty(text))
            {
                IsScalingValid = false;
                MessageBox.Show("please enter Scaling value", "Pelvefen Add-In");
            }
            else
            {
                IsScalingValid = true;
            }
        }

        #endregion

        #region TimeHorzion

        private bool _isTimeHorzionValid = true;

        public bool IsTimeHorzionValid
        {
            get { return _isTimeHorzionValid; }
            set { _isTimeHorzionValid = value; OnPropertyChanged("IsFormulaReady"); }
        }
        #endregion

        #region TopOwnership
        /// <summary>
        /// Emitted in place of ShowHeaders when the form is in ownership mode (see the end of
        /// getAdditionalParameters).
        /// </summary>
        private TextEditBase _topOwnership = new TextEditBase(TOP_OWNERSHIP_NAME);
        public TextEditBase TopOwnership
        {
            get { return _topOwnership; }
            set
            {
                _topOwnership = value;
                OnPropertyChanged("TopOwnership");
            }
        }
        #endregion

        /// <summary>
        /// The Time Horizon must be present and not equal to zero. Text that is not a whole number
        /// is invalid.
        /// </summary>
        public void ValidTimeHorzion(string text, bool isScaling)
        {
            if (StringUtil.IsNotNullOrEmpty(text))
            {
                int horizon;
                // Example: "-5" passes, since only zero is rejected; "0" fails, and so does "1.5"
                // because it is not a whole number.
                if (!Int32.TryParse(text, out horizon) || horizon == 0)
                {
                    IsTimeHorzionValid = false;
                    MessageBox.Show("Please enter a valid number for Time Horizen", "Pelvefen Add-In");
                }
                else
                {
                    IsTimeHorzionValid = true;
                }
            }
            else
            {
                IsTimeHorzionValid = false;
                MessageBox.Show("Please enter a valid number for Time Horizen", "Pelvefen Add-In");
            }
        }


        /// <summary>
        /// An empty value counts as valid, since this field is optional. Otherwise the text must
        /// pass RegexUtils.isNumericWithDot and then double.TryParse; failing either marks it
        /// invalid and shows a message.
        /// </summary>
        public void ValidDaysInAnnualizeYear(string text)
        {
            if (StringUtil.IsNotNullOrEmpty(text))
            {
                if (RegexUtils.isNumericWithDot(text))
                {
                    double num;
                    if (double.TryParse(text, out num))
                    {
                        IsAnnualizeDaysValid = true;
                    }
                    else
                    {
                        IsAnnualizeDaysValid = false;
                        MessageBox.Show("Please enter a valid number for DaysInAnnualizeYear", "Pelvefen Add-In");
                    }

                }
                else
                {
                    IsAnnualizeDaysValid = false;
                    MessageBox.Show("Please enter a valid number for DaysInAnnualizeYear", "Pelvefen Add-In");
                }
            }
            else
            {
                IsAnnualizeDaysValid = true;
            }

        }




        /// <summary>
        /// IsDCSOrReturn is derived from this flag, so it is raised with it.
        /// </summary>
        public bool IsReturn
        {
            get { return _isReturn; }
            set { if (_isReturn != value) { _isReturn = value; OnPropertyChanged("IsReturn"); OnPropertyChanged("IsDCSOrReturn"); } }
        }

        private ReturnTypeSelection _returnType = new ReturnTypeSelection();
        public ReturnTypeSelection ReturnType
        {
            get { return _returnType; }
            set
            {
                _returnType = value;
                OnPropertyChanged("ReturnType");
            }
        }

        /// <summary>
        /// Called with the upper-cased return-type short name. PRICE checks skip-holiday when
        /// either the frequency short name is "D" with rolling returns, or the frequency short name
        /// is "1"; every other combination, and every non-PRICE type, leaves it unchecked.
        /// </summary>
        private void SetSkipHolidayOnReturnTypeChange(string returnType)
        {
            if (returnType == "PRICE")
            {
                if ((IsRollingReturn && Frequency.SelectedOption.ShortName.ToUpper() == "D") ||
                    (Frequency.SelectedOption.ShortName.ToUpper() == "1"))
                {
                    SkipHoliday.IsChecked = true;
                }
                else
                {
                    SkipHoliday.IsChecked = false;
                }
            }
            else
            {
                SkipHoliday.IsChecked = false;
            }
        }


        /// <summary>
        /// Raises every property whose value reads this flag, so the visibility of days,
        /// time-series and active-share controls updates with it.
        /// </summary>
        public bool IsCloudDataPoint
        {
            get { return _isCloudDataPoint; }
            set
            {
                if (_isCloudDataPoint != value)
                {
                    _isCloudDataPoint = value;
                    OnPropertyChanged("IsDays");
                    OnPropertyChanged("IsCloudDataPoint");
                    OnPropertyChanged("IsTimeSeriesNoCloudPoints");
                    OnPropertyChanged("IsActiveShare");
                }
            }
        }


        /// <summary>
        /// The Days and Fill options only apply to a plain time series; rolling, DCS, cloud,
        /// "RFMDP" and ownership cases all hide them, and getAdditionalParameters applies the same
        /// test before emitting them.
        /// </summary>
        public bool IsDays
        {
            get { return IsTimeSeries && !IsRollingReturn && !IsDCS && !IsCloudDataPoint && !IsRFMDP && !IsOwnership; }
        }

        /// <summary>
        /// These flags compare the selected data point's id with fixed strings and are false with
        /// no selection; getAdditionalParameters uses them to include or omit specific options.
        /// </summary>
        public bool IsRFMDP
        {
            get { return SelectedDataPoint != null && SelectedDataPoint.ID == "RFMDP"; }
        }

        public bool IsActiveShare
        {
            get { return SelectedDataPoint != null && SelectedDataPoint.ID == "FACT2809"; }
        }

        public bool IsRFMDPH
        {
            get { return SelectedDataPoint != null && SelectedDataPoint.ID == "RFMDPH"; }
        }

        /// <summary>
        /// DCS points other than the one IsValueAtRisk matches.
        /// </summary>
        public bool NonValueAtRisk
        {
            get { return IsDCS && !IsValueAtRisk; }
        }



        private bool _isRTypeEnable = true;
        public bool IsReturnTypeEnable
        {
            get { return _isRTypeEnable; }
            set { if (_isRTypeEnable != value) { _isRTypeEnable = value; OnPropertyChanged("IsReturnTypeEnable"); } }
        }

        private CheckboxBase _skipHoliday = new CheckboxBase("SKIP", false);
        public CheckboxBase SkipHoliday
        {
            get { return _skipHoliday; }
            set { _skipHoliday = value; }
        }


        private CheckboxBase _annualize = new CheckboxBase("ANN", false);
        public CheckboxBase Annualize
        {
            get { return _annualize; }
            set { _annualize = value; }
        }

        private CheckboxBase _rollingResult = new CheckboxBase("Rolling", false);
        public CheckboxBase RollingResult
        {
            get { return _rollingResult; }
            set { _rollingResult = value; }
        }

        public bool IsSkipHoliday
        {
            get { return _isSkipHoliday; }
            set { if (_isSkipHoliday != value) { _isSkipHoliday = value; OnPropertyChanged("IsSkipHoliday"); } }
        }

        /// <summary>
        /// Unchecks Annualize, logging rather than throwing if that fails.
        /// </summary>
        private void ResetAnnualize()
        {
            try
            {
                _annualize.IsChecked = false;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured while ResetAnnualize, e={0}", e.Message));
            }
        }

        private bool _isAnnualizeEnable = true;
        public bool IsAnnualizeEnable
        {
            get
            {
                return _isAnnualizeEnable;
            }
            set
            {
                if (_isAnnualizeEnable != value)
                {
                    _isAnnualizeEnable = value;
                    OnPropertyChanged("IsAnnualizeEnable");
                }
            }
        }

        /// <summary>
        /// True only for the data point whose id is "1157"; that point adds FitType, ScType,
        /// Scaling, ConfidenceLevel and TimeHorzion to the formula.
        /// </summary>
        public bool IsValueAtRisk
        {
            get { return SelectedDataPoint != null && SelectedDataPoint.ID == "1157"; }
        }

        private bool _isScalingEnable = false;
        public bool IsScalingEnabled
        {
            get { return _isScalingEnable; }
            set
            {
                if (_isScalingEnable != value)
                {
                    _isScalingEnable = value;
                    OnPropertyChanged("IsScalingEnabled");
                }
            }
        }


        private TextEditBase _scval = new TextEditBase(SecurityDPTS.Scaling_NAME);
        public TextEditBase Scaling
        {
            get { return _scval; }
            set
            {
                if (_scval != value)
                {
                    _scval = value;
                    OnPropertyChanged("Scaling");
                }
            }
        }

        /// <summary>
        /// Replaces the Scaling editor with a new one holding the given value, raises the change
        /// through the setter, and registers the new instance through AddOption, as the constructor
        /// did for the original.
        /// </summary>
        public void ResetScval(string value)
        {
            TextEditBase scval = new TextEditBase(SecurityDPTS.Scaling_NAME);

            scval.Value = value;
            Scaling = scval;

            AddOption(Scaling);
        }

        /// <summary>
        /// Starts at "99", a value that ValidConfideceLevel accepts.
        /// </summary>
        private TextEditBase _cfval = new TextEditBase(SecurityDPTS.Confidence_NAME, "99");
        public TextEditBase ConfidenceLevel
        {
            get { return _cfval; }
            set
            {
                if (_cfval != value)
                {
                    _cfval = value;
                    OnPropertyChanged("ConfidenceLevel");
                }
            }
        }
        /// <summary>
        /// The new editor is built without a default and gets its value only from the argument;
        /// then it is swapped in and registered like ResetScval.
        /// </summary>
        public void ResetConfidenceLevel(string value)
        {
            TextEditBase cfval = new TextEditBase(SecurityDPTS.Confidence_NAME);

            cfval.Value = value;
            ConfidenceLevel = cfval;

            AddOption(ConfidenceLevel);
        }

        private bool _isTimeHorzionEnabled = true;
        public bool IsTimeHorzionEnabled
        {
            get { return _isTimeHorzionEnabled; }
            set
            {
                if (_isTimeHorzionEnabled != value)
                {
                    _isTimeHorzionEnabled = value;
                    OnPropertyChanged("IsTimeHorzionEnabled");
                }
            }
        }

        /// <summary>
        /// Starts at "1", which ValidTimeHorzion accepts because only zero and non-integers fail.
        /// </summary>
        private TextEditBase _thzon = new TextEditBase(SecurityDPTS.TimeHorzion_Name, "1");
        public TextEditBase TimeHorzion
        {
            get { return _thzon; }
            set
            {
                if (_thzon != value)
                {
                    _thzon = value;
                    OnPropertyChanged("TimeHorzion");
                }
            }
        }
        /// <summary>
        /// Swaps in a new Time Horizon editor holding the given value and registers it through
        /// AddOption.
        /// </summary>
        public void ResetTimeHorzion(string value)
        {
            TextEditBase thzon = new TextEditBase(SecurityDPTS.TimeHorzion_Name);

            thzon.Value = value;
            TimeHorzion = thzon;

            AddOption(TimeHorzion);
        }

        /// <summary>
        /// Set when the data point's cloud mapping marks it for API v2 rolling; it forces
        /// RollingWindow and WindowShift to "1" and drops the continuity and rolling-result options
        /// from the formula.
        /// </summary>
        private bool _isApiV2Rolling = false;
        public bool IsApiV2Rolling
        {
            get { return _isApiV2Rolling; }
            set
            {
                if (_isApiV2Rolling != value)
                {
                    _isApiV2Rolling = value;
                    OnPropertyChanged("IsApiV2Rolling");
                }
            }
        }

        private TextEditBase _daysInAnnualizeYear = new TextEditBase(AnnualizeYearDays, "");

        public TextEditBase DaysInAnnualizeYear
        {
            get { return _daysInAnnualizeYear; }
            set
            {
                if (_daysInAnnualizeYear != value)
                {
                    _daysInAnnualizeYear = value;
                    OnPropertyChanged("DaysInAnnualizeYear");
                }
            }
        }

        private bool _daysInAnnualizeYearEnabled = true;

        /// <summary>
        /// Reads true only when this flag and IsAnnualizeEnable are both true. Example: weekly DCS
        /// sets this true, but if info.IsANN left Annualize disabled the field still reads false,
        /// and DaysInAnnualizeYear is not emitted.
        /// </summary>
        public bool DaysInAnnualizeYearEnabled
        {
            get { return _daysInAnnualizeYearEnabled && this.IsAnnualizeEnable; }
            set
            {
                if (_daysInAnnualizeYearEnabled != value)
                {
                    _daysInAnnualizeYearEnabled = value;
                    OnPropertyChanged("DaysInAnnualizeYearEnabled");
                }
            }
        }

        private bool _hasProductAreaType = false;
        public bool HasProductAreaType
        {
            get { return _hasProductAreaType; }
            set
            {
                if (_hasProductAreaType != value)
                {
                    _hasProductAreaType = value;
                    OnPropertyChanged("HasProductAreaType");
                }
            }
        }

        private bool _hasRiskLevelType = false;
        public bool HasRiskLevelType
        {
            get { return _hasRiskLevelType; }
            set
            {
                if (_hasRiskLevelType != value)
                {
                    _hasRiskLevelType = value;
                    OnPropertyChanged("HasRiskLevelType");
                }
            }
        }

        private bool _hasCalculationType = false;
        public bool HasCalculationType
        {
            get { return _hasCalculationType; }
            set
            {
                if (_hasCalculationType != value)
                {
                    _hasCalculationType = value;
                    OnPropertyChanged("HasCalculationType");
                }
            }
        }

        private bool _hasRiskScoreType = false;
        public bool HasRiskScoreType
        {
            get { return _hasRiskScoreType; }
            set
            {
                if (_hasRiskScoreType != value)
                {
                    _hasRiskScoreType = value;
                    OnPropertyChanged("HasRiskScoreType");
                }
            }
        }

        /// <summary>
        /// Swaps in a new DaysInAnnualizeYear editor with the given value and registers it through
        /// AddOption.
        /// </summary>
        public void ResetDaysInAnnualizeYear(string value)
        {
            TextEditBase dia = new TextEditBase(AnnualizeYearDays);

            dia.Value = value;
            DaysInAnnualizeYear = dia;

            AddOption(DaysInAnnualizeYear);
        }

        private bool _hasCarbonInvolvementType = false;
        public bool HasCarbonInvolvementType
        {
            get { return _hasCarbonInvolvementType; }
            set
            {
                if (_hasCarbonInvolvementType != value)
                {
                    _hasCarbonInvolvementType = value;
                    OnPropertyChanged("HasCarbonInvolvementType");
                }
            }
        }

        private bool _isRollingReturn = false;
        /// <summary>
        /// Turning rolling mode on or off rebuilds the frequency list from the loaded info, because
        /// the allowed frequencies differ. Turning it on also enables Annualize and rebuilds the
        /// return types for rolling; turning it off unchecks RollingResult.
        /// </summary>
        public bool IsRollingReturn
        {
            get { return _isRollingReturn; }
            set
            {
                if (_isRollingReturn != value)
                {
                    _isRollingReturn = value;
                    if (info != null)
                    {
                        _frequency.ResetDropDownItems(info.Frequency, this.IsRollingReturn);
                    }
                    if (_isRollingReturn)
                    {
                        IsAnnualizeEnable = true;
                        _returnType.ResetDropDownItems(info.Universe, info.Frequency, true);
                    }
                    if (!value && RollingResult.IsChecked)
                        RollingResult.IsChecked = false;
                    // IsDays and IsNumericDCS read this flag, so their bindings are refreshed with
                    // it.
                    OnPropertyChanged("IsRollingReturn");
                    OnPropertyChanged("IsDays");
                    OnPropertyChanged("IsNumericDCS");
                }
            }
        }

        /// <summary>
        /// Case-insensitive test against "R". Example: "r" and "R" give true; null, empty or any
        /// other text gives false.
        /// </summary>
        private static bool getRollingSetting(string roll)
        {
            if (string.IsNullOrEmpty(roll))
            {
                return false;
            }
            else if (roll.ToUpper().CompareTo(RETURN_PEROID_TYPE_ROLLING) == 0)
            {
                return true;
            }
            return false;
        }

        private ListboxBase _returnPeriodType = new ListboxBase(SecurityDPTS.RETURN_PEROID_TYPE_NAME, 0, null);
        public ListboxBase ReturnPeriodType
        {
            get { return _returnPeriodType; }
            set { _returnPeriodType = value; }
        }

        private bool _isReturnPeriodTypeEnable = false;
        public bool IsReturnPeriodTypeEnable
        {
            get
            {
                return _isReturnPeriodTypeEnable;
            }
            set
            {
                if (_isReturnPeriodTypeEnable != value)
                {
                    _isReturnPeriodTypeEnable = value;
                    OnPropertyChanged("IsReturnPeriodTypeEnable");
                }
            }
        }

        /// <summary>
        /// The return-period choice alone decides rolling mode; the property setter then carries
        /// out the frequency, return-type and RollingResult updates.
        /// </summary>
        public void OnReturnPeriodTypeChange(string returnPeriodType)
        {
            this.IsRollingReturn = getRollingSetting(returnPeriodType);
        }

        /// <summary>
        /// Selects the first return-period option; an empty option list throws, and the exception
        /// is caught and logged rather than passed on.
        /// </summary>
        private void ResetReturnPeroidType()
        {
            try
            {
                ReturnPeriodType.SelectedOption = ReturnPeriodType.ListOptions[0];
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured while resetReturnPeroidType, e={0}", e.Message));
            }
        }

        public ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security> CandidateBenchmarks { get; set; }

        private ExcelAddIn.UI.Investments.Utils.Security _selectedBenchmark;
        /// <summary>
        /// Chosen by the user or set to the first match by ResetBenchmarkRiskFree; when set, its
        /// internal key is written as the Benchmark parameter for DCS points.
        /// </summary>
        public ExcelAddIn.UI.Investments.Utils.Security SelectedBenchmark
        {
            get
            {
                return _selectedBenchmark;
            }
            set
            {
                _selectedBenchmark = value;
                OnPropertyChanged("SelectedBenchmark");
            }
        }

        private bool _popupBMSelection = false;
        public bool PopupBMSelection
        {
            get
            {
                return _popupBMSelection;
            }
            set
            {
                _popupBMSelection = value;
                OnPropertyChanged("PopupBMSelection");
            }
        }

        /// <summary>
        /// Copied from info.HasBMK for DCS points.
        /// </summary>
        private bool _hasBenchmark = true;
        public bool HasBenchmark
        {
            get
            {
                return _hasBenchmark;
            }
            set
            {
                if (_hasBenchmark != value)
                {
                    _hasBenchmark = value;
                    OnPropertyChanged("HasBenchmark");
                }
            }
        }


        private bool _isCompoundingMethodEnabled = true;
        public bool IsCompoundingMethodEnabled
        {
            get
            {
                return _isCompoundingMethodEnabled;
            }
            set
            {
                if (_isCompoundingMethodEnabled != value)
                {
                    _isCompoundingMethodEnabled = value;
                    OnPropertyChanged("IsCompoundingMethodEnabled");
                }
            }
        }

        /// <summary>
        /// Builds one "name=value" pair, followed by ", " unless appendComma is false; an empty
        /// value yields an empty string, so the option is left out. Example: para "ABC", optionName
        /// "Benchmark" gives "Benchmark=ABC, ".
        /// </summary>
        public string GenerateParameter(string para, string optionName, bool appendComma = true)
        {
            if (string.IsNullOrEmpty(para))
            {
                return "";
            }
            string formatting = "{0}={1}";
            if (appendComma)
            {
                formatting += ", ";
            }
            return string.Format(formatting, optionName, para);
        }

        public ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security> CandidateRiskFrees { get; set; }

        private ExcelAddIn.UI.Investments.Utils.Security _selectedRiskFree;
        public ExcelAddIn.UI.Investments.Utils.Security SelectedRiskFree
        {
            get
            {
                return _selectedRiskFree;
            }
            set
            {
                _selectedRiskFree = value;
                OnPropertyChanged("SelectedRiskFree");
            }
        }

        private bool _popupRFSelection = false;
        public bool PopupRFSelection
        {
            get
            {
                return _popupRFSelection;
            }
            set
            {
                _popupRFSelection = value;
                OnPropertyChanged("PopupRFSelection");
            }
        }


        /// <summary>
        /// Copied from info.HasRfId for DCS points.
        /// </summary>
        private bool _hasRiskFree = true;
        public bool HasRiskFree
        {
            get
            {
                return _hasRiskFree;
            }
            set
            {
                if (_hasRiskFree != value)
                {
                    _hasRiskFree = value;
                    OnPropertyChanged("HasRiskFree");
                }
            }

        }



        private ListboxBase _comp = new ListboxBase("Comp", 0, null);
        public ListboxBase Comp
        {
            get { return _comp; }
            set { _comp = value; }
        }

        private bool _isDCS = false;

        public bool IsDCS
        {
            get { return _isDCS; }
            set
            {
                if (_isDCS != value)
                {
                    _isDCS = value;
                    OnPropertyChanged("IsDCS");
                    OnPropertyChanged("IsDays");
                    OnPropertyChanged("NonValueAtRisk");
                    OnPropertyChanged("IsNumericDCS");
                    OnPropertyChanged("IsDCSOrReturn");
                }
            }
        }

        /// <summary>
        /// True for DCS or rolling data points with numeric values; the Statistics option is
        /// emitted only in this case, and only when RollingResult is checked.
        /// </summary>
        public bool IsNumericDCS
        {
            get
            {
                return ((IsDCS || IsRollingReturn) && (SelectedDataPoint != null && SelectedDataPoint.ValueType == TypeUtil.ValueType.NUMBER));
            }
        }

        public bool IsDCSOrReturn
        {
            get
            {
                // The data point with id "1124" is excluded even when it is DCS or a return.
                return (IsDCS || IsReturn) && SelectedDataPoint != null && SelectedDataPoint.ID != "1124";
            }
        }

        private bool _hasV2DataPointType = false;
        public bool HasV2DataPointType
        {
            get
            {
                return _hasV2DataPointType;
            }
            set
            {
                _hasV2DataPointType = value;
                OnPropertyChanged("HasV2DataPointType");
            }
        }

        /// <summary>
        /// For DCS points, its item list is rebuilt from info.Sources; Source.GetFrequency also
        /// maps a chosen source to a frequency for OnFrequencyChangebySource.
        /// </summary>
        private Source _source = new Source(SecurityDPTS.SOURCE_NAME, 0);
        public Source Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private ListboxBase _statistics = new ListboxBase("Stat", 0, null);
        public ListboxBase Statistics
        {
            get { return _statistics; }
            set { _statistics = value; }
        }

        /// <summary>
        /// True only for non-rolling direct returns at daily frequency; it then adds
        /// RequireContinSource to the formula.
        /// </summary>
        private bool _isReturnAndFreqD2D = false;
        public bool IsReturnAndFreqD2D
        {
            get { return _isReturnAndFreqD2D; }
            set
            {
                if (_isReturnAndFreqD2D != value)
                {
                    _isReturnAndFreqD2D = value;
                    OnPropertyChanged("IsReturnAndFreqD2D");
                }
            }
        }

        /// <summary>
        /// Starts checked, and ResetOptionFlags re-checks it on each data-point change.
        /// </summary>
        private CheckboxBase _requireContinSource = new CheckboxBase("Conti", true);
        public CheckboxBase RequireContinSource
        {
            get { return _requireContinSource; }
            set { _requireContinSource = value; }
        }

        public TextEditBase _rollingWindow = new TextEditBase(ROLLING_WINDOW_NAME);
        public TextEditBase RollingWindow
        {
            get { return _rollingWindow; }
            set
            {
                _rollingWindow = value;
                OnPropertyChanged("RollingWindow");
            }
        }
        /// <summary>
        /// Swaps in a new Rolling Window editor. In API v2 rolling mode the given value is ignored
        /// and "1" is stored.
        /// </summary>
        public void ResetRollingWindow(string value)
        {
            TextEditBase rw = new TextEditBase(ROLLING_WINDOW_NAME);

            rw.Value = value;
            if (IsApiV2Rolling)
            {
                rw.Value = "1";
            }
            RollingWindow = rw;

            AddOption(RollingWindow);
        }

        public TextEditBase _windowShift = new TextEditBase(WINDOW_SHIFT_NAME);
        public TextEditBase WindowShift
        {
            get { return _windowShift; }
            set
            {
                _windowShift = value;
                OnPropertyChanged("WindowShift");
            }
        }

        /// <summary>
        /// Same as ResetRollingWindow for Window Shift, including the forced "1" in API v2 rolling
        /// mode.
        /// </summary>
        public void ResetWindowShift(string value)
        {
            TextEditBase rw = new TextEditBase(WINDOW_SHIFT_NAME);

            rw.Value = value;
            if (IsApiV2Rolling)
            {
                rw.Value = "1";
            }
            WindowShift = rw;

            AddOption(WindowShift);
        }

        public ListboxBase _v2DataPointType = new ListboxBase(_type, 0, null);
        public ListboxBase V2DataPointType
        {
            get { return _v2DataPointType; }
            set { _v2DataPointType = value; }
        }

        /// <summary>
        /// Uses the data point's short name as its id; the refresh is skipped when the security or
        /// the data point is missing or has an empty key.
        /// </summary>
        public override void RegetAddtionalOptions()
        {
            if (SelectedSec == null || SelectedDataPoint == null)
            {
                return;
            }
            string secId = SelectedSec.getKey();
            string dpId = SelectedDataPoint.ShortName;
            if (string.IsNullOrEmpty(secId) || string.IsNullOrEmpty(dpId))
            {
                return;
            }
            RegetAddtionalOptions(secId, dpId);
        }

        /// <summary>
        /// Resetting first means flags left over from the previous data point cannot survive when
        /// the new point's info does not set them.
        /// </summary>
        protected void RegetAddtionalOptions(string secId, string dpId)
        {
            ResetOptionFlags();

            SetAddtionalOptionsOnDPChange(secId, dpId);
        }

        /// <summary>
        /// Returns every flag to its default before a new data point's info is applied.
        /// IsRollingReturn is cleared before the return-period list is reset, and Sort needs at
        /// least two options because index 1 is selected.
        /// </summary>
        public void ResetOptionFlags()
        {
            IsTimeSeries = false;
            IsCurrencyActive = false;
            IsRollingReturn = false;
            IsApiV2Rolling = false;
            ResetReturnPeroidType();
            Sort.SelectedOption = Sort.ListOptions[1];
            IsReturn = false;
            IsReturnTypeEnable = true;
            IsDCS = false;
            IsScalingEnabled = false;
            IsAnnualizeEnable = true;
            IsReturnAndFreqD2D = false;
            RollingResult.IsChecked = false;
            ResetAnnualize();
            IsReturnPeriodTypeEnable = false;
            IsFormulaReady = false;
            IsCloudDataPoint = false;
            RequireContinSource.IsChecked = true;
            HasRiskScoreType = false;
            HasRiskLevelType = false;
            HasProductAreaType = false;
            HasCalculationType = false;
            HasCarbonInvolvementType = false;
        }

        /// <summary>
        /// Clears option flags and data points, and also the security candidates and selection
        /// unless resetSecurity is false.
        /// </summary>
        public void Reset(bool resetSecurity = true)
        {
            ResetOptionFlags();
            if (resetSecurity)
            {
                ClearCandidateSecurities();
                SelectedSec = null;
            }
            ClearCandidateDataPoints();
            SelectedDataPoint = null;
        }

        private bool checkReturnPeroidTypeEnable(string dpId)
        {
            if (string.IsNullOrEmpty(dpId))
            {
                return false;
            }
            if (dpId.Trim().ToUpper().CompareTo(DATA_POINT_ENABLE_RETURN_PEROID_TYPE) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extended info of the current data point, shared with OnFrequencyChange, the
        /// IsRollingReturn setter and SetV2DpTypeValue; it stays null until the first successful
        /// lookup and keeps the old value when a lookup fails.
        /// </summary>
        private DataPointExtended info;
        /// <summary>
        /// Applies a data point's extended info to the option flags. Ownership uses its own view
        /// type for the lookup. When the lookup returns nothing, an error is logged and the flags
        /// keep the defaults set by ResetOptionFlags.
        /// </summary>
        protected void SetAddtionalOptionsOnDPChange(string secId, string dpId)
        {
            var viewType = IsOwnership ? ViewType.Security_Ownership.ToString() : "";
            info = QueryDataPointInfoTask.getInstance().doSynchronizedSearch(secId, dpId, viewType);
            if (info == null)
            {
                MIMICShared.Helper.LogError(string.Format("RegetAddtionalOptions failed for secId={0}, dpId={1}", secId, dpId));
                return;
            }
            IsReturnPeriodTypeEnable = checkReturnPeroidTypeEnable(dpId);
            IsTimeSeries = info.IsSeries;
            // DCS points always show Currency, even when the info's currency flag is off.
            IsCurrencyActive = info.CurrActive || info.IsDCS;
            IsReturn = ReturnTypeSelection.IsReturnSymbol(info.ReturnType);
            IsReturnTypeEnable = !info.IsReturnTypeDisable;
            IsDCS = info.IsDCS;
            HasV2DataPointType = info.V2DataPointType.Count() > 0;
            // DCS points keep the frequency list they already have; only other points get it
            // rebuilt from the info.
            if (!IsDCS)
            {
                _frequency.ResetDropDownItems(info.Frequency, this.IsRollingReturn);
            }
            // The cloud mapping table only affects points that have an entry. The default
            // frequency index is applied, and a failure there is logged without stopping the rest.
            if (DataIdMappings.GetCloudInstance().GetDPMappingData().ContainsKey(info.DPId))
            {
                try
                {
                    _frequency.ResetSelectedOption(DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).DefaultIdx);
                }
                catch (Exception e)
                {
                    MIMICShared.Helper.LogError(string.Format("Error occured while get DefaultIdx, e={0}", e.Message));
                }
                // Only an API v2 source marks the point as cloud. Each extra option type is
                // enabled when its mapping field equals "1", compared case-insensitively.
                if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).DataSource.equalsIgnoreCase("dataAPIV2"))
                {
                    IsCloudDataPoint = true;
                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).IsApiV2Rolling)
                    {
                        IsApiV2Rolling = true;
                        RollingWindow.Value = "1";
                        WindowShift.Value = "1";
                    }
                    else
                    {
                        IsApiV2Rolling = false;
                    }
                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).CarbonInvolvementType.equalsIgnoreCase("1"))
                    {
                        HasCarbonInvolvementType = true;
                    }

                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).CalculationType.equalsIgnoreCase("1"))
                    {
                        HasCalculationType = true;
                    }

                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).ProductAreaType.equalsIgnoreCase("1"))
                    {
                        HasProductAreaType = true;
                    }

                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).RiskLevelType.equalsIgnoreCase("1"))
                    {
                        HasRiskLevelType = true;
                    }

                    if (DataIdMappings.GetCloudInstance().GetDPMappingObj(info.DPId).RiskScoreType.equalsIgnoreCase("1"))
                    {
                        HasRiskScoreType = true;
                    }
                }
                else
                {
                    IsCloudDataPoint = false;
                }
            }
            if (this.IsDCS)
            {
                _source.ResetDropDownItems(info.Sources);
                this.HasBenchmark = info.HasBMK;
                this.HasRiskFree = info.HasRfId;
                // The compounding choice is enabled only when SupportLogarithm is exactly "yes" in
                // lower case. Benchmark and risk-free candidates are cleared so none from a
                // previous point stay selected.
                this.IsCompoundingMethodEnabled = info.SupportLogarithm.CompareTo("yes") == 0;
                this.CandidateBenchmarks.Clear();
                this.SelectedBenchmark = null;
                this.CandidateRiskFrees.Clear();
                this.SelectedRiskFree = null;
            }
            if (IsReturn)
            {
                // Return types are listed for the frequency now selected, and the info's own
                // return type is then preselected.
                _returnType.ResetDropDownItems(info.Universe, _frequency.SelectedOption.ShortName, false);
                _returnType.ResetSelectedOption(info.ReturnType);
            }
            if (IsRollingReturn)
            {
                _returnType.ResetDropDownItems(info.Universe, info.Frequency, true);
            }
            if (IsDCS)
            {
                // For DCS points the info's IsANN flag overrides the Annualize default of true set
                // by ResetOptionFlags.
                IsAnnualizeEnable = info.IsANN;
            }
            if (HasV2DataPointType)
            {
                SetV2DpTypeValue();
            }
        }

        /// <summary>
        /// Rebuilds the type options from info.V2DataPointType. Each short name comes from the
        /// "ESGDataPointType" UI option lookup, and the first option is selected. This needs a
        /// non-empty list, which the HasV2DataPointType check before the call provides.
        /// </summary>
        private void SetV2DpTypeValue()
        {
            List<ListOptionItem> opts = new List<ListOptionItem>();

            V2DataPointType.ListOptions.Clear();
            foreach (string type in info.V2DataPointType)
            {
                ListOptionItem opt = new ListOptionItem();
                opt.Name = type;
                opt.ShortName = UIOptions.GetInstance().GetOption("ESGDataPointType").GetValue(type);
                opts.Add(opt);
            }

            V2DataPointType.ListOptions = opts;
            V2DataPointType.SelectedOption = V2DataPointType.ListOptions[0];
        }

        /// <summary>
        /// Each option writes its own "name=value" piece. Layout always comes first; the
        /// time-series options follow only for series points, and then Currency and either
        /// ShowHeaders or TopOwnership. The last trailing commas and spaces are trimmed and the
        /// result is uppercased. Example: "a=1, b=2, " becomes "A=1, B=2".
        /// </summary>
        protected override string getAdditionalParameters()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(CommonOptions.Layout.generateParameter());
            if (this.IsTimeSeries)
            {
                if (!IsRFMDP)
                {
                    sb.Append(ShowDates.generateParameter());
                }
                sb.Append(Sort.generateParameter());
                if (IsValueAtRisk)
                {
                    sb.Append(FitType.generateParameter());
                    sb.Append(ScType.generateParameter());
                    sb.Append(Scaling.generateParameter());
                    sb.Append(ConfidenceLevel.generateParameter());
                    sb.Append(TimeHorzion.generateParameter());
                }
                if (IsRollingReturn)
                {
                    sb.Append(ReturnPeriodType.generateParameter());
                }
                if (!IsDCS)
                {
                    sb.Append(Frequency.generateParameter());
                }
                // Same conditions as IsDays, which decides whether these controls are visible.
                if (!IsRollingReturn && !IsDCS && !IsCloudDataPoint && !IsRFMDP && !IsOwnership)
                {
                    sb.Append(Days.generateParameter());
                    sb.Append(Fill.generateParameter());
                }
                if (IsReturn)
                {
                    sb.Append(ReturnType.generateParameter());
                }
                if (IsDCS)
                {
                    if (SelectedBenchmark != null)
                    {
                        sb.Append(GenerateParameter(SelectedBenchmark.getInternalKey(), BENCHMARK_OPTION_NAME));
                    }

                    if (SelectedRiskFree != null)
                    {
                        sb.Append(GenerateParameter(SelectedRiskFree.getInternalKey(), RISKFREE_OPTION_NAME));
                    }
                    sb.Append(Comp.generateParameter());
                    sb.Append(Source.generateParameter());

                }
                if (IsSkipHoliday)
                {
                    sb.Append(SkipHoliday.generateParameter());
                }
                // Annualize is written only when enabled. DaysInAnnualizeYear follows only when
                // Annualize is checked, the field is enabled and the form is not in account mode.
                if (IsReturn || IsDCS)
                {
                    if (IsAnnualizeEnable)
                    {
                        sb.Append(Annualize.generateParameter());
                        if (this.Annualize.IsChecked && this.DaysInAnnualizeYearEnabled && !IsAccount)
                        {
                            sb.Append(DaysInAnnualizeYear.generateParameter());
                        }
                    }
                }

                // API v2 rolling writes only window and shift; other rolling or DCS points also
                // write the continuity and rolling-result options, and Statistics for numeric
                // points.
                if ((IsRollingReturn || IsDCS || IsApiV2Rolling))
                {
                    sb.Append(RollingWindow.generateParameter());
                    sb.Append(WindowShift.generateParameter());
                    if (!IsApiV2Rolling)
                    {
                        sb.Append(RequireContinSource.generateParameter());
                        sb.Append(RollingResult.generateParameter());
                        if (RollingResult.IsChecked && IsNumericDCS)
                        {
                            sb.Append(Statistics.generateParameter());
                        }
                    } 
                }

                if (IsReturn && IsReturnAndFreqD2D)
                {
                    sb.Append(RequireContinSource.generateParameter());
                }

                if (IsActiveShare)
                {
                    sb.Append(BenchMark.generateParameter());
                }
                if (HasProductAreaType)
                {
                    sb.Append(ProductAreaType.generateParameter());
                }

                if (HasRiskLevelType)
                {
                    sb.Append(RiskLevelType.generateParameter());
                }
                if (HasRiskScoreType)
                {
                    sb.Append(RiskScoreType.generateParameter());
                }
                if (HasCalculationType)
                {
                    sb.Append(CalculationType.generateParameter());
                }
                if (HasCarbonInvolvementType)
                {
                    sb.Append(CarbonInvolvementType.generateParameter());
                }

                if (HasV2DataPointType)
                {
                    sb.Append(V2DataPointType.generateParameter());
                }
            }
            if (this.IsCurrencyActive)
            {
                sb.Append(Currency.generateParameter());
            }
            // Ownership formulas replace the headers option with TopOwnership; ShowHeaders is
            // written without a trailing comma.
            if (!IsOwnership)
            {
                sb.Append(CommonOptions.ShowHeaders.generateParameter(false));
            }
            else
            {
                sb.Append(TopOwnership.generateParameter());
            }

            // Removes only trailing separators left by the last option, so an empty builder gives
            // an empty string.
            char[] charsToTrim = new char[] { ',', ' ' };
            return sb.ToString().TrimEnd(charsToTrim).ToUpper();
        }

        /// <summary>
        /// Requires a selected security and data point; the security key is used as both the id and
        /// the display name.
        /// </summary>
        public override FormulaInput GenerateFormula()
        {
            FormulaInput item = new FormulaInput(ViewType.Security_DPTS);
            item.SecurityId = SelectedSec.getKey();
            item.SecurityName = item.SecurityId;
            generateFormula(item);

            return item;
        }

        /// <summary>
        /// The data point is stored as one combined string of short name, full name and id, which
        /// FindAndResetGeneralOptions splits again later. Dates are set only for time series, so
        /// non-series formulas leave them at their defaults.
        /// </summary>
        protected void generateFormula(FormulaInput input)
        {
            string shortName = _selectedDataPoint.ShortName;
            string fullName = _selectedDataPoint.FullName;
            string id = _selectedDataPoint.ID;
            input.DataPointId = FormulaUtils.GetCombinedDataPointNameAndId(shortName, fullName, id);
            if (IsTimeSeries)
            {
                input.StartDate = InputDateRange.GetStartDate();
                input.EndDate = InputDateRange.GetEndDate();
            }
            input.AdditionalParameters = this.getAdditionalParameters();
            input.generateFormula();
        }

        /// <summary>
        /// Rebuilds the form from a parsed formula. Matching securities are looked up by id and the
        /// right one is chosen by key; nothing more happens if none is found. The data point is
        /// reselected from its combined name and id, and the benchmark and risk-free choices are
        /// restored from the parameter string.
        /// </summary>
        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            ClearCandidateSecurities();
            SyncRegetCandidateSecrities(CandidateSecrities, input.SecurityId);
            if (CandidateSecrities.Count <= 0)
            {
                return;
            }

            SelectedSec = SelectedCorrectSecurityByKey(input);
            input.SecurityName = SelectedSec.getKey();
            KeyValuePair<string, string> shortAndFullDpName = FormulaUtils.SplitCombinedDataPointNameAndId(input.DataPointId);
            if (SelectPrevDataPoints(SelectedSec.UniverseType, shortAndFullDpName.Key, shortAndFullDpName.Value))
            {
                if (SelectedDataPoint != null)
                {
                    // Any data point whose series type is not CURRENT is treated as a time series.
                    IsTimeSeries = !(SelectedDataPoint.Series == DPType.CURRENT);
                    string shortName = SelectedDataPoint.ShortName;
                    string fullName = SelectedDataPoint.FullName;
                    string id = SelectedDataPoint.ID;
                    // Rewrites the combined id from the matched data point, so the formula carries
                    // its current short name, full name and id.
                    input.DataPointId = FormulaUtils.GetCombinedDataPointNameAndId(shortName, fullName, id);
                }
                //Get additional options
                ResetBenchmarkRiskFree(input.AdditionalParameters);
            }
        }

        /// <summary>
        /// Picks the candidate whose split key is a unique match for the formula's key. If none
        /// matches, the first candidate is used. CandidateSecrities must not be empty when this is
        /// called. Any earlier selection is replaced by the first candidate when nothing matches.
        /// </summary>
        protected ExcelAddIn.UI.Investments.Utils.Security SelectedCorrectSecurityByKey(FormulaInput input)
        {
            string additionalKey = "";
            string securityKey = input.SecurityId;
            string oldIndentifyType = "";
            bool found = false;

            foreach (ExcelAddIn.UI.Investments.Utils.Security sec in CandidateSecrities)
            {
                securityKey = Security.SplitKey(input.SecurityId, ref additionalKey, ref oldIndentifyType);
                if (Security.isUniqueMatch(Security.SplitKey(sec.getKey(), ref additionalKey, ref oldIndentifyType), securityKey))
                {
                    SelectedSec = sec;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                SelectedSec = CandidateSecrities[0];
            }
            return SelectedSec;
        }


        /// <summary>
        /// Date parsing is handed to the shared DateRange, which the formula's start and end dates
        /// also come from.
        /// </summary>
        protected override void ResetDateRange(FormulaInput input)
        {
            InputDateRange.ResetDateRange(input);
        }

        /// <summary>
        /// Parses the stored parameter string and, for each of "BENCHMARK" and "RFP", looks up
        /// matching securities and selects the first result. These keys are upper case because
        /// getAdditionalParameters uppercased the names when the formula was written.
        /// </summary>
        protected void ResetBenchmarkRiskFree(string additionalParameters)
        {
            Dictionary<string, string> getOptionConfigs = FormulaUtils.ParseAdditionalParameters(additionalParameters, false, true);
            if (getOptionConfigs.ContainsKey("BENCHMARK"))
            {
                SyncRegetCandidateSecrities(CandidateBenchmarks, getOptionConfigs["BENCHMARK"]);
                if (this.CandidateBenchmarks.Count > 0)
                {
                    this.SelectedBenchmark = this.CandidateBenchmarks[0];
                }
            }
            if (getOptionConfigs.ContainsKey("RFP"))
            {
                SyncRegetCandidateSecrities(CandidateRiskFrees, getOptionConfigs["RFP"]);
                if (this.CandidateRiskFrees.Count > 0)
                {
                    this.SelectedRiskFree = this.CandidateRiskFrees[0];
                }
            }
        }

        /// <summary>
        /// The benchmark and risk-free collections are served here; any other attribute name goes
        /// to the base class.
        /// </summary>
        public override ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security> GetCandidateSecurites(string attr)
        {
            ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security> rs = null;
            switch (attr)
            {
                case "CandidateBenchmarks":
                    rs = CandidateBenchmarks;
                    break;
                case "CandidateRiskFrees":
                    rs = CandidateRiskFrees;
                    break;
                default:
                    break;
            }
            if (rs == null)
            {
                rs = base.GetCandidateSecurites(attr);
            }
            return rs;

        }
    }

}
