/*
 * Code-behind for the dialog SHConfigure opens to add or edit a shortcut item. OK trims the name,
 * rejects empty names and names refused by ShortcutAddRenameViewModel.IsValidShortcutName by
 * writing ErrorMsg, and otherwise runs OKExecute. The dialog closes with a true result only when
 * ErrorMsg is empty afterwards.
 */
using System.Windows;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View.Shortcuts
{
    /// <summary>
    /// Interaction logic for ShortcutItemEdit.xaml
    /// </summary>
    public partial class ShortcutItemEdit
    {
        public ShortcutItemEdit()
        {
            InitializeComponent();
        }

        #region Event Handlers

        public ShortcutItemAddEditViewModel Model
        {
            get { return DataContext as ShortcutItemAddEditViewModel; }
        }

        private void OK_Add_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Model != null)
                {
                    if (string.IsNullOrEmpty(Model.Name))
                    {
                        // A null name becomes empty so the Trim below cannot throw.
                        Model.Name = string.Empty;
                    }
                    // The trimmed name is written back, so a name of only spaces becomes empty and
                    // fails the next check.
                    Model.Name = Model.Name.Trim();

                    if (Model.Name.Equals(string.Empty))
                    {
                        Model.ErrorMsg = "Name cannot be empty";
                        return;
                    }

                    if (ShortcutAddRenameViewModel.IsValidShortcutName(Model.Name) == false)
                    {
                        Model.ErrorMsg = "Shortcut folder name is invalid";
                        return;
                    }
                    // The return value is ignored; success is judged only from ErrorMsg below.
                    Model.OKExecute();
                }
            }
            catch (System.Exception ex)
            {
                if (Model != null)
                {
                    // Any exception from validation or OKExecute becomes the shown error and keeps
                    // the dialog open.
                    Model.ErrorMsg = ex.Message;
                }
            }
            // With no view model the dialog stays open when OK is pressed.
            if (Model != null && string.IsNullOrEmpty(Model.ErrorMsg))
                DialogResult = true;
        }

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion Event Handlers
    }
}
