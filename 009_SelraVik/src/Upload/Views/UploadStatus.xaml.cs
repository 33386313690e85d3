/*
 * Shows upload job results from the shared UploadStatusViewModel instance. UploadFeedData adds
 * results to this same instance and UploadStatusChecker reloads them into it. Double-clicking a
 * job row opens that job's error details.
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
using SelraVik.Upload.Models;
using System.Windows.Input;

namespace SelraVik.Upload.Views
{
    public partial class UploadStatus : UserControl
    {
        private readonly UploadStatusViewModel ViewModel;
        public UploadStatus()
        {
            InitializeComponent();

            ViewModel = UploadStatusViewModel.GetInstance();

            this.DataContext = ViewModel;
        }

        public UploadStatusViewModel GetViewModel()
        {
            return ViewModel;
        }

        /// <summary>
        /// Acts only when the left button is down, the sender is a GridControl, the click landed on
        /// an in-place cell editor and the focused row is an UploadResultInfo; otherwise it does
        /// nothing.
        /// </summary>
        private void gridControlJobDetails_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            GridControl grid = sender as GridControl;
            if(grid == null)
            {
                return;
            }
            if(!(e.OriginalSource is InplaceBaseEdit))
            {
                return;
            }
            UploadResultInfo result = grid.GetFocusedRow() as UploadResultInfo;
            if(result == null)
            {
                return;
            }

            ViewModel.ProcessingShowErrorDetails(result);
        }
    }
}
