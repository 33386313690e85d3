/*
 * State for a profile symbol list: start and end date strings, extra parameters, the selected
 * ProfileSymbolDisplay, and a detail-loading flag.
 */
using MIMICShared.Model;
using Class = SelraVik.Class;

namespace SelraVik.Models
{
    public class ProfileSymbolListControlModel
    {
        public ProfileSymbolListControlModel()
        {
        }

        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string AdditionalParameters { get; set; }

        public Class.ProfileSymbolDisplay ProfileSymbolSelected { get; set; }

        public bool IsLoadingProfileDetailData { get; set; }        
    }
}
