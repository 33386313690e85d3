/*
 * Code-behind for a WPF basket grid. It accepts symbol-list rows dropped onto the control and
 * turns grid clicks into view-model actions. It also handles a multi-select column dropdown, a
 * formula panel with an autocomplete popup, a "Set selected to" context menu, and a data-profile
 * naming panel with validation. Nearly all work is passed to the BasketControlViewModel in
 * DataContext. The control keeps a little state of its own: the dropdown-open flag, which gates
 * column edits; the context-menu snapshot, which menuFillUp_Click reads later; and the lookup
 * popup's previous row index, which decides when the Up key returns focus to the formula text box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using Utilities;


namespace SelraVik.Controls
{
    /// <summary>
    //     Basket control.
    /// </summary>
    public partial class BasketControl
    {
        /// <summary>
        /// Raised through EventUtils.RaiseEvent after a successful save or a cancel of the formula
        /// or data-profile panels, and cleared in Shutdown.
        /// </summary>
        public event EventHandler FormulaSaved;
        public event EventHandler FormulaCancelled;
        public event EventHandler DataProfileSaved;
        public event EventHandler DataProfileCancelled;

        /// <summary>
        /// True only while the column dropdown popup is open, so
        /// BasketColumnColumnEdit_EditValueChanged ignores value changes made while the popup is
        /// closed.
        /// </summary>
        private bool _edittingColumnsInDropdown;

        /// <summary>
        /// Null when DataContext is not a BasketControlViewModel; most handlers use it without a
        /// check, so they need the context to be set first.
        /// </summary>
        private BasketControlViewModel ViewModel
        {
            get { return DataContext as BasketControlViewModel; }
        }

        /// <summary>
        /// Parent view model of the basket; the drop handler adds dropped rows through it.
        /// </summary>
        private MarketplaceTimeSeriesViewModel MainVm
        {
            get { return ViewModel.ParentViewModel; }
        }
        /// <summary>
        /// The constructor handles Drop on the control itself and subscribes to the application
        /// shutdown event so the public events can be cleared.
        /// </summary>
        public BasketControl( )
        {
            InitializeComponent();
            _edittingColumnsInDropdown = false;

            Drop += SymbolListRows_Drop;

            EventUtils.OnApplicationShutdown += Shutdown;
        }

        public void ProcessClose()
        {
        }

        /// <summary>
        /// Drops every subscriber to the four public events so the control no longer holds
        /// references to their handlers after shutdown.
        /// </summary>
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            FormulaSaved = null;
            FormulaCancelled = null;
            DataProfileSaved = null;
            DataProfileCancelled = null;
        }

        /// <summary>
        /// Turns a combo EditValue into a list of FeedFields. A single item is wrapped in a new
        /// list, a List&lt;FeedFields&gt; is returned as the same instance, and a
        /// List&lt;object&gt; is cast element by element, which throws if any element is not a
        /// FeedFields. Anything else, including null, yields an empty list.
        /// </summary>
        private List<FeedFields> GetFeedFieldsFromSelectedColumn(object selectedColumn)
        {
            var result = new List<FeedFields>();

            var feedField = selectedColumn as FeedFields;
            if (feedField != null)
            {
                result.Add(feedField);
                return result;
            }

            var feedFields = selectedColumn as List<FeedFields>;
            if (feedFields != null)
            {
                return feedFields;
            }

            var objects = selectedColumn as List<object>;
            if (objects != null)
            {
                feedFields = objects.Cast<FeedFields>().ToList();
                return feedFields;
            }

            return result;
        }

        /// <summary>
        /// Only drops whose sender is this control are processed; rows are copied into a new list
        /// before being passed to the parent view model.
        /// </summary>
        private void SymbolListRows_Drop( object sender, DragEventArgs e )
        {            
            if ( !( sender is BasketControl ) )
            {
                return;
            }

            var data = e.Data;
            var formats = data.GetFormats();
            // Only the first format the drag data offers is tried; any payload that is not a
            // collection of SymbolListControlRow is ignored, but the event is still marked
            // handled.
            var symbolListRows = data.GetData( formats[0] ) as ICollection<SymbolListControlRow>;

            if ( symbolListRows != null )
            {
                MainVm.AddBasketRow(new List<SymbolListControlRow>(symbolListRows));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Dispatches a left click on a basket cell by column name: the delete icon removes the
        /// row, the visible icon toggles the function letter, and any other column refreshes the
        /// preview panel.
        /// </summary>
        private void BasketColumn_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if ( e.LeftButton != MouseButtonState.Pressed )
            {
                return;
            }

            ColumnBase column = TableView.GetColumnByMouseEventArgs(e);
            // No column under the pointer means the click landed outside the cells, so nothing
            // happens and the event is left unhandled.
            if ( column == default(ColumnBase))
            {
                return;
            }

            if ( column.Name == "BasketColumnDeleteIcon")
            {
                ViewModel.ProcessDeleteRow();            
            }
            else if (column.Name== "BasketColumnVisibleIcon")
            {
                ViewModel.ProcessHideFuctionLetter();
                
            }
            else
            {
                ViewModel.UpdatePreviewPanel();
            }
            e.Handled = true;

        }

        /// <summary>
        /// A double-click on a function row opens the formula panel in edit mode, preloaded with
        /// that row's function text. Clicks on the delete or Fx columns, and on rows that are not
        /// functions, are ignored. BasketSelectedRow must be non-null here.
        /// </summary>
        private void BasketGridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ColumnBase column = TableView.GetColumnByMouseEventArgs(e);
            if (column == null ||
                column.Name == "BasketColumnDeleteIcon" ||
                column.Name == "BasketColumnFx")
            {
                return;
            }

            if (!ViewModel.BasketSelectedRow.BasketRowIsFunction)
            {
                return;
            }

            ViewModel.FunctionText = ViewModel.BasketSelectedRow.BasketRowSymbolFunctionData;
            ShowFormula(true);
            e.Handled = true;
        }

        private void BasketSelectedTimeUnitEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // The cast throws when NewValue is not a TimeAverageUnit, for example null; the
                // error is logged and the event is still marked handled.
                var value = (TimeAverageUnit)e.NewValue;
                ViewModel.ProcessMultiTimeUnitSelection(value);
            }
            catch (Exception excep)
            {
                Helper.LogError( string.Format("Error occurred in BasketSelectedTimeUnitEdit_EditValueChanged, e = {0}", excep.Message) );
            }
            e.Handled = true;
        }

        private void BasketSelectedCurrencyEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {            
            ReloadBasketData();
            e.Handled = true;
        }

        private void BasketSelectedUnitEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {            
            ReloadBasketData();
            e.Handled = true;
        }

        /// <summary>
        /// Feeds the view model's current BasketData back into ReloadBasketControlRows; it does
        /// nothing when no view model is attached.
        /// </summary>
        private void ReloadBasketData()
        {
            var vm = this.DataContext as BasketControlViewModel;
            if (vm == null)
            {
                return;
            }
            vm.ReloadBasketControlRows(vm.BasketData);
        }

        private void BasketColumnColumnEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

            var comboBoxEdit = sender as ComboBoxEdit;
            // Outside an open popup, changes to EditValue are not treated as user edits.
            if ( !_edittingColumnsInDropdown || comboBoxEdit == null  )
            {
                return;
            }

            var selectedColumns = GetFeedFieldsFromSelectedColumn( comboBoxEdit.EditValue);

            if (selectedColumns == null)
            {
                return;
            }

            BasketControlRow row = ViewModel.BasketSelectedRow;
            // ToList takes a snapshot, so later selection changes do not alter the list handed to
            // ExpandSelectedRow.
            List<BasketControlRow> slectedRows = ViewModel.BasketSelectedRows.ToList();
            ViewModel.ExpandSelectedRow(row, slectedRows, selectedColumns);            
            e.Handled = true;
        }

        private void BasketColumnColumnEdit_OnPopupClosed( object sender, ClosePopupEventArgs e )
        {
            _edittingColumnsInDropdown = false;
            e.Handled = true;
        }

        private void BasketColumnColumnEdit_OnPopupOpened( object sender, RoutedEventArgs e )
        {
            _edittingColumnsInDropdown = true;
            e.Handled = true;
        }

        private void BasketColumnColumnEdit_PopupContentSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            SelectColumnHelper.SelectHandler(sender, e);
        }

        /// <summary>
        /// The add/edit mode is set before the panel opens, and focus is moved last, once the panel
        /// is open.
        /// </summary>
        public void ShowFormula(bool editMode = false)
        {
            ViewModel.SetAddEditFormulaMode(editMode);
            ViewModel.FormulaPanelOpen = true;
            SetFormulaPanelFocus();
        }

       /// <summary>
       /// Places the caret after any existing text so typing continues at the end.
       /// </summary>
       private void SetFormulaPanelFocus()
        {
            if (FunctionText == null) 
                return;
            FunctionText.Focus();
            if (!string.IsNullOrWhiteSpace(FunctionText.Text))
            {
                FunctionText.SelectionStart = FunctionText.Text.Length;
            }
        }

        private void HideFormula()
        {
            ViewModel.FormulaPanelOpen = false;
        }

        /// <summary>
        /// The panel closes and FormulaSaved fires only when the view model accepts the formula; on
        /// rejection the panel stays open. The button path passes null, and the Enter path passes
        /// the editor's text.
        /// </summary>
        private void SaveFormula(string inputText=null)
        {
            if (ViewModel.ProcessSaveFormula(inputText))
            {
                HideFormula();
                EventUtils.RaiseEvent(FormulaSaved, typeof(ActionButtonsControl));
            }
        }

        private void BtnAddEdit_OnClick(object sender, RoutedEventArgs e)
        {
            SaveFormula();
        }

        /// <summary>
        /// The formula is cleared before the panel is hidden, and FormulaCancelled is raised
        /// afterwards.
        /// </summary>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearFormula();
            HideFormula();
            EventUtils.RaiseEvent(FormulaCancelled, typeof(ActionButtonsControl));

        }

        /// <summary>
        /// Key handling runs in order: Enter saves and closes the popup; Down moves focus into the
        /// lookup grid when it has rows; any other key reruns the lookup on the current text.
        /// </summary>
        private void FunctionText_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (SaveFormulaOnPressEnter(e))
            {
                ViewModel.IsFormulalookUpPopUp = false;
                return;
            }
            if (SetFocusToPopUpOnPressArrowKey(sender, e, FormulalookUpGrid))
            {
                return;
            }
            LookupFormula(sender);
        }

        /// <summary>
        /// The lookup key is the upper-cased editor text. UpdateFormulaOptions receives the key and
        /// the caret position and returns the number of matches; the popup opens only if that count
        /// is positive. Basket rows are reloaded whichever way this goes.
        /// </summary>
        private void LookupFormula(object sender)
        {
            var lookUpKey = GetLookUpKey(sender);
            // Empty text closes the popup without querying the view model or reloading rows.
            if (String.IsNullOrEmpty(lookUpKey))
            {
                ViewModel.IsFormulalookUpPopUp = false;
                return;
            }
            int matchNum = ViewModel.UpdateFormulaOptions(lookUpKey, FunctionText.SelectionStart);
            if ((lookUpKey.Length > 0) && (matchNum > 0) )
            {
                ViewModel.IsFormulalookUpPopUp = true;
            }
            else
            {
                ViewModel.IsFormulalookUpPopUp = false;
            }

            ViewModel.ReloadBasketControlRows(ViewModel.BasketData);
        }

        /// <summary>
        /// Returns the sender's text upper-cased, so "avg(" becomes "AVG(". It returns an empty
        /// string for empty text, and also when the sender is not a TextEdit, because the resulting
        /// null dereference is caught and logged.
        /// </summary>
        public static string GetLookUpKey(object sender)
        {
            try
            {
                var text = (sender as TextEdit).Text;
                if (String.IsNullOrEmpty(text))
                {
                    return "";
                }

                return text.ToUpper();
            }
            catch (Exception excep)
            {
                Helper.LogError(string.Format("Error occured in GetLookUpKey, e={0}", excep.Message));
                return "";
            }
        }

        /// <summary>
        /// Returns true only for Enter raised from a TextEdit; it then saves with that editor's
        /// text, and the caller skips the lookup.
        /// </summary>
        private bool SaveFormulaOnPressEnter(KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return false;
            }

            var textEdit = e.Source as TextEdit;
            if (textEdit == null)
            {
                return false;
            }
            SaveFormula(textEdit.Text);
            return true;
        }

        /// <summary>
        /// On Down, when the grid shows at least one row, focus moves to the grid with row handle 0
        /// focused, and true stops further handling. Every other key returns false.
        /// </summary>
        public static bool SetFocusToPopUpOnPressArrowKey(object sender, KeyEventArgs e, GridControl grid)
        {
            if (e.Key == Key.Down)
            {
                if (grid.VisibleRowCount > 0)
                {
                    grid.Focus();
                    grid.View.FocusedRowHandle = 0;
                    return true;
                }
            }
            return false;
        }

        private void FormulalookUpView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, FormulalookUpView);
        }

        /// <summary>
        /// Maps a click in the lookup grid to a row handle; only non-negative handles are used, and
        /// each is treated as an index into OptionalFormulas by SetFunctionText. Errors are logged.
        /// </summary>
        private void SelectRowInGrid(object sender, MouseButtonEventArgs e, TableView view)
        {
            try
            {
                var column = view.GetColumnByMouseEventArgs(e);
                if (column == null)
                {
                    return;
                }

                int rowIndex = view.GetRowHandleByMouseEventArgs(e);

                if (rowIndex >= 0)
                {
                    SetFunctionText(rowIndex);
                }
            }
            catch (Exception excep)
            {
                Helper.LogError(string.Format("Error occured in SelectRowInGrid, e={0}", excep.Message));
            }
        }

        /// <summary>
        /// An Up press at the top row first returns focus to the formula text; otherwise Right or
        /// Enter on a focused row inserts that formula.
        /// </summary>
        private void FormulalookUpView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, FormulalookUpGrid, FunctionText, ref formulaLookupViewPreRowIndex))
            {
                return;
            }

            int rowIndex = SelectRowInPopup(sender, e, FormulalookUpGrid, FormulalookUpPopUp);
            // The bounds check guards the OptionalFormulas indexer against a visible index past
            // the list.
            if (rowIndex != -1 && ViewModel.OptionalFormulas.Count > rowIndex)
            {
                SetFunctionText(rowIndex);
            }
        }

        /// <summary>
        /// prevRowIndex holds the focused visible index from the previous key-up. Focus has already
        /// moved when KeyUp fires, so Up from row 1 leaves prev at 0 without leaving the grid. A
        /// second Up at row 0 finds prev 0 and moves focus to the editor, with the caret at the
        /// end.
        /// </summary>
        public static bool SetFocusToLookUpEdit(object sender, KeyEventArgs e, GridControl grid, TextEdit edit, ref int prevRowIndex)
        {
            int rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Up)
            {
                if (prevRowIndex == 0)
                {
                    //Move focus back to the input field.
                    edit.Focus();
                    edit.SelectionStart = edit.Text.Length;
                    return true;
                }
            }
            prevRowIndex = rowIndex;  
            return false;
        }

        /// <summary>
        /// Right or Enter with a focused row (visible index 0 or more) closes the popup and returns
        /// that index; every other case returns -1.
        /// </summary>
        public static int SelectRowInPopup(object sender, KeyEventArgs e, GridControl grid, Popup popup)
        {
            int rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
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

        
        /// <summary>
        /// Merges the chosen formula name into the editor. When the text is non-blank, it searches
        /// for the longest suffix of the trimmed, upper-cased text that occurs in the name, using a
        /// case-sensitive Contains. For example, "xy av" with "AVG" tests "XY AV", "Y AV" and " AV"
        /// before "AV" matches, giving "XY AVG". If no suffix matches, the text is left unchanged.
        /// </summary>
        private void SetFunctionText(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= ViewModel.OptionalFormulas.Count)
            {
                return;
            }
            string strFormula = ViewModel.OptionalFormulas[rowIndex].Name;
            if (String.IsNullOrWhiteSpace(strFormula))
            {
                return;
            }

            string oldFunctionText = FunctionText.Text;

            if (String.IsNullOrWhiteSpace(oldFunctionText))                
            {
                FunctionText.Text = strFormula;
            }
            else
            {
                oldFunctionText = oldFunctionText.Trim().ToUpper();
                for (int i = 0; i < oldFunctionText.Length; ++i)
                {
                    string functionName = oldFunctionText.Substring(i);
                    if (strFormula.Contains(functionName))
                    {
                        string head = oldFunctionText.Substring(0, i);
                        FunctionText.Text = head + strFormula;
                        break;
                    }
                }
            }

            var defaultJSFormulaDict = JSFormulaConfig.GetInstance().GetAllDefaultJSFormulas();
            // When the whole text is a key of the default JS formulas, it becomes the name
            // followed by that template, and the popup closes with the caret left where it is.
            if (defaultJSFormulaDict.ContainsKey(FunctionText.Text))
            {
                FunctionText.Text = strFormula + defaultJSFormulaDict[FunctionText.Text];
                ViewModel.IsFormulalookUpPopUp = false;
                FunctionText.Focus();
                UsageTrackingUtils.PostAdvancedJSFormulaUsage(strFormula, false);
                return;
            }
            else if (!FunctionText.Text.EndsWith("("))
            {
                FunctionText.Text = FunctionText.Text + "(";
            }
            UsageTrackingUtils.PostAdvancedJSFormulaUsage(strFormula, false);
            ViewModel.IsFormulalookUpPopUp = false;
            FunctionText.Focus();
            FunctionText.SelectionStart = FunctionText.Text.Length;
            ViewModel.UpdateFormulaOptions(FunctionText.Text, FunctionText.SelectionStart);
            ViewModel.IsFormulalookUpPopUp = true;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            BasketControlViewModel.PopupFormulaHelp();
        }

        /// <summary>
        /// A click can move the caret, so the lookup is rerun for the new position.
        /// </summary>
        private void FunctionText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LookupFormula(sender);
        }


        /// <summary>
        /// Shared between the context-menu opening handler and menuFillUp_Click: the clicked column
        /// header, the current row's column text, and a snapshot of the selected rows.
        /// </summary>
        string colHeader = null;
        string changeToValue=null;
        List<BasketControlRow> SelectedRows = null;

        /// <summary>
        /// Walks up the visual tree from the clicked element to the enclosing
        /// LightweightCellEditor, and returns without changing the menu if none exists. For a cell
        /// in the "Column" column whose current row has column text, for example "Close", the first
        /// menu item becomes "Set selected to Close" and the menu is shown. Otherwise the menu is
        /// hidden. Errors, such as a sender that is not a GridControl, are logged.
        /// </summary>
        private void basketControl_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {   
            try
            {
                // Find LightweightCellEditor
                DependencyObject parent = (DependencyObject)e.OriginalSource;
                while ( parent != null && !( parent is LightweightCellEditor ) )
                {
                    parent = VisualTreeHelper.GetParent( parent );

                    // Exit if there are no more
                    if ( parent == null )
                        return;
                }

                // OK it is the requested one
                var obj = parent as LightweightCellEditor;
                var col = this.TryFindResource( "cellContextMenu") as ContextMenu;
                if ( col != null && col.Items.Count > 0 )
                {
                    var mi = col.Items[0] as MenuItem;
                    if ( mi != null && obj.Column != null )
                    {
                        var header = obj.Column.Header as string;
                        this.colHeader = header;
                        if ( header != null && header.Equals( "Column" ) )                        
                        {
                            var gridController = sender as GridControl;
                           
                            var bcRow = gridController.CurrentItem as BasketControlRow;

                            // The selected rows are captured now, because menuFillUp_Click runs
                            // later, after the selection may have changed.
                            SelectedRows = new List<BasketControlRow>();
                            foreach (var a in gridController.SelectedItems)
                            {
                                SelectedRows.Add((BasketControlRow)a);
                            }

                            if (header.Equals("Column" ) )
                            {
                                changeToValue = bcRow.SelectedColumnText;
                            }
                            if ( !String.IsNullOrEmpty( changeToValue ) )
                            {
                                mi.Header = "Set selected to " + changeToValue;                            
                                col.Visibility = Visibility.Visible;
                                return;
                            }
                        }
                    }
                    col.Visibility = Visibility.Hidden;
                }
            }
            catch ( Exception ex )
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// For each basket row in the snapshot that has a field whose display name equals
        /// changeToValue, ignoring case, that field becomes the selected column; rows without the
        /// field are left alone. All rows, changed or not, are passed in their original order to
        /// ReloadBasketControlRows.
        /// </summary>
        private void menuFillUp_Click(object sender, RoutedEventArgs e)
        {
            var modifiedRows = new List<BasketControlRow>();

            foreach (var row in ViewModel.BasketControlRows)
            {
                if (SelectedRows.Contains(row))
                {      
                    bool exists = false;
                    foreach (var col in row.Columns)
                    {
                        if (
                            String.Compare(col.fieldDisplayName,
                            changeToValue, true) == 0)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (exists)
                    {
                        row.SetSelectedCol(changeToValue);
                        exists = false;
                    }
                }
                modifiedRows.Add(row);
            }

            ViewModel.ReloadBasketControlRows(modifiedRows);
        }

        #region Data Profile related
        /// <summary>
        /// Focuses the profile name box and places the caret after any existing text.
        /// </summary>
        public void SetDataProfilePanelFocus()
        {
            if (DataProfileText == null)
                return;
            DataProfileText.Focus();
            if (!string.IsNullOrWhiteSpace(DataProfileText.Text))
            {
                DataProfileText.SelectionStart = DataProfileText.Text.Length;
            }
        }

        private void HideDataProfile()
        {
            ViewModel.DataProfilePanelOpen = false;
        }

        /// <summary>
        /// Names are checked before the view model is called; an invalid name shows a message box
        /// and keeps the panel open. Only a successful save closes the panel and raises
        /// DataProfileSaved.
        /// </summary>
        private void SaveDataProfile(string profileName)
        {
            if ( !IsValidDataProfileName( profileName ) )
            {
                MessageBox.Show("Profile name should only contain letters and subsequent numbers or dash.", "Pelvefen Add-In");
                return;
            }

            if (ViewModel.ProcessSaveDataProfile(profileName,false))
            {
                HideDataProfile();
                EventUtils.RaiseEvent(DataProfileSaved, typeof(ActionButtonsControl));
            }
        }

        private void BtnDataProfileSave_Click(object sender, RoutedEventArgs e)
        {
            SaveDataProfile(DataProfileText.Text);
        }

        private void BtnDataProfileCancel_Click(object sender, RoutedEventArgs e)
        {
            HideDataProfile();
            EventUtils.RaiseEvent(DataProfileCancelled, typeof(ActionButtonsControl));
        }

        /// <summary>
        /// Enter from a TextEdit saves, using DataProfileText's text rather than the event
        /// source's.
        /// </summary>
        private void DataProfileText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            var textEdit = e.Source as TextEdit;
            if (textEdit == null)
            {
                return;
            }
            SaveDataProfile(DataProfileText.Text);
        }

        private void BtnDataProfileHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Help document is on the way...", "Pelvefen Add-In");
        }

        /// <summary>
        /// Null or empty values pass validation here; the save path still rejects them through
        /// IsValidDataProfileName. Exceptions are logged, not rethrown.
        /// </summary>
        private void DataProfileText_Validate(object sender, ValidationEventArgs e)
        {
            if (e.Value == null)
            {
                return;
            }
            try
            {
                var str = e.Value.ToString();
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }

                if (!IsValidDataProfileName(str))
                {
                    e.IsValid = false;
                    e.ErrorType =  DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.ErrorContent = "Profile name should only contain letters and subsequent numbers or dash.";
                }

            }
            catch (Exception excep)
            {
                Helper.LogError(excep);
            }
        }

        /// <summary>
        /// A valid name is one or more ASCII letters followed by letters, digits, dashes or
        /// underscores. So "Prof-1" passes, while "1Prof", "Prof 1" and whitespace-only names fail.
        /// </summary>
        private bool IsValidDataProfileName( string name )
        {
            if (String.IsNullOrWhiteSpace(name) || !Regex.IsMatch(name, "^[a-zA-Z]+[a-zA-Z0-9-_]*$"))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region FunctionText related

        /// <summary>
        /// An Fx name must be letters followed by letters, digits or underscores, with no dash. It
        /// must also differ, ignoring case, from the function letter of every other row in
        /// BasketData, so "A" is rejected when another row uses "a". The edited row is taken from
        /// the editor's EditGridCellData.
        /// </summary>
        private void TextEdit_Validate( object sender, ValidationEventArgs e )
        {
            if ( e.Value == null )
            {
                return;
            }
            try
            {
                var str = e.Value.ToString();
                if ( String.IsNullOrWhiteSpace( str ) || !Regex.IsMatch( str, "^[a-zA-Z]+[a-zA-Z0-9_]*$" ) )
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.ErrorContent = "Fx name should only contain letters,underscores and subsequent numbers.";
                    return;
                }
                
                var newStr=str.Trim();
                
                var rows = ViewModel.BasketData;
                var row = ((sender as TextEdit).DataContext as EditGridCellData).RowData.Row as BasketControlRow;
                if ( rows == null || row == null)
                {
                    return;
                }

                // The loop does not stop at the first clash; each clash sets the same error.
                foreach ( var r in rows )
                {
                    if (r != row && StringUtil.equalsIgnoreCase(newStr, r.BasketRowFunctionLetter))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                        e.ErrorContent = "Fx name should be unique among the basket items.";
                    }
                }                
            }
            catch ( Exception excep )
            {
                Helper.LogError( excep );
            }
        }



        #endregion
        #region Selected value lookupcase")


        /// <summary>
        /// Starts at -1 and is updated by SetFocusToLookUpEdit on each key-up in the lookup grid.
        /// </summary>
        private int formulaLookupViewPreRowIndex = -1;   //Save the previous index before move focus from PopupForulaLookup to input field of BasketControl:FunctionText combobox.
        #endregion
    }
}
