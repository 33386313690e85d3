/*
 * Holdings is a user control that lets the user pick a security and set holding options, with all
 * state kept in a model built from the ViewType and exposed as SecurityHolding. Typing in the
 * lookup edit queries candidate securities and opens a popup grid. A mouse click or key in that
 * grid copies the chosen candidate into SelectedSec. The date editors, the dash-code text boxes
 * and the top-N box push their text into the model's date range, its validation and TopHolding.
 * Checking holding types turns the date range on or off.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using ExcelAddIn.UI.Investments.Models;
using MIMICShared;
using ExcelAddIn.Utils;

namespace ExcelAddIn.UI.Investments
{
    /// <summary>
    /// Interaction logic for Holdings.xaml
    /// </summary>
    public partial class Holdings : UserControl
    {
        /// <summary>
        /// Popup grid row index kept between securityView_KeyUp calls and handed by ref to
        /// DPTS.SetFocusToLookUpEdit, which can change it; it starts at -1.
        /// </summary>
        private int securityViewPreRowIndex = -1;

        public Holdings(ViewType viewType)
        {
            InitializeComponent();
            // HoldingsOptions reads this with "as", so it is null when the factory returns
            // something other than a SecurityHolding.
            this.DataContext = ModelFactory.CreateModel(viewType);
        }

        public SecurityHolding HoldingsOptions { get { return this.DataContext as SecurityHolding; } }

        private DateRange InputDateRange
        {
            // Read through HoldingsOptions on every access, so it always reflects the current
            // DataContext.
            get { return HoldingsOptions.InputDateRange; }
        }

        #region Security Query

        private void lookUpEdit_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // A true result means DPTS.SetFocusToPopUp has handled this key, so no query runs
                // for it.
                if (DPTS.SetFocusToPopUp(sender, e, secGrid)) return;

                // Trimming makes whitespace-only input count as empty: "   " becomes "" and resets
                // the model instead of querying.
                string strQuery = (sender as TextEdit).Text.Trim();

                if (string.IsNullOrEmpty(strQuery))
                {
                    HoldingsOptions.Reset();
                    return;
                }

                // The first argument is the model's property name, spelled as the model spells it.
                HoldingsOptions.QueryCandidateSecurities("CandidateSecrities", strQuery);

                if (strQuery.Length > 0)
                    HoldingsOptions.PopupSecSelection = true;
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                Helper.LogError(string.Format("Error occured in lookUpEdit_KeyUp, e={0}", ex.Message));
            }
        }

        private void lookUpEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue == null)
                    return;

                string strNewValue = e.NewValue.ToString();
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured in lookUpEdit_EditValueChanged, e={0}", ex.Message));
            }
        }
        #endregion

        #region Date Range

        private void editorEndDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (sender is DateEdit)
            {
                DateEdit endDate = sender as DateEdit;
                // Both the parsed DateTime and the raw text go to the date range, so it gets the
                // typed text as well as the parsed date.
                InputDateRange.ResetStartDateByEndDate(endDate.DateTime, endDate.Text);
            }
        }

        private void editorStartDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (sender is DateEdit)
            {
                DateEdit startDate = sender as DateEdit;
                InputDateRange.SetStartOptionToEnterDate(startDate.DateTime, startDate.Text);
            }
        }

        private void TextEdit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is TextEdit)
            {
                TextEdit  dtTextEdit = sender as TextEdit;
                // Only an editor named "DtStart" is validated as the start; an editor with any
                // other name is validated as the end.
                HoldingsOptions.ValidDashCode(dtTextEdit.Text, dtTextEdit.Name == "DtStart");
            }
        }
        #endregion

        #region security view
        private void securityView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks that are not over a grid column change nothing.
                if (securityView.GetColumnByMouseEventArgs(e) == null)
                    return;

                int rowHandle = securityView.GetRowHandleByMouseEventArgs(e);
                // Negative handles, which DevExpress uses for no row or non-data rows, leave the
                // selection unchanged.
                if (rowHandle >= 0)
                {
                    // The row handle is used directly as the list index, so handle 3 selects
                    // CandidateSecrities[3].
                    HoldingsOptions.SelectedSec = HoldingsOptions.CandidateSecrities[rowHandle];
                    HoldingsOptions.PopupSecSelection = false;
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured in basketView_MouseDown, e={0}", ex.Message));
            }
        }
        #endregion

        #region Top N Of Holding
        private void TopNHoldingTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            string keyValue = DPTS.GetLookUpKey(sender);
            // If no key value comes back, TopHolding is not changed.
            if (string.IsNullOrEmpty(keyValue)) return;

            keyValue = DPTS.ValidationRollingSize(keyValue);
            Models.TextEditBase textEditBase = new Models.TextEditBase(SecurityHolding.TOP_HOLDING_NAME);
            textEditBase.Value = keyValue;
            // A new TextEditBase is built on each key and assigned whole, so the TopHolding setter
            // runs every time.
            HoldingsOptions.TopHolding = textEditBase;
        }
        #endregion

        private void DashCodeHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HtmlDialogUtils.OpenSingletonHtmlWindow(ExcelAddIn.Utils.XMLSetting.getDashCodeHelpPage(), 620, 660);
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            lookUpEdit.Focus();
            // Moves the caret to the end of any existing text so that typing appends to it.
            lookUpEdit.SelectionStart = lookUpEdit.Text.Length;
        }

        private void securityView_KeyUp(object sender, KeyEventArgs e)
        {
            // Stops here when DPTS.SetFocusToLookUpEdit reports that it moved focus back to the
            // lookup edit.
            if (DPTS.SetFocusToLookUpEdit(sender, e, secGrid, lookUpEdit, ref securityViewPreRowIndex)) return;

            int rowIndex = DPTS.SelectRowInPopup(sender, e, secGrid, SeclookUpPopUp);
            // -1 means no row was selected. The count check keeps the index inside the list.
            if (rowIndex != -1 && HoldingsOptions.CandidateSecrities.Count > rowIndex)
            {
                HoldingsOptions.SelectedSec = HoldingsOptions.CandidateSecrities[rowIndex];
            }
        }

        private void OnHoldingDataTypeChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // With two or more holding types checked the date range is disabled; with one or none
            // it is enabled.
            if (HoldingsOptions.countHoldingTypes() > 1)
            {
                HoldingsOptions.EnableDateRange = false;
            }
            else
            {
                HoldingsOptions.EnableDateRange = true;
            }
        }

    }

}
