/*
 * Lets the user edit the output and missing-data settings of one MpTimeSeries through a
 * BasketSettingsViewModel, which is bound as the DataContext. The constructor first gives the view
 * model its option lists and then copies the series' current values into it. Where the series has
 * no fill time unit or no trading pattern days, it first asks FeedDataService for the feed's
 * defaults. OK copies the edited values back onto the same series object and closes only when the
 * date options view model accepts its own update. Cancel just closes, but any feed defaults
 * written during loading stay on the series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Services;
using SelraVik.ViewModels;
using Helper = MIMICShared.Helper;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for BasketSettingsTS.xaml
    /// </summary>
    public partial class BasketSettingsTS
    {
        #region FIELDS

        private readonly MpTimeSeries _timeSeries;

        #endregion

        #region INSTANCE VARIABLES

        BasketSettingsViewModel ViewModel;

        #endregion

        public BasketSettingsTS(MpTimeSeries timeSeries)
        {
            InitializeComponent();

            // The view model is built from the same series object that this window later edits
            // directly through _timeSeries.
            ViewModel = new BasketSettingsViewModel(timeSeries);
            DataContext = ViewModel;

            // The option lists are set before PopulateUiFromTimeSeries runs, because that method
            // replaces the missing-data list for series that contain formulas.
            BindHandleComboBox();

            ViewModel.TimeUnitMaxValue = 100;
            BindTimeUnitsComboBox();
            BindForceTradingDaysComboBox();


            // This must be assigned before PopulateUiFromTimeSeries, which reads it throughout.
            // Without it that method would fail on the first access, and the error would only be
            // logged, leaving the dialog unfilled.
            _timeSeries = timeSeries;

            PopulateUiFromTimeSeries();

            // This runs after the series values have been copied into the view model, so it acts
            // on the loaded state.
            if (timeSeries.SeasonalAnalysisChecked)
            {
                ViewModel.setHourlyTable_Separa_DisplayHourEnding();
            }
        }

        /// <summary>
        /// Returns the address the user picked. It returns the passed clearCellRange unchanged when
        /// the left button is not pressed, when the prompt gives null or empty, or when anything in
        /// the try throws. For example, a null clearCellRange makes Trim throw, so the message box
        /// shows and null is returned.
        /// </summary>
        public static string SelectOwnerExcelRange(object sender, MouseButtonEventArgs e, Window owner, Window current,
            string clearCellRange)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentRange = string.Empty;
                const string text = "Select the range";
                const string title = "Select Range";
                try
                {
                    string address = clearCellRange.Trim();
                    ForRefEditHelper.hideWindow(owner, current);
                    currentRange = ForRefEditHelper.PromptForRangeAddress(title, text, address);
                    if (!string.IsNullOrEmpty(currentRange))
                    {
                        clearCellRange = currentRange;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("An error occurred when selecting the range.", "Range Error");
                }
                finally
                {
                    // This runs on every path through the try, including failure, so Excel is made
                    // interactive again and both windows are brought back.
                    Helper.ExcelApp.Interactive = true;

                    ForRefEditHelper.restoreWindow(owner, current);
                    current.Activate();
                }
            }

            return clearCellRange;
        }

        private void BtnSelectRange_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Writes the result back to the view model, so a cancelled or failed selection keeps
            // the previous range.
            ViewModel.ClearCellRange = SelectOwnerExcelRange(sender, e, Owner, this, ViewModel.ClearCellRange);
        }

        private void BindHandleComboBox()
        {
            var listHandleMissingData = new List<string>
            {
                "No Fill", "Skip All NaN's", "Skip Any NaN's", "Fill Blank", "Fill Zero", "Fill Forward", "Fill End",
                "Fill Backward", "Fill NaN"
            };

            ViewModel.HandleMissingData = listHandleMissingData;
        }

        private void BindTimeUnitsComboBox()
        {
            var listTimeUnitsValue = new List<string>
            {
                "Minutes", "Hours", "Days", "Weeks", "Months", "Quarters", "Years"
            };
            ViewModel.TimeUnitValue = listTimeUnitsValue;
        }

        private void BindForceTradingDaysComboBox()
        {
            var listForceTradingDays = new List<string>
            {
                "5", "7"
            };
            ViewModel.ForceTradingDaysValue = listForceTradingDays;
        }

        private void PopulateUiFromTimeSeries()
        {
            try
            {
                // A series with formulas gets corrections and latest-value-only forced off and
                // disabled, and only four fill options. The saved SelectedFillOption is still
                // applied below even if it is not among those four.
                if (_timeSeries.ContainsFormulas)
                {
                    ViewModel.ShowCorrections = false;
                    ViewModel.ShowCorrectionsIsEnabled = false;
                    ViewModel.LatestValueIsEnabled = false;
                    ViewModel.LatestValue = false;

                    //override the existing handle missing data options.
                    ViewModel.HandleMissingData = new List<string>
                    {
                        "No Fill", "Fill Forward", "Fill End", "Fill Backward"
                    };
                }
                else
                {
                    ViewModel.ShowCorrections = _timeSeries.ShowCorrections;
                    ViewModel.ShowCorrectionsIsEnabled = true;
                    ViewModel.LatestValue = _timeSeries.ShowMostRecentValueOnly;
                    ViewModel.LatestValueIsEnabled = true;
                }


                // Defaults are fetched with the series' own feed name and credentials and written
                // into the series itself, not just the view model.
                if (string.IsNullOrEmpty(_timeSeries.SelectedFillOptionTimeUnits))
                {
                    _timeSeries.SelectedFillOptionTimeUnits =
                        FeedDataService.GetDefaultTimeUnitForFeed(_timeSeries.FeedName, _timeSeries.Email,
                            _timeSeries.Password);
                }
                if (!_timeSeries.TradingPatternDays.HasValue)
                {
                    _timeSeries.TradingPatternDays = FeedDataService.GetDefaultTradingPatternDaysForFeed(
                        _timeSeries.FeedName, _timeSeries.Email, _timeSeries.Password);
                }

                ViewModel.HandleMissingDataSelected = _timeSeries.SelectedFillOption;
                ViewModel.TimeUnitValueSelected = _timeSeries.SelectedFillOptionTimeUnits;
                // Calling ToString on an int? without a value gives an empty string, which selects
                // "7". A stored 5 gives "5".
                ViewModel.ForceTradingSelectIndex = string.IsNullOrEmpty(_timeSeries.TradingPatternDays.ToString())
                    ? "7"
                    : _timeSeries.TradingPatternDays.ToString();
                ViewModel.ForceTradingCheck = _timeSeries.ForceTradingPatternDays;
                ViewModel.TimeUnitText = _timeSeries.SelectedFillOptionNumUnits.ToString();


                ViewModel.PlotHorizontal = _timeSeries.PlotHorizontal;
                ViewModel.ClearWorksheet = _timeSeries.ClearWorksheet;
                ViewModel.ClearCells = _timeSeries.ClearCells;
                ViewModel.ClearCellRange = _timeSeries.ClearCellRange;
                ViewModel.SeparateDatetime = _timeSeries.SeparateDateTime;
                ViewModel.SortAscending = _timeSeries.SortAscending;
                ViewModel.HourlyTable = _timeSeries.DateHourCross;
                ViewModel.DisplayHourEnding = _timeSeries.DisplayHourEnding;
                ViewModel.AutoFit = _timeSeries.AutoFit;
                ViewModel.ShowStats = _timeSeries.ShowStats;
                ViewModel.DecimalPrecision = _timeSeries.DecimalPrecision;
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining assignments after the failing one, but the
                // dialog still opens.
                Helper.LogError(ex);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Everything from here to the date options call is written to the series before that
            // call can reject the input.
            _timeSeries.PlotHorizontal = ViewModel.PlotHorizontal;
            _timeSeries.ShowCorrections = ViewModel.ShowCorrections;
            _timeSeries.ClearWorksheet = ViewModel.ClearWorksheet;
            _timeSeries.ClearCells = ViewModel.ClearCells;
            _timeSeries.ClearCellRange = ViewModel.ClearCellRange;
            _timeSeries.SortAscending = ViewModel.SortAscending;
            _timeSeries.AutoFit = ViewModel.AutoFit;
            _timeSeries.ShowStats = ViewModel.ShowStats;
            _timeSeries.DecimalPrecision = ViewModel.DecimalPrecision;
            _timeSeries.ShowMostRecentValueOnly = ViewModel.LatestValue;
            _timeSeries.DateHourCross = ViewModel.HourlyTable;
            _timeSeries.DisplayHourEnding = ViewModel.DisplayHourEnding;
            _timeSeries.SeparateDateTime = ViewModel.SeparateDatetime;

            _timeSeries.SelectedFillOption = ViewModel.HandleMissingDataSelected;

            int numUnit;
            // Parsing uses the invariant culture with NumberStyles.Integer. So " 12 " gives 12 and
            // "-3" gives -3, while "", "1.5" or "1,000" fall back to 1.
            if (int.TryParse(ViewModel.TimeUnitText,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out numUnit))
            {
                _timeSeries.SelectedFillOptionNumUnits = numUnit;
            }
            else
            {
                _timeSeries.SelectedFillOptionNumUnits = 1;
            }

            _timeSeries.SelectedFillOptionTimeUnits = ViewModel.TimeUnitValueSelected;
            _timeSeries.ForceTradingPatternDays = ViewModel.ForceTradingCheck;
            // The value comes from the "5"/"7" list or from the "7" fallback set during loading.
            _timeSeries.TradingPatternDays = int.Parse(ViewModel.ForceTradingSelectIndex);

            // If the date options update returns false, the window stays open, but the series
            // already holds the values assigned above.
            if (ViewModel.DateOptionsControlViewModel.UpdateTimeSeriesFromUi(_timeSeries))
            {
                Close();
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // No values are copied back here. Changes made only in the view model are dropped.
            Close();
        }

        private void DSTButton_Click(object sender, RoutedEventArgs e)
        {
            // The DST dialog is modal, owned by this window, and receives the same series object
            // rather than a copy made here.
            var displayExtraDst = new DisplayExtraDSTSetting(_timeSeries) {Owner = this};
            displayExtraDst.ShowDialog();
        }
    }
}
