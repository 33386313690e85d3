/*
 * Dialog code-behind over a SettingsTabViewModel: Cancel sets DialogResult to false, and Save
 * persists the user settings and sets it to true.
 */
using System.Windows;
using MIMICWPFLib.ViewModel;
namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for SettingsTabViewForFX.xaml
    /// </summary>
    public partial class SettingsTabViewForFX
    {
        public SettingsTabViewForFX()
        {
            InitializeComponent();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Turning on DisplayHourEnding forces SeparateDateTime to true before SaveExecute runs. If
        /// UserSettings is null, nothing is saved and DialogResult is left unset.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            var userSettings = Model.UserSettings;
            if (userSettings != null)
            {
                if (userSettings.DisplayHourEnding)
                {
                    userSettings.SeparateDateTime = true;
                }
                userSettings.SaveExecute(null);
                DialogResult = true;
            }
        }

        private SettingsTabViewModel Model
        {
            get
            {
                return DataContext as SettingsTabViewModel;
            }
        }
    }
}
