/*
 * Shows the global preferences dialog backed by MarketplaceUserPreferencesViewModel. The
 * constructor loads the current global settings into the view model and fills the missing-data
 * handling list. OK copies each view-model value back into the shared settings object, saves it
 * and closes the window. Cancel closes without writing anything, so the shared settings change
 * only through OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using SelraVik.Utils;
using System.Xml.Serialization;

namespace SelraVik.Views
{
    using SelraVik.ViewModels;

    using EvdaNex.RTD;

    /// <summary>
    /// Interaction logic for MarketplaceUserPreferences.xaml
    /// </summary>
    public partial class MarketplaceUserPreferences : Window
    {
        /// <summary>
        /// Created together with the window and used as its DataContext. Edits made in the dialog
        /// stay here until OK copies them out.
        /// </summary>
        private MarketplaceUserPreferencesViewModel ViewModel = new MarketplaceUserPreferencesViewModel();
        /// <summary>
        /// Initializes a new instance of the <see cref="MarketplaceUserPreferences"/> class.
        /// </summary>
        public MarketplaceUserPreferences()
        {
            InitializeComponent();
            DataContext = ViewModel;
            // The global settings are loaded into the view model after DataContext is set. The
            // fill-option items are then added to the missing-data list.
            this.ViewModel.GlobalSettingLoad();
            BindHandleComboBox();
        }
        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CancelBt_CliCK(object sender, EventArgs e)
        {
            // Closes without saving; the shared settings keep their earlier values.
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // global settings

            EvdaNex.RTD.RTDHelper.LDSSettings.FromDateEnabled = ViewModel.FromDateEnabled;
            // Each view-model value is written to the shared settings object first; nothing is
            // persisted until SaveLDSSetings runs below.
            EvdaNex.RTD.RTDHelper.LDSSettings.FromDateTime = ViewModel.FromDateTime;
            EvdaNex.RTD.RTDHelper.LDSSettings.ToDateEnabled = ViewModel.ToDateEnabled;
            EvdaNex.RTD.RTDHelper.LDSSettings.ToDateTime = ViewModel.ToDateTime;
            EvdaNex.RTD.RTDHelper.LDSSettings.SelectedNumOfTimePeriods = ViewModel.SelectedNumOfTimePeriods;
            EvdaNex.RTD.RTDHelper.LDSSettings.SelectedTimePeriodIndex = ViewModel.SelectedTimePeriodIndex;
            EvdaNex.RTD.RTDHelper.LDSSettings.NumOfTimePeriodsEnabled = ViewModel.NumOfTimePeriodsEnabled;
            EvdaNex.RTD.RTDHelper.LDSSettings.NumOfTimePeriodsMaxValue = ViewModel.NumOfTimePeriodsMaxValue;
            EvdaNex.RTD.RTDHelper.LDSSettings.TimePeriodsEnabled = ViewModel.TimePeriodsEnabled;
            EvdaNex.RTD.RTDHelper.LDSSettings.RelativeEnabled = ViewModel.RelativeEnabled;
            EvdaNex.RTD.RTDHelper.LDSSettings.RelativeSelected = ViewModel.RelativeSelected;
            EvdaNex.RTD.RTDHelper.LDSSettings.TodayEnabled = ViewModel.TodayEnabled;
            EvdaNex.RTD.RTDHelper.LDSSettings.TodaySelected = ViewModel.TodaySelected;
            EvdaNex.RTD.RTDHelper.LDSSettings.ExcludeFuturesChecked = ViewModel.ExcludeFuturesChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.FuturesOnlyChecked = ViewModel.FuturesOnlyChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.QuickSearchResultsGrouping = this.ViewModel.QuickSearchResultsGrouping;
            EvdaNex.RTD.RTDHelper.LDSSettings.ShowCorrectionChecked = ViewModel.ShowCorrectionChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.PlotHorizontal = this.ViewModel.PlotHorizontalChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.ClearWorksheetChecked = ViewModel.ClearWorksheetChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.SortAscend = ViewModel.SortAscendingChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.DisplayHourEndingChecked = ViewModel.DisplayHourEndingChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.SeparateDateandTimeChecked = ViewModel.SeparateDateandTimeChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.HourlyTableChecked = ViewModel.HourlyTableChecked;
            EvdaNex.RTD.RTDHelper.LDSSettings.ShowStatsChecked = ViewModel.ShowStatsChecked;

            // The time zone is stored as the text of the TimezoneSource entry at SelectedIndex,
            // and the index itself is saved too. An index outside that list throws here, before
            // anything is saved.
            EvdaNex.RTD.RTDHelper.LDSSettings.DefaultTimeZone = ViewModel.TimezoneSource[ViewModel.SelectedIndex].ToString();
            EvdaNex.RTD.RTDHelper.LDSSettings.SelectedIndex = this.ViewModel.SelectedIndex;

            EvdaNex.RTD.RTDHelper.LDSSettings.TabIndex = ViewModel.TabIndex;

            // The fill option is derived from the missing-data index and stored both back on the
            // view model and in the settings. The index itself is saved a few lines later.
            EvdaNex.RTD.RTDHelper.LDSSettings.SelectedFillOption = ViewModel.SelectedFillOption = ViewModel.getSelectedFillOption(ViewModel.HandleMissingSelectedIndex);
            EvdaNex.RTD.RTDHelper.LDSSettings.Browse = ViewModel.Browse;
            EvdaNex.RTD.RTDHelper.LDSSettings.History = ViewModel.History;
            EvdaNex.RTD.RTDHelper.LDSSettings.Favorite = ViewModel.Favorite;
            EvdaNex.RTD.RTDHelper.LDSSettings.Profile = ViewModel.Profile;
            EvdaNex.RTD.RTDHelper.LDSSettings.HandleMissingSelectedIndex = ViewModel.HandleMissingSelectedIndex;
            EvdaNex.RTD.RTDHelper.LDSSettings.DecimalPrecision = ViewModel.DecimalPrecision;
            // Persists all the values set above in one call and then closes the dialog.
            RTDHelper.SaveLDSSetings();
            Close();
        }

        /// <summary>
        /// Fills the missing-data handling ComboBox items.
        /// </summary>
        private void BindHandleComboBox()
        {
            // One ComboBoxItem is added per fill option name, in the order given. The list is
            // appended to without being cleared first.
            foreach (var name in Utilities.AddinConstants.FillOptionSetting)
            {
                var cbItem = new ComboBoxItem();
                cbItem.Content = name;
                ViewModel.HandleMissingDataSource.Add(cbItem);
            }
        }
    }
}
