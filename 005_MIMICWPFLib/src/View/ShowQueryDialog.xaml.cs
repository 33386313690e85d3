using System.Windows;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Shows the query text of the basket, read-only so it can be copied.
    /// </summary>
    public partial class ShowQueryDialog : Window
    {
        public ShowQueryDialog(string query)
        {
            InitializeComponent();
            queryText.Text = query;
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
