/*
 * Code-behind for an update prompt whose buttons share one click handler; the chosen answer is
 * kept in CheckUpdateStatus for the caller to read once the dialog ends.
 */
using System.Windows;

namespace MIMICShared.View
{
    /// <summary>Interaction logic for CheckForUpdates.xaml</summary>
    public partial class CheckForUpdates
    {
        public enum UpdateStatus
        {
            Yes,
            Remindmelater,
            No
        }

        private UpdateStatus _checkUpdateStatus;

        public CheckForUpdates()
        {
            InitializeComponent();
            
            // If the user never picks an option, the answer reads as remind me later.
            CheckUpdateStatus = UpdateStatus.Remindmelater;
        }

        public UpdateStatus CheckUpdateStatus
        {
            get { return _checkUpdateStatus; }
            set { _checkUpdateStatus = value; }
        }

        private void ButtonClickedEvent(object sender, RoutedEventArgs e)
        {            
            // The choice is found by substring in the source element's ToString text, tested in
            // this order, so any text containing "Yes" wins; only Yes closes the dialog, while the
            // other two just record the answer.
            if(e.Source.ToString().Contains("Yes"))
            {
                CheckUpdateStatus = UpdateStatus.Yes;
                Close();
            }
            else if (e.Source.ToString().Contains("Remind me later"))
            {
                CheckUpdateStatus = UpdateStatus.Remindmelater;
            }
            else if (e.Source.ToString().Contains("No"))
            {
                CheckUpdateStatus = UpdateStatus.No;
            }            
        }
    }
}
