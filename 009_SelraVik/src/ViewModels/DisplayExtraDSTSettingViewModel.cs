/*
 * Lets a user edit two display settings of a time series: whether DST values are shown, and
 * whether the extra DST value goes in an extra row or an extra column. The constructor copies both
 * settings from the series. The properties hold the edits, and SaveDisplayExtraDSTType writes them
 * back, so the series does not change before that call.
 */
using DevExpress.Mvvm;
using MIMICShared;
using SelraVik.Class;
using System;

namespace SelraVik.ViewModels
{
    public class DisplayExtraDSTSettingViewModel : ViewModelBase
    {
        MpTimeSeries timeSeries;
        private DisplayExtraDSTType _displayExtraDSTType;
        public bool _displayDSTValue { get; set; } = true;

        private DisplayExtraDSTSettingViewModel()
        { }


        public DisplayExtraDSTSettingViewModel(MpTimeSeries timeSeries)
        {
            this.timeSeries = timeSeries;
            _displayDSTValue = timeSeries.DisplayDSTValue;
            // The row/column choice is held as a list box option whose first item is the row
            // label, so true preselects index 0 and false index 1.
            _displayExtraDSTType = new DisplayExtraDSTType("DisplayExtraDSTType", timeSeries.DisplayDSTValuebyRow);
        }

        public bool DisplayDSTValue
        {
            get
            {
                return _displayDSTValue;
            }
            set
            {
                if (_displayDSTValue != value)
                {
                    _displayDSTValue = value;
                    RaisePropertiesChanged("DisplayDSTValue");
                }
            }
        }

        public DisplayExtraDSTType DisplayExtraDSTType
        {
            get
            {
                return _displayExtraDSTType;
            }
            set
            {
                _displayExtraDSTType = value;
            }
        }

        public void SaveDisplayExtraDSTType()
        {
            if (timeSeries == null)
                return;
            timeSeries.DisplayDSTValue = _displayDSTValue;
            // Row mode is saved as true only when the selected option text equals the row label,
            // ignoring case; any other selection, including the column label, saves false.
            timeSeries.DisplayDSTValuebyRow = DisplayExtraDSTType.GetSelectedOptionValue().Equals(DisplayExtraDSTType.DISPLAY_EXTRA_DST_TYPE_ROW, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
