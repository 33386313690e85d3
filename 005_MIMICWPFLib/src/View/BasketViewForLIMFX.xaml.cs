/*
 * Code-behind for a basket user control backed by a BasketViewModelForLIMFX. Its buttons add a
 * typed query, clear the basket, remove selected rows, show the built query and open a basket
 * settings dialog. That dialog edits the view model's BasketSettings object in place through
 * binding. So the control copies the settings into private fields before opening the dialog and
 * writes them back when the dialog is not accepted. A combo box of execution units also sets the
 * limit of the unit-count spinner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MIMICWPFLib.ViewModel;
using Utilities;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for BasketViewForLimfx.xaml
    /// </summary>
    public partial class BasketViewForLIMFX
    {
        /// <summary>
        /// Snapshot of BasketSettings taken by StorePreviousSettings. Each field mirrors one
        /// property and is read back only by the restore branch of ShowBasketSettings. The fields
        /// are overwritten each time the dialog opens.
        /// </summary>
        private int _numOfDaysPerWeek;
        private int _relativeTimeValue;
        private int _selectedExecUnitCount;
        private bool _seasonalAnalysis;
        private bool _ascendingSort;
        private bool _showSummary;
        private bool _forceTp;
        private bool _applyFormat;
        private bool _clearWs;
        private bool _hourEnding;
        private bool _hourlyTable;
        private bool _showHorizontalPlot;
        private bool _hideDateTime;
        private bool _separateDateTime;
        private bool _relativeChecked;
        private bool _todayChecked;
        private bool _skipAllWeekEnds;
        private bool _fillSparseData;
        private string _selectedYear;
        private string _selectedNaNFill;
        private string _selectedExecUnit;
        private DateTime _startDate;
        /// <summary>
        /// Holds the EndDate value of DateOptions.
        /// </summary>
        private DateTime _dateTime;
        private int _precision;
        private bool _reverseSeasonal;
        private bool _compactPlot;


        /// <summary>
        /// <BasketViewForLIMFX> constructor 
        /// </BasketViewForLIMFX>
        public BasketViewForLIMFX()
        {
            InitializeComponent();
        }

        #region EventHandlers
        /// <summary>
        /// <DeleteClick> event handler 
        /// </DeleteClick>
        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            ViewModel.Remove(basketDG.SelectedItems);
        }


        private void ShowBasketSettings(object sender, RoutedEventArgs e)
        {
            BasketSettings basketSettings = ViewModel.BasketSettings;

            // The snapshot must be taken before the dialog is built. The dialog's DataContext is
            // this same object, so any edit reaches it immediately.
            StorePreviousSettings(basketSettings);

            // Nested initializers disable three controls on the options window. compactPlot is
            // disabled here, yet its value is still snapshotted and restored.
            var boption = new BasketOptions
            {
                DataContext = basketSettings,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                autofit =
                {
                    IsEnabled = false
                },
                hideHeader =
                {
                    IsEnabled = false
                },
                compactPlot =
                {
                    IsEnabled = false
                }
            };
            bool? result = boption.ShowDialog();
            
            // Restores every snapshotted value unless the dialog returned true. Cancelling or
            // closing the window gives false, which undoes edits made while it was open.
            if (result != true || result == false)
            {

                basketSettings.DateOptions.SeasonalAnalysis = _seasonalAnalysis;
                basketSettings.DateOptions.StartDate = _startDate;
                basketSettings.DateOptions.EndDate = _dateTime;
                basketSettings.DateOptions.RelativeChecked = _relativeChecked;
                basketSettings.DateOptions.TodayChecked = _todayChecked;
                basketSettings.DateOptions.RelativeTimeValue = _relativeTimeValue;
                basketSettings.DateOptions.SelectedItem = _selectedYear;
                basketSettings.SheetOptions.SelectedNaNFill = _selectedNaNFill;
                basketSettings.SheetOptions.SkipAllWeekEnds = _skipAllWeekEnds;
                basketSettings.SheetOptions.FillSparseData = _fillSparseData;
                basketSettings.SheetOptions.SelectedExecUnit = _selectedExecUnit;
                basketSettings.SheetOptions.SelectedExecUnitCount = _selectedExecUnitCount;
                basketSettings.ReportOptions.SelectedPrecision = _precision;
                basketSettings.ReportOptions.SortAscending = _ascendingSort;
                basketSettings.ReportOptions.ShowSummary = _showSummary;
                basketSettings.ReportOptions.ForceTP = _forceTp;
                basketSettings.ReportOptions.NumOfDaysPerWeek = _numOfDaysPerWeek;
                basketSettings.ReportOptions.ShowHorizontalPlot = _showHorizontalPlot;
                basketSettings.ReportOptions.CompactPlot = _compactPlot;
                basketSettings.ReportOptions.HideDateTime = _hideDateTime;
                basketSettings.ReportOptions.SeparateDateTime = _separateDateTime;
                basketSettings.ReportOptions.ApplyFormat = _applyFormat;
                basketSettings.ReportOptions.ClearWorksheet = _clearWs;
                basketSettings.ReportOptions.DisplayHourEnding = _hourEnding;
                basketSettings.ReportOptions.HourlyTable = _hourlyTable;
                basketSettings.ReportOptions.ReverseSeasonal = _reverseSeasonal;
            }
        }


        /// <summary>
        /// Copies the current settings into the fields one to one. This list must match the restore
        /// block in ShowBasketSettings. A property left out of either place keeps a cancelled
        /// change, and a setting added to BasketSettings needs a line in both.
        /// </summary>
        private void StorePreviousSettings(BasketSettings basketSettings)
        {


            _seasonalAnalysis = basketSettings.DateOptions.SeasonalAnalysis;
            _startDate = basketSettings.DateOptions.StartDate;
            _dateTime = basketSettings.DateOptions.EndDate;
            _relativeChecked = basketSettings.DateOptions.RelativeChecked;
            _todayChecked = basketSettings.DateOptions.TodayChecked;
            _relativeTimeValue = basketSettings.DateOptions.RelativeTimeValue;
            _selectedYear = basketSettings.DateOptions.SelectedItem;
            _selectedNaNFill = basketSettings.SheetOptions.SelectedNaNFill;
            _skipAllWeekEnds = basketSettings.SheetOptions.SkipAllWeekEnds;
            _fillSparseData = basketSettings.SheetOptions.FillSparseData;
            _selectedExecUnit = basketSettings.SheetOptions.SelectedExecUnit;
            _selectedExecUnitCount = basketSettings.SheetOptions.SelectedExecUnitCount;
            _precision = basketSettings.ReportOptions.SelectedPrecision;
            _ascendingSort = basketSettings.ReportOptions.SortAscending;
            _showSummary = basketSettings.ReportOptions.ShowSummary;
            _forceTp = basketSettings.ReportOptions.ForceTP;
            _numOfDaysPerWeek = basketSettings.ReportOptions.NumOfDaysPerWeek;
            _showHorizontalPlot = basketSettings.ReportOptions.ShowHorizontalPlot;
            _compactPlot = basketSettings.ReportOptions.CompactPlot;
            _hideDateTime = basketSettings.ReportOptions.HideDateTime;
            _separateDateTime = basketSettings.ReportOptions.SeparateDateTime;
            _applyFormat = basketSettings.ReportOptions.ApplyFormat;
            _clearWs = basketSettings.ReportOptions.ClearWorksheet;
            _hourEnding = basketSettings.ReportOptions.DisplayHourEnding;
            _hourlyTable = basketSettings.ReportOptions.HourlyTable;
            _reverseSeasonal = basketSettings.ReportOptions.ReverseSeasonal;

        }

        private void BtnClearClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearBasket();
        }

        private void BtnAddQueryClick(object sender, RoutedEventArgs e)
        {
            // Trimming and writing the text back means whitespace-only input such as "   " is
            // rejected as empty, and the box shows the trimmed text.
            EnteredQuery.Text = EnteredQuery.Text.Trim();
            if (string.IsNullOrEmpty(EnteredQuery.Text))
            {
                MessageBox.Show("Cannot add empty string.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                EnteredQuery.Focus();
                return;
            }


            // Reached only with non-empty trimmed text.
            ViewModel.AddQuery();
        }
        #endregion EventHandlers



        private BasketViewModelForLIMFX ViewModel
        {
            // This is a direct cast: a DataContext of another type throws InvalidCastException,
            // while a null DataContext yields null.
            get { return (BasketViewModelForLIMFX) DataContext; }
        }

        private void ExecUnitSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is read as a string. A null or non-string value matches no case and
            // fails the check below, so the spinner is left unchanged.
            string selectedExecUnit = ExecUnitcombobox.SelectedValue as string;

            // Each limit is the unit count times 200: Weeks allow 10400, Months 2400, Years 200
            // and Days 73000. "All Data" disables the spinner instead of changing its limit.
            switch (selectedExecUnit)
            {
                case "Weeks":
                    ExecUnitCount.Maximum = 52*200;
                    break;
                case "Months":
                    ExecUnitCount.Maximum = 12*200;
                    break;
                case "Years":
                    ExecUnitCount.Maximum = 200;
                    break;
                case "Days":
                    ExecUnitCount.Maximum = 365*200;
                    break;
                case "All Data":
                    ExecUnitCount.IsEnabled = false;
                    break;
            }

            // Any other non-empty value enables the spinner again. Moving from "All Data" to
            // "Months" makes it editable with a maximum of 2400. An unlisted non-empty value also
            // enables it but keeps the previous maximum.
            if (!string.IsNullOrEmpty(selectedExecUnit) && !selectedExecUnit.Equals("All Data"))
            {
                ExecUnitCount.IsEnabled = true;
            }
        }

        private void BtnShowQueryClick(object sender, RoutedEventArgs e)
        {
            // Only the Market function builds a real query; every other function shows this
            // fallback text.
            string queryString = "Query not available!";
            if (ViewModel.SelectedFunction == AddinConstants.Functions.Market)
            {
                queryString = ViewModel.BuildQueryStringForLIMSR_LIMFX();
            }

            // The dialog has no owner set and blocks until closed.
            var dialog= new ShowQueryDialog(queryString);
            
            dialog.ShowDialog();

        }
    }
}
