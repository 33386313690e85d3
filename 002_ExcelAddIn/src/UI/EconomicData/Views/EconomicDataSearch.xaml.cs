/*
 * Code-behind for the indicator search panel. Typing in the look-up box queries candidate
 * indicators through the EconomicSearchViewModel in DataContext and opens a popup grid of them.
 * Keyboard handlers move focus between the box and the grid: Down enters the first row, Up from
 * the first row returns to the box, and Right or Return picks the focused row. A mouse click on a
 * cell also picks a row. Date editors and dash-code boxes forward their values to the view model's
 * DateRange and validation methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MIMICShared;

using ExcelAddIn.UI.EconomicData.Models;
using ExcelAddIn.UI.EconomicData.ViewModels;
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.Investments.Models;
using ExcelAddIn.Utils;
using DevExpress.Xpf.Editors;


namespace ExcelAddIn.UI.EconomicData.Views
{
    /// <summary>
    /// Interaction logic for EconomicDataSearch.xaml
    /// </summary>
    public partial class EconomicDataSearch : UserControl
    {
        private enum GridType{Indicator};
        /// <summary>
        /// Visible row focused before the current key press in the indicator grid; -1 until a key
        /// is handled there.
        /// </summary>
        private int indicatorViewPreRowIndex = -1;
        
        public EconomicDataSearch(ViewType viewType)
        {
            InitializeComponent();

            // EconomicOPtions returns null unless the factory yields an EconomicSearchViewModel
            // for this view type.
            DataContext = Models.ModelFactory.CreateViewModel(viewType);
        }
        public EconomicSearchViewModel EconomicOPtions
        {
            get
            {
                return DataContext as EconomicSearchViewModel;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IndicatorlookUpEdit.Focus();
            // Puts the caret after any existing text so that typing appends to it.
            IndicatorlookUpEdit.SelectionStart = IndicatorlookUpEdit.Text.Length;
        }

        /// <summary>
        /// Down moves focus to the grid's first row only when the grid has rows; returning true
        /// tells the caller to skip its own handling.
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
        /// Returns the trimmed text of a TextEdit, or "" when the sender is not one; that failure
        /// is logged rather than thrown.
        /// </summary>
        public static string GetLookUpKey(object sender)
        {
            string key = "";
            try
            {
                key = (sender as TextEdit).Text.Trim();
                if (String.IsNullOrEmpty(key))
                    key = "";

            }
            catch (Exception ex)
            {
                Helper.LogError(String.Format("Error occured in GetLookUpKey, e={0}", ex.Message));
                key = "";
            }
            return key.Trim();
        }

        /// <summary>
        /// Down is handled first so the arrow press does not start a new search. An empty box
        /// resets the view model; otherwise candidates are queried, option flags are reset and the
        /// popup opens.
        /// </summary>
        private void lookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToPopUp(sender, e, this.indicatorGrid))
                return;

            var key = GetLookUpKey(sender);
            if (String.IsNullOrEmpty(key))
            {
                EconomicOPtions.Reset(true);
                return;
            }
            EconomicOPtions.QueryCandidateIndicator("CandidateIndicator", key);
            EconomicOPtions.ResetOptionFlags();

            if (key.Length > 0)
                EconomicOPtions.PopupIndicatorSelection = true;
        }

        private DateRange InputDateRange {get {return EconomicOPtions.InputDateRange;}}

        private void editorStartDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var editor = sender as DateEdit;
            if(editor!=null)
                InputDateRange.SetStartOptionToEnterDate(editor.DateTime, editor.Text);
        }

        
        private void editorEndDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var editor = sender as DateEdit;
            if (editor != null)
                InputDateRange.ResetStartDateByEndDate(editor.DateTime, editor.Text);
        }
        private void indicatorView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, indicatorView, GridType.Indicator);
        }

        /// <summary>
        /// Compares the previously focused row, not the current one, because by KeyUp the grid has
        /// already moved. Example: Up from row 1 lands on row 0 and records 0; the next Up finds
        /// prevRowIndex 0 and returns focus to the box with the caret at the end.
        /// </summary>
        public static bool SetFocusToLookUpEdit(object sender, KeyEventArgs e,
            GridControl grid, TextEdit edit, ref int prevRowIndex)
        {
            var rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);

            // focus back to look up edit only when moving up and in the first row
            if (e.Key == Key.Up && prevRowIndex == 0)
            {
                edit.Focus();
                edit.SelectionStart = edit.Text.Length;
                return true;
            }

            prevRowIndex = rowIndex;
            return false;
        }

        /// <summary>
        /// When Right or Return is pressed on a row, closes the popup and returns the focused
        /// visible row; any other case returns -1.
        /// </summary>
        public static int SelectRowInPopup(object sender, KeyEventArgs e,
            GridControl grid, System.Windows.Controls.Primitives.Popup popup )
        {
            var rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);

            if (e.Key == Key.Right || e.Key == Key.Return)
            {
                if (rowIndex >= 0)
                {
                    popup.IsOpen = false;
                    return rowIndex;
                }
            }

            return -1;
        }

        private void indicatorView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e,
                indicatorGrid, IndicatorlookUpEdit, ref indicatorViewPreRowIndex))
                return;
            
            var rowIndex = SelectRowInPopup(sender, e, indicatorGrid, SeclookUpPopUp);
            // The visible row index is used as an index into CandidateIndicator, so this relies on
            // the grid showing that list in order; the count check prevents out-of-range reads.
            if (rowIndex != -1 && EconomicOPtions.CandidateIndicator.Count > rowIndex)
                EconomicOPtions.SelectedIndicator = EconomicOPtions.CandidateIndicator[rowIndex];
        }
        /// <summary>
        /// The flag tells ValidDashCode whether the editor is the start-date box, identified by its
        /// name "DtStart".
        /// </summary>
        private void TextEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            TextEdit txtEditor = sender as TextEdit;
            if (txtEditor != null)
                EconomicOPtions.ValidDashCode(txtEditor.Text, txtEditor.Name == "DtStart");
        }
        private void DashCodeValueChange(object sender, EditValueChangedEventArgs e)
        {
            TextEdit TxtEditor = sender as TextEdit;
            if (!String.IsNullOrEmpty(TxtEditor.Text))
                TxtEditor.Text = TxtEditor.Text.Trim();
        }
        private void DashCodeHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HtmlDialogUtils.OpenSingletonHtmlWindow(ExcelAddIn.Utils.XMLSetting.getDashCodeHelpPage(), 620, 660);
        }
        /// <summary>
        /// Clicks outside a column are ignored. A non-negative row handle is used as an index into
        /// CandidateIndicator, the choice is stored and the popup closes. Any exception, such as an
        /// index past the list, is logged.
        /// </summary>
        private void SelectRowInGrid(object sender, MouseButtonEventArgs e, TableView view, GridType type)
        {
            try
            {
                var columnMouseEventArgs = view.GetColumnByMouseEventArgs(e);
                if (columnMouseEventArgs == null)
                    return;

                int rowHandle = view.GetRowHandleByMouseEventArgs(e);
                if (rowHandle >= 0 && type == GridType.Indicator)
                {
                    EconomicOPtions.SelectedIndicator = EconomicOPtions.CandidateIndicator[rowHandle];
                    EconomicOPtions.PopupIndicatorSelection = false;
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(String.Format("Error occured in SelectRowInGrid, e={0}", ex.Message));
            }
        }

        private void editorAsOfDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var editor = sender as DateEdit;
            if (editor != null)
                InputDateRange.SetAsOfDateOptionToEnterDate(editor.DateTime, editor.Text);
        }

        /// <summary>
        /// Same as TextEdit_LostFocus, but for the as-of date, validated through ValidEcoDashCode
        /// with the flag set for "DtAsOfDate".
        /// </summary>
        private void TextEditAsOfDate_LostFocus(object sender, RoutedEventArgs e)
        {
            TextEdit txtEditor = sender as TextEdit;
            if (txtEditor != null)
                EconomicOPtions.ValidEcoDashCode(txtEditor.Text, txtEditor.Name == "DtAsOfDate");
        }
    }
}
