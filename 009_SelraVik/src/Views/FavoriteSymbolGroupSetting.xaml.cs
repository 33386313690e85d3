/*
 * Collects a name for a favourite symbol group. Focus goes to the name editor on open, and OK or
 * Cancel set DialogResult to true or false, which closes a window shown with ShowDialog.
 */
using System.Windows;
using DevExpress.Xpf.Editors;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for FavoriteSymbolGroupSetting.xaml
    /// </summary>
    public partial class FavoriteSymbolGroupSetting
    {
        public FavoriteSymbolGroupSetting()
        {
            InitializeComponent();
            GroupNameEdit.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
