using System;
using System.ComponentModel;
using System.Windows;
using MIMICShared;
using MIMICWPFLib.View;
using MIMICWPFLib.View.Shortcuts;
using MIMICWPFLib.ViewModel;
using Utilities;

namespace MIMICWPFLib
{
    /// <summary>
    /// The data selection dialog of the series, curve/surface and formula builders. It hosts the
    /// search box, the hierarchy, shortcut and search tabs, the recent relations and the basket,
    /// all bound to MainWindowViewModel, and opens the settings and shortcut dialogs.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContextChanged += MainWindowDataContextChanged;
            RestoreWindowProperties();
        }

        private MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
        }

        /// <summary>
        /// The view model closes the window through RequestClose (the basket does so after
        /// sending to the sheet). Recent relations come from the view model's shared instance.
        /// </summary>
        private void MainWindowDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as MainWindowViewModel;
            if (oldModel != null)
            {
                oldModel.RequestClose -= ViewModelRequestClose;
            }

            var newModel = e.NewValue as MainWindowViewModel;
            if (newModel != null)
            {
                newModel.RequestClose += ViewModelRequestClose;
                recentRelations.DataContext = MainWindowViewModel.RecentRelationsViewModel;
            }
        }

        private void ViewModelRequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            SaveWindowProperties();
            var vm = ViewModel;
            if (vm != null)
            {
                vm.Close();
            }
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            var vm = ViewModel;
            if (vm != null)
            {
                vm.RequestClose -= ViewModelRequestClose;
            }
        }

        #region Window position

        /// <summary>
        /// The window opens where it was last closed. The add-in centres it over Excel while the
        /// stored position is still the default one.
        /// </summary>
        private void RestoreWindowProperties()
        {
            var settings = new MIMICWPFLib.Properties.Settings();
            WindowStartupLocation = WindowStartupLocation.Manual;
            Top = settings.WindowTop;
            Left = settings.WindowLeft;
            Height = settings.WindowHeight;
            Width = settings.WindowWidth;
            WindowState = settings.WindowState == WindowState.Minimized ? WindowState.Normal : settings.WindowState;
        }

        private void SaveWindowProperties()
        {
            var settings = new MIMICWPFLib.Properties.Settings();
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, ActualWidth, ActualHeight) : RestoreBounds;
            settings.WindowTop = bounds.Top;
            settings.WindowLeft = bounds.Left;
            settings.WindowHeight = bounds.Height;
            settings.WindowWidth = bounds.Width;
            settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
            settings.Save();
        }

        #endregion

        #region Settings and help

        /// <summary>
        /// Opens the settings dialog of the selected function. The settings exist once the user's
        /// preferences have loaded.
        /// </summary>
        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            if (vm == null || vm.SettingsTabModel == null)
                return;

            Window dialog;
            switch (vm.SelectedFunction)
            {
                case AddinConstants.Functions.LIMCS:
                    dialog = new SettingsTabViewForCS();
                    break;
                case AddinConstants.Functions.LIMFX:
                    dialog = new SettingsTabViewForFX();
                    break;
                default:
                    dialog = new SettingsTabView();
                    break;
            }

            dialog.DataContext = vm.SettingsTabModel;
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            if (vm == null)
                return;

            try
            {
                System.Windows.Forms.Help.ShowHelp(null, Helper.GetPathOfHelpFile, System.Windows.Forms.HelpNavigator.TopicId, vm.HelpContextID);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        #endregion
    }
}
