/*
 * Window code-behind for an upload's error details. The constructor binds a new
 * UploadStatusErrorDetailsViewModel as DataContext. One button closes the window and the other
 * calls the view model's sendEmail.
 */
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
using SelraVik.Upload.ViewModels;

namespace SelraVik.Upload.Views
{
    public partial class UploadStatusErrorDetails : Window
    {
        private readonly UploadStatusErrorDetailsViewModel ViewModel;

        public UploadStatusErrorDetails()
        {
            InitializeComponent();

            ViewModel = new UploadStatusErrorDetailsViewModel();

            this.DataContext = ViewModel;
        }

        public UploadStatusErrorDetailsViewModel GetViewModel()
        {
            return ViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Sending leaves the window open; only the other button closes it.
        /// </summary>
        private void Button_Click_Send(object sender, RoutedEventArgs e)
        {
            ViewModel.sendEmail();
        }
    }
}
