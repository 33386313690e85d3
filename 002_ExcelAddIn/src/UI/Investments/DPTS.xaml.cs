/*
 * Code-behind for a WPF user control where the user picks a security, a data point, a benchmark
 * and a risk-free instrument through type-ahead lookup boxes with popup grids. It also takes a
 * date range, rolling window, scaling, confidence level, time horizon and top-N ownership values.
 * Handlers pass the typed text to the SecurityDPTS view model held in DataContext, which runs the
 * queries, holds the candidate lists and selections, and validates the inputs. Security, benchmark
 * and risk-free searches run on every key release, while the data point search waits on a 300 ms
 * timer whose Elapsed handler runs off the UI thread and sends its results back through the
 * Dispatcher. Down and Up move focus between each lookup box and its grid, and Right, Enter or a
 * mouse click on a row picks that row.
 */
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Grid;
using ExcelAddIn.UI.Investments.Models;
using MIMICShared;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using ExcelAddIn.Utils;
using Utilities;

namespace ExcelAddIn.UI.Investments
{
    /// <summary>
    /// Interaction logic for DPTS.xaml
    /// </summary>
    public partial class DPTS : UserControl
    {
        #region Point Selection private members
        /// <summary>
        /// Tells SelectRowInGrid which candidate collection and selection a clicked grid belongs
        /// to.
        /// </summary>
        private enum GridType { Security=0, DataPoint=1, Benchmark=2, Riskfree=3 };
        /// <summary>
        /// Debounce timer for the data point search. DPlookUpEdit_KeyUp restarts it on each key
        /// release, so the search runs only once 300 ms pass with no further typing. It starts
        /// disabled.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(300) { Enabled = false };
        /// <summary>
        /// Last data point search text. It is written on the UI thread and read on the timer thread
        /// by SearchDataPointInTimer.
        /// </summary>
        String key = "";
        /// <summary>
        /// Visible row index each grid had at its previous KeyUp; -1 means no key has been handled
        /// in that grid yet. SetFocusToLookUpEdit reads and updates these by ref.
        /// </summary>
        int securityViewPreRowIndex = -1;
        int dataPointViewPreRowIndex = -1;
        int benchmarkViewPreRowIndex = -1;
        int riskFreeViewPreRowIndex = -1;
        #endregion

        /// <summary>
        /// Cached view model, filled on the first read of DPTSOPtions.
        /// </summary>
        private SecurityDPTS _vm;

        #region Point Selection private members End
        /// <summary>
        /// The Elapsed handler is attached once here; later key presses only stop and restart the
        /// timer.
        /// </summary>
        public DPTS(ViewType viewType)
        {
            InitializeComponent();
            timer.Elapsed += new ElapsedEventHandler(SearchDataPointInTimer);
            //for Ownership Views, change the "Data Point" to "Ownership Data Point" in the Layout Item
            if (viewType == ViewType.Security_Ownership) {
                this.DP.Label = "Ownership Data Point";
            }

			// The view model comes from the factory for the given view type, and every handler
			// below reaches it through this DataContext.
			this.DataContext = ModelFactory.CreateModel(viewType);
        }
        #endregion

        /// <summary>
        /// Casts DataContext to SecurityDPTS on first access and then keeps returning that cached
        /// instance. If DataContext is not a SecurityDPTS, the cast yields null and a later read
        /// tries the cast again.
        /// </summary>
        public SecurityDPTS DPTSOPtions
        {
            get
            {
                if (_vm == null)
                {
                    _vm = this.DataContext as SecurityDPTS;
                }
                return _vm;
            }
        }

        /// <summary>
        /// Shortcut to the view model's date range, used by the start and end date editors.
        /// </summary>
        private DateRange InputDateRange
        {
            get { return DPTSOPtions.InputDateRange; }
        }

        #region Point Selection Methods
        /// <summary>
        /// Shared by all four lookup boxes. When Down is pressed and the grid has rows, focus moves
        /// to the grid's first row and the method returns true so the caller skips its search.
        /// </summary>
        public static bool SetFocusToPopUp(object sender, KeyEventArgs e, GridControl grid)
        {
            if (e.Key == Key.Down && grid.VisibleRowCount > 0)
            {
                grid.Focus();
                grid.View.FocusedRowHandle = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the security search directly on each key release, with no debounce. The local key
        /// hides the key field, so this search leaves the data point timer's text untouched.
        /// </summary>
        private void lookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToPopUp(sender, e, this.secGrid)) return;
            
            String key = GetLookUpKey(sender);

            // An empty box calls Reset(true) and skips the query.
            if (string.IsNullOrEmpty(key))
            {
                DPTSOPtions.Reset(true);
                return;
            }

            // The string names the CandidateSecrities collection that SelectRowInGrid and
            // securityView_KeyUp later index into.
            DPTSOPtions.QueryCandidateSecurities("CandidateSecrities", key);
            DPTSOPtions.ResetOptionFlags();
            
           if ( key.Length > 0)
               DPTSOPtions.PopupSecSelection = true;
        }

        /// <summary>
        /// Once a security value is set, the data point lookup is enabled. Nothing here disables it
        /// again.
        /// </summary>
        private void lookUpEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try {
                if (e.NewValue != null)
                {
                    DPlookUpEdit.IsEnabled = true;
                }
            }
            catch (System.Exception ex)
            {

                Helper.LogError(string.Format("Error occured in lookUpEdit_EditValueChanged, e={0}", ex.Message));
            }
        }

        /// <summary>
        /// Stop then Start restarts the 300 ms interval. Typing "abc" quickly starts one search for
        /// "abc" instead of three.
        /// </summary>
        private void DPlookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToPopUp(sender, e, this.dpGrid)) return;
            key = GetLookUpKey(sender);
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, because a System.Timers.Timer with no synchronizing object
        /// raises Elapsed there. Stopping first keeps it from firing again every 300 ms. The search
        /// runs on this thread, and every UI-bound change goes through Dispatcher.Invoke.
        /// </summary>
        public void SearchDataPointInTimer(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            if (String.IsNullOrEmpty(key))
            {
                Dispatcher.Invoke(new Action(() => { _vm.Reset(false); }));
                return;
            }
            List<DataObject.ExcelDataPointObj> ret = null;
            //If account is based on account table
            if (_vm.IsAccount) {
                var at = new AccountDPTS();
                string retrieveType = at.ObjectType.SelectedOption.ShortName;
                ret = _vm.GetSearchResult(retrieveType, key);
            }
            //If account if based on CDP
            else if (_vm.SelectedSec != null) {

                ret = _vm.GetSearchResult(_vm.SelectedSec.UniverseType, key);
            }

            // Passes the results to the view model, clears the time series flag and opens the data
            // point popup, all on the UI thread.
            Dispatcher.Invoke(new Action(() => { _vm.RefactToUI(ret); _vm.IsTimeSeries=false;
                if (key.Length > 0)
                    _vm.PopupDPSelection = true;            
            }));
        }

        /// <summary>
        /// Returns the trimmed text of a DevExpress TextEdit sender. A sender of any other type
        /// makes the cast yield null, and the NullReferenceException is logged and turned into "".
        /// So the result is never null.
        /// </summary>
        public static string GetLookUpKey(object sender)
        {
            string key = "";
            try
            {
                key = (sender as DevExpress.Xpf.Editors.TextEdit).Text.Trim();
                if (String.IsNullOrEmpty(key))
                {
                    key = "";
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("Error occured in GetLookUpKey, e={0}", e.Message));
                key = "";
            }
            return key.Trim();
        }

        /// <summary>
        /// Works like the security search but against CandidateBenchmarks. An empty box clears the
        /// candidates and the selection, yet the query still runs with the empty key.
        /// </summary>
        private void BenchmarklookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToPopUp(sender, e, this.benchmarkGrid)) return;

            String key = GetLookUpKey(sender);
            if (key == null) return;
            if (key.CompareTo("") == 0)
            {
                DPTSOPtions.CandidateBenchmarks.Clear();
                DPTSOPtions.SelectedBenchmark = null;
            }

            if (key.Length > 0)
                DPTSOPtions.PopupBMSelection = true;
            
            DPTSOPtions.QueryCandidateSecurities("CandidateBenchmarks", key);
        }

        /// <summary>
        /// Same flow as the benchmark search, against CandidateRiskFrees and SelectedRiskFree.
        /// </summary>
        private void RiskFreelookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToPopUp(sender, e, this.riskFreeGrid)) return;

            String key = GetLookUpKey(sender);
            if (key == null) return;
            if (key.CompareTo("") == 0)
            {
                DPTSOPtions.CandidateRiskFrees.Clear();
                DPTSOPtions.SelectedRiskFree = null;
            }
            if (key.Length > 0)
                DPTSOPtions.PopupRFSelection = true;
            
            DPTSOPtions.QueryCandidateSecurities("CandidateRiskFrees", key);
        }

        #endregion

        #region Time Horizon Methods
        /// <summary>
        /// A new end date makes the date range recompute its start date. Both the parsed DateTime
        /// and the raw text are passed along.
        /// </summary>
        private void editorEndDate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var editor = sender as DevExpress.Xpf.Editors.DateEdit;
            if (editor != null)
            {
                InputDateRange.ResetStartDateByEndDate(editor.DateTime, editor.Text);
            }
        }

        /// <summary>
        /// Typing a start date switches the start option to an entered date.
        /// </summary>
        private void editorStartDate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var editor = sender as DevExpress.Xpf.Editors.DateEdit;
            if (editor != null)
            {
                InputDateRange.SetStartOptionToEnterDate(editor.DateTime, editor.Text);
            }
        }

        /// <summary>
        /// Validates dash code text when focus leaves. The bool tells the view model whether the
        /// editor is the start field, named "DtStart".
        /// </summary>
        private void TextEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null)
            {
                DPTSOPtions.ValidDashCode(edit.Text, edit.Name == "DtStart");
            }
        }

        /// <summary>
        /// Removes leading and trailing spaces from a dash code as it changes. The cast assumes a
        /// TextEdit sender.
        /// </summary>
        private void DashCodeValueChange(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (!String.IsNullOrEmpty (edit.Text)){
            edit.Text =edit.Text.Trim();
            }
        }

        #endregion

        #region Point Selection Methods

        /// <summary>
        /// Picks the clicked candidate. Clicks that hit no column, or hit a negative row handle
        /// (not a data row), are ignored. The row handle is used directly as an index into the
        /// candidate collection, so it must match the collection position. An out-of-range index
        /// throws, and the exception is logged.
        /// </summary>
        private void SelectRowInGrid(object sender, MouseButtonEventArgs e, TableView view, GridType type)
        {
            try
            {
                if (view.GetColumnByMouseEventArgs(e) == null)
                    return;
                int rowHandle = view.GetRowHandleByMouseEventArgs(e);
                if (rowHandle >= 0)
                {
                    if (type == GridType.Security)
                    {
                        DPTSOPtions.SelectedSec = DPTSOPtions.CandidateSecrities[rowHandle];
                        DPTSOPtions.PopupSecSelection = false;
                    }
                    else if (type == GridType.DataPoint)
                    {
                        DPTSOPtions.SelectedDataPoint = DPTSOPtions.CandidateDataPoints[rowHandle];
                        DPTSOPtions.PopupDPSelection = false;
                    }
                    else if (type == GridType.Benchmark)
                    {
                        DPTSOPtions.SelectedBenchmark = DPTSOPtions.CandidateBenchmarks[rowHandle];
                        DPTSOPtions.PopupBMSelection = false;
                    }
                    else if (type == GridType.Riskfree)
                    {
                        DPTSOPtions.SelectedRiskFree = DPTSOPtions.CandidateRiskFrees[rowHandle];
                        DPTSOPtions.PopupRFSelection = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured in SelectRowInGrid, e={0}", ex.Message));
            }
        }

        private void securityView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, securityView, GridType.Security);
      
        }

        private void dataPointView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, dataPointView, GridType.DataPoint);
        }

        private void benchmarkView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, benchmarkView, GridType.Benchmark);    
        }

        private void riskFreeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, riskFreeView, GridType.Riskfree);
        }
        #endregion

        #region Lookback window methods
        /// <summary>
        /// Returns the text after RemoveNonNumeric if it parses as a nonzero Int32, and ""
        /// otherwise. The original text is returned, not the number: "007" parses to 7 and comes
        /// back as "007", "0" becomes "", and a value above Int32.MaxValue fails TryParse and
        /// becomes "".
        /// </summary>
        public static string ValidationRollingSize(String key)
        {
            key = key.RemoveNonNumeric();
            int size = 0;
            if (Int32.TryParse(key, out size))
            {
                if (size == 0)
                {
                    key = "";
                }
            }
            else
            {
                key = "";
            }
            return key;
        }

        /// <summary>
        /// An empty box returns early without calling ResetRollingWindow. Text that is not empty
        /// but invalid passes "" to the reset.
        /// </summary>
        private void rollingWindowTextBox_KeyUp(object sender, KeyEventArgs e)
        {

            String key = GetLookUpKey(sender);
            if (String.IsNullOrEmpty(key))
                return;

            key = DPTS.ValidationRollingSize(key);
            DPTSOPtions.ResetRollingWindow(key);
        }

        /// <summary>
        /// Same validation as the rolling window, applied to the window shift.
        /// </summary>
        private void windowShiftTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            String key = GetLookUpKey(sender);
            if (String.IsNullOrEmpty(key))
                return;
            key = DPTS.ValidationRollingSize(key);
            DPTSOPtions.ResetWindowShift(key);
        }
        #endregion

        private void DashCodeHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {          
                // Opens the dash code help page read from XMLSetting in a singleton HTML window
                // sized 620 by 660.
                HtmlDialogUtils.OpenSingletonHtmlWindow(XMLSetting.getDashCodeHelpPage(), 620, 660);                    
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret at the end of the security box so typing continues from the existing
            // text.
            SeclookUpEdit.Focus();
            SeclookUpEdit.SelectionStart = SeclookUpEdit.Text.Length;
        }

        #region Grid for key navigation
        /// <summary>
        /// KeyUp fires after the grid has already moved focus, so the row before the key press is
        /// taken from prevRowIndex. For example, on row 1 Up moves to row 0 and prev was 1, so
        /// focus stays in the grid and prev becomes 0. A second Up finds prev 0 and sends focus to
        /// the lookup box, with the caret at the end of its text.
        /// </summary>
        public static bool SetFocusToLookUpEdit(object sender, KeyEventArgs e, GridControl grid, DevExpress.Xpf.Editors.TextEdit edit, ref int prevRowIndex)
        {
            int currRowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Up)
            {
                if (prevRowIndex == 0)
                {
                    edit.Focus();
                    edit.SelectionStart = edit.Text.Length;
                    return true;
                }
            }
            // Reached on every path except the jump back to the lookup box. After a jump,
            // prevRowIndex stays 0.
            prevRowIndex = currRowIndex;
            return false;
        }

        /// <summary>
        /// Right or Enter on a row with a visible index of 0 or more closes the popup and returns
        /// that index. Every other key, or no focused row, returns -1. Callers check the index
        /// against the collection size.
        /// </summary>
        public static int SelectRowInPopup(object sender, KeyEventArgs e, GridControl grid, Popup popup)
        {                       
            int currRowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Right || e.Key == Key.Return)
            {
                if (currRowIndex >= 0)
                {                    
                    popup.IsOpen = false;
                    return currRowIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Choosing a security moves focus on to the data point lookup.
        /// </summary>
        private void securityView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, this.secGrid, this.SeclookUpEdit, ref securityViewPreRowIndex)) return;

            int rowIndex = SelectRowInPopup(sender, e, this.secGrid, this.SeclookUpPopUp);
            if (rowIndex != -1 && DPTSOPtions.CandidateSecrities.Count > rowIndex)
            {
                DPTSOPtions.SelectedSec = DPTSOPtions.CandidateSecrities[rowIndex];
                DPlookUpEdit.Focus();
            }            
        }

        /// <summary>
        /// Choosing a data point leaves focus where it is.
        /// </summary>
        private void dataPointView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, this.dpGrid, this.DPlookUpEdit, ref dataPointViewPreRowIndex)) return;
            
            int rowIndex = SelectRowInPopup(sender, e, this.dpGrid, this.DPlookUpPopUp);
            if (rowIndex != -1 && DPTSOPtions.CandidateDataPoints.Count > rowIndex)
                DPTSOPtions.SelectedDataPoint = DPTSOPtions.CandidateDataPoints[rowIndex];
        }

        /// <summary>
        /// Choosing a benchmark moves focus on to the risk-free lookup.
        /// </summary>
        private void benchmarkView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, this.benchmarkGrid, this.BenchmarklookUpEdit, ref benchmarkViewPreRowIndex)) return;
            
            int rowIndex = SelectRowInPopup(sender, e, this.benchmarkGrid, this.BMlookUpPopUp);
            if (rowIndex != -1 && DPTSOPtions.CandidateBenchmarks.Count > rowIndex) 
            {
                DPTSOPtions.SelectedBenchmark = DPTSOPtions.CandidateBenchmarks[rowIndex];
                this.RiskFreelookUpEdit.Focus();
            }
        }

        /// <summary>
        /// Choosing a risk-free entry leaves focus where it is.
        /// </summary>
        private void riskFreeView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, this.riskFreeGrid, this.RiskFreelookUpEdit, ref riskFreeViewPreRowIndex)) return;
            
            int rowIndex = SelectRowInPopup(sender, e, this.riskFreeGrid, this.RiskFreelookUpPopUp);
            if (rowIndex != -1 && DPTSOPtions.CandidateRiskFrees.Count > rowIndex)
                DPTSOPtions.SelectedRiskFree = DPTSOPtions.CandidateRiskFrees[rowIndex];
        }
        #endregion

        /// <summary>
        /// Scaling input is enabled only when the selected scaling option is named "Value".
        /// </summary>
        private void cboScaling_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            DPTSOPtions.IsScalingEnabled = DPTSOPtions.ScType.SelectedOption.Name == "Value";
        }

        /// <summary>
        /// The time horizon input is enabled only for the "Log-Normal" fit option.
        /// </summary>
        private void cboFit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            DPTSOPtions.IsTimeHorzionEnabled = DPTSOPtions.FitType.SelectedOption.Name == "Log-Normal";
        }

        /// <summary>
        /// Setting Handled on KeyDown blocks any key for which IsNotNumberKey is true, so it never
        /// reaches the text.
        /// </summary>
        private void TextScaling_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.IsNotNumberKey())
                e.Handled = true;
        }

        private void TextConfidenceLevel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.IsNotNumberKey())
                e.Handled = true;
        }

        /// <summary>
        /// Validates the confidence level when focus leaves. The bool reports whether the editor is
        /// named "TextConfidenceLevel".
        /// </summary>
        private void TextEditConfidenceLevel_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null)
            {
                DPTSOPtions.ValidConfideceLevel(edit.Text, edit.Name == "TextConfidenceLevel");
            }
        }

        private void TextEditScaling_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null)
            {
                DPTSOPtions.ValidScaling(edit.Text, edit.Name == "TextScaling");
            }
        }

        /// <summary>
        /// Unlike ValidationRollingSize, there is no zero or parse check here; the text after
        /// RemoveNonNumeric goes straight to the view model.
        /// </summary>
        private void TextConfidenceLevel_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetLookUpKey(sender);

            if (String.IsNullOrEmpty(key))
                return;
            key = StringUtil.RemoveNonNumeric(key);
            DPTSOPtions.ResetConfidenceLevel(key);
        }

        private void TextTimeHorizon_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetLookUpKey(sender);

            if (String.IsNullOrEmpty(key))
                return;
            key = key.RemoveNonNumeric();
            DPTSOPtions.ResetTimeHorzion(key);
        }

        private void TextTimeHorizon_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.IsNotNumberKey())
                e.Handled = true;
        }

        /// <summary>
        /// Validates the time horizon when focus leaves, passing whether the editor is named
        /// "TextTimeHorizon".
        /// </summary>
        private void TextTimeHorizon_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null)
            {
                DPTSOPtions.ValidTimeHorzion(edit.Text, edit.Name == "TextTimeHorizon");
            }
        }

        /// <summary>
        /// An empty box is skipped; any other text goes through RemoveNonNumeric and then to
        /// ResetScval.
        /// </summary>
        private void TextScaling_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetLookUpKey(sender);

            if (String.IsNullOrEmpty(key))
                return;
            key = key.RemoveNonNumeric();
            DPTSOPtions.ResetScval(key);
        }

        /// <summary>
        /// Uses IsNotNumberKeyOrDot so a decimal point can be typed here, unlike in the other
        /// numeric boxes.
        /// </summary>
        private void txeAnnualizedDays_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.IsNotNumberKeyOrDot())
                e.Handled = true;
        }

        private void txeAnnualizedDays_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetLookUpKey(sender);

            if (String.IsNullOrEmpty(key))
                return;
            // Uses RemoveNonNumericNotDot so the typed dot survives.
            key = StringUtil.RemoveNonNumericNotDot(key);
            DPTSOPtions.ResetDaysInAnnualizeYear(key);
        }

        private void txeAnnualizedDays_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null)
            {
                // Validation on focus loss takes only the text, with no editor-name flag.
                DPTSOPtions.ValidDaysInAnnualizeYear(edit.Text);
            }
        }

        #region Top N Ownership
        /// <summary>
        /// Unlike DPTSOPtions, this casts DataContext again on every read and caches nothing.
        /// </summary>
        public SecurityDPTS OwnershipOptions
        {
            get { return this.DataContext as SecurityDPTS; }
        }
        /// <summary>
        /// The value goes through the same nonzero integer check as the rolling window. The result
        /// is then wrapped in a new TextEditBase named TOP_OWNERSHIP_NAME, which replaces the whole
        /// TopOwnership object rather than changing the existing one.
        /// </summary>
        private void TopNOwnershipTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetLookUpKey(sender);

            if (String.IsNullOrEmpty(key))
                return;
            key = ValidationRollingSize(key);
            TextEditBase editBase = new TextEditBase(SecurityDPTS.TOP_OWNERSHIP_NAME);
            editBase.Value = key;
            OwnershipOptions.TopOwnership = editBase;
        }
        #endregion
    }
}
