/*
 * Groups the basket's sheet, date and report option objects under one view model and creates each
 * once in the constructor. They are read-only afterwards, and an icon for the cell-selection
 * control is exposed as well.
 */
using MIMICWPFLib.Model;
using MIMICShared;
using MIMICShared.Images;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// ViewModel for Basket
    /// </summary>
    public class BasketSettings : ViewModelBase
    {
        #region Fields

        private readonly BasketSheetOptions _sheetOptions;
        private readonly BasketDateOptions _dateOptions;
        private readonly BasketReportOptions _reportOptions;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BasketSettings()
        {

            _sheetOptions = new BasketSheetOptions();
            _reportOptions = new BasketReportOptions();
            // The date options take the report options instance, so the report options must be
            // created first.
            _dateOptions = new BasketDateOptions(_reportOptions);
        }

        #endregion

        #region Properties

        public BasketSheetOptions SheetOptions
        {
            get
            {
                return _sheetOptions;
            }
        }

        public BasketDateOptions DateOptions
        {
            get { return _dateOptions; }
        }

        public BasketReportOptions ReportOptions
        {
            get { return _reportOptions; }
        }

        public string SelectCellImage
        {
            get
            {
                return ImageHelper.ExcelREFEditIcon;
            }
        }

        #endregion
    }
}
