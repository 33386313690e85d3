/*
 * Code-behind for a dialog that opens a clicked hyperlink's address with the system's default
 * handler and closes when OK is pressed.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace MIMICShared.View
{
    /// <summary>Interaction logic for AccountLocked.xaml</summary>
    public partial class AccountLocked
    {
        public AccountLocked()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled keeps the window itself from trying to navigate to the
            // link.
            e.Handled = true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
