/*
 * Holds the options edited for one time series and exposes each one as a bindable property over a
 * private BasketSettingsModel. The constructor seeds auto-fit, stats and decimal precision from
 * the given MpTimeSeries and builds a date options view model from the same series. Every other
 * setting starts from the model's own defaults. Most setters store the value and raise a change
 * notification only when it differs. Several also link settings: the two clear modes exclude each
 * other, HourlyTable and DisplayHourEnding force the separate date/time column on and lock it, and
 * the missing-data and time-unit choices decide which inputs are enabled and how large an amount
 * may be.
 */
using System;
using System.Collections.Generic;

using SelraVik.Class;
using SelraVik.Models;

namespace SelraVik.ViewModels
{
    public class BasketSettingsViewModel : MIMICWPFLib.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Set by the public constructor, which reads three settings from it into Model; nothing in
        /// this class writes them back to the series.
        /// </summary>
        public MpTimeSeries TimeSeries { get; set; }
        public DateOptionsControlViewModel DateOptionsControlViewModel { get; set; }
        /// <summary>
        /// Created at field initialization, so it exists before the constructor writes the three
        /// time-series values into it; all other settings keep whatever BasketSettingsModel starts
        /// with.
        /// </summary>
        BasketSettingsModel Model = new BasketSettingsModel();


        #region Constructors

        /// <summary>
        /// Private and empty, so code outside this class can only create an instance through the
        /// constructor that takes a time series.
        /// </summary>
        private BasketSettingsViewModel()
        {
            
        }

        /// <summary>
        /// timeSeries must be non-null, because its AutoFit, ShowStats and DecimalPrecision are
        /// read directly with no check.
        /// </summary>
        public BasketSettingsViewModel(MpTimeSeries timeSeries)
        {
            this.TimeSeries = timeSeries;

            // Writes the model fields rather than the properties, so no change notifications are
            // raised during construction.
            Model.Autofit = timeSeries.AutoFit;
            Model.ShowStats = timeSeries.ShowStats;
            Model.DecimalPrecision = timeSeries.DecimalPrecision;

            // Built from the same series, so the date options and these settings start from one
            // source.
            DateOptionsControlViewModel = new DateOptionsControlViewModel(timeSeries);
        }

        #endregion

        #region Options UI Properties

        public string ForceTradingSelectIndex
        {
            get {
                return Model.ForceTradingSelectIndex;
            }
            set
            {
                if (Model.ForceTradingSelectIndex != value)
                {
                    Model.ForceTradingSelectIndex = value;
                    OnPropertyChanged("ForceTradingSelectIndex");
                }
            }
        }

        /// <summary>
        /// There is no equality check, so assigning even the same list raises notifications.
        /// ForceTradingSelectIndex is raised as well, so bindings on the selection are read again
        /// whenever the list behind it is replaced.
        /// </summary>
        public List<string> ForceTradingDaysValue
        {
            get {
                return Model.ForceTradingDaysValue;
            }
            set
            {
                Model.ForceTradingDaysValue = value;
                OnPropertyChanged("ForceTradingSelectIndex");
                OnPropertyChanged("ForceTradingDaysValue");
            }
        }

        public bool ForceTradingCheck
        {
            get
            {
                return Model.ForceTradingCheck;
            }
            set
            {
                if (Model.ForceTradingCheck != value)
                {
                    Model.ForceTradingCheck = value;
                    OnPropertyChanged("ForceTradingCheck");
                }
            }
        }

        public bool LatestValueIsEnabled
        {
            get
            {
                return Model.LatestValueIsEnabled;
            }
            set
            {
                if (Model.LatestValueIsEnabled != value)
                {
                    Model.LatestValueIsEnabled = value;
                    OnPropertyChanged("LatestValueIsEnabled");
                }
            }
        }

        public bool LatestValue
        {
            get
            {
                return Model.LatestValue;
            }
            set
            {
                if (Model.LatestValue != value)
                {
                    Model.LatestValue = value;
                    OnPropertyChanged("LatestValue");
                }
            }
        }

        /// <summary>
        /// AutoFit, ShowStats and DecimalPrecision skip the equality check that most other setters
        /// use, so every assignment raises a notification, even when the value is unchanged.
        /// </summary>
        public bool AutoFit
        {
            get
            {
                return Model.Autofit;
            }
            set
            {
                Model.Autofit = value;
                OnPropertyChanged("AutoFit");
            }
        }

        public bool ShowStats
        {
            get
            {
                return Model.ShowStats;
            }
            set
            {
                Model.ShowStats = value;
                OnPropertyChanged("ShowStats");
            }
        }

        /// <summary>
        /// There is no range check here; any integer bound to it is stored as given.
        /// </summary>
        public int DecimalPrecision
        {
            get
            {
                return Model.DecimalPrecision;
            }
            set
            {
                Model.DecimalPrecision = value;
                OnPropertyChanged("DecimalPrecision");
            }
        }

        public bool PlotHorizontal
        {
            get
            {
                return Model.PlotHorizontal;
            }
            set
            {
                if (Model.PlotHorizontal != value)
                {
                    Model.PlotHorizontal = value;
                    OnPropertyChanged("PlotHorizontal");
                }
            }
        }

        public bool ShowCorrections
        {
            get
            {
                return Model.ShowCorrections;
            }
            set
            {
                if (Model.ShowCorrections != value)
                {
                    Model.ShowCorrections = value;
                    OnPropertyChanged("ShowCorrections");
                }
            }
        }

        /// <summary>
        /// This is mutually exclusive with ClearCells: turning it on switches ClearCells off
        /// through that setter, which also empties ClearCellRange. Example: with ClearCells true
        /// and range A1:B5, setting ClearWorksheet true leaves ClearCells false and ClearCellRange
        /// empty.
        /// </summary>
        public bool ClearWorksheet
        {
            get
            {
                return Model.ClearWorksheet;
            }
            set
            {
                if (Model.ClearWorksheet != value)
                {
                    Model.ClearWorksheet = value;
                    if (Model.ClearWorksheet)
                    {
                        // Goes through the property, not Model, so the ClearCells setter's own
                        // rules and notification run; the equality guards stop the two setters
                        // from calling each other again after one step.
                        ClearCells = false;
                    }
                    OnPropertyChanged("ClearWorksheet");
                }
            }
        }

        public bool ClearCells
        {
            get
            {

                return Model.ClearCells;
            }
            // Turning this on switches ClearWorksheet off. Turning it off discards any typed
            // range, so a cell range is never kept while cell clearing is off.
            set
            {
                if (Model.ClearCells != value)
                {
                    Model.ClearCells = value;
                    if (Model.ClearCells)
                    {
                        ClearWorksheet = false;
                    }
                    else
                    {
                        ClearCellRange = "";
                    }
                    OnPropertyChanged("ClearCells");
                }
            }
        }

        public string ClearCellRange
        {
            get
            {
                // A null model value reads as empty, but the setter compares against the raw model
                // value. So assigning empty while the model holds null still counts as a change,
                // stores empty and raises a notification.
                return Model.ClearCellRange ?? "";
            }
            set
            {
                if (Model.ClearCellRange != value)
                {
                    Model.ClearCellRange = value;
                    OnPropertyChanged("ClearCellRange");
                }
            }
        }

        public bool SortAscending
        {
            get
            {
                return Model.SortAscending;
            }
            set
            {
                if (Model.SortAscending != value)
                {
                    Model.SortAscending = value;
                    OnPropertyChanged("SortAscending");
                }
            }
        }

        public bool DisplayHourEnding
        {
            get
            {
                return Model.DisplayHourEnding;
            }
            // There is no equality guard, so every assignment applies the side effects below
            // again.
            set
            {
                if (value == true)
                {
                    // The flag is stored before the column settings change, so the
                    // SeparateDatetimeIsEnabled getter already sees DisplayHourEnding as true when
                    // its notification is read.
                    Model.DisplayHourEnding = value;

                    // Enforces that Y/N is always true when display hour ending is set to true
                    SeparateDatetime = true;
                    SeparateDatetimeIsEnabled = false;

                    // These explicit notifications may repeat ones the inner setters already
                    // raised; a duplicate only makes bindings read the value again.
                    OnPropertyChanged("DisplayHourEnding");
                    OnPropertyChanged("SeparateDatetime");
                    OnPropertyChanged("SeparateDatetimeIsEnabled");
                }
                else
                {
                    // Only the model's enable flag is restored and SeparateDatetime keeps its
                    // value. While HourlyTable is on, the SeparateDatetimeIsEnabled getter still
                    // reports false, so turning this off alone does not unlock the column.
                    Model.DisplayHourEnding = value;

                    // Sets Seacond column to be enabled again and do not change Y/N state
                    SeparateDatetimeIsEnabled = true;

                    OnPropertyChanged("DisplayHourEnding");
                    OnPropertyChanged("SeparateDatetimeIsEnabled");
                }
            }
        }

        public bool DisplayHourEndingEnabled
        {
            get
            {
                return Model.DisplayHourEndingEnabled;
            }
            set
            {
                if (Model.DisplayHourEndingEnabled != value)
                {
                    Model.DisplayHourEndingEnabled = value;
                    OnPropertyChanged("DisplayHourEndingEnabled");
                }
            }
        }

        public bool SeparateDatetimeIsEnabled
        {
            get
            {
                // The stored flag is combined with both locking options, so the column is editable
                // only when the flag is set and neither HourlyTable nor DisplayHourEnding is on.
                // Example: flag true, HourlyTable false and DisplayHourEnding true gives false.
                return Model.SeparateDatetimeIsEnabled && !HourlyTable && !DisplayHourEnding;
            }
            set
            {
                // The guard compares the raw model flag, not the combined value the getter
                // returns.
                if (Model.SeparateDatetimeIsEnabled != value)
                {
                    Model.SeparateDatetimeIsEnabled = value;
                    OnPropertyChanged("SeparateDatetimeIsEnabled");
                }
            }
        }

        public bool SeparateDatetime
        {
            get
            {
                return Model.SeparateDatetime;
            }
            set
            {
                if (Model.SeparateDatetime != value)
                {
                    Model.SeparateDatetime = value;
                    OnPropertyChanged("SeparateDatetime");
                }
            }
        }

        public bool HourlyTableEnabled
        {
            get
            {
                return Model.HourlyTableEnabled;
            }
            set
            {
                if (Model.HourlyTableEnabled != value)
                {
                    Model.HourlyTableEnabled = value;
                    OnPropertyChanged("HourlyTableEnabled");
                }
            }
        }

        public bool HourlyTable
        {
            get
            {
                return Model.HourlyTable;
            }
            set
            {
                // This follows the same locking rule as DisplayHourEnding but is guarded, so
                // assigning the current value again does nothing.
                if (Model.HourlyTable != value)
                {
                    if (value == true)
                    {
                        Model.HourlyTable = value;

                        // Enforces that Y/N is always true when hourly table is set to true
                        SeparateDatetime = true;
                        SeparateDatetimeIsEnabled = false;

                        OnPropertyChanged("SeparateDatetime");
                        OnPropertyChanged("SeparateDatetimeIsEnabled");
                        OnPropertyChanged("HourlyTable");
                    }
                    else
                    {
                        // As with DisplayHourEnding, the model flag is enabled again, but the
                        // getter stays false while DisplayHourEnding is still on.
                        Model.HourlyTable = value;

                        // Sets Seacond column to be enabled again and do not change Y/N state
                        SeparateDatetimeIsEnabled = true;

                        OnPropertyChanged("SeparateDatetimeIsEnabled");
                        OnPropertyChanged("HourlyTable");
                    }
                }
            }
        }

        public List<string> HandleMissingData
        {
            get
            {
                return Model.HandleMissingData;
            }
            set
            {
                // Compares list references, so a different list with the same items still counts
                // as a change.
                if (Model.HandleMissingData != value)
                {
                    Model.HandleMissingData = value;
                    OnPropertyChanged("HandleMissingData");
                }
            }
        }

        public string HandleMissingDataSelected
        {
            get
            {
                return Model.HandleMissingDataSelected;
            }
            set
            {
                if (Model.HandleMissingDataSelected != value)
                {
                    // The value must be non-null whenever it differs from the current selection,
                    // since Equals is called on it. "No Fill" disables both time-unit inputs; any
                    // other choice enables them.
                    if (value.Equals("No Fill"))
                    {
                        TimeUnitTextIsEnabled = false;
                        TimeUnitValueIsEnabled = false;
                    }
                    else
                    {
                        TimeUnitTextIsEnabled = true;
                        TimeUnitValueIsEnabled = true;
                    }
                    
                    // The enable flags are set before the selection is stored, and all three names
                    // are raised afterwards, so views refresh even when the inner setters have
                    // already notified.
                    Model.HandleMissingDataSelected = value;
                    OnPropertyChanged("HandleMissingDataSelected");
                    OnPropertyChanged("TimeUnitTextIsEnabled");
                    OnPropertyChanged("TimeUnitValueIsEnabled");
                }
            }
        }

        public bool TimeUnitTextIsEnabled
        {
            get
            {
                return Model.TimeUnitTextIsEnabled;
            }
            set
            {
                if (Model.TimeUnitTextIsEnabled != value)
                {
                    Model.TimeUnitTextIsEnabled = value;
                    OnPropertyChanged("TimeUnitTextIsEnabled");
                }
            }
        }

        public bool TimeUnitValueIsEnabled
        {
            get
            {
                return Model.TimeUnitValueIsEnabled;
            }
            set
            {
                if (Model.TimeUnitValueIsEnabled != value)
                {
                    Model.TimeUnitValueIsEnabled = value;
                    OnPropertyChanged("TimeUnitValueIsEnabled");
                }
            }
        }

        public List<string> TimeUnitValue
        {
            get
            {
                return Model.TimeUnitValue;
            }
            set
            {
                if (Model.TimeUnitValue != value)
                {
                    Model.TimeUnitValue = value;
                    OnPropertyChanged("TimeUnitValue");
                }
            }
        }

        public string TimeUnitValueSelected
        {
            get
            {
                return Model.TimeUnitValueSelected;
            }
            set
            {
                if (Model.TimeUnitValueSelected != value)
                {
                    // The maximum is adjusted before the new unit is stored. Example: switching
                    // from "Days" to "Months" lowers TimeUnitMaxValue from 1000 to 100 and raises
                    // its notification.
                    TimeUnit_SelectionChanged(value);
                    Model.TimeUnitValueSelected = value;
                    OnPropertyChanged("TimeUnitValueSelected");
                }
            }
        }

        /// <summary>
        /// Maps a unit name to the largest amount allowed: 1000 for minutes, hours, days and weeks,
        /// and 100 for months, quarters and years. Any other string, including null, matches no
        /// case and leaves TimeUnitMaxValue unchanged.
        /// </summary>
        private void TimeUnit_SelectionChanged(string value)
        {
            switch (value)
            {
                case "Minutes":
                case "Hours":
                case "Weeks":
                case "Days":
                    {
                        TimeUnitMaxValue = 1000;
                        break;
                    }
                case "Years":
                case "Months":
                case "Quarters":
                    {
                        TimeUnitMaxValue = 100;
                        break;
                    }
            }
        }

        /// <summary>
        /// In this class it changes only through TimeUnit_SelectionChanged; its starting value
        /// comes from the model.
        /// </summary>
        public int TimeUnitMaxValue
        {
            get
            {
                return Model.TimeUnitMaxValue;
            }
            set
            {
                if (Model.TimeUnitMaxValue != value)
                {
                   Model.TimeUnitMaxValue = value;
                    OnPropertyChanged("TimeUnitMaxValue");
                }
            }
        }

        public string TimeUnitText
        {
            get
            {
                return Model.TimeUnitText;
            }
            set
            {
                if (Model.TimeUnitText != value)
                {
                    Model.TimeUnitText = value;
                    OnPropertyChanged("TimeUnitText");
                }
            }
        }

        public bool ShowCorrectionsIsEnabled
        {
            get
            {
                return Model.ShowCorrectionsIsEnabled;
            }
            set
            {
                if (Model.ShowCorrectionsIsEnabled != value)
                {
                    Model.ShowCorrectionsIsEnabled = value;
                    OnPropertyChanged("ShowCorrectionsIsEnabled");
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns off hourly table, hour ending and separate date/time, and disables all three
        /// controls, by writing Model directly. No setter runs, so none of the linking rules above
        /// apply and no change notifications are raised for these properties.
        /// </summary>
        public void setHourlyTable_Separa_DisplayHourEnding()
        {
            Model.DisplayHourEnding = false;
            Model.HourlyTable = false;
            Model.SeparateDatetime = false;
            // With this model flag false, the SeparateDatetimeIsEnabled getter reports false
            // whatever the other two flags hold.
            Model.SeparateDatetimeIsEnabled = false;
            Model.DisplayHourEndingEnabled = false;
            Model.HourlyTableEnabled = false;
        }
    }
}
