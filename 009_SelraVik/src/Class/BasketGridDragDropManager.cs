/*
 * Restricts and handles drops onto a DevExpress grid for basket rows. DragOver accepts a drag only
 * when at least one dragged item is a FavoriteSymbol, SymbolListControlRow or BasketControlRow.
 * Drop turns favorite and symbol-list items into SymbolListControlRow objects and passes each to
 * AddFavoriteRowCommand. BasketControlRow items are instead repositioned through DragAndDropRows,
 * and then the basket view model reloads its rows.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SelraVik.Class
{
    [ClassInterface(ClassInterfaceType.None)]
    public class BasketGridDragDropManager : GridDragDropManager
    {
        //Command
        public static readonly DependencyProperty AddFavoriteRowCommandProperty = DependencyProperty.Register("AddFavoriteRowCommand", typeof(ICommand), typeof(BasketGridDragDropManager), null);
        /// <summary>
        /// Receives each SymbolListControlRow produced by Drop, with one Execute call per row. It
        /// is registered with no metadata, so it has no default value and no change callback.
        /// </summary>
        public ICommand AddFavoriteRowCommand
        {
            get { return (ICommand)GetValue(AddFavoriteRowCommandProperty); }
            set { SetValue(AddFavoriteRowCommandProperty, value); }
        }

        /// <summary>
        /// Drop fills this from the grid's View when a BasketControlRow is dropped; it stays null
        /// until then.
        /// </summary>
        public TableView TableView;

        public BasketGridDragDropManager()
        {
            Drop += GridDragDropManager_Drop;
            DragOver += GridDragDropManager_DragOver;
        }
        private void GridDragDropManager_DragOver(object sender, GridDragOverEventArgs e)
        {
            //Can Drag
            e.ShowDragInfo = false;
            IList draggedRows = e.DraggedRows;
            // A null or empty drag returns without touching AllowDrop, so such a drag is not
            // refused here.
            if (draggedRows == null || draggedRows.Count <= 0)
            {
                return;
            }

            // One accepted item is enough, so a mixed drag with a single FavoriteSymbol among
            // other types is still allowed, and the loop stops at the first match.
            bool isAcceptOperation = false;
            foreach (object draggedRow in draggedRows)
            {
                //FavoriteSymbol
                if (draggedRow is FavoriteSymbol)
                {
                    isAcceptOperation = true;
                    break;
                }
                //SymbolListRow
                if (draggedRow is SymbolListControlRow)
                {
                    isAcceptOperation = true;
                    break;
                }

                //BasketControlRow
                if (draggedRow is BasketControlRow)
                {
                    isAcceptOperation = true;
                    break;
                }
            }
            if (!isAcceptOperation)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }
        private void GridDragDropManager_Drop(object sender, GridDropEventArgs e)
        {
            try
            {
                // Without a bound command the whole drop is skipped, including basket reordering;
                // finally still marks it handled.
                if (AddFavoriteRowCommand == null)
                {
                    return;
                }
                IList draggedRows = e.DraggedRows;
                GridControl grid = (GridControl)base.AssociatedObject;
                if (draggedRows == null)
                {
                    return;
                }
                List<SymbolListControlRow> rows = new List<SymbolListControlRow>();
                foreach (object o in draggedRows)
                {
                    if (o is FavoriteSymbol)
                    {
                        // A FavoriteSymbol is wrapped in a new SymbolListControlRow so the command
                        // always receives the same row type.
                        SymbolListControlRow row = new SymbolListControlRow(o as FavoriteSymbol);
                        rows.Add(row);
                    }
                    else if (o is SymbolListControlRow)
                    {
                        rows.Add(o as SymbolListControlRow);
                    }
                    else if (o is BasketControlRow)
                    {
                      
                        // Reordering runs once for every BasketControlRow found, and each call
                        // gets the whole draggedRows list together with the element under the
                        // cursor.
                        TableView = grid.View as TableView;
                        if (TableView != null)
                        {

                            DragAndDropRows obj = new DragAndDropRows();
                            obj.DropRow(e, base.HitElement, TableView, draggedRows);

                            e.Handled = true;


                        }
                        // If the table view's DataContext is not a BasketControlViewModel, this
                        // return leaves the handler, so rows collected so far are never passed to
                        // the command.
                        var basketControlTab = (TableView as FrameworkElement).DataContext as BasketControlViewModel;
                        if (basketControlTab == null)
                        {
                            return;
                        }
                        basketControlTab.ReloadBasketControlRows(basketControlTab.BasketData);

                    }
                }

                foreach (var row in rows)
                {
                    AddFavoriteRowCommand.Execute(row);
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(String.Format("Failed excute FavoriteGridDragDropManager_Drop!e={0}.", ex.Message));
            }
            finally
            {
                // The finally block marks the drop handled on every path, including early returns
                // and logged exceptions.
                e.Handled = true;
            }
        }
    }
}
