/*
 * Holds credentials, the selected feed field and a time-series loading flag, which the constructor
 * explicitly sets to false.
 */
using Class = SelraVik.Class;

namespace SelraVik.Models
{
    public class RootColumnDataModel
    {
        public string Email { get; set; }
        public string Password { get; set; }

        public Class.FeedFields SelectedSymbolColumn { get; set; } 

        public RootColumnDataModel()
        {
            IsLoadingTSData = false;
        }

        public bool IsLoadingTSData { get; set; }

    }
}
