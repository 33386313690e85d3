/*
 * Drives the profile tree by building a flat list of owner nodes and their profile nodes from
 * ProfileOwnerGroup and holding the selected node. Each selection is passed through the parent to
 * the sibling list view model, so that profile's symbols reload. Deletion is queued on the shared
 * query queue only for profiles whose owner matches the signed-in email. ExpandNodes is an
 * optional callback run after each rebuild.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Utilities;

namespace SelraVik.ViewModels
{
    public class ProfileRootTreeListControlViewModel : ViewModelBase
    {
        public MarketplaceCurveViewModel ParentViewModel { get; set; }
        public ProfileTreeListControlModel Model { get; set; }
        /// <summary>
        /// A callback the view may assign; it is null-checked before use.
        /// </summary>
        public Action ExpandNodes;

        #region Construction
        public ProfileRootTreeListControlViewModel(MarketplaceCurveViewModel parentVM)
        {
            ParentViewModel = parentVM;
            Model = new ProfileTreeListControlModel();
        }
        #endregion

        #region Delete profile
        /// <summary>
        /// Both inputs are trimmed and the owner is compared to the stored email ignoring case. For
        /// someone else's profile a message box is shown and nothing is queued. Otherwise the
        /// loading flag is raised before the delete request is queued with this view model.
        /// </summary>
        public void DeleteProfile(string profileName, string owner)
        {
            if (string.IsNullOrWhiteSpace(profileName) || string.IsNullOrWhiteSpace(owner)) { return; }
            profileName = profileName.Trim();
            owner = owner.Trim();
            if (!owner.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
            {
                MessageBox.Show(string.Format("Failed to delete the profile with the profile name {0}. You can only delete your own profiles.", profileName), "Pelvefen Add-In");
                return;
            }
            IsLoadingProfileListData = true;
            DataProfileDelete profileDeleteRequest = new DataProfileDelete(ParentViewModel.Model.Email, ParentViewModel.Model.Password, profileName, this);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_DATA_PROFILE_DELETE, profileDeleteRequest);
        }
        #endregion

        /// <summary>
        /// Selects the first node whose name and owner match the profile, ignoring case; no match
        /// leaves the selection unchanged. Setting ProfileDataGroupSelected also reloads that
        /// profile's symbols. The root-owner check here is case-sensitive.
        /// </summary>
        public void SelectProfileGroup(Profile profile)
        {
            if (profile == null || string.IsNullOrWhiteSpace(profile.name) || string.IsNullOrWhiteSpace(profile.owner) || profile.owner.Equals(ProfileNameDisplay.ROOT_GROUP_ID)) { return; }
            foreach (ProfileNameDisplay profileNameDisplay in ProfileDataGroups)
            {
                if (profileNameDisplay != null && profileNameDisplay.GroupName.Equals(profile.name, StringComparison.InvariantCultureIgnoreCase) && profileNameDisplay.Owner.Equals(profile.owner, StringComparison.InvariantCultureIgnoreCase))
                {
                    ProfileDataGroupSelected = profileNameDisplay;
                    return;
                }
            }
        }

        // Fill the data group tree with root data
        public void ReloadProfileDataGroups()
        {
            // The result is keyed by owner, and each value maps profile names to profile entries.
            var dataGroups = ProfileOwnerGroup.GetInstance().GetAllProfileNames();
            ProfileDataGroups.Clear();
            foreach (var dataGroupEntry in dataGroups)
            {
                if (String.IsNullOrWhiteSpace(dataGroupEntry.Key) || dataGroupEntry.Value == null) { continue; }
                // The owner node's GroupId is passed as the first argument of each profile node
                // below, which links those profiles to this owner.
                ProfileNameDisplay dataGroup = new ProfileNameDisplay("", dataGroupEntry.Key, "");
                // The signed-in user's owner node is put first, but its profile nodes are still
                // appended at the end like every other group's.
                if (dataGroupEntry.Key.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
                {
                    ProfileDataGroups.Insert(0, dataGroup);
                }
                else
                {
                    ProfileDataGroups.Add(dataGroup);
                }

                foreach (var profileEntry in dataGroupEntry.Value)
                {
                    // Only profiles whose trimmed, lower-cased Type equals CU_TYPE are added;
                    // blank names and null entries are skipped.
                    if (String.IsNullOrWhiteSpace(profileEntry.Key) || profileEntry.Value == null || String.IsNullOrWhiteSpace(profileEntry.Value.Type) || !ProfileOwnerGroup.CU_TYPE.Equals(profileEntry.Value.Type.Trim().ToLower())) { continue; }
                    ProfileNameDisplay profile = new ProfileNameDisplay(dataGroup.GroupId, profileEntry.Key, profileEntry.Value.OwnerName);
                    ProfileDataGroups.Add(profile);
                }
            }

            if (ExpandNodes != null)
            {
                ExpandNodes();
            }
        }

        private ObservableCollection<ProfileNameDisplay> _profileDataGroups = new ObservableCollection<ProfileNameDisplay>();
        public ObservableCollection<ProfileNameDisplay> ProfileDataGroups
        {
            get
            {
                return _profileDataGroups;
            }
            set
            {
                _profileDataGroups = value;
                RaisePropertyChanged("ProfileDataGroups");
            }
        }
        /// <summary>
        /// The setter has no equality check, so assigning the same node again repeats the symbol
        /// reload. The handler runs before the change notification.
        /// </summary>
        public ProfileNameDisplay ProfileDataGroupSelected
        {
            get
            {
                return Model.ProfileDataGroupSelected;
            }
            set
            {
                Model.ProfileDataGroupSelected = value;
                HandleProfileDataGroupSelectedChange(value);
                RaisePropertyChanged("ProfileDataGroupSelected");
            }
        }
        public bool IsLoadingProfileListData
        {
            get { return Model.IsLoadingProfileListData; }
            set
            {
                if (Model.IsLoadingProfileListData == value) return;
                Model.IsLoadingProfileListData = value;
                RaisePropertyChanged("IsLoadingProfileListData");
            }
        }

        /// <summary>
        /// IsOwnProfileSelected is true only when name and owner are non-blank and the owner equals
        /// the signed-in email, ignoring case. Any non-null selection, including an owner node,
        /// asks for a symbol reload, and ReloadSymbols ignores blank or root names.
        /// </summary>
        private void HandleProfileDataGroupSelectedChange(ProfileNameDisplay value)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.GroupName) || string.IsNullOrWhiteSpace(value.Owner) || !value.Owner.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
            {
                IsOwnProfileSelected = false;
            }
            else
            {
                IsOwnProfileSelected = true;
            }
            if (value != null)
            {
                ParentViewModel.ProfileRootListControlViewModel.ReloadSymbols(value.GroupName, value.Owner);
            }
        }
        public bool IsOwnProfileSelected
        {
            get { return Model.IsOwnProfileSelected; }
            set
            {
                Model.IsOwnProfileSelected = value;
                RaisePropertyChanged("IsOwnProfileSelected");
            }
        }
    }
}
