/*
 * Resizes the last column of the associated DevExpress grid to fit its content, and does nothing
 * when the grid or its table view is absent.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace SelraVik.Class
{
    public class BestFitColumnService : ServiceBase, IBestFitColumnService
    {
        public void BestFitColumn()
        {
            var gridView = (GridControl)AssociatedObject;
            if (gridView == null)
            {
                return;
            }

            GridColumn column = gridView.Columns[gridView.Columns.Count - 1];
            if (column == null)
            {
                return;
            }

            TableView tableView = gridView.View as TableView;
            if (tableView == null)
            {
                return;
            }

            // FixedWidth is cleared so that BestFitColumn can resize the column, then set again so
            // the fitted width stays fixed.
            column.FixedWidth = false;
            tableView.BestFitColumn(column);
            column.FixedWidth = true;
        }
    }
}
