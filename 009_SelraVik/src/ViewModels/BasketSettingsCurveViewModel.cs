/*
 * Wraps one MpCurve for a basket settings view. The constructor builds a date-range part and a
 * report-option part over the same curve, and UpdateCurveFromUi writes both back into it before
 * checking the resulting date options. A failed check shows a message box and makes the method
 * return false, but the values it has already written stay in the curve.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using System.Windows;
using SelraVik.Utils;

namespace SelraVik.ViewModels
{
    public class BasketSettingsCurveViewModel : ViewModelBase
    {
        private BasketSettingsCurveViewModel()
        {
        }

        public BasketSettingsCurveViewModel(MpCurve mpCurve)
        {
            this.Initialize(mpCurve);
        }

        private void Initialize(MpCurve mpCurve)
        {
            this._mpCurve = mpCurve;
            _dateRange = new CurveDateRange(_mpCurve);
            _reportOption = new CurveReportOption(_mpCurve);
        }
        public CurveDateRange DateRange
        {
            get
            {
                return _dateRange;
            }
            set
            {
                _dateRange = value;
            }
        }
        public CurveReportOption ReportOption
        {
            get
            {
                return _reportOption;
            }
            set
            {
                _reportOption = value;
            }
        }
        
        /// <summary>
        /// Runs every step even after a failure, so the report option is still written and both
        /// messages can appear in one call; true means no check failed.
        /// </summary>
        public bool UpdateCurveFromUi()
        {
            bool ret = true;
            // A false result from the date range is taken to mean FromDate is not earlier than
            // ToDate, which is what the message says.
            if(!DateRange.UpdateCurveFromUi(_mpCurve))
            {
                ret = false;
                MessageBox.Show("FromDate should be set earlier than ToDate!");
            }
            ReportOption.UpdateCurveFromUi(_mpCurve);

            // Reads _mpCurve.dateOpt only after both writes above, so the checks see the values
            // just taken from the UI; moving this before them would check the old values.
            if (!DateUtil.VerifyDatePeriodForYears(_mpCurve.dateOpt.SelectedNumOfTimePeriods, _mpCurve.dateOpt.SelectedPeriod) ||
                !DateUtil.VerifyDateTimeLessThan1Year(_mpCurve.dateOpt.FromDateTime, _mpCurve.dateOpt.ToDateTime))
            {
                ret = false;
                MessageBox.Show("Please only submit less than 1 year of curve", "Error", MessageBoxButton.OK);
            }

            return ret;
        }

        private MpCurve _mpCurve;
        private CurveDateRange _dateRange;
        private CurveReportOption _reportOption;
        
    }
}
