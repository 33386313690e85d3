/*
 * Code-behind for the upload window: it routes buttons to MarketPlaceUploadViewModel, starts the
 * upload status task when the window loads and stops it on closing. Excel's Interactive flag is
 * switched off while the window is shown in its normal state. It is switched back on when the
 * window closes, leaves the normal state or the sender is not a window. The connection button
 * edits server settings and, on confirmation, pushes the new server environment into the view
 * model and refreshes its feed source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Editors.Validation.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using MIMICShared;
using SelraVik.Upload.ViewModels;
using SelraVik.Utils;
using EvdaNex.RTD;
using Utilities;
using Unity;

using MIMICShared.View;
using MIMICShared.ViewModel;

namespace SelraVik.Upload.Views
{
    public partial class MarketPlaceUpload : Window
    {
        private readonly MarketPlaceUploadViewModel ViewModel;
        /// <summary>
        /// Topic opened in the help file from Helper.GetPathOfHelpFile when the help hyperlink is
        /// used.
        /// </summary>
        private static readonly string UPLOAD_HELP_PAGE_NAME = "_4550vdyms.htm";
        public MarketPlaceUpload()
        {
            InitializeComponent();

            ViewModel = new MarketPlaceUploadViewModel();

            this.DataContext = ViewModel;
        }

        public MarketPlaceUploadViewModel GetViewModel()
        {
            return ViewModel;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StartCheckUploadStatusTask();

            RTDHelper.readStatusOfNewFeatures();
            if (RTDHelper.NewFeaturesReadStatus.Upload)
            {
                // BeginInvoke queues the dialog instead of showing it inside Loaded, so Excel
                // interaction is switched off below before the dialog appears.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowNewFeaturesDialog.ShowDialog(this, Utilities.MPDialogType.Dialog);
                }));
            }
            // Disable Excel interaction while the Upload dialog is open
            MIMICShared.Helper.ExcelApp.Interactive = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.StopCheckUploadStatusTask();

            // Re-enable Excel events when the Upload dialog is closed
            MIMICShared.Helper.ExcelApp.Interactive = true;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window == null)
            {
                // Enable Excel events
                MIMICShared.Helper.ExcelApp.Interactive = true;
                return;
            }
            // Only WindowState.Normal blocks Excel; Minimized and Maximized both restore
            // interaction.
            if (window.WindowState == WindowState.Normal)
            {
                // Disable Excel events
                MIMICShared.Helper.ExcelApp.Interactive = false;
            }
            else
            {
                // Re-enable Excel events
                MIMICShared.Helper.ExcelApp.Interactive = true;
            }
        }

        private void btnFeeds_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessAddFeed(this);
        }

        private void btnSelection_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessSelectRange(this);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessSubmit();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessExport(this);
        }

        private void HyperlinkEdit_RequestNavigation(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(null, MIMICShared.Helper.GetPathOfHelpFile, System.Windows.Forms.HelpNavigator.Topic, UPLOAD_HELP_PAGE_NAME);
        }

        /// <summary>
        /// Resolved from the Unity container each time the property is read.
        /// </summary>
        ServerSettingViewModel Settings => UnityUtils.UnityContainer.Resolve<ServerSettingViewModel>();

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ConnectionSetup connectionSetup = new ConnectionSetup() { DataContext = Settings };
            // GetValueOrDefault makes a null dialog result count as cancel, so only a true result
            // applies the new settings.
            if (connectionSetup.ShowDialog().GetValueOrDefault())
            {
                // After RTDHelper.GetDisplayServer, the production flag and display server are
                // copied to the view model, and then the feed source is refreshed.
                RTDHelper.GetDisplayServer();

                ViewModel.IsProd = RTDHelper.IsServerProd;
                ViewModel.ServerEnvironment = RTDHelper.DisplayServer;

                ViewModel.RefreshFeedSourceForUpload();
            }
        }
    }
}
