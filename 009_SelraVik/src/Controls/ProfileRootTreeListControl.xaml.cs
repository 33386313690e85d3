/*
 * Code-behind for a DevExpress tree list of profiles. It connects the view model's ExpandNodes
 * callback to the tree view and handles the row context-menu actions. Each DataContext change
 * gives the new view model a delegate that expands all nodes, so the view model can trigger
 * expansion without holding the view. Both menu handlers take the right-clicked row from the
 * view's menu info and cast it to ProfileNameDisplay. Deletion goes through the view model.
 * Copying the profile API downloads the profile details with the parent model's email and password
 * and puts the result on the clipboard.
 */
using DevExpress.Xpf.Grid;
using SelraVik.Class;
using System.Windows;
using System.Windows.Input;

namespace SelraVik.Controls
{
    public partial class ProfileRootTreeListControl
    {
        SelraVik.ViewModels.ProfileRootTreeListControlViewModel ViewModel
        {
            get { return DataContext as SelraVik.ViewModels.ProfileRootTreeListControlViewModel; }
        }
        public ProfileRootTreeListControl()
        {
            InitializeComponent();

            this.DataContextChanged += ProfileTreeListControl_DataContextChanged;
        }

        private void ProfileTreeListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is attached if the new DataContext is null or not the expected view model type.
            if (this.ViewModel == null)
            {
                return;
            }
            // The lambda captures this control, so calling ExpandNodes expands this tree view. A
            // later DataContext change gives the same kind of delegate to the new view model.
            this.ViewModel.ExpandNodes = () =>
            {
                this.treeListView.ExpandAllNodes();
            };
        }

        /// <summary>
        /// Deletes the profile under the context menu. It acts on the row that was right-clicked.
        /// </summary>
        private void deleteRowItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // MenuInfo describes the cell under the context menu rather than the focused row, so
            // the action targets the row that was right-clicked.
            var cellInfo = this.treeListView.DataControlMenu.MenuInfo as DevExpress.Xpf.Grid.GridCellMenuInfo;
            if (cellInfo != null && cellInfo.Row != null)
            {
                var profile = cellInfo.Row.Row as ProfileNameDisplay;
                if (profile != null)
                {
                    ViewModel.DeleteProfile(profile.GroupName, profile.Owner);
                }
            }
        }

        private void CopyProfileAPIRowItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var cellInfo = this.treeListView.DataControlMenu.MenuInfo as DevExpress.Xpf.Grid.GridCellMenuInfo;
            if (cellInfo != null && cellInfo.Row != null)
            {
                var profile = cellInfo.Row.Row as ProfileNameDisplay;
                // The download is keyed by group name and owner, so rows with a blank owner do
                // nothing.
                if (profile != null && !string.IsNullOrWhiteSpace(profile.Owner))
                {
                    var profileDownloader = new DataProfileDetailDownloader(this.ViewModel.ParentViewModel.Model.Email, this.ViewModel.ParentViewModel.Model.Password,
                        profile.GroupName, profile.Owner,null);
                    // The query runs before GetProfileAPI is read, so the value comes from this
                    // download. An empty or whitespace result shows an error message and leaves
                    // the clipboard unchanged.
                    profileDownloader.QuerySynchronously();
                    var profileAPI = profileDownloader.GetProfileAPI();
                    if (string.IsNullOrWhiteSpace(profileAPI))
                    {
                        System.Windows.Forms.MessageBox.Show("Failed to get the profile API.", "Pelvefen Add-In");
                        return;
                    }

                    System.Windows.Forms.Clipboard.SetText(profileAPI);
                    System.Windows.Forms.MessageBox.Show("Profile API is copied to clipboard.", "Pelvefen Add-In");

                }
            }
        }
        private void treeListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LayoutItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void treeListView_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            // Handling RequestBringIntoView stops the surrounding scroll container from scrolling
            // to bring the tree view or its children into view.
            e.Handled = true;
        }
    }
}
