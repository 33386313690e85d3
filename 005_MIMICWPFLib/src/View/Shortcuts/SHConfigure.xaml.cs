/*
 * Code-behind for the shortcut configuration window, whose DataContext is a
 * ShortcutConfigureViewModel read through Model. Add and Edit open a ShortcutItemEdit dialog owned
 * by this window over the same ShortcutTemplate. Delete, after a Yes answer, is passed to the
 * shortcuttree control. Up and Down move entries through the template and show any error in a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MIMICShared;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View.Shortcuts
{
    /// <summary>
    /// Interaction logic for SHConfigure.xaml
    /// </summary>
    public partial class SHConfigure
    {
        public SHConfigure()
        {
            InitializeComponent();

            DropTargetEnabler.EnableWindowAsDropTarget(this);
        }

        #region Properties

        /// <summary>
        /// Returns null when the DataContext is not a ShortcutConfigureViewModel; ShowAddEdit and
        /// ShiftUpDown use it without a check, so the DataContext must be set before those buttons
        /// are used.
        /// </summary>
        public ShortcutConfigureViewModel Model
        {
            get { return DataContext as ShortcutConfigureViewModel; }
        }

        #endregion
        #region Event Handlers

        private void Add_Button_Click(object sender, RoutedEventArgs e)
        {
            ShowAddEdit(true);
        }

        private void Edit_Button_Click(object sender, RoutedEventArgs e)
        {
            ShowAddEdit(false);
        }

        private void ShowAddEdit(bool isAdd)
        {
            var dialog = new ShortcutItemEdit {Owner = this};
            // Add and edit share the window's ShortcutTemplate; only the isAdd flag tells the view
            // model which mode it is in.
            var vm = new ShortcutItemAddEditViewModel(Model.ShortcutTemplate, isAdd);
            dialog.DataContext = vm;
            // Blocks until the edit dialog closes; its result is not used here.
            dialog.ShowDialog();
        }

        private void Close_Clicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; this is
            // only allowed when the window was opened with ShowDialog.
            DialogResult = true;
        }

        private void Delete_Clicked(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure that you want to delete the selected item?", "Delete Shortcut", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                shortcuttree.DeleteSelectedItem();
            }
        }

        #endregion Event Handlers

        private void Up_Clicked(object sender, RoutedEventArgs e)
        {
            ShiftUpDown(true);
        }

        private void Down_Clicked(object sender, RoutedEventArgs e)
        {
            ShiftUpDown(false);
        }

        private void ShiftUpDown(bool isUp)
        {
            try
            {
                // An exception from the move is shown to the user instead of propagating out of
                // the click handler.
                Model.ShortcutTemplate.ShiftUpDown(isUp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
