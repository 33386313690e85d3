/*
 * Hosts the user preferences form and lets its owner save the bound settings.
 */
namespace MIMICWPFLib.View
{
    using System.Windows.Controls;
    using MIMICShared.ViewModel;

    /// <summary>
    /// Interaction logic for UserPreferencesView.xaml
    /// </summary>
    public partial class UserPreferencesView : UserControl
    {
        public UserPreferencesView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns false without saving unless the data context is a UserSettingsViewModel;
        /// otherwise runs SaveExecute with a null argument and returns true.
        /// </summary>
        public bool Save()
        {
            var vm = this.DataContext as UserSettingsViewModel;
            if (vm == null)
            {
                return false;
            }

            vm.SaveExecute(null);
            return true;
        }
    }



}
