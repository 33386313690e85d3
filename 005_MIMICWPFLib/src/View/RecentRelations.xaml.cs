using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;


using MIMICShared;
using MIMICShared.Model;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for RecentRelations.xaml
    /// </summary>
    public partial class RecentRelations
    {
        /// <summary>
        /// Restores the description column width saved by DgMouseUpEvent.
        /// </summary>
        public RecentRelations()
        {
            InitializeComponent();
            MIMICWPFLib.Properties.Settings relColWidths = new MIMICWPFLib.Properties.Settings();
            
            // descColumn is the last column on the grid
            descColumn.Width = new Microsoft.Windows.Controls.DataGridLength(relColWidths.RelDescColWidth);                                             
        }

        /// <summary>
        /// Ignores double-clicks that ValidDoubleClick rejects.
        /// </summary>
        private void DgMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!TreeViewModelBase.ValidDoubleClick(e))
            {
                return;
            }

            //Add highlighted selection to Task Scratchpad
            var vm = (RecentRelationsViewModel)DataContext;
            vm.AddToBasketCommand.Execute(null);

        }
        /// <summary>
        /// Invoked when the Open button is clicked
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            var vm = (RecentRelationsViewModel)DataContext;
            vm.ListSelections = dg.SelectedItems;
            vm.BulkAddToBasketForHistory();          

            /* This is used after the bulk add operation:
            DG doesn't always get refreshed when BulkAddToBasketForHistory is called, so focus has to be got and moved around */
            dg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            dg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }
        /// <summary>
        /// Checks valid drop target for Drag & Drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridCheckDropTarget(object sender, DragEventArgs e)
        {
            MIMICShared.DragDropHelper.DataGridDragEnter(sender, e);
        }

        /// <summary>
        /// With several rows selected and no Ctrl or Shift held, pressing on a selected item is
        /// marked handled so the multi-selection survives and can be dragged.
        /// </summary>
        private void DgPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Helper.IsCtrlOrShiftPressed && dg.SelectedItems.Count > 1 && IsDragItem(e))
            {
                e.Handled = true;
            }
            MIMICShared.DragDropHelper.DataGridPreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Treats the press as on a selected item when the text under the mouse is contained in any
        /// selected item's Description or Relation. Anything other than a TextBlock under the mouse
        /// throws, is logged and yields false.
        /// </summary>
        private bool IsDragItem(MouseButtonEventArgs e)
        {
            try
            {
                var textBlock = (TextBlock) e.MouseDevice.DirectlyOver;
                var txtStr = textBlock.Text;

                foreach (RelationItem ri in dg.SelectedItems)
                {
                    if (ri.Description.Contains(txtStr))
                    {
                        return true;
                    }

                    if (ri.Relation.Contains(txtStr))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ee)
            {
                Helper.LogError(ee);
                return false;
            }
        }

        /// <summary>
        /// Handles initiating a drag on the datagrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgMouseMove(object sender, MouseEventArgs e)
        {
            MIMICShared.DragDropHelper.DataGridMouseMove(sender, e, dg, this);
        }

        /// <summary>
        /// Handles adjusting the context menu settings before the context menu actually opens.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
                        // Item 1 is Locate and item 0 is the add entry. Item 0 is indexed without
                        // a count check, so an empty menu would throw.
                        var contextMenu = this.TryFindResource("DataGridContextMenu") as ContextMenu;
            if (contextMenu != null)
            {
                if (contextMenu.Items.Count > 1)
                {
                    var menuItem = contextMenu.Items[1] as MenuItem;
                    if (menuItem != null)
                    {
                        menuItem.IsEnabled = EnableLocateInTree;
                    }
                }

                var item = contextMenu.Items[0] as MenuItem;
                var viewModel = (RecentRelationsViewModel)this.DataContext;
                if (viewModel != null && item != null)
                {
                    item.IsEnabled = viewModel.DisplayGOContextMenu;
                }
            }
        }

        /// <summary>
        /// Called after you're finished with resizing the column. Needed for persisting the new values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgMouseUpEvent(object sender, MouseButtonEventArgs e)
        {        
                MIMICWPFLib.Properties.Settings rcw = new MIMICWPFLib.Properties.Settings();
                rcw.RelDescColWidth = descColumn.ActualWidth;
                rcw.Save(); 
        }

        /// <summary>
        /// Locate works only with exactly one selected row.
        /// </summary>
        private bool EnableLocateInTree
        {
            get
            {
                return dg.SelectedItems.Count == 1;
            }
        }

        private void MenuItemLocateClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as RecentRelationsViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (EnableLocateInTree)
            {
                viewModel.LocateInTree();
            }
        }

        /// <summary>
        /// Return acts like the Open menu item. The event args are passed as null, which
        /// MenuItemClick never reads.
        /// </summary>
        private void DgPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                MenuItemClick(sender, null);
            }
        }        
    }
}
