/*
 * Code-behind for a dialog that edits a BasketSettings object taken from its DataContext. The
 * period, relative-time, trading-day and force-trading controls write into DateOptions and then
 * call SetRelativeStartDate, so the derived start date keeps up with every change. Seasonal mode
 * turns the period controls off and swaps the states of two checkboxes, keeping the earlier states
 * in static fields. OK checks that the times of day are in order before setting DialogResult to
 * true, and Cancel sets it to false. Clicking the image hides the dialog while ForRefEditHelper
 * prompts for a range address, then brings the dialog back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

using MIMICWPFLib.ViewModel;

using MIMICShared;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for BasketOptions.xaml
    /// </summary>
    public partial class BasketOptions
    {
        #region Private Static Fields

        /// <summary>
        /// Static, so it outlives one dialog instance: it keeps the reverseSeasonal state saved
        /// when seasonal mode is left and restores it when seasonal mode is entered again.
        /// </summary>
        private static bool _prevReverseStatus;

        /// <summary>
        /// Keeps the sortorder state from just before seasonal mode forces it to true, and restores
        /// it when seasonal mode is left.
        /// </summary>
        private static bool _sortOrder;

        #endregion

        public BasketOptions()
        {
            this.InitializeComponent();
        }

        private void PeriodSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedString = this.PeriodCombobox.SelectedValue as string;
            switch (selectedString)
            {
                case "Weeks":
                    // Each Maximum allows about 200 years in the chosen unit: for Weeks, 200 * 52
                    // = 10400.
                    this.RelativeTime.Maximum = 200 * 52;
                    break;
                case "Months":
                    this.RelativeTime.Maximum = 200 * 12;
                    break;
                case "Years":
                    this.RelativeTime.Maximum = 200;
                    break;
                case "Days":
                    this.RelativeTime.Maximum = 200 * 365;
                    break;
                case "All Data":
                    // All Data only disables the spinner and leaves Maximum at its previous value.
                    this.NumericUpdown.IsEnabled = false;
                    break;
            }

            // A null or empty selection skips both re-enabling the spinner and recalculating the
            // date.
            if (!string.IsNullOrEmpty(selectedString))
            {
                if (!selectedString.Equals("All Data"))
                {
                    this.NumericUpdown.IsEnabled = true;
                }

                var mimicSettings = this.DataContext as BasketSettings;
                if (mimicSettings != null)
                {
                    mimicSettings.DateOptions.SetRelativeStartDate();
                }
            }
        }

        private void RelativeTimeValueChanged(object sender, EventArgs e)
        {
            // needed because switching to the relative modus doesn't trigger the update (while changing manually would do so)

            if (this.ViewModel != null)
            {
                // The spinner value is cut to an int and stored before the start date is
                // recalculated from it.
                this.ViewModel.DateOptions.RelativeTimeValue = (int)this.RelativeTime.Value;
                this.ViewModel.DateOptions.SetRelativeStartDate();
            }
        }

        private BasketSettings ViewModel
        {
            get { return this.DataContext as BasketSettings; }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            //force to always separate date/time
            if (this.ViewModel.ReportOptions.DisplayHourEnding || this.ViewModel.ReportOptions.HourlyTable)
            {
                // This runs before validation, so the flag stays set even when validation fails
                // and the dialog stays open.
                this.ViewModel.ReportOptions.SeparateDateTime = true;
            }

            if (!this.ViewModel.DateOptions.AllDaySpecified)
            {
                var startDate = this.ViewModel.DateOptions.StartTime;
                var endDate = this.ViewModel.DateOptions.EndTime;
                // An end time of exactly 00:00 skips the check and counts as end of day: start
                // 08:00 with end 00:00 passes, while start 14:30 with end 09:15 fails because 14 >
                // 9.
                if (endDate.Hour != 0 || endDate.Minute != 0)
                {
                    // Only hour and minute are compared, so the dates and the seconds play no
                    // part.
                    if (startDate.Hour > endDate.Hour || (startDate.Hour == endDate.Hour && startDate.Minute > endDate.Minute))
                    {
                        System.Windows.Forms.MessageBox.Show("EndTime cannot be earlier than StartTime. Please adjust StartTime/EndTime.", "Pelvefen Add-In", System.Windows.Forms.MessageBoxButtons.OK);
                        // Returning without setting DialogResult keeps the dialog open so the user
                        // can correct the times.
                        return;
                    }
                }
            }
            this.DialogResult = true;
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null && this.ViewModel.DateOptions != null)
            {
                // Loads the spinner from the model, because the control does not pick up the
                // stored value by itself.
                this.RelativeTime.Value = this.ViewModel.DateOptions.RelativeTimeValue;

                // Matches the checked branch of CheckBoxSeasonalClick but leaves the saved
                // checkbox states untouched.
                if (this.ViewModel.DateOptions.SeasonalAnalysis)
                {
                    this.NumericUpdown.IsEnabled = false;
                    this.PeriodCombobox.IsEnabled = false;
                }
            }
        }

        private void CheckBoxSeasonalClick(object sender, RoutedEventArgs e)
        {
            if (this.CheckBoxSeasonal.IsChecked == true)
            {
                this.NumericUpdown.IsEnabled = false;
                this.PeriodCombobox.IsEnabled = false;
                // Entering seasonal mode restores the reverse flag saved when it was last left. It
                // also saves sortorder and forces it to true.
                this.reverseSeasonal.IsChecked = _prevReverseStatus;

                // An indeterminate (null) checkbox leaves the saved value as it was.
                if (this.sortorder.IsChecked.HasValue)
                {
                    _sortOrder = this.sortorder.IsChecked.Value;
                }
                this.sortorder.IsChecked = true;
            }
            else
            {
                this.NumericUpdown.IsEnabled = true;
                this.PeriodCombobox.IsEnabled = true;

                if (this.reverseSeasonal.IsChecked.HasValue)
                {
                    _prevReverseStatus = this.reverseSeasonal.IsChecked.Value;
                }
                // Leaving seasonal mode saves and clears the reverse flag and puts back the
                // sortorder value saved earlier.
                this.reverseSeasonal.IsChecked = false;
                this.sortorder.IsChecked = _sortOrder;
            }
        }

        private void OnRelativeChecked(object sender, RoutedEventArgs e)
        {
            this.RelativeTime.Enabled = true;
            this.PeriodCombobox.IsEnabled = true;
            // The start date is recalculated as soon as relative mode is switched on.
            this.ViewModel.DateOptions.SetRelativeStartDate();
        }

        private void OnRelativeUnchecked(object sender, RoutedEventArgs e)
        {
            this.RelativeTime.Enabled = false;
            this.PeriodCombobox.IsEnabled = false;
        }

        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the left button starts the range prompt.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            string prompt = "Select the range";
            string title = "Select Range";
            try
            {
                // The current text is passed as the prompt's starting value.
                string clearCell = tbClearCell.Text.Trim();
                // The dialog is hidden so the range can be picked behind it. The finally block
                // shows it again even on error or cancel.
                ForRefEditHelper.hideWindow(Owner, this);
                string strRange = ForRefEditHelper.PromptForRangeAddress(title, prompt, clearCell);
                // An empty result, as on cancel, leaves both the model and the textbox unchanged.
                if (!string.IsNullOrEmpty(strRange))
                {
                    this.ViewModel.ReportOptions.ClearWorksheetCellStr = strRange;
                    this.tbClearCell.Text = strRange;
                }
            }
            catch
            {
                // Any exception is swallowed and replaced by one generic message.
                System.Windows.Forms.MessageBox.Show("An error occurred when selecting the range.", "Range Error");
            }
            finally
            {
                ForRefEditHelper.restoreWindow(Owner, this);
                // Brings the restored dialog back to the foreground.
                Activate();
            }
        }

        #region Event Handling

        /// <summary>
        /// when forcetrading is clicked, relative start date is modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void forcetrading_Clicked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.DateOptions.SetRelativeStartDate();
        }

        /// <summary>
        /// when numofdaysperweek selection is changed relative start date is modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numofdaysperweek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ViewModel.DateOptions.SetRelativeStartDate();
        }

        #endregion
    }

    /// <summary>
    /// A Freezable with one Data dependency property. Put in resources, it can carry a value to
    /// bindings on elements that cannot reach the DataContext directly.
    /// </summary>
    public class BindingProxy : System.Windows.Freezable
    {
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Freezable needs this override to return a new instance of the derived type when it
            // is cloned.
            return new BindingProxy();
        }

        public object Data
        {
            get { return this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }
        /// <summary>
        /// Registered with a default of null, so Data is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
