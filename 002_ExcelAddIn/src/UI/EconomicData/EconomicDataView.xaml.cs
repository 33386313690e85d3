/*
 * A modal WPF window for picking economic-data formulas, built around an EconomicDataViewModel
 * that holds the formula basket, the selected formula and the input options. The constructor
 * builds the view model from the passed positions, lets ViewUtil fill the options area and selects
 * the first formula. Nearly every handler then follows one pattern: copy view-model values into
 * locals, pass them by ref to a ViewUtil helper, and write the results back. This is needed
 * because C# cannot pass properties by ref. Submitting ends with DialogResult true, after which
 * the caller reads getFormulaResults.
 */
using DevExpress.Xpf.NavBar;
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.EconomicData.ViewModels;
using ExcelAddIn.UI.Investments.Models;
using ExcelAddIn.Utils;
using Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ExcelAddIn.UI.EconomicData
{
    /// <summary>
    /// EconomicDataView.xaml 的交互逻辑
    /// </summary>
    public partial class EconomicDataView : Window
    {
        private EconomicDataViewModel ViewModel;
        protected internal NavBarControl navBarControl { get; set; }

        /// <summary>
        /// Passed by ref into the ViewUtil helpers, so those calls can change which view is
        /// current; it starts as EconomicData.
        /// </summary>
        private ViewType ViewType = ViewType.EconomicData;
        private ExcelAddIn.Utils.ViewUtil ViewUtil = new ExcelAddIn.Utils.ViewUtil();
        private ExcelAddIn.Utils.ViewModelUtil ViewModelUtil = new ExcelAddIn.Utils.ViewModelUtil();

        public EconomicDataView(List<Position> positions, Position posUDF)
        {
            InitializeComponent();
            ViewModel = new EconomicDataViewModel(positions, posUDF);
            
            CommonOptions commonOptions = ViewModel.InputOptions;
            // The options are copied to a local because a property cannot be a ref argument;
            // without the write-back on the next line the view model would keep its old options.
            // This call passes true here, while the same call after adding to the basket passes
            // false.
            ViewUtil.SwitchContent(ViewType, navBar, ContentCtrlOptions, ref commonOptions, true);
            ViewModel.InputOptions = commonOptions;

            this.DataContext = ViewModel;
            // Selects basket row 0, which also runs the check that the basket holds an
            // economic-data formula.
            SelectFormula(0);

            // Press and release are hooked as preview (tunnelling) events, so the window sees them
            // before the nav bar's own children; movement uses the ordinary bubbling event.
            navBar.PreviewMouseDown += navBar_MouseDown;
            navBar.PreviewMouseUp += navBar_MouseUp;
            navBar.MouseMove += navBar_MouseMove;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewUtil.View_Click(navBar, e);
        }


        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and the caller
            // gets false.
            this.DialogResult = false;
        }

        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
           
            // If the helper returns false, the dialog stays open and nothing is cleared or
            // submitted.
            if (!ViewUtil.ShowMessageBoxForSubmit(ViewModel.IsSaveFormula, ViewModel.IsNeedSave()))
            {
                return;
            }

            // The active sheet is cleared only after the save confirmation, so cancelling that
            // prompt leaves the sheet as it was.
            if (ViewModel.InputOptions.IsClearWorkSheet)
            {
                var sheet = MIMICShared.Helper.ExcelApp.GetActiveSheet();
                sheet.GetCells().ClearContentsFromRange();
                // The sheet wrapper is disposed right after clearing, so no handle to the active
                // sheet stays open.
                sheet.Dispose();
            }

            // Closes the dialog with a positive result; the caller then collects the basket
            // through getFormulaResults.
            this.DialogResult = true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddFormula2Basket();
            // The options area is reset only when the view model reports a valid date range, so a
            // rejected add leaves the user's inputs in place.
            if (ViewModel.IsValidDateRange)
            {
                CommonOptions commonOptions = ViewModel.InputOptions;
                ViewUtil.SwitchContent(ViewType, navBar, ContentCtrlOptions, ref commonOptions, false);
                ViewModel.InputOptions = commonOptions;
            }
        }

        private void radioLayout_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ViewUtil.radioLayout_SelectedIndexChanged(sender, e, ViewModel.Formulas);
        }

        private void basketView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool isnochange = ViewModel.IsSaveFormula;
            int selectedIndex = ViewModel.FormulaIndex;
            FormulaInput formula = ViewModel.SelectedFormula;
            CommonOptions commonOptions = ViewModel.InputOptions;

            // The helper may change the saved flag, the selected row, the selected formula, the
            // options and the view type; each is written back in turn below.
            ViewUtil.basketView_MouseDown(basketView, e, ref isnochange, ViewModel.Formulas, ref ViewType, navBar, ContentCtrlOptions, ref commonOptions, ref selectedIndex, ref formula, true);

            ViewModel.IsSaveFormula = isnochange;
            ViewModel.FormulaIndex = selectedIndex;
            ViewModel.SelectedFormula = formula;
            ViewModel.InputOptions = commonOptions;
        }

        private void SelectFormula(int rowIndex)
        {
            int selectedIndex = ViewModel.FormulaIndex;
            CommonOptions commonOptions = ViewModel.InputOptions;
            FormulaInput formula = ViewModel.SelectedFormula;
            
            // Only the first basket entry is checked. If it belongs to another view type, the
            // error is logged and an exception is thrown, so the constructor fails and the dialog
            // never opens.
            if (ViewModel.Formulas.Count > 0 && ViewModel.Formulas[0].Type != ViewType.EconomicData)
            {
                MIMICShared.Helper.LogError(String.Format("Error occured when back from the formula to Economic Data UI, formula={0}", ViewModel.Formulas[0].Formula));
                throw new Exception("can't open the dialog");
            }

            ViewUtil.SelectFormula(rowIndex, ViewModel.Formulas, ref selectedIndex, ref formula, ref commonOptions, ref ViewType, navBar, ContentCtrlOptions);

            ViewModel.FormulaIndex = selectedIndex;
            ViewModel.SelectedFormula = formula;
            ViewModel.InputOptions = commonOptions;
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
            DependencyObject AsOfDateElement = navBar.View.GetNavBarItem(e);
            ViewType viewtype = ViewType.EconomicData;
            CommonOptions commonOptions = ViewModel.InputOptions;
            // The target is fixed to EconomicData, so releasing the mouse on any nav bar item
            // switches to this same view.
            ViewUtil.SwitchView(viewtype, ref ViewType, navBar, ContentCtrlOptions, ref commonOptions);
            ViewModel.InputOptions = commonOptions;
        }

        public List<Position> getFormulaResults()
        {
            return ViewModel.getFormulaResults();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // When IsNeedSave is false the button does nothing; otherwise the message is shown
            // first and the save runs after it is closed.
            if (ViewModel.IsNeedSave())
            {
                MessageBox.Show("Your change has been saved.");
                ViewModel.SaveFormula2Basket();
            }
        }
    }
}
