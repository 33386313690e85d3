/*
 * Shows saved profiles grouped by owner as a flat list for a tree control, and reacts to
 * selection. ReloadProfileDataGroups rebuilds the list from ProfileOwnerGroup and puts the
 * signed-in user's owner group first. Selecting a row sets IsOwnProfileSelected and asks the
 * parent's symbol list view model to load that profile. DeleteProfile queues a delete request, but
 * only for profiles whose owner matches the signed-in email.
 */
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SelraVik.ViewModels;

public class ProfileTreeListControlViewModel : DevExpress.Mvvm.ViewModelBase
{
    /// <summary>
    /// Optional callback for the view; a reload invokes it only when the signed-in user has an
    /// owner group.
    /// </summary>
    public Action ExpandNodes;

    public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }

    public ProfileTreeListControlModel Model { get; set; }

    private ObservableCollection<ProfileNameDisplay> _profileDataGroups = new ObservableCollection<ProfileNameDisplay>();

    public ProfileTreeListControlViewModel(MarketplaceTimeSeriesViewModel parentVM)
    {
        ParentViewModel = parentVM;
        Model = new ProfileTreeListControlModel();
    }

    public void DeleteProfile(string profileName, string owner)
    {

        if (string.IsNullOrWhiteSpace(profileName) || string.IsNullOrWhiteSpace(owner))
            return;
        profileName = profileName.Trim();
        owner = owner.Trim();

        // The owner is compared with the parent's email ignoring case. Other owners get a message
        // box and no request is queued. The loading flag raised below is not cleared in this
        // class.
        if (!owner.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
        {
            MessageBox.Show(string.Format("Failed to delete the profile with the profile name {0}. You can only delete your own profiles.", profileName), "Pelvefen Add-In");
            return;
        }

        IsLoadingProfileListData = true;

        var dataProfileDelete = new DataProfileDelete(ParentViewModel.Model.Email, ParentViewModel.Model.Password, profileName, this);
        QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_DATA_PROFILE_DELETE, dataProfileDelete);
    }

    public void SelectProfileGroup(Profile profile)
    {
        // Does nothing for a null profile, a blank name or owner, or an owner equal to the root
        // group id, which is compared case-sensitively here.
        if (profile == null || string.IsNullOrWhiteSpace(profile.name) || string.IsNullOrWhiteSpace(profile.owner)
            || profile.owner.Equals(ProfileNameDisplay.ROOT_GROUP_ID))
            return;

        foreach (ProfileNameDisplay profileNameDisplay in ProfileDataGroups)
        {
            if (profileNameDisplay != null && profileNameDisplay.GroupName.Equals(profile.name, StringComparison.InvariantCultureIgnoreCase)
                && profileNameDisplay.Owner.Equals(profile.owner, StringComparison.InvariantCultureIgnoreCase))
            {
                // Matches the first row by name and owner, ignoring case. Assigning it goes
                // through the setter, which also reloads that profile's symbols.
                ProfileDataGroupSelected = profileNameDisplay;
                return;
            }
        }
    }

    public void ReloadProfileDataGroups()
    {
        bool hasOwnProfile = false;

        // Clears and refills the same collection instance, so a bound tree keeps its source.
        var profileGroups = ProfileOwnerGroup.GetInstance().GetAllProfileNames();
        ProfileDataGroups.Clear();
        foreach (var item in profileGroups)
        {
            if (string.IsNullOrWhiteSpace(item.Key) || item.Value == null)
                continue;
            // owner group
            bool isOwner = item.Key.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase);

            var ownerGroup = new ProfileNameDisplay("", item.Key, "");
            if (isOwner)
            {
                // Inserting at index 0 puts the user's owner group at the top. Its profiles are
                // still appended at the end, after any groups that were already added.
                ProfileDataGroups.Insert(0, ownerGroup);
                hasOwnProfile = true;
            }
            else
                ProfileDataGroups.Add(ownerGroup);
            // profile under each owner group
            foreach (var profileInItem in item.Value)
            {
                // Only profiles whose type, trimmed and lower-cased, equals TS_TYPE are listed;
                // blank names, null entries and other types are skipped.
                if (string.IsNullOrWhiteSpace(profileInItem.Key) || profileInItem.Value == null || profileInItem.Value == null || string.IsNullOrWhiteSpace(profileInItem.Value.Type) || !ProfileOwnerGroup.TS_TYPE.Equals(profileInItem.Value.Type.Trim().ToLower()))
                    continue;
                var profileName = new ProfileNameDisplay(ownerGroup.GroupId, profileInItem.Key, profileInItem.Value.OwnerName, isOwner);
                ProfileDataGroups.Add(profileName);
            }
        }
        if ((ExpandNodes != null) & hasOwnProfile)
            ExpandNodes();
    }

    public ObservableCollection<ProfileNameDisplay> ProfileDataGroups
    {
        get { return _profileDataGroups; }
        set
        {
            _profileDataGroups = value;
            RaisePropertyChanged("ProfileDataGroups");
        }
    }

    public ProfileNameDisplay ProfileDataGroupSelected
    {
        get { return Model.ProfileDataGroupSelected; }
        // There is no same-value guard, so assigning the current selection again still triggers a
        // symbol reload.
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
            if (Model.IsLoadingProfileListData == value)
                return;

            Model.IsLoadingProfileListData = value;
            RaisePropertyChanged("IsLoadingProfileListData");
        }
    }
    private void HandleProfileDataGroupSelectedChange(ProfileNameDisplay value)
    {
        // A selection counts as the user's own only when its name and owner are non-blank and the
        // owner equals the parent's email, ignoring case.
        if (value == null || string.IsNullOrWhiteSpace(value.GroupName) || string.IsNullOrWhiteSpace(value.Owner) ||
            !value.Owner.Equals(ParentViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
        {
            IsOwnProfileSelected = false;
        }
        else
        {
            IsOwnProfileSelected = true;
        }

        // A reload is requested for any non-null selection; ReloadSymbols itself ignores blank
        // names and root group ids.
        if (value != null)
            ParentViewModel.ProfileSymbolListControlViewModel.ReloadSymbols(value.GroupName, value.Owner);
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
