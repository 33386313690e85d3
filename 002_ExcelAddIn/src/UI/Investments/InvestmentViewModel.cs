/*
 * Backs the investments formula basket view. The constructor turns incoming positions into an
 * observable list of formula inputs, and the public methods pass that list and the selection state
 * to a ViewModelUtil helper. Properties cannot be passed by ref, so each forwarding method copies
 * the current values into locals, lets the helper change them, and writes them back through the
 * setters so bound views are notified. Move keeps FormulaIndex and SelectedFormula in step after
 * reordering. getFormulaResults must run before the Get...Formulas accessors return anything but
 * empty lists, because it is what refills them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.Investments.Models;
using ExcelAddIn.Utils;
using Microsoft.Practices.Composite.Presentation.Commands;
using MIMICWPFLib.ViewModel;

namespace ExcelAddIn.UI.Investments
{
    public class InvestmentViewModel : ViewModelBase
    {
        #region properties
        private CommonOptions _commonOptions;
        public CommonOptions InputOptions
        {
            get { return _commonOptions; }
            set { _commonOptions = value; OnPropertyChanged("InputOptions"); }
        }
        private FormulaInput _selectedFormula;
        public FormulaInput SelectedFormula
        {
            get { return _selectedFormula; }
            set { _selectedFormula = value; OnPropertyChanged("SelectedFormula"); }
        }

        /// <summary>
        /// Position of the selected entry in Formulas. Move reads it as the starting point and then
        /// selects the formula at the index the helper leaves here.
        /// </summary>
        public int FormulaIndex { get; set; }

        public ObservableCollection<FormulaInput> Formulas { get; set; }
        public DelegateCommand<object> AddFormula { get; set; }

        public ICommand ItemMoveTop { get; private set; }
        public ICommand ItemMoveUp { get; private set; }
        public ICommand ItemMoveDown { get; private set; }
        public ICommand ItemMoveBottom { get; private set; }

        private bool _isSaveFormula;
        public bool IsSaveFormula
        {
            get { return _isSaveFormula; }
            set { _isSaveFormula = value; OnPropertyChanged("IsSaveFormula"); }
        }

        /// <summary>
        /// One helper per view model; every basket operation below routes through it.
        /// </summary>
        private ViewModelUtil ViewModelUtil = new ViewModelUtil();

        private bool _isValidDateRange = true;
        public bool IsValidDateRange
        {
            get { return _isValidDateRange; }
            // Unlike the other setters, this raises no change notification.
            set { _isValidDateRange = value; }
        }

        public void AddFormula2Basket()
        {
                var isValidDateRange = IsValidDateRange;
                var isSaveFormula = IsSaveFormula;
                var formulas = Formulas;
                // The helper may replace any of the three values, including the collection
                // instance, so all three are written back.
                ViewModelUtil.AddFormula2Basket(InputOptions, ref isValidDateRange, ref isSaveFormula, ref formulas);
                IsValidDateRange = isValidDateRange;
                IsSaveFormula = isSaveFormula;
                Formulas = formulas;
        }

        public void SaveFormula2Basket()
        {
                var isValidDateRange = IsValidDateRange;
                var isSaveFormula = IsSaveFormula;
                var DataFormulas = Formulas;
                var formulaIndex = FormulaIndex;
                var selectedFormula = SelectedFormula;

                // Same copy-in, copy-out pattern with two more values, so a save can also change
                // which formula is selected and at what index.
                ViewModelUtil.SaveFormula2Basket(InputOptions, ref isValidDateRange, ref isSaveFormula, ref DataFormulas, ref formulaIndex, ref selectedFormula);

                IsValidDateRange = isValidDateRange;
                IsSaveFormula = isSaveFormula;
                Formulas = DataFormulas;
                FormulaIndex = formulaIndex;
                SelectedFormula = selectedFormula;
        }

        public bool IsNeedSave()
        {
                return ViewModelUtil.IsNeedSave(InputOptions, IsValidDateRange, IsSaveFormula, SelectedFormula);
        }

        public void UpdateShowHeadersInBasket(string showHeaders)
        {
            ViewModelUtil.UpdateShowHeadersInBasket(showHeaders, Formulas);
            // The helper receives the collection by value and cannot replace it, so the Formulas
            // setter never fires and the notification is raised here.
            OnPropertyChanged("Formulas");
        }

        /// <summary>
        /// Filled only by getFormulaResults, which passes them by ref so the helper may swap in new
        /// lists; the accessors below return whichever instance is current.
        /// </summary>
        private List<string> holdingFormulas = new List<string>();
        private List<string> ownershipFormulas = new List<string>();
        private List<string> RiskFactorFormulas = new List<string>();
        public List<Position> getFormulaResults()
        {
            // posUDF is the position supplied to the constructor.
            return ViewModelUtil.AltarPositionIfNeeded(Formulas, posUDF, ref holdingFormulas, ref ownershipFormulas, ref RiskFactorFormulas);
        }

        /// <summary>
        /// Kept across calls and passed by ref, so the helper can read and update the lowest index
        /// a formula may be moved to.
        /// </summary>
        private int minMovableFormulaIndex = 0;
        private Position posUDF;
        public void Move(object obj)
        {
            var formulaIndex = FormulaIndex;
            // obj is the command parameter. All four move commands share this method, so the
            // parameter is the only thing that tells the helper which way to move.
            ViewModelUtil.Move(obj, Formulas, ref minMovableFormulaIndex, ref formulaIndex);
            FormulaIndex = formulaIndex;
            OnPropertyChanged("Formulas");
            // Throws if the helper leaves FormulaIndex outside the bounds of Formulas.
            SelectedFormula = Formulas[FormulaIndex];
        }

        public List<string> GetHoldingFormulas()
        {
            return holdingFormulas;
        }

        public List<string> GetOwnershipFormulas()
        {
            return ownershipFormulas;
        }

        public List<string> GetRiskFactorFormulas()
        {
            return RiskFactorFormulas;
        }

        private ListboxBase _theme = new ListboxBase("Theme", 1, null);
        public ListboxBase Theme
        {
            get
            {
                return _theme;
            }

            set
            {
                _theme = value;
            }
        }

        public Visibility ThemeVisbility
        {
            get
            {
                // Always collapsed, so the Theme list is never shown through this binding.
                return Visibility.Collapsed;
            }
        }
        #endregion properties

        #region constructor
        public InvestmentViewModel(List<Position> positions, Position posUDF)
        {
                Formulas = new ObservableCollection<FormulaInput>();
                foreach (var position in positions)
                {
                    // Set on every iteration, so it ends true whenever positions is non-empty,
                    // even if no position passes the filter below.
                    IsSaveFormula = true;

                    string candidate = position.formulaString;
                    // Only formulas that start with a UDF and are not nested become basket
                    // entries; all other positions are skipped.
                    if (FormulaUtils.startWithUDF(candidate) && !FormulaUtils.isNestedFormula(candidate))
                    {
                        var formulaInput = new FormulaInput(position);
                        Formulas.Add(formulaInput);
                    }
                }

                // All four commands invoke Move; the view tells them apart by the parameter it
                // passes.
                ItemMoveTop = new DelegateCommand<object>(Move);
                ItemMoveUp = new DelegateCommand<object>(Move);
                ItemMoveDown = new DelegateCommand<object>(Move);
                ItemMoveBottom = new DelegateCommand<object>(Move);
                // Stored here and used only when getFormulaResults runs.
                this.posUDF = posUDF;
        }
        #endregion constructor
    }
}
