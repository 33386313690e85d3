/*
 * Dialog code-behind over a SettingsTabViewModel: Cancel sets DialogResult to false, and Save
 * persists the settings and sets it to true.
 */
using System.Windows;
using MIMICWPFLib.ViewModel;
namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for SettingsTabView.xaml
    /// </summary>
    public partial class SettingsTabView 
    {
        public SettingsTabView()
        {
            InitializeComponent();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// When DisplayHourEnding is on, SeparateDateTime is forced to true before saving. With a
        /// null UserSettings nothing is saved and DialogResult is left unset.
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
