using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using EvdaNex.RTD;
using MIMICWPFLib.ViewModel;
using SelraVik.Class;
using SelraVik.Models;
using Utilities;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Backs the global marketplace preferences dialog: loaded from RTDHelper.LDSSettings by
    /// GlobalSettingLoad, written back by the dialog's OK button.
    /// </summary>
    public class MarketplaceUserPreferencesViewModel : ViewModelBase
    {
        public MarketplaceUserPreferencesModel Model { get; set; }

        /// <summary>
        /// Items of the missing-data combo, in the order of AddinConstants.FillOptionSetting.
        /// </summary>
        public ObservableCollection<ComboBoxItem> HandleMissingDataSource { get; private set; }

        /// <summary>
        /// Names of the look-back periods, in TimePeriod order, for the period combo.
        /// </summary>
        public List<string> TimePeriodSource { get; private set; }

        public string SelectedFillOption { get; set; }

        public MarketplaceUserPreferencesViewModel()
        {
            Model = new MarketplaceUserPreferencesModel();
            HandleMissingDataSource = new ObservableCollection<ComboBoxItem>();
            TimePeriodSource = Enum.GetNames(typeof(TimePeriod)).ToList();
        }

        /// <summary>
        /// Fills every option from the stored global settings.
        /// </summary>
        public void GlobalSettingLoad()
        {
            var settings = RTDHelper.LDSSettings;
            FromDateEnabled = settings.FromDateEnabled;
            FromDateTime = settings.FromDateTime;
            ToDateEnabled = settings.ToDateEnabled;
            ToDateTime = settings.ToDateTime;
            SelectedNumOfTimePeriods = settings.SelectedNumOfTimePeriods;
            SelectedTimePeriodIndex = settings.SelectedTimePeriodIndex;
            NumOfTimePeriodsMaxValue = settings.NumOfTimePeriodsMaxValue;
            RelativeEnabled = settings.RelativeEnabled;
            TodayEnabled = settings.TodayEnabled;
            TodaySelected = settings.TodaySelected;
            RelativeSelected = settings.RelativeSelected;
            ExcludeFuturesChecked = settings.ExcludeFuturesChecked;
            FuturesOnlyChecked = settings.FuturesOnlyChecked;
            QuickSearchResultsGrouping = settings.QuickSearchResultsGrouping;
            ShowCorrectionChecked = settings.ShowCorrectionChecked;
            PlotHorizontalChecked = settings.PlotHorizontal;
            ClearWorksheetChecked = settings.ClearWorksheetChecked;
            SortAscendingChecked = settings.SortAscend;
            DisplayHourEndingChecked = settings.DisplayHourEndingChecked;
            SeparateDateandTimeChecked = settings.SeparateDateandTimeChecked;
            HourlyTableChecked = settings.HourlyTableChecked;
            ShowStatsChecked = settings.ShowStatsChecked;
            TimezoneSource = Utility4LDS.BuildTimeZones4UI();
            SelectedIndex = settings.SelectedIndex;
            TabIndex = settings.TabIndex;
            Browse = settings.Browse;
            History = settings.History;
            Favorite = settings.Favorite;
            Profile = settings.Profile;
            HandleMissingSelectedIndex = settings.HandleMissingSelectedIndex;
            SelectedFillOption = settings.SelectedFillOption;
            DecimalPrecision = settings.DecimalPrecision;
        }

        /// <summary>
        /// The fill option name at the given position of AddinConstants.FillOptionSetting; "No Fill"
        /// for a position outside it.
        /// </summary>
        public string getSelectedFillOption(int index)
        {
            if (index < 0 || index >= AddinConstants.FillOptionSetting.Length)
            {
                return AddinConstants.FillOptionSetting[0];
            }
            return AddinConstants.FillOptionSetting[index];
        }

        /// <summary>
        /// A relative range takes the number and kind of periods.
        /// </summary>
        public bool RelativeSelected
        {
            get { return Model.RelativeSelected; }
            set
            {
                Model.RelativeSelected = value;
                OnPropertyChanged("RelativeSelected");
                NumOfTimePeriodsEnabled = value;
                TimePeriodsEnabled = value;
            }
        }

        public bool FromDateEnabled
        {
            get { return Model.FromDateEnabled; }
            set { Model.FromDateEnabled = value; OnPropertyChanged("FromDateEnabled"); }
        }

        public DateTime FromDateTime
        {
            get { return Model.FromDateTime; }
            set { Model.FromDateTime = value; OnPropertyChanged("FromDateTime"); }
        }

        public bool ToDateEnabled
        {
            get { return Model.ToDateEnabled; }
            set { Model.ToDateEnabled = value; OnPropertyChanged("ToDateEnabled"); }
        }

        public DateTime ToDateTime
        {
            get { return Model.ToDateTime; }
            set { Model.ToDateTime = value; OnPropertyChanged("ToDateTime"); }
        }

        public bool TodaySelected
        {
            get { return Model.TodaySelected; }
            set { Model.TodaySelected = value; OnPropertyChanged("TodaySelected"); }
        }

        public bool TodayEnabled
        {
            get { return Model.TodayEnabled; }
            set { Model.TodayEnabled = value; OnPropertyChanged("TodayEnabled"); }
        }

        public bool RelativeEnabled
        {
            get { return Model.RelativeEnabled; }
            set { Model.RelativeEnabled = value; OnPropertyChanged("RelativeEnabled"); }
        }

        public int SelectedTimePeriodIndex
        {
            get { return Model.SelectedTimePeriodIndex; }
            set { Model.SelectedTimePeriodIndex = value; OnPropertyChanged("SelectedTimePeriodIndex"); }
        }

        public int SelectedNumOfTimePeriods
        {
            get { return Model.SelectedNumOfTimePeriods; }
            set { Model.SelectedNumOfTimePeriods = value; OnPropertyChanged("SelectedNumOfTimePeriods"); }
        }

        public bool TimePeriodsEnabled
        {
            get { return Model.TimePeriodsEnabled; }
            set { Model.TimePeriodsEnabled = value; OnPropertyChanged("TimePeriodsEnabled"); }
        }

        public int NumOfTimePeriodsMaxValue
        {
            get { return Model.NumOfTimePeriodsMaxValue; }
            set { Model.NumOfTimePeriodsMaxValue = value; OnPropertyChanged("NumOfTimePeriodsMaxValue"); }
        }

        public bool NumOfTimePeriodsEnabled
        {
            get { return Model.NumOfTimePeriodsEnabled; }
            set { Model.NumOfTimePeriodsEnabled = value; OnPropertyChanged("NumOfTimePeriodsEnabled"); }
        }

        public bool ExcludeFuturesChecked
        {
            get { return Model.ExcludeFuturesChecked; }
            set { Model.ExcludeFuturesChecked = value; OnPropertyChanged("ExcludeFuturesChecked"); }
        }

        public bool FuturesOnlyChecked
        {
            get { return Model.FuturesOnlyChecked; }
            set { Model.FuturesOnlyChecked = value; OnPropertyChanged("FuturesOnlyChecked"); }
        }

        public bool QuickSearchResultsGrouping
        {
            get { return Model.QuickSearchResultsGrouping; }
            set { Model.QuickSearchResultsGrouping = value; OnPropertyChanged("QuickSearchResultsGrouping"); }
        }

        public bool ShowCorrectionChecked
        {
            get { return Model.ShowCorrectionChecked; }
            set { Model.ShowCorrectionChecked = value; OnPropertyChanged("ShowCorrectionChecked"); }
        }

        public bool PlotHorizontalChecked
        {
            get { return Model.PlotHorizontalChecked; }
            set { Model.PlotHorizontalChecked = value; OnPropertyChanged("PlotHorizontalChecked"); }
        }

        public bool ClearWorksheetChecked
        {
            get { return Model.ClearWorksheetChecked; }
            set { Model.ClearWorksheetChecked = value; OnPropertyChanged("ClearWorksheetChecked"); }
        }

        public bool SortAscendingChecked
        {
            get { return Model.SortAscendingChecked; }
            set { Model.SortAscendingChecked = value; OnPropertyChanged("SortAscendingChecked"); }
        }

        public bool DisplayHourEndingChecked
        {
            get { return Model.DisplayHourEndingChecked; }
            set { Model.DisplayHourEndingChecked = value; OnPropertyChanged("DisplayHourEndingChecked"); }
        }

        public bool SeparateDateandTimeChecked
        {
            get { return Model.SeparateDateandTimeChecked; }
            set { Model.SeparateDateandTimeChecked = value; OnPropertyChanged("SeparateDateandTimeChecked"); }
        }

        public bool HourlyTableChecked
        {
            get { return Model.HourlyTableChecked; }
            set { Model.HourlyTableChecked = value; OnPropertyChanged("HourlyTableChecked"); }
        }

        public bool ShowStatsChecked
        {
            get { return Model.ShowStatsChecked; }
            set { Model.ShowStatsChecked = value; OnPropertyChanged("ShowStatsChecked"); }
        }

        public List<MyTimeZone> TimezoneSource
        {
            get { return Model.TimezoneSource; }
            set { Model.TimezoneSource = value; OnPropertyChanged("TimezoneSource"); }
        }

        public int SelectedIndex
        {
            get { return Model.SelectedIndex; }
            set { Model.SelectedIndex = value; OnPropertyChanged("SelectedIndex"); }
        }

        public bool Browse
        {
            get { return Model.Browse; }
            set { Model.Browse = value; OnPropertyChanged("Browse"); }
        }

        public bool History
        {
            get { return Model.History; }
            set { Model.History = value; OnPropertyChanged("History"); }
        }

        public bool Favorite
        {
            get { return Model.Favorite; }
            set { Model.Favorite = value; OnPropertyChanged("Favorite"); }
        }

        public bool Profile
        {
            get { return Model.Profile; }
            set { Model.Profile = value; OnPropertyChanged("Profile"); }
        }

        public int TabIndex
        {
            get { return Model.TabIndex; }
            set { Model.TabIndex = value; OnPropertyChanged("TabIndex"); }
        }

        public int HandleMissingSelectedIndex
        {
            get { return Model.HandleMissingSelectedIndex; }
            set { Model.HandleMissingSelectedIndex = value; OnPropertyChanged("HandleMissingSelectedIndex"); }
        }

        public int DecimalPrecision
        {
            get { return Model.DecimalPrecision; }
            set { Model.DecimalPrecision = value; OnPropertyChanged("DecimalPrecision"); }
        }
    }
}
