/*
 * Code-behind for a DevExpress tree of FavoriteSymbolGroup nodes, relaying context-menu, mouse and
 * image clicks to FavoriteTreeListControlViewModel and the FavoriteSymbolData and FavoriteFeedData
 * singletons. Changes made here are followed by reloads: creating or deleting a group reloads the
 * sibling symbol list's groups through the parent view model, and deleting a feed through its
 * image reloads this tree's groups. Clicking the tree loads the selected group's symbols, and
 * double-clicking a node's text passes the group's name to the parent's locate call. The tree is
 * expanded after changes, and each new view model receives a delegate that expands it.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Utils;
using SelraVik.ViewModels;
using SelraVik.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevExpress.Xpf.Bars;

using DevExpress.Xpf.Editors;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for FavoriteTreeListControl.xaml
    /// </summary>
    public partial class FavoriteTreeListControl : UserControl
    {
        FavoriteTreeListControlViewModel ViewModel
        {
            get { return DataContext as FavoriteTreeListControlViewModel; }
        }

        /// <summary>
        /// Subscribing in the constructor means a DataContext set at any later point still hands
        /// the new view model its expand delegate.
        /// </summary>
        public FavoriteTreeListControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += FavoriteTreeListControl_DataContextChanged;
        }

        /// <summary>
        /// Each new view model gets a delegate it can call to expand the whole tree; nothing is
        /// assigned when DataContext is null or another type.
        /// </summary>
        private void FavoriteTreeListControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ExpandNodes = () => treeListView.ExpandAllNodes();
        }

        /// <summary>
        /// Acts on the row the context menu was opened on, not on the selection, and does nothing
        /// when the menu was not opened over a grid cell row.
        /// </summary>
        private void deleteRowItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            GridCellMenuInfo gridCellMenuInfo = treeListView.DataControlMenu.MenuInfo as GridCellMenuInfo;
            if (gridCellMenuInfo != null)
            {
                if (gridCellMenuInfo.Row != null)
                {
                    // Only a right-clicked FavoriteSymbolGroup is removed from the store, but the tree
                    // node is deleted regardless, and the symbol list's groups are reloaded to
                    // drop it.
                    var symNode = gridCellMenuInfo.Row.Row as FavoriteSymbolGroup;
                    if (symNode != null)
                    {
                        FavoriteSymbolData.GetInstance().DeleteSymbol(symNode);
                    }
                    treeListView.DeleteNode(gridCellMenuInfo.Row.RowHandle.Value);
                    ViewModel.ParentViewModel.FavoriteSymbolListControlViewModel.ReloadSymbolGroups();                    
                }
            }
        }

        /// <summary>
        /// Asks for a name in a modal dialog and adds the group only when the dialog is accepted
        /// with non-blank text, trimmed first; for example "  Energy " becomes "Energy", while an
        /// all-space name returns with no change. The selected group's GroupId is passed as the
        /// anchor for the new group.
        /// </summary>
        private void createCellDataItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ViewModel.FavoriteSymbolGroupSelected == null)
                return;
            FavoriteSymbolGroupSetting dialog = new FavoriteSymbolGroupSetting();
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            string dataEnteredToSave = "";
            if (dialog.DialogResult.GetValueOrDefault())
            {
                dataEnteredToSave = dialog.GroupNameEdit.Text;
            }
            if (string.IsNullOrWhiteSpace(dataEnteredToSave))
                return;

            dataEnteredToSave = dataEnteredToSave.Trim();
            var isSubFolder = false;

            // A selected node whose ContentByFolderLayer equals NEW_SUB_GROUP creates a subgroup
            // under it instead of a sibling.
            if (ViewModel.FavoriteSymbolGroupSelected.ContentByFolderLayer.Equals(FavoriteSymbolData.NEW_SUB_GROUP))
            {
                isSubFolder = true;
            }
            ViewModel.AddNewGroup(dataEnteredToSave, ViewModel.FavoriteSymbolGroupSelected.GroupId, isSubFolder);

            // The tree is fully expanded so the new group is shown, and the symbol list's groups
            // are reloaded so it appears there too.
            treeListView.ExpandAllNodes();
            ViewModel.ParentViewModel.FavoriteSymbolListControlViewModel.ReloadSymbolGroups();
        }      

        /// <summary>
        /// Any mouse-down on the tree view reloads symbols for whichever group is currently
        /// selected; with no selection nothing happens.
        /// </summary>
        private void treeListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FavoriteSymbolGroup item = ViewModel.FavoriteSymbolGroupSelected;
            if (item == null)
                return;
            ViewModel.ReloadFavoriteSymbols(item.GroupId);
        }

        /// <summary>
        /// The image's DataContext must be a TreeListRowData wrapping a FavoriteSymbolGroup. A Feed
        /// filled only with the favorite-feeds data source, the group's name and an empty GroupIDs
        /// set is passed to DeleteFeed with true, then the groups are reloaded, the tree
        /// re-expanded and usage posted.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FavoriteSymbolGroup item = (((e.OriginalSource as Image).DataContext as TreeListRowData).Row as FavoriteSymbolGroup);
            var feed = new Feed() { DataSource = FavoriteFeedData.FAVORITE_FEEDS, Name = item.GroupName, GroupIDs = new HashSet<string>() };

            FavoriteFeedData.GetInstance().DeleteFeed(feed , true);

            ViewModel.ReloadSymbolGroups();
            treeListView.ExpandAllNodes();

            UsageTrackingUtils.PostSeriesFavriteFeedUsage();
        }

        /// <summary>
        /// Double-clicks on the image are left to the image handler; only a TextBlock source leads
        /// to the group's name being passed to LocateDatasourceAndFeed.
        /// </summary>
        private void LayoutItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            object oriSource = e.OriginalSource;
            if (oriSource is Image)
                return;
            else
            {
                var text = oriSource as TextBlock;
                if (text == null)
                    return;
                var item = (text.DataContext as TreeListRowData).Row as FavoriteSymbolGroup;
                ViewModel.ParentViewModel.LocateDatasourceAndFeed(item.GroupName);
            }
        }
    }
}
