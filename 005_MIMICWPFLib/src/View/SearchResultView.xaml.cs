/*
 * Code-behind for a DataGrid of RelationItem search results, backed by a SearchResultViewModel.
 * Double-click, Return and a bulk menu item all push the grid's selection into the view model's
 * basket. The context menu enables its entries from the selection count and from the view model.
 * Mouse and drag events are handed to DragDropHelper, except that a left press on a selected row's
 * text is swallowed while several rows are selected, so the selection survives into a drag. Most
 * handlers cast DataContext directly, so the view expects a SearchResultViewModel there.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MIMICShared;
using MIMICShared.Model;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for SearchResultView.xaml
    /// </summary>
    public partial class SearchResultView : UserControl                                               
    {
        public SearchResultView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Double-clicks rejected by TreeViewModelBase.ValidDoubleClick are ignored; accepted ones
        /// run the view model's add command with no parameter.
        /// </summary>
        private void dg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!TreeViewModelBase.ValidDoubleClick(e))
                return;
            ((SearchResultViewModel)DataContext).AddToBasketCommand.Execute(null);
        }

        /// <summary>
        /// The grid's selected rows are copied into ListSelections before BulkAddToBasket runs, so
        /// the bulk add sees the current selection; the Return key reaches this handler with null
        /// event args.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ((SearchResultViewModel)DataContext).ListSelections = dg.SelectedItems;
            ((SearchResultViewModel)DataContext).BulkAddToBasket();
        }

        private void dg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var menu = TryFindResource("DataGridContextMenu") as ContextMenu;
            if (menu != null)
            {
                // The count check guards index 1; the second entry follows EnableLocateInTree, so
                // it is enabled only when exactly one row is selected.
                if (menu.Items.Count > 1)
                {
                    var item = menu.Items[1] as MenuItem;
                    if (item != null)
                        item.IsEnabled = EnableLocateInTree;
                }
                // The first entry's state comes from the view model's DisplayGOContextMenu flag.
                var item0 = menu.Items[0] as MenuItem;
                var searchResultViewModel = (SearchResultViewModel)DataContext;
                if (searchResultViewModel != null && item0 != null)
                {
                    item0.IsEnabled = searchResultViewModel.DisplayGOContextMenu;
                }
            }
        }

        private bool EnableLocateInTree
        {
            get
            {
                return dg.SelectedItems.Count == 1;
            }
        }

        private void MenuItemLocate_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (DataContext as SearchResultViewModel);
            if (viewModel == null)
                return;

            if (EnableLocateInTree)
            {
                viewModel.LocateInTree();
            }
        }

        void DataGridPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With several rows selected, no Ctrl or Shift held and the press on a selected row's
            // text, marking it handled keeps the grid from collapsing the selection, so every
            // selected row can be dragged; DragDropHelper sees the press in both cases.
            if (!Helper.IsCtrlOrShiftPressed && (dg.SelectedItems.Count > 1) && IsDragItem(e))
                e.Handled = true;
            DragDropHelper.DataGridPreviewMouseLeftButtonDown(sender, e);
        }

        private bool IsDragItem(MouseButtonEventArgs e)
        {
            try
            {
                // The cast throws when the pointer is not over a TextBlock; the catch logs it and
                // false is returned. Matching is by substring, so text "AB" hits a row whose
                // Relation is "ABC".
                var text = ((TextBlock)e.MouseDevice.DirectlyOver).Text;
                foreach (RelationItem item in dg.SelectedItems)
                {
                    if (item.Description.Contains(text))
                        return true;
                    if (item.Relation.Contains(text))
                        return true;
                }
            }
            catch(Exception ex)
            {
                Helper.LogError(ex);
            }

            return false;
        }

        void DataGridMouseMove(object sender, MouseEventArgs e)
        {
            DragDropHelper.DataGridMouseMove(sender, e, dg, this);
        }
        void DataGridDragEnter(object sender, DragEventArgs e)
        {
            DragDropHelper.DataGridDragEnter(sender, e);
        }
        void DataGridDrop(object sender, DragEventArgs e)
        {
            DragDropHelper.DataGridDrop(sender, e);
        }
        void DgPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return adds the selected rows to the basket, as the bulk menu item does.
            if (Key.Return == e.Key)
                MenuItem_Click(sender, null);
        }
    }
}
