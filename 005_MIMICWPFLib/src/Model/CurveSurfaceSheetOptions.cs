/*
 * Holds the options for a curve/surface sheet output and seeds them from the user's saved
 * preferences. The constructor copies preferences from the container's UserSettingsViewModel and
 * subscribes to the PreferencesLoaded event, so each later preference load copies them again for
 * as long as UseDefaultValues stays true. Most setters raise property-change notifications for
 * binding, and setting ClearWorksheetCellSpecified to true also turns ClearWorksheet off.
 */
using MIMICShared.Model;
using MIMICShared.ViewModel;
using MIMICWPFLib.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using System.Collections.Generic;
using static Utilities.AddinConstants;
using Utilities;

namespace MIMICWPFLib.Model
{
    public class CurveSurfaceSheetOptions : ModelBase
    {
        public CurveSurfaceSheetOptions()
        {
            var viewModel = UnityUtils.UnityContainer.Resolve<UserSettingsViewModel>();
            // Must be set before the first copy, because UpdateCurveSettingPreferences does
            // nothing while UseDefaultValues is false; it also means the DEFAULT_PRECISION start
            // value of _precison is replaced at once by the preference.
            UseDefaultValues = true;
            UpdateCurveSettingPreferences(viewModel);
            UnityUtils.UnityContainer.Resolve <IEventAggregator>().GetEvent<PreferencesLoaded>().Subscribe(UpdateCurveSettingPreferences);
        }
        /// <summary>
        /// Copies only while UseDefaultValues is true, so once a caller clears that flag, edited
        /// options survive later PreferencesLoaded events. Two flags are inverted:
        /// ShowHorizontalPlot true gives ShowContractMonthVertical false, and AscendingSort true
        /// gives SortTransactionDescend false.
        /// </summary>
        private void UpdateCurveSettingPreferences(UserSettingsViewModel viewModel)
        {
            if (UseDefaultValues)
            {
                ShowContractMonthVertical = !viewModel.ShowHorizontalPlot;
                SortTransactionDescend = !viewModel.AscendingSort;
                ClearWorksheet = viewModel.ClearWorksheet;
                ApplyFormat = viewModel.ApplyFormat;
                SelectedPrecision = viewModel.SelectedPrecision;                
            }
        }

        public bool OffsetSpecified;
        public int OutputOffCol;
        public int OutputOffRow;
        public bool ShowContractMonthVertical { get; set; }
        public bool SortTransactionDescend { get; set; }
        public bool ApplyFormat { get; set; }
        public bool UseDefaultValues { get; set; }

        private int _precison = DEFAULT_PRECISION;
        private bool _clearWorksheet;
        private bool _clearWorksheetCellSpecified;
        private string _clearWorksheetCellStr;
        private bool _compactPlot;

        public bool CSSortContractsDescending { get; set; }

        public bool CompactPlot
        {
            get { return _compactPlot; }
            set { _compactPlot = value; OnPropertyChanged(nameof(CompactPlot)); }
        }

        public bool ClearWorksheet
        {
            get
            {
                return _clearWorksheet;
            }
            set
            {
                _clearWorksheet = value; OnPropertyChanged(nameof(ClearWorksheet));
            }
        }
        public bool ClearWorksheetCellSpecified
        {
            get { return _clearWorksheetCellSpecified; }
            set
            {
                _clearWorksheetCellSpecified = value;
                OnPropertyChanged(nameof(ClearWorksheetCellSpecified));
                // Choosing a specific clear-cell switches whole-sheet clearing off; setting
                // ClearWorksheet back to true later does not reset this flag.
                if (value)
                {
                    ClearWorksheet = false;
                }
            }
        }
        public string ClearWorksheetCellStr
        {
            get
            {
                return _clearWorksheetCellStr;
            }
            set
            {
                _clearWorksheetCellStr = value; OnPropertyChanged(nameof(ClearWorksheetCellStr));
            }
        }

        public string OutputOffSetString
        {
            get
            {
                // Example: OffsetSpecified true, OutputOffRow 3 and OutputOffCol 5 give "loc=3/5",
                // row first; with OffsetSpecified false the offsets are ignored and an empty
                // string is returned.
                if (OffsetSpecified)
                {
                    return "loc=" + OutputOffRow.ToString() + "/" + OutputOffCol.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int SelectedPrecision
        {
            get
            {
                return _precison;
            }
            set
            {
                _precison = value;
                OnPropertyChanged(nameof(SelectedPrecision));
            }
        }

        public List<int> Precisions
        {
            get
            {
                return AddinConstants.PRECISIONS;
            }
        }
    }
}
