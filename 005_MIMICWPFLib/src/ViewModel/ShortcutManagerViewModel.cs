using System;
using System.Collections.ObjectModel;
using System.Linq;
using Unity;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using MIMICWPFLib.Model.Shortcuts;
using MIMICWPFLib.Services;
using Utilities;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// The "Shortcuts" tab. It lists the user's own and the public shortcut profiles, shows one
    /// tab (ShortcutTemplateViewModel) for each profile the user chose to show, and creates and
    /// renames the user's profiles through the shortcut service. The shown profiles are kept in
    /// the user's preferences per connection and user.
    /// </summary>
    public class ShortcutManagerViewModel : MIMICViewModel, ITabControl
    {
        private readonly IUnityContainer unityContainer;
        private readonly ObservableCollection<ShortcutTemplateViewModel> _shortcutTabs = new ObservableCollection<ShortcutTemplateViewModel>();
        private readonly ObservableCollection<Profile> _profiles = new ObservableCollection<Profile>();
        private AddinConstants.Functions _selectedFunction;
        private Profile _selectedItem;
        private int _selectedIndex = -1;

        public ShortcutManagerViewModel(IUnityContainer unityContainer, TreeViewModel treeModel, AddinConstants.Functions selectedFunction)
        {
            this.unityContainer = unityContainer;
            TreeModel = treeModel;
            _selectedFunction = selectedFunction;
            DisplayName = AddinConstants.SHORTCUT_TAB_HEADER;
            LoadProfiles();
        }

        #region ITabControl

        public string Header
        {
            get { return AddinConstants.SHORTCUT_TAB_HEADER; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        #endregion

        public TreeViewModel TreeModel { get; private set; }

        /// <summary>
        /// The tabs of the shown profiles.
        /// </summary>
        public ObservableCollection<ShortcutTemplateViewModel> ShortcutTabs
        {
            get { return _shortcutTabs; }
        }

        /// <summary>
        /// The user's own profiles and the public ones.
        /// </summary>
        public ObservableCollection<Profile> Profiles
        {
            get { return _profiles; }
        }

        public Profile SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// The selected profile tab; remembered for the next dialog.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                if (value >= 0 && Helper.ThisAddInUi != null)
                {
                    Helper.ThisAddInUi.LastShortcutSelectedTabIndex = value;
                }
            }
        }

        /// <summary>
        /// The shortcut tabs offer "add to basket" except for LIMFX and LIMCS.
        /// </summary>
        public AddinConstants.Functions SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                _selectedFunction = value;
                foreach (var tab in ShortcutTabs)
                {
                    tab.DisplayGOContextMenu = DisplayGOContextMenu;
                }
                OnPropertyChanged("SelectedFunction");
            }
        }

        private bool DisplayGOContextMenu
        {
            get { return _selectedFunction != AddinConstants.Functions.LIMFX && _selectedFunction != AddinConstants.Functions.LIMCS; }
        }

        private IShortcutService ShortcutService
        {
            get { return unityContainer.Resolve<IShortcutService>(); }
        }

        private ServiceSetting ServiceSetting
        {
            get { return unityContainer.Resolve<ServiceSetting>(); }
        }

        private UserSettingsViewModel UserSettings
        {
            get { return unityContainer.Resolve<UserSettingsViewModel>(); }
        }

        #region Profiles

        private void LoadProfiles()
        {
            ShortcutService.readProfiles((profiles, result) => AddProfiles(profiles, result));
            ShortcutService.readPublicProfiles((profiles, result) => AddProfiles(profiles, result));
        }

        private void AddProfiles(UserProfiles profiles, WebServiceResult result)
        {
            if (profiles == null || (result != null && !string.IsNullOrEmpty(result.errormsg)))
            {
                if (result != null) Helper.LogError("Reading the shortcut profiles failed: " + result.errormsg);
                return;
            }

            RunOnUIThread(() =>
            {
                foreach (var profile in profiles.Profiles)
                {
                    // A public profile of the user is listed once, as the user's own.
                    if (Profiles.Any(p => SameProfile(p, profile)))
                        continue;
                    profile.ShowInUI = IsShown(profile);
                    Profiles.Add(profile);
                }
            });
        }

        private static bool SameProfile(Profile first, Profile second)
        {
            return string.Equals(first.UserName, second.UserName, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(first.IdOrName, second.IdOrName, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsShown(Profile profile)
        {
            var shown = UserSettings.DisplayProfileList;
            return shown != null && shown.Contains(ToShownProfile(profile));
        }

        private static ShownProfile ToShownProfile(Profile profile)
        {
            return new ShownProfile { UserName = profile.UserName, ShortcutName = profile.Name, ShortcutId = profile.Id };
        }

        private bool IsOwnProfile(Profile profile)
        {
            return string.IsNullOrEmpty(profile.UserName) ||
                   string.Equals(profile.UserName, ServiceSetting.username, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        /// <summary>
        /// Builds one tab for every profile shown for this connection and user, and selects the
        /// tab that was selected last time.
        /// </summary>
        public void CreateShowShortcutTabs()
        {
            // The preferences may arrive on a worker thread; the tabs are bound to the view.
            var dispatcher = Helper.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(CreateShowShortcutTabs));
                return;
            }

            ShortcutTabs.Clear();
            var shown = UserSettings.DisplayProfileList;
            if (shown != null)
            {
                foreach (var profile in shown)
                {
                    bool isPublic = !string.IsNullOrEmpty(profile.UserName) &&
                                    !string.Equals(profile.UserName, ServiceSetting.username, StringComparison.InvariantCultureIgnoreCase);
                    var tab = new ShortcutTemplateViewModel(unityContainer, profile.ShortcutId, profile.ShortcutName, isPublic, profile.UserName);
                    tab.DisplayGOContextMenu = DisplayGOContextMenu;
                    ShortcutTabs.Add(tab);
                }
            }

            foreach (var profile in Profiles)
            {
                profile.ShowInUI = IsShown(profile);
            }

            int lastIndex = Helper.ThisAddInUi != null ? Helper.ThisAddInUi.LastShortcutSelectedTabIndex : 0;
            _selectedIndex = -1;
            SelectedIndex = ShortcutTabs.Count == 0 ? -1 : Math.Max(0, Math.Min(lastIndex, ShortcutTabs.Count - 1));
        }

        /// <summary>
        /// Creates a new profile of the user on the server. A name the user already has, or a
        /// service error, is thrown as an exception whose message the dialog shows.
        /// </summary>
        public void AddExecute(string name)
        {
            if (Profiles.Any(p => IsOwnProfile(p) && string.Equals(p.Name, name, StringComparison.InvariantCultureIgnoreCase)))
                throw new Exception(ShortcutAddRenameViewModel.ERROR);

            var profile = new Profile(name, null, false, ServiceSetting.username);
            var result = ShortcutService.createProfileSync(profile);
            if (!result.IsSuccess)
                throw new Exception(result.errormsg);

            Profiles.Add(profile);
            SelectedItem = profile;
        }

        /// <summary>
        /// Renames the selected profile on the server; on failure the old name is kept.
        /// </summary>
        public void EditExecute(string name)
        {
            var profile = SelectedItem;
            if (profile == null)
                return;

            if (Profiles.Any(p => p != profile && IsOwnProfile(p) && string.Equals(p.Name, name, StringComparison.InvariantCultureIgnoreCase)))
                throw new Exception(ShortcutAddRenameViewModel.ERROR);

            var oldName = profile.Name;
            var wasShown = IsShown(profile);
            var profileId = profile.IdOrName;
            profile.Name = name;
            var result = ShortcutService.updateProfileSync(profile, profileId);
            if (!result.IsSuccess)
            {
                profile.Name = oldName;
                throw new Exception(result.errormsg);
            }

            // A shown profile keeps its tab under the new name.
            if (wasShown)
            {
                var shown = UserSettings.DisplayProfileList.FirstOrDefault(p =>
                    p.Equals(new ShownProfile { UserName = profile.UserName, ShortcutName = oldName, ShortcutId = profile.Id }));
                if (shown != null)
                {
                    shown.ShortcutName = name;
                    UserSettings.SaveExecute(null);
                }
                CreateShowShortcutTabs();
            }
        }
    }
}
