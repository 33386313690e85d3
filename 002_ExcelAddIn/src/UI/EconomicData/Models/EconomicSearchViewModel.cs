/*
 * View model for the economic-data search panel. The user picks an indicator, a date range and
 * display checkboxes; GenerateFormula turns that state into a FormulaInput carrying the indicator
 * key, start and end dates, a data-option list and extra parameters, and then has the input build
 * its formula. The reverse path takes an existing FormulaInput: it looks its indicator up again,
 * restores the date range and re-ticks the checkboxes from the data-option text. Property setters
 * raise change notifications so bound controls refresh.
 */
using ExcelAddIn.UI.EconomicData.Utils;
using ExcelAddIn.UI.Investments.Models;

using System.Text;
using System.Collections.ObjectModel;

namespace ExcelAddIn.UI.EconomicData.Models
{
    public class EconomicSearchViewModel : CommonOptions
    {
        /// <summary>
        /// Null means no indicator is chosen; IsMacroEconomic and IsFormulaReady both derive from
        /// it.
        /// </summary>
        private Indicator _selectedIndicator;
        private bool _popupIndicatorSelection;
        private DateRange _inputDateRange;
        private ListboxBase _sort = new ListboxBase("Ascending", 0, null);
        private CheckboxBase _showDates = new CheckboxBase("Dates", true);
        private CheckboxBase _latestValue = new CheckboxBase("LatestValue", false);
        private CheckboxBase _showAllVersions = new CheckboxBase("AllVersions", false);

        /// <summary>
        /// These six checkboxes are not registered through AddOptions; getDataOption turns them
        /// into MCD_ items and ResetDataOPtion restores them from those items.
        /// </summary>
        private CheckboxBase _title = new CheckboxBase("Title", false);
        private CheckboxBase _frequency = new CheckboxBase("Frequency", false);
        private CheckboxBase _dateRange = new CheckboxBase("DateRange", false);
        private CheckboxBase _seasonalAdjustment = new CheckboxBase("SeasonalAdjustment", false);
        private CheckboxBase _publishedUnits = new CheckboxBase("PublishedUnits", false);
        private CheckboxBase _lastUpdated = new CheckboxBase("LastUpdated", false);
        private CheckboxBase _showCorrection = new CheckboxBase("ShowCorrection", false);

        public EconomicSearchViewModel()
        {
            CandidateIndicator = new ObservableCollection<Indicator>();
            AddOptions();
            // Built after AddOptions and given this model; it supplies the start, end and as-of
            // dates read by generateFormula and generateParameter.
            _inputDateRange = new DateRange("StartDate", "EndDate", this, true, "AsOfDate");
        }

        /// <summary>
        /// Static, so every instance shares one value.
        /// </summary>
        public static int SearchIndex { get; set; } = 0;
        public Indicator SelectedIndicator
        {
            get { return _selectedIndicator; }
            // IsFormulaReady and IsMacroEconomic are computed from this field, so they are
            // notified here too; without that, bound controls would keep stale values.
            set { _selectedIndicator = value;
                OnPropertyChanged("SelectedIndicator");
                OnPropertyChanged("IsFormulaReady");
                OnPropertyChanged("IsMacroEconomic");
            }
        }

        /// <summary>
        /// Passing false keeps the candidate list and the current selection and only resets the
        /// option flags.
        /// </summary>
        public void Reset(bool resetIndicator = true)
        {
            ResetOptionFlags();
            if (resetIndicator)
            {
                ClearCandidateIndicator(true);
                SelectedIndicator = null;
            }
        }
        /// <summary>
        /// Registers six options with the base list; the MCD_ checkboxes are handled separately.
        /// </summary>
        protected void AddOptions()
        {
            AddOption(Layout);
            AddOption(Sort);
            AddOption(ShowDates);
            AddOption(ShowCorrection);
            AddOption(ShowAllVersions);
            AddOption(LatestValue);
        }
        /// <summary>
        /// Always starts with "Value", then adds one MCD_ item per ticked checkbox in a fixed
        /// order, and upper-cases the result. With nothing ticked the result is "VALUE"; with Title
        /// ticked it is "VALUE,MCD_" followed by Title's OPTION_NAME, in upper case.
        /// </summary>
        protected string getDataOption(FormulaInput input)
        {
            StringBuilder options = new StringBuilder();
            options.Append("Value");
            if (Title.IsChecked) { options.Append(",").Append("MCD_" + Title.OPTION_NAME); }
            if (Frequency.IsChecked) { options.Append(",").Append("MCD_" + Frequency.OPTION_NAME); }
            if (DateRange.IsChecked) { options.Append(",").Append("MCD_" + DateRange.OPTION_NAME); }
            if (SeasonalAdjustment.IsChecked) { options.Append(",").Append("MCD_" + SeasonalAdjustment.OPTION_NAME); }
            if (PublishedUnits.IsChecked) { options.Append(",").Append("MCD_" + PublishedUnits.OPTION_NAME); }
            if (LastUpdated.IsChecked) { options.Append(",").Append("MCD_" + LastUpdated.OPTION_NAME); }

            return options.ToString().ToUpper();
        }

        /// <summary>
        /// Layout is always written; the other five are added only when an indicator is selected,
        /// and LatestValue, the last one, is the only call passed false. The whole string is
        /// upper-cased.
        /// </summary>
        protected override string getAdditionalParameters()
        {
            StringBuilder options = new StringBuilder();
            options.Append(Layout.generateParameter(true));
            if (IsMacroEconomic)
            {
                options.Append(ShowDates.generateParameter(true));
                options.Append(ShowCorrection.generateParameter(true));
                options.Append(Sort.generateParameter(true));
                options.Append(ShowAllVersions.generateParameter(true));
                options.Append(LatestValue.generateParameter(false));
                
            }

            return options.ToString().ToUpper();
        }

        /// <summary>
        /// Gives "AsOfDate=X, " or, with appendComma false, "AsOfDate=X", where X is what
        /// InputDateRange.GetAsOfDate returns; unlike the other builders, this text is not
        /// upper-cased.
        /// </summary>
        public string generateParameter(bool appendComma = true)
        {
            string format = "{0}={1}";
            if (appendComma){
                format = format + ", ";
            }
            return string.Format(format, "AsOfDate", InputDateRange.GetAsOfDate());
        }


        public bool IsMacroEconomic { get{ return SelectedIndicator != null; } }

        public override bool IsFormulaReady
        {
            get
            {
                // An indicator is required; each of start, end and as-of date must hold a valid
                // dash code only when a dash code is selected for that date.
                return  SelectedIndicator != null &&
                        (IsValidDashCodeStart || !IsStartDashCodeSelected) &&
                        (IsValidDashCodeEnd || !IsEndDashCodeSelected) &&
                        (IsValidDashCodeAsOfDate || !IsAsOfDateDashCodeSelected);
                       
            }
        }

        public ListboxBase Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }

        public CheckboxBase ShowDates
        {
            get { return _showDates; }
            set { _showDates = value; }
        }
        public CheckboxBase LatestValue
        {
            get { return _latestValue; }
            set { _latestValue = value; }
        }
        public CheckboxBase ShowAllVersions
        {
            get { return _showAllVersions; }
            set { _showAllVersions = value; }
        }

        public CheckboxBase Title
        {
            get { return _title; }
            // This and the setters below notify only when a different object is assigned; Sort,
            // ShowDates, LatestValue and ShowAllVersions raise no notification.
            set { if (_title != value) { _title = value; OnPropertyChanged("Title"); } }
        }
        public CheckboxBase Frequency
        {
            get { return _frequency; }
            set { if (_frequency != value) { _frequency = value; OnPropertyChanged("Frequency"); } }
        }

        public CheckboxBase DateRange
        {
            get { return _dateRange; }
            set { if (_dateRange != value) { _dateRange = value; OnPropertyChanged("DateRange"); } }
        }

        public CheckboxBase SeasonalAdjustment
        {
            get { return _seasonalAdjustment; }
            set { if (_seasonalAdjustment != value) { _seasonalAdjustment = value; OnPropertyChanged("SeasonalAdjustment"); } }
        }

        public CheckboxBase PublishedUnits
        {
            get { return _publishedUnits; }
            set { if (_publishedUnits != value) { _publishedUnits = value; OnPropertyChanged("PublishedUnits"); } }
        }
        public CheckboxBase LastUpdated
        {
            get { return _lastUpdated; }
            set { if (_lastUpdated != value) { _lastUpdated = value; OnPropertyChanged("LastUpdated"); } }
        }
        public CheckboxBase ShowCorrection
        {
            get { return _showCorrection; }
            set { if (_showCorrection != value) { _showCorrection = value; OnPropertyChanged("ShowCorrection"); } }
        }

        public bool PopupIndicatorSelection
        {
            get { return _popupIndicatorSelection; }
            set { _popupIndicatorSelection = value; OnPropertyChanged("PopupIndicatorSelection"); }
            
        }

        public void ResetOptionFlags()
        {
            IsFormulaReady = false;
        }
        public DateRange InputDateRange
        {
            get { return _inputDateRange; }
            set { _inputDateRange = value; OnPropertyChanged("InputDateRange"); }
        }

        /// <summary>
        /// Dates, data option and extra parameters must all be on the input before
        /// input.generateFormula runs, since that call is the step that builds the formula.
        /// </summary>
        protected void generateFormula(FormulaInput input)
        {
            input.StartDate = InputDateRange.GetStartDate();
            input.EndDate = InputDateRange.GetEndDate();
            input.DataOPtion = getDataOption(input);
            input.AdditionalParameters = getAdditionalParameters();
            input.generateFormula(false);
        }
        public override FormulaInput GenerateFormula()
        {
            // Needs a selected indicator; with none, getKey is called on null and throws, so
            // callers should check IsFormulaReady first.
            var input = new FormulaInput(ViewType.EconomicData);
            input.Indicator = SelectedIndicator.getKey();
            generateFormula(input);
            return input;            
        }

        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            ClearCandidateIndicator(true); // Not matter reget success or fail, we should clear it first.
            
            // Refills CandidateIndicator by looking up the indicator key stored in the formula.
            SyncRegetCandidateIndicator(CandidateIndicator, input.Indicator);
            // With no match, SelectedIndicator and input.Indicator are left as they were.
            if (CandidateIndicator.Count <= 0) { return; }

            // The first candidate wins, and its key replaces the one in the input so later steps
            // work from the key of the selected indicator.
            SelectedIndicator = CandidateIndicator[0];
            input.Indicator = SelectedIndicator.getKey(); // Update input
        }

        protected override void ResetDateRange(FormulaInput input)
        {
            InputDateRange.ResetDateRange(input);
        }
        protected override void ResetDataOPtion(FormulaInput input)
        {
            // Matching is a case-insensitive substring test, so any item containing "MCD_TITLE"
            // ticks Title. DataOPtion must not be null. Layout, Sort and the other registered
            // options are not restored here.
            string dataOption = input.DataOPtion.ToUpper();
            Title.IsChecked = dataOption.Contains("MCD_TITLE");
            Frequency.IsChecked = dataOption.Contains("MCD_FREQUENCY");
            DateRange.IsChecked = dataOption.Contains("MCD_DATERANGE");
            SeasonalAdjustment.IsChecked = dataOption.Contains("MCD_SEASONALADJUSTMENT");
            PublishedUnits.IsChecked = dataOption.Contains("MCD_PUBLISHEDUNITS");
            LastUpdated.IsChecked = dataOption.Contains("MCD_LASTUPDATED");
        }
    }
}
