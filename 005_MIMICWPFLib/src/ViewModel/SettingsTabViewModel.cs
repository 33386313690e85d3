using MIMICShared.ViewModel;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// View model of the settings dialogs: the server settings and the user's preferences.
    /// </summary>
    public class SettingsTabViewModel : ViewModelBase
    {
        private bool _displayDefaultColumnsSearchGoOption;

        public SettingsTabViewModel(ServerSettingViewModel serverSettings, UserSettingsViewModel userSettings)
        {
            ServerSettings = serverSettings;
            UserSettings = userSettings;
            DisplayName = "Settings";
        }

        public ServerSettingViewModel ServerSettings { get; private set; }

        public UserSettingsViewModel UserSettings { get; private set; }

        /// <summary>
        /// The default columns and the search "GO" option apply to series only; they are hidden
        /// for LIMFX and LIMCS.
        /// </summary>
        public bool DisplayDefaultColumnsSearchGoOption
        {
            get { return _displayDefaultColumnsSearchGoOption; }
            set
            {
                _displayDefaultColumnsSearchGoOption = value;
                OnPropertyChanged("DisplayDefaultColumnsSearchGoOption");
            }
        }
    }
}
