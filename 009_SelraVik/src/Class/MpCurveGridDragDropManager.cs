/*
 * Handles drops on a DevExpress grid by sorting the dragged rows by type. FavoriteSymbol rows are
 * converted to RootObj, RootObj rows are taken as they are, and both are collected and passed to
 * AddMapRowCommand. RootPreviewItem rows are instead reordered inside the grid, and the view
 * model's basket rows are reloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Class
{
    /// <summary>
    /// 绑定在总DataControl上的,拖拽的最终处理
    /// </summary>
	[ClassInterface(ClassInterfaceType.None)]
    public class MpCurveGridDragDropManager : GridDragDropManager
    {
        /// <summary>
        /// A dependency property backs AddMapRowCommand so the command can be bound from the view.
        /// Its default is null.
        /// </summary>
        public static readonly DependencyProperty AddMapRowCommandProperty = DependencyProperty.Register("AddMapRowCommand", typeof(ICommand), typeof(MpCurveGridDragDropManager), new PropertyMetadata(null));

        public TableView TableView;

        public ICommand AddMapRowCommand
        {
            get { return (ICommand)GetValue(AddMapRowCommandProperty); }
            set { SetValue(AddMapRowCommandProperty, value); }
        }

        public MpCurveGridDragDropManager()
        {
            Drop += new GridDropEventHandler(this.MPCurveGridDragDropManager_Drop);
            DragOver += new GridDragOverEventHandler(this.MPCurveGridDragDropManager_DragOver);
        }

        private void MPCurveGridDragDropManager_DragOver(object sender, GridDragOverEventArgs e)
        {
        }

        /// <summary>
        /// The collected roots go to the command even when the list is empty. A RootPreviewItem row
        /// whose view's DataContext is not a MarketplaceCurveViewModel returns before the command
        /// runs. Any exception is logged with its message, and the drop is then marked handled.
        /// </summary>
        private void MPCurveGridDragDropManager_Drop(object sender, GridDropEventArgs e)
        {
            try
            {
                IList draggedRows = e.DraggedRows;
                GridControl grid = AssociatedObject as GridControl;
                List<RootObj> roots=new List<RootObj>();
                foreach (var row in draggedRows)
                {
                    if (row is FavoriteSymbol)
                    {
                        RootObj r = new RootObj(row as FavoriteSymbol);
                        roots.Add(r);
                    }
                    else if (row is RootObj)
                        roots.Add(row as RootObj);
                    else if (row is RootPreviewItem)
                    {
                        TableView = grid.View as TableView;
                        if (TableView != null)
                        {
                            // DropRow receives the whole dragged list, and it runs again for each
                            // RootPreviewItem in that list.
                            new DragAndDropRows().DropRow(e, HitElement, TableView, draggedRows);
                            e.Handled = true;
                        }

                        MarketplaceCurveViewModel model = TableView.DataContext as MarketplaceCurveViewModel;
                        if (model == null)
                            return;
                        model.ReloadBasketRows(model.BasketData);
                    }
                }
                if (AddMapRowCommand != null)
                {
                    AddMapRowCommand.Execute(roots);
                }
            }
            catch (Exception exc)
            {
                Helper.LogError(string.Format("Failed excute MPCurveGridDragDropManager_Drop!e={0}.", exc.Message));
            }
            e.Handled = true;
        }
    }
}
