/*
 * Picks the default cell template but widens the first visible column's cell editor over the
 * columns to its right, so that one cell spans the row. For a row whose ControllerVisibleIndex is
 * 0, TryMerge adds up the ActualDataWidth of every later visible column and applies it as a
 * negative right margin. For example, columns of width 100 and 50 to the right give a right margin
 * of -150. Any other column, or any other row, is given a zero margin.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace SelraVik.Controls
{
    public class MergeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            CellEditor cell = container as CellEditor;
            EditGridCellData data = item as EditGridCellData;
            if (data.Column.VisibleIndex != 0)
            {
                // Resets the margin because cell editors may be reused from a merged first-column
                // cell.
                cell.Margin = new Thickness(0, 0, 0, 0);
                return base.SelectTemplate(item, container);
            }
            var grid = data.View as TableView;
            int rowIndex = grid.Grid.GetRowVisibleIndexByHandle(data.RowData.RowHandle.Value);
            TryMerge(cell, data, rowIndex);
            return base.SelectTemplate(item, container);
        }

        protected bool TryMerge(CellEditor container, EditGridCellData cellData, int curIndex)
        {
            double width = 0;
            var tableView = (TableView)cellData.View;

            // row data.rowhandle controllervisibleindex 0 when row is merging.
            if (cellData.RowData.ControllerVisibleIndex == 0)
            {
                int fromColumn = cellData.Column.VisibleIndex;
                for (int i = fromColumn + 1; i < tableView.VisibleColumns.Count; i++)
                {
                    GridColumn column = tableView.VisibleColumns[i];
                    width += column.ActualDataWidth;
                }
            }
            container.Margin = new Thickness(0, 0, -width, 0);

            return true;
        }

    }
}
