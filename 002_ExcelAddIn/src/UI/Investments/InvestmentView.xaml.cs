/*
 * InvestmentView is a dialog that builds and edits a basket of formulas for the given positions,
 * held in an InvestmentViewModel. It starts on the Security_DPTS options panel and loads formula
 * 0. ViewUtil swaps the options panel in ContentCtrlOptions when a nav bar item or a basket row is
 * clicked. Each handler copies view-model values into locals, passes them by ref to ViewUtil and
 * writes them back, because C# cannot pass properties by ref. Submit or clear closes the dialog,
 * and the caller then reads the formula lists.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Collections.Generic;
using ExcelAddIn.FormulaData;
using MIMICShared;
using ExcelAddIn.UI.Investments.Models;
using DevExpress.Xpf.NavBar;
using ExcelAddIn.Utils;
using System.Windows.Input;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace ExcelAddIn.UI.Investments
{
    /// <summary>
    /// Interaction logic for InvestmentView.xaml
    /// </summary>
    public partial class InvestmentView : Window
    {
        private InvestmentViewModel ViewModel;

        /// <summary>
        /// Current view, passed by ref so ViewUtil can record panel changes in it.
        /// </summary>
        private ViewType ViewType;

        /// <summary>
        /// Assigned in OnApplyTemplate.
        /// </summary>
        protected internal NavBarControl navBarControl { get; set; }

        private ViewUtil ViewUtil = new ViewUtil();

        public InvestmentView(List<Position> positions, Position posUDF)
        {
            InitializeComponent();
            ViewModel = new InvestmentViewModel(positions, posUDF);
            CommonOptions ipOptions = ViewModel.InputOptions;
            // ipOptions is written back because SwitchContent may replace it; the constructor
            // passes true here, while btnAdd_Click passes false.
            ViewUtil.SwitchContent(ViewType.Security_DPTS, navBar, ContentCtrlOptions, ref ipOptions, true);
            ViewModel.InputOptions = ipOptions;
            this.DataContext = ViewModel;
            // Runs after DataContext is set. If the first formula is EconomicData it throws, so
            // construction fails and the window never opens.
            SelectFormula(0);
            // Preview events tunnel, so these handlers run before the nav bar's own mouse
            // handling.
            navBar.PreviewMouseDown += navBar_MouseDown;
            navBar.PreviewMouseUp += navBar_MouseUp;
            navBar.MouseMove += navBar_MouseMove;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.navBarControl = navBar;
        }

        private void navBar_MouseDown(object sender, RoutedEventArgs e)
        {
            ViewUtil.navBar_MouseDown(navBar, e);
        }

        private void navBar_MouseMove(object sender, RoutedEventArgs e)
        {
            ViewUtil.navBar_MouseMove(navBar, e);
        }

        private void navBar_MouseUp(object sender, RoutedEventArgs e)
        {
            NavBarItem selectedItem = navBar.View.GetNavBarItem(e);
            // Any item not matched below falls back to Security_DPTS.
            ViewType viewType = ViewType.Security_DPTS;

            if (selectedItem == Security_Holding)
            {
                viewType = ViewType.Security_Holding;
            }
            else if (selectedItem == Security_Identifier)
            {
                viewType = ViewType.Security_Identifier;
            }
            else if (selectedItem == Security_Ownership)
            {
                viewType = ViewType.Security_Ownership;
            }
            else if (selectedItem == Account_DPTS)
            {
                viewType = ViewType.Account_DPTS;
            }
            else if (selectedItem == Account_Holding)
            {
                viewType = ViewType.Account_Holding;
            }

            CommonOptions ipOptions = ViewModel.InputOptions;
            // SwitchView gets both the requested viewType and the current ViewType field by ref,
            // so it can update the field.
            ViewUtil.SwitchView(viewType, ref ViewType, navBar, ContentCtrlOptions, ref ipOptions);
            ViewModel.InputOptions = ipOptions;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewUtil.View_Click(navBar, e);
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return false.
            this.DialogResult = false;
        }

        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            // If the message-box check returns false the window stays open.
            if (!ViewUtil.ShowMessageBoxForSubmit(ViewModel.IsSaveFormula, ViewModel.IsNeedSave())) return;
            this.DialogResult = true;
        }

        /// <summary>
        /// Meant to be read after the dialog has closed, and just forwards to the view model.
        /// </summary>
        public List<Position> getFormulaResults()
        {
            return ViewModel.getFormulaResults();
        }
        public List<string> GetHoldingFormulas()
        {
            return ViewModel.GetHoldingFormulas();
        }

        public List<string> GetOwnershipFormulas()
        {
            return ViewModel.GetOwnershipFormulas();
        }

        public List<string> GetRiskFactorFormulas()
        {
            return ViewModel.GetRiskFactorFormulas();
        }

        #region Basket View
        private void basketView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool isSaveFormula = ViewModel.IsSaveFormula;
            int formulaIndex = ViewModel.FormulaIndex;

            FormulaInput sFormula = ViewModel.SelectedFormula;

            CommonOptions ipOptions = ViewModel.InputOptions;
            // ViewUtil may change every ref argument, so all four values are copied back below.
            ViewUtil.basketView_MouseDown(basketView, e, ref isSaveFormula,
                ViewModel.Formulas, ref ViewType, 
                navBar, ContentCtrlOptions, ref ipOptions, ref formulaIndex, ref sFormula, true);
            {
                ViewModel.IsSaveFormula = isSaveFormula;
                ViewModel.FormulaIndex = formulaIndex;
                ViewModel.SelectedFormula = sFormula;
                ViewModel.InputOptions = ipOptions;
            }
        }

        /// <summary>
        /// Based on the selected formula, change the UI of input layout or graph output.
        /// </summary>
        /// <param name="rowIndex"></param>
        private void SelectFormula(int rowIndex)
        {
            int formulaIndex = ViewModel.FormulaIndex;
            FormulaInput sFormula = ViewModel.SelectedFormula;

            CommonOptions ipOptions = ViewModel.InputOptions;

            // Only the first formula is checked; an EconomicData formula there is logged and
            // aborts with an exception.
            if (ViewModel.Formulas.Count > 0 && ViewModel.Formulas[0].Type == ViewType.EconomicData)
            {
                Helper.LogError(string.Format("Error occured when back from the formula to Investment UI, formula={0}", ViewModel.Formulas[0].Formula));
                throw new Exception("can't open the dialog");
            }

            ViewUtil.SelectFormula(rowIndex,
                ViewModel.Formulas, ref formulaIndex, ref sFormula, ref ipOptions,
                ref ViewType, navBar, ContentCtrlOptions);
            {
                ViewModel.FormulaIndex = formulaIndex;
                ViewModel.SelectedFormula = sFormula;
                ViewModel.InputOptions = ipOptions;
            }
        }
        #endregion

        #region common options
        private void cboTheme_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue == null) return;

                // The theme comes from the view model's selected option, not from e.NewValue; a
                // null NewValue skips it.
                ThemeManager.SetThemeName(this, ViewModel.Theme.SelectedOption.ShortName);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured in cboTheme_EditValueChanged, e={0}", ex.Message));
            }
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddFormula2Basket();

            // The options panel is rebuilt only when the date range is valid.
            if (ViewModel.IsValidDateRange)
            {
                CommonOptions ipOptions = ViewModel.InputOptions;
                ViewUtil.SwitchContent(ViewType, navBar, ContentCtrlOptions, ref ipOptions, false);
                ViewModel.InputOptions = ipOptions;
            }
        }

        private void radioLayout_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ViewUtil.radioLayout_SelectedIndexChanged(sender, e, ViewModel.Formulas);
        }

        private void ckbOutput_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue == null) return;

                // A non-bool value throws InvalidCastException, which is caught and logged; true
                // becomes the string "True".
                bool ckOption = (bool)e.NewValue;
                string showHeader = ckOption.ToString();

                ViewModel.UpdateShowHeadersInBasket(showHeader);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured in ckbOutput_EditValueChanged, e={0}", ex.Message));
            }
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsNeedSave())
            {
                // The confirmation is shown before SaveFormula2Basket runs, and only when
                // IsNeedSave reports a change.
                MessageBox.Show("Your change has been saved.");
                ViewModel.SaveFormula2Basket();
            }

        }

        
        #endregion
    }
}
