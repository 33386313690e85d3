/*
 * State for a profile tree: the selected ProfileNameDisplay group, whether it is the user's own,
 * and a list-loading flag.
 */
using Class = SelraVik.Class;

namespace SelraVik.Models
{
    public class ProfileTreeListControlModel
    {
        public ProfileTreeListControlModel()
        {
        }

        public Class.ProfileNameDisplay ProfileDataGroupSelected { get; set; }
        
        public bool IsOwnProfileSelected { get; set; }        

        public bool IsLoadingProfileListData { get; set; }
    }
}
