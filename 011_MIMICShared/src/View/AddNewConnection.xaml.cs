/*
 * Code-behind for a dialog that reads a connection string and a description, passes them to the
 * ServerSettingViewModel held in DataContext and closes.
 */
using System.Windows;

namespace MIMICShared.View
{
    /// <summary>Interaction logic for AddNewConnection.xaml</summary>
    public partial class AddNewConnection
    {
        #region Constructors

        public AddNewConnection()
        {
            InitializeComponent();
        }

        #endregion
        
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var conn = connection.Text.Trim();
            var description = desc.Text.Trim();
            // An empty connection leaves the dialog open with nothing added.
            if (string.IsNullOrEmpty(conn))
            {
                return;
            }
            conn = string.IsNullOrEmpty(conn) ? string.Empty : conn;
            ((ViewModel.ServerSettingViewModel) DataContext).Add(conn, description, false);
            // Reached only after the view model's Add call, which needs DataContext to be a
            // ServerSettingViewModel; otherwise the cast throws and the dialog stays open.
            Close();
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
