/*
 * Code-behind for a DevExpress grid whose unbound column values come from RootColumnDataViewModel.
 * It also refreshes the view model's preview panel when a row is left-clicked. The view model is
 * taken from DataContext on every call.
 */
using DevExpress.Xpf.Grid;
using SelraVik.Class;
using SelraVik.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace SelraVik.Controls
{
    public partial class RootColumnDataView
    {
        public RootColumnDataView()
        {
            InitializeComponent();
        }

        public RootColumnDataViewModel GetViewModel()
        {
            return this.DataContext as RootColumnDataViewModel;
        }


        private void gridDataPreview_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                // Each row's SymbolListKeyValues field is read from the source item. If it is not
                // a Dictionary<string,string>, the view model receives null. The column's
                // FieldName chooses which string the view model returns for the cell.
                var dictObject = e.GetListSourceFieldValue("SymbolListKeyValues");
                var symbolListKeyValues = dictObject as Dictionary<string, string>;
                e.Value = this.GetViewModel().GetColumnString(e.Column.FieldName, symbolListKeyValues);
            }
        }

        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            { return; }

            var view = sender as TableView;
            if (view == null) { return; }

            var cell = view.GetColumnByMouseEventArgs(e);
            if (cell == null) { return; }

            var node = (view.Grid).GetFocusedRow() as FeedFields;
            if (node == null) { return; }

            // The preview is updated only for a left-click on a column while the focused row is a
            // FeedFields item.
            this.GetViewModel().UpdatePreviewPanel(node, true);
        }
    }
}
