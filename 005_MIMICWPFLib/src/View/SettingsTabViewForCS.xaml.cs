/*
 * Dialog code-behind over a SettingsTabViewModel: Cancel sets DialogResult to false, and Save
 * persists UserSettings through SaveExecute and sets it to true.
 */
using System.Windows;
using MIMICWPFLib.ViewModel;
namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for SettingsTabViewForCS.xaml
    /// </summary>
    public partial class SettingsTabViewForCS
    {
        public SettingsTabViewForCS()
        {
            InitializeComponent();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Settings are saved as they stand, with no rule tying SeparateDateTime to
        /// DisplayHourEnding; a null UserSettings leaves DialogResult unset.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            var userSettings = Model.UserSettings;
            if (userSettings != null)
            {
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
