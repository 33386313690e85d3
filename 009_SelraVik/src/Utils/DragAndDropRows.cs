/*
 * Reorders the rows of a DevExpress grid's bound list when dragged rows are dropped onto another
 * row. DropRow finds the row under the drop point. For each dragged item it calls InsertRow, which
 * moves the item inside the source list and returns the position and drop mode for the next item,
 * so a multi-row drag keeps its order. Nothing moves while the target grid is grouped.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SelraVik.Utils
{
    public class DragAndDropRows : GridDragDropManager
    {
        public void DropRow(GridDropEventArgs args, DependencyObject HitElement, TableView TableView, IList DraggingRows)
        {
            // Walks up the visual tree from the hit element to the nearest group row or data row;
            // a drop outside any row does nothing.
            var targetElement = LayoutTreeHelper.GetVisualParents(HitElement).Where(element => element is GroupGridRow || element is RowControl).FirstOrDefault() as FrameworkElement;
            if (targetElement == null) return;
            var row = targetElement.DataContext as RowData;
            var tableSource = TableView.Grid.ItemsSource as IList;
            var tableView = row.View as TableView;

            var tableViewSource = tableView.Grid.ItemsSource as IList;
           
            int targetRowIndex = tableView.Grid.GetListIndexByRowHandle(args.TargetRowHandle);
            var dropTargetType = args.DropTargetType;
            for (int i = 0; i < DraggingRows.Count; i++)
            {

                var draggingRow = DraggingRows[i];
                // An item whose type differs from the first item of the target grid's source, or
                // that is the target row itself, ends the whole loop, and earlier moves stay in
                // place.
                if (tableViewSource == null || tableViewSource[0].GetType() != draggingRow.GetType() || tableViewSource.Count == 0 || draggingRow == row.Row) return;
                if (!tableView.Grid.IsGrouped)
                {
                    //move row in item source of table
                    var res = InsertRow(tableSource, targetRowIndex, dropTargetType, draggingRow);
                    targetRowIndex = res.Key;
                    dropTargetType = res.Value;

                }
            }
        }
        static KeyValuePair<int, DropTargetType> InsertRow(IList tableSource, int targetRowIndex, DropTargetType dropTargetType, object draggingRow)
        {
            var draggingRowIndex = tableSource.IndexOf(draggingRow);
            // An item not found in the source list is skipped, and the incoming position passes
            // through unchanged.
            if (draggingRowIndex == -1) return new KeyValuePair<int, DropTargetType>(targetRowIndex, dropTargetType);
            if (dropTargetType == DropTargetType.InsertRowsAfter)
                targetRowIndex = targetRowIndex + 1;
            if (targetRowIndex < 0)
                targetRowIndex = 0;

            if (targetRowIndex >= tableSource.Count)
                tableSource.Add(draggingRow);
            else
                tableSource.Insert(targetRowIndex, draggingRow);

            // With [A,B,C,D], moving A from 0 to before index 2 inserts at 2, giving [A,B,A,C,D].
            // The target is past the old index, so A is removed at 0, giving [B,A,C,D], and the
            // returned index drops to 1. When the insert lands at or before the old index, the old
            // copy has shifted one place right, hence the increment.
            bool insertBefore = targetRowIndex <= draggingRowIndex;
            if (insertBefore)
                draggingRowIndex++;
            tableSource.RemoveAt(draggingRowIndex);

            if (!insertBefore) targetRowIndex--;
            // Returning InsertRowsAfter with the moved item's final index makes the next dragged
            // item land directly after this one.
            return new KeyValuePair<int, DropTargetType>(targetRowIndex, DropTargetType.InsertRowsAfter);
        }
    }
}
