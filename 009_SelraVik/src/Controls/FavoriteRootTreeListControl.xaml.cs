using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.LayoutControl;
using SelraVik.Class;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.ViewModels;
using SelraVik.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for FavoriteRootTreeListControl.xaml
    /// </summary>
    public partial class FavoriteRootTreeListControl : UserControl
    {
        /// <summary>
        /// Get the Favorite Root Tree List control's view model.
        /// </summary>
        private FavoriteRootTreeListControlViewModel ViewModel
        {
            get { return this.DataContext as FavoriteRootTreeListControlViewModel; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FavoriteRootTreeListControl()
        {
            InitializeComponent();

            this.DataContextChanged += FavoriteTreeListControl_DataContextChanged;
        }

        /// <summary>
        /// This function is called when DataContext is set.
        /// We will set the control's view model's expand action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void FavoriteTreeListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The action expands every node in the tree, unlike the profile list, which expands
            // only its first root.
            if (ViewModel == null)
                return;
            ViewModel.ExpandNodes = () =>
            {
                this.treeListView.ExpandAllNodes();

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
            GridCellMenuInfo info = treeListView.DataControlMenu.MenuInfo as GridCellMenuInfo;
            if (info == null || info.Row == null)
            {
                return;
            }

            // The symbol data is deleted only when the clicked row is a group, while the tree
            // node is removed in every case.
            FavoriteSymbolGroup row = info.Row.Row as FavoriteSymbolGroup;

            if (row != null)
            {
                FavoriteRootData.GetInstance().DeleteSymbol(row);
            }

            // Delete this node.
            this.treeListView.DeleteNode(info.Row.RowHandle.Value);

            // The group list in the favourites panel is reloaded so that its add-to-group menu
            // stops offering the deleted group.
            ViewModel.ParentViewModel.FavoriteRootListControlViewModel.ReloadSymbolGroups();
        }

        /// <summary>
        /// Create new data. Ask user input cell data name.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arg.</param>
        private void createCellDataItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (ViewModel.FavoriteSymbolGroupSelected == null)
            {
                return;
            }

            FavoriteSymbolGroupSetting groupSetting = new FavoriteSymbolGroupSetting();
            // Cancelling or closing the dialog leaves the tree unchanged.
            if (groupSetting.ShowDialog() != true)
            {
                return;
            }

            string title = "";

            if (groupSetting.DialogResult == true)
            {
                title = groupSetting.GroupNameEdit.Text;
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                return;
            }
            // The name is trimmed only after the whitespace check, so a name of blanks alone is
            // never added.
            title = title.Trim();

            bool isFolder = false;

            // The new entry becomes a folder only when the selected node is the placeholder for a
            // new sub-group.
            if (ViewModel.FavoriteSymbolGroupSelected.ContentByFolderLayer.Equals(FavoriteSymbolData.NEW_SUB_GROUP))
            {
                isFolder = true;
            }

            ViewModel.AddNewGroup(title, ViewModel.FavoriteSymbolGroupSelected.GroupId, isFolder);

            this.treeListView.ExpandAllNodes();

            // The add-to-group menu in the favourites panel is rebuilt so that it lists the new
            // group.
            ViewModel.ParentViewModel.FavoriteRootListControlViewModel.ReloadSymbolGroups();
        }

        /// <summary>
        /// Load the favortie symbols by click the tree list's node.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void treeListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FavoriteSymbolGroup group = ViewModel.FavoriteSymbolGroupSelected;
            if (group == null)
            {
                return;
            }

            // Any mouse press reloads the symbols of the group that is selected at the moment of
            // the press.
            ViewModel.ReloadFavoriteSymbols(group.GroupId);
        }

        /// <summary>
        /// Remove this group when click delete image.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This assumes the event comes from the row template's Image, whose DataContext is the
            // row data wrapping a group.
            FavoriteSymbolGroup group = ((e.OriginalSource as Image).DataContext as TreeListRowData).Row as FavoriteSymbolGroup;

            // A favourite group is deleted as a feed with the group's name under the favourites
            // data source, with an empty set of group ids.
            Feed feed = new Feed()
            {
                DataSource = FavoriteFeedData.FAVORITE_FEEDS,
                Name = group.GroupName,
                GroupIDs = new HashSet<string>()
            };

            FavoriteCurveFeed.GetInstance().DeleteFeed(feed, false);

            ViewModel.ParentViewModel.FavoriteRootTreeListControlViewModel.ReloadSymbolGroups();

            this.treeListView.ExpandAllNodes();
        }

        /// <summary>
        /// Locate the feed by the double clicked node.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void LayoutItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource;

            // A double-click on the delete image is ignored so that it does not also locate the
            // group.
            if (!(originalSource is Image))
            {
                var textBlock = originalSource as TextBlock;
                if(textBlock == null)
                {
                    return;
                }
                
                // The group name is used as the feed name when locating it in the source tree.
                FavoriteSymbolGroup group = (textBlock.DataContext as TreeListRowData).Row as FavoriteSymbolGroup;

                ViewModel.ParentViewModel.LocateDatasourceAndFeed(group.GroupName);
            }
        }
    }
}
