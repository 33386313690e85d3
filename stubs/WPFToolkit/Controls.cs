// Compile-only stand-in for the WPF Toolkit DataGrid (Microsoft.Windows.Controls), built on the DataGrid of WPF 4.
namespace Microsoft.Windows.Controls
{
    public enum DataGridSelectionUnit { Cell, FullRow, CellOrRowHeader }

    public class DataGrid : System.Windows.Controls.DataGrid
    {
        public new DataGridSelectionUnit SelectionUnit
        {
            get => (DataGridSelectionUnit)base.SelectionUnit;
            set => base.SelectionUnit = (System.Windows.Controls.DataGridSelectionUnit)value;
        }
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn { }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn { }

    public class DataGridCell : System.Windows.Controls.DataGridCell { }

    public class DataGridRow : System.Windows.Controls.DataGridRow { }

    public struct DataGridLength
    {
        readonly System.Windows.Controls.DataGridLength length;

        public DataGridLength(double pixels) { length = new System.Windows.Controls.DataGridLength(pixels); }

        DataGridLength(System.Windows.Controls.DataGridLength length) { this.length = length; }

        public double Value => length.Value;

        public static implicit operator System.Windows.Controls.DataGridLength(DataGridLength l) => l.length;

        public static implicit operator DataGridLength(System.Windows.Controls.DataGridLength l) => new DataGridLength(l);
    }
}

namespace Microsoft.Windows.Controls.Primitives
{
    internal static class NamespaceAnchor { }
}
