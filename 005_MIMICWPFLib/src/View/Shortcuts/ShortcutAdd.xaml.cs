/*
 * Code-behind for an add or rename dialog: OK closes it with a true result only when the
 * ShortcutAddRenameViewModel's OKExecute returns true, and Cancel closes it with false.
 */
using System.Windows;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View.Shortcuts
{
    /// <summary>
    /// Interaction logic for ShortcutAdd.xaml
    /// </summary>
    public partial class ShortcutAdd
    {
        public ShortcutAdd()
        {
            InitializeComponent();
        }

        #region Event Handlers

        public ShortcutAddRenameViewModel Model
        {
            get { return DataContext as ShortcutAddRenameViewModel; }
        }

        private void OK_Add_Clicked(object sender, RoutedEventArgs e)
        {
            // With no view model, OK closes the dialog as accepted without running any check.
            if (Model!=null && !Model.OKExecute())
            {
                return;
            }

            DialogResult = true;
        } 

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        } 

        #endregion Event Handlers
    }
}
