/*
 * Code-behind for a DevExpress grid that previews FeedFields rows, with work delegated to a
 * SymbolColumnDataViewModel taken from DataContext. Unbound column cells are filled on demand: the
 * row's SymbolListKeyValues dictionary and the column's field name go to the view model's
 * GetColumnString. A left click on any column sends the grid's focused FeedFields row to
 * UpdatePreviewPanel with true. ProcessClose passes cleanup on to the view model when one is
 * present.
 */
using DevExpress.Xpf.Grid;
using SelraVik.Class;
using SelraVik.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for SymbolColumnDataView.xaml
    /// </summary>
    public partial class SymbolColumnDataView : UserControl
    {
        public SymbolColumnDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// View model of this view
        /// </summary>
        /// <returns></returns>
        public SymbolColumnDataViewModel GetViewModel()
        {
            return DataContext as SymbolColumnDataViewModel;
        }

        private void gridDataPreview_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            // Only reads are served; values written back to the unbound column are ignored.
            if (e.IsGetData)
            {
                // Yields null when SymbolListKeyValues is not a Dictionary<string, string>.
                var keys = e.GetListSourceFieldValue("SymbolListKeyValues") as Dictionary<string, string>;
                e.Value = GetViewModel().GetColumnString(e.Column.FieldName, keys);
            }
        }

        /// <summary>
        /// Process close
        /// </summary>
        public void ProcessClose()
        {
            // perform cleanups

            SymbolColumnDataViewModel vm = GetViewModel();
            if (vm != null)
            {
                vm.ProcessClose();
            }
        }

        /// <summary>
        /// Mouse down event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            TableView tableView = sender as TableView;

            if (tableView == null)
                return;

            ColumnBase column = tableView.GetColumnByMouseEventArgs(e);
            if (column == null)
                return;

            // Takes the grid's focused row rather than hit-testing the row under the pointer.
            FeedFields row = tableView.Grid.GetFocusedRow() as FeedFields;
            if (row == null)
                return;
            GetViewModel().UpdatePreviewPanel(row, true);
        }
    }
}
