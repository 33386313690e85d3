using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid;
using SelraVik.Class;
using SelraVik.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for ProfileTreeListControl.xaml
    /// </summary>
    public partial class ProfileTreeListControl : UserControl
    {
        /// <summary>
        /// Get the Profile Tree List control's view model.
        /// </summary>
        private ProfileTreeListControlViewModel ViewModel
        {
            // Returns null while the DataContext is unset or of another type, so callers that
            // dereference it assume the view model is already in place.
            get { return this.DataContext as ProfileTreeListControlViewModel; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProfileTreeListControl()
        {
            this.InitializeComponent();
            
            // The expand action needs a view model, so it is attached whenever the DataContext
            // changes rather than in the constructor.
            this.DataContextChanged += ProfileTreeListControl_DataContextChanged;
        }

        /// <summary>
        /// This function is called when DataContext is set.
        /// We will set the control's view model's expand action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ProfileTreeListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every DataContext change, including a change back to null or to another
            // type, where ViewModel is null and there is nothing to attach.
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.ExpandNodes = () =>
            {
                // Only the first top-level node is expanded, together with all of its descendants;
                // the loop ends after one pass, and nothing happens when there are no nodes.
                foreach(var node in treeListView.Nodes)
                {
                    node.ExpandAll();
                    break;
                }
            };
        }

        /// <summary>
        /// Click row delete item.
        /// Remove this row.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arg.</param>
        private void deleteRowItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The menu info describes the cell that was right-clicked; without a row behind it,
            // such as a click on empty space, there is nothing to delete.
            GridCellMenuInfo info = treeListView.DataControlMenu.MenuInfo as GridCellMenuInfo;
            if (info == null || info.Row == null)
            {
                return;
            }

            // The profile comes from the clicked row itself, whatever the selection holds.
            ProfileNameDisplay row = info.Row.Row as ProfileNameDisplay;

            if (row == null)
            {
                return;
            }

            // A profile is identified by its group name together with its owner.
            this.ViewModel.DeleteProfile(row.GroupName, row.Owner);
        }

        private void CopyProfileAPIRowItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            GridCellMenuInfo info = treeListView.DataControlMenu.MenuInfo as GridCellMenuInfo;
            if (info == null || info.Row == null)
            {
                return;
            }

            ProfileNameDisplay row = info.Row.Row as ProfileNameDisplay;

            // Without an owner the profile's details cannot be requested, so the copy is skipped
            // without any message.
            if (row == null || string.IsNullOrWhiteSpace(row.Owner))
            {
                return;
            }

            DataProfileDetailDownloader downloader =
                new DataProfileDetailDownloader(this.ViewModel.ParentViewModel.Model.Email, this.ViewModel.ParentViewModel.Model.Password, row.GroupName, row.Owner, null);
            // The query is synchronous, so the UI thread waits until the download has finished.
            downloader.QuerySynchronously();
            string profileApi = downloader.GetProfileAPI();
            // An empty or whitespace answer counts as a failure, and the clipboard keeps whatever
            // it held before.
            if (string.IsNullOrWhiteSpace(profileApi))
            {
                System.Windows.Forms.MessageBox.Show("Failed to get the profile API.", "Pelvefen Add-In");
                return;
            }
            // The Windows Forms clipboard is used here, on the same thread as the message boxes.
            System.Windows.Forms.Clipboard.SetText(profileApi);
            System.Windows.Forms.MessageBox.Show("Profile API is copied to clipboard.", "Pelvefen Add-In");
        }

        /// <summary>
        /// Do nothing here.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void treeListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Do nothing here.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Do nothing here.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void LayoutItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void treeListView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request as handled stops the scroll viewers that contain this view from
            // scrolling to bring a node into view.
            e.Handled = true;
        }
    }
}
