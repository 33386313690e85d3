/*
 * Backs the formula-basket editor for economic data. The constructor keeps only positions whose
 * formula starts with a UDF and is not nested, wrapping each in a FormulaInput. Moving, adding,
 * saving and building results are delegated to ViewModelUtil. Because properties cannot be passed
 * by ref, each operation copies its properties into locals, lets ViewModelUtil change them and
 * writes them back, which raises change notifications where the setters do.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Practices.Composite.Presentation.Commands;

using MIMICWPFLib.ViewModel;
using ExcelAddIn.UI.Investments.Models;
using System.Windows.Input;
using ExcelAddIn.FormulaData;
using ExcelAddIn.Utils;

namespace ExcelAddIn.UI.EconomicData.ViewModels
{
    public class EconomicDataViewModel : ViewModelBase
    {
        #region common data
        public ICommand ItemMoveTop { get; private set; }
        public ICommand ItemMoveUp { get; private set; }
        public ICommand ItemMoveDown { get; private set; }
        public ICommand ItemMoveBottom { get; private set; }
        ViewModelUtil ViewModelUtil = new ViewModelUtil();
        Position posUDF;
        /// <summary>
        /// Lower bound passed by ref to ViewModelUtil.Move; only that call reads or changes it
        /// here.
        /// </summary>
        int minMovableFormulaIndex;
        public EconomicDataViewModel(List<Position> positions, Position posUDF)
        {
            this.Formulas = new ObservableCollection<FormulaInput>();
            foreach (Position position in positions)
            {
                // Set inside the loop, so the flag turns true only when at least one position is
                // supplied, whether or not that position is kept.
                IsSaveFormula = true;
                string formula = position.formulaString;

                if (FormulaUtils.startWithUDF(formula) && !FormulaUtils.isNestedFormula(formula))
                {
                    FormulaInput row = new FormulaInput(position);
                    this.Formulas.Add(row);
                }
            }

            // All four commands call the same Move method; the command parameter is passed through
            // to ViewModelUtil.Move unchanged.
            ItemMoveTop = new DelegateCommand<object>(Move);
            ItemMoveUp = new DelegateCommand<object>(Move);
            ItemMoveDown = new DelegateCommand<object>(Move);
            ItemMoveBottom = new DelegateCommand<object>(Move);
            this.posUDF = posUDF;
        }
        public ObservableCollection<FormulaInput> Formulas { get; set; }
        public int FormulaIndex { get; set; }
        /// <summary>
        /// Copies FormulaIndex to a local for the ref call and writes the new index back. It then
        /// raises a Formulas change and selects the row at that index, so the index must fall
        /// within Formulas.
        /// </summary>
        public void Move(object obj)
        {
            int index = FormulaIndex;
            ViewModelUtil.Move(obj, Formulas, ref minMovableFormulaIndex, ref index);
            FormulaIndex = index;
            OnPropertyChanged("Formulas");
            SelectedFormula = Formulas[FormulaIndex];
        }
        public FormulaInput SelectedFormula
        {
            get
            {
                return _selectedFormula;
            }
            set
            {
                _selectedFormula = value;
                OnPropertyChanged("SelectedFormula");
            }
        }
        private FormulaInput _selectedFormula;
        #endregion

        #region input setting
        public CommonOptions InputOptions
        {
            get
            {
                return _commonOptions;
            }
            set
            {
                _commonOptions = value;
                OnPropertyChanged("InputOptions");
            }
        }
        /// <summary>
        /// The three range lists start empty and serve only as ref outputs of the call; they are
        /// discarded here.
        /// </summary>
        public List<Position> getFormulaResults()
        {
            List<string> multipleRangeFields = new List<string>();
            List<string> multipleRangeValues = new List<string>();
            List<string> specialRangeFields = new List<string>();
            return ViewModelUtil.AltarPositionIfNeeded(Formulas, posUDF, ref multipleRangeFields, ref multipleRangeValues, ref specialRangeFields);
        }
        #endregion

        #region flags
        /// <summary>
        /// The setter raises no change notification, unlike IsSaveFormula.
        /// </summary>
        public bool IsValidDateRange
        {
            get
            {
                return _isValidDateRange;
            }
            set
            {
                _isValidDateRange = value;
            }
        }
        public bool IsSaveFormula
        {
            get
            {
                return _isSaveFormula;
            }
            set
            {
                _isSaveFormula = value;
                OnPropertyChanged("IsSaveFormula");
            }
        }        
        /// <summary>
        /// Answers from the current options, both flags and the selected formula, all read at call
        /// time.
        /// </summary>
        public bool IsNeedSave()
        {
            return ViewModelUtil.IsNeedSave(InputOptions, IsValidDateRange, IsSaveFormula, SelectedFormula);
       }        
       #endregion

        #region operations
        private bool _isValidDateRange = true;
        private CommonOptions _commonOptions;
        private bool _isSaveFormula;
        /// <summary>
        /// Copy in, call, copy out: ViewModelUtil may replace the flags and the list. Writing
        /// IsSaveFormula back notifies the view, while the Formulas and IsValidDateRange setters do
        /// not.
        /// </summary>
        public void AddFormula2Basket()
        {
            bool isValidDateRange = IsValidDateRange;
            bool isSaveFormula = IsSaveFormula;
            ObservableCollection<FormulaInput> formulas = Formulas;
            ViewModelUtil.AddFormula2Basket(InputOptions, ref isValidDateRange, ref isSaveFormula, ref formulas);
            IsValidDateRange = isValidDateRange;
            IsSaveFormula = isSaveFormula;
            Formulas = formulas;
        }
        /// <summary>
        /// Same pattern as AddFormula2Basket, but it also carries FormulaIndex and SelectedFormula
        /// so the call can change the selection.
        /// </summary>
        public void SaveFormula2Basket()
        {
            bool isValidDateRange = IsValidDateRange;
            bool isSaveFormula = IsSaveFormula;
            ObservableCollection<FormulaInput> formulas = Formulas;
            int formulaIndex = FormulaIndex;
            FormulaInput selectedFormula = SelectedFormula;
            ViewModelUtil.SaveFormula2Basket(InputOptions, ref isValidDateRange, ref isSaveFormula, ref formulas, ref formulaIndex, ref selectedFormula);
            IsValidDateRange = isValidDateRange;
            IsSaveFormula = isSaveFormula;
            Formulas = formulas;
            FormulaIndex = formulaIndex;
            SelectedFormula = selectedFormula;
        }
        #endregion
    }
}
