/*
 * Dialog that edits the date and sheet options of a CurveSurfaceSettings DataContext. The
 * relative-time controls start disabled and are switched on and off by the relative checkbox.
 * WindowLoaded copies the stored relative time, contract count and fill-weekend choice from the
 * view model into the controls. The change handlers write values back and call
 * SetRelativeStartDate after each relative-time change, and closing writes the contract count
 * again. Create and Cancel set DialogResult, and SelectCell hides the window while a range address
 * is prompted for.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MIMICWPFLib.ViewModel;
using System.ComponentModel;
using MIMICShared;
using Utilities;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for CurveSurfaceOptions.xaml
    /// </summary>
    public partial class CurveSurfaceOptions : Window
    {
        public CurveSurfaceOptions()
        {
            InitializeComponent();
            // Relative-time inputs stay disabled until OnRelativeChecked enables them.
            // RelativeTime is switched through Enabled, while the combobox uses IsEnabled.
            this.RelativeTime.Enabled = false;
            this.Combobox.IsEnabled = false;
        }

        /// <summary>
        /// Sets the RelativeTime upper bound from the chosen unit; for example, "Years" caps it at
        /// 200. A null or unmatched selection leaves Maximum as it was, and a null or empty one
        /// also skips the start-date update below.
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string strTime = this.Combobox.SelectedValue as string;
            switch (strTime)
            {
                case "Weeks":
                    this.RelativeTime.Maximum = 10400;
                    break;
                case "Months":
                    this.RelativeTime.Maximum = 2400;
                    break;
                case "Years":
                    this.RelativeTime.Maximum = 200;
                    break;
                case "Days":
                    this.RelativeTime.Maximum = 3796000;
                    break;
                // "All Data" changes no maximum and only disables NumericUpdown1. Every other
                // non-empty choice re-enables it below.
                case "All Data":
                    this.NumericUpdown1.IsEnabled = false;
                    break;
            }
            if (!String.IsNullOrEmpty(strTime))
            {
                if (!strTime.Equals("All Data"))
                {
                    this.NumericUpdown1.IsEnabled = true;
                }
                // Same lookup as the ViewModel property. When the DataContext is not a
                // CurveSurfaceSettings, the start date is simply not recomputed.
                CurveSurfaceSettings currSurfSettings = DataContext as CurveSurfaceSettings;
                if(currSurfSettings != null)
                {
                    // Sets Start Date based on Relative settings
                    currSurfSettings.DateOptions.SetRelativeStartDate();
                }
            }
        }

        private void RelativeTimeValueChanged(object sender, EventArgs e)
        {
            if(ViewModel != null)
            {
                // The new count is stored before SetRelativeStartDate is called, so the
                // recalculation sees the current control value.
                ViewModel.DateOptions.RelativeTimeValue = (int)RelativeTime.Value; 
                // Sets Start Date based on Relative settings
                ViewModel.DateOptions.SetRelativeStartDate();
            }
        }

        private void NoOfContractsChanged(object sender, EventArgs e)
        {
            if (ViewModel != null) {                
                ViewModel.DateOptions.NoOfContractsValue = (int)NoOfContracts.Value;
            }
        }

        /// <summary>
        /// Null whenever the DataContext is not a CurveSurfaceSettings. Most handlers check for
        /// that before touching DateOptions.
        /// </summary>
        private CurveSurfaceSettings ViewModel
        {
            get
            {
                return DataContext as CurveSurfaceSettings;
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if(ViewModel != null)
            {
                // Only stored values of 1 or more are pushed into the controls. Zero or negative
                // values leave the control defaults in place.
                if(ViewModel.DateOptions.RelativeTimeValue >= 1) {
                    RelativeTime.Value = ViewModel.DateOptions.RelativeTimeValue;
                }

                if(ViewModel.DateOptions.NoOfContractsValue >= 1) 
                {
                    NoOfContracts.Value = ViewModel.DateOptions.NoOfContractsValue;
                }
                else
                {
                    // IMPORTANT
                    // NoOfContracts control is disabled by default and therefore doesn't need to be validated
                    // Otherwise, the following statement must be added
                    ViewModel.DateOptions.LimitContracts = false;
                }

                // Any value other than "next_date" (compared case-insensitively), including null,
                // selects index 0. Either way the view model ends up holding one of the two
                // AddinConstants values after load.
                if(null != ViewModel.DateOptions.SelectedFillWeekendValue && ViewModel.DateOptions.SelectedFillWeekendValue.Equals("next_date", StringComparison.CurrentCultureIgnoreCase))
                {
                    cbUseDate.SelectedIndex = 1;
                    // Added sanity check - value haven't been set to correct value somewhere
                    ViewModel.DateOptions.SelectedFillWeekendValue = AddinConstants.CSUseNextDate;
                }
                else
                {
                    cbUseDate.SelectedIndex = 0;
                    // Added sanity check - value haven't been set to correct value somewhere
                    ViewModel.DateOptions.SelectedFillWeekendValue = AddinConstants.CSUseLastDate;
                }
                
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Index 0 writes "last_date" and index 1 writes "next_date". Any other index leaves the
        /// stored value unchanged before the dialog closes with true.
        /// </summary>
        private void CreateCurveSurfaceClick(object sender, RoutedEventArgs e)
        {
            if(cbUseDate.SelectedIndex == 0)
            {
                ViewModel.DateOptions.SelectedFillWeekendValue = "last_date";
            }

            if(cbUseDate.SelectedIndex == 1)
            {
                ViewModel.DateOptions.SelectedFillWeekendValue = "next_date";
            }

            this.DialogResult = true;
        }

        private void OnRelativeChecked(object sender, RoutedEventArgs e)
        {
            this.RelativeTime.Enabled = true;
            this.Combobox.IsEnabled = true;
        }

        private void OnRelativeUnchecked(object sender, RoutedEventArgs e)
        {
            this.RelativeTime.Enabled = false;
            this.Combobox.IsEnabled = false;           
        }

        private void SelectContractsChecked(object sender, RoutedEventArgs e)
        {
            this.NoOfContracts.Enabled = true;          
        }

        private void SelectContractsUnchecked(object sender, RoutedEventArgs e)
        {
            this.NoOfContracts.Enabled = false;           
        }

        /// <summary>
        /// Runs on every close, including Cancel, which also closes by setting DialogResult. The
        /// stored contract count therefore always matches the control afterwards.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if(ViewModel != null) {
                ViewModel.DateOptions.NoOfContractsValue = (int)NoOfContracts.Value;      
            }
        }

        /// <summary>
        /// Offers the text box's current address as the starting range while the window is hidden.
        /// An empty result leaves both the view model and the text box untouched, and any exception
        /// only shows a message box.
        /// </summary>
        private void SelectCell(object sender, RoutedEventArgs e)
        {
            string title = "Select the range";
            string strTitle = "Select Range";
            try
            {
                // get the current address
                string curSelection = textBox1.Text.Trim();
                ForRefEditHelper.hideWindow(this.Owner, this);
                string selectedRange = ForRefEditHelper.PromptForRangeAddress(strTitle, title, curSelection);

                if (!string.IsNullOrEmpty(selectedRange))
                {
                    ViewModel.SheetOptions.ClearWorksheetCellStr = selectedRange;
                    textBox1.Text = selectedRange;  // should also set this
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("An error occurred when selecting the range.", "Range Error");
            }
            finally
            {
                // Runs after success or failure, so the window is always shown again and
                // reactivated.
                ForRefEditHelper.restoreWindow(this.Owner, this);
                this.Activate();
            }
        }
    }
}
