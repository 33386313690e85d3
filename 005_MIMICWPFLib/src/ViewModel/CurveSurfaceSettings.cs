/*
 * Holds one sheet-options object and one date-options object, both created in the constructor and
 * only replaceable inside the class, and exposes the shared Excel reference-edit icon for binding.
 */
using DevExpress.Xpf.Grid;
using MIMICShared.Model;
using MIMICWPFLib.Model;

namespace MIMICWPFLib.ViewModel
{
    public class CurveSurfaceSettings : ViewModelBase
    {
        public CurveSurfaceSettings()
        {
            this.SheetOptions = new CurveSurfaceSheetOptions();
            this.DateOptions = new CurveSurfaceDateOptions();
        }

        public CurveSurfaceSheetOptions SheetOptions { get; private set; }

        public CurveSurfaceDateOptions DateOptions { get; private set; }

        public string SelectCellImage
        {
            get
            {
                return MIMICShared.Images.ImageHelper.ExcelREFEditIcon;
            }
        }
    }
}
