// Stand-in for Excel-DNA's ExcelReference (ExcelDna.Integration.dll): a block of cells on one sheet, read and written through the host.
using System;

namespace ExcelDna.Integration
{
    /// <summary>Rows and columns are zero-based; SheetId names the sheet (the host's numbering).</summary>
    public class ExcelReference
    {
        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast)
            : this(rowFirst, rowLast, columnFirst, columnLast, ExcelHostBridge.ActiveSheetId())
        {
        }

        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast, IntPtr sheetId)
        {
            RowFirst = Math.Min(rowFirst, rowLast);
            RowLast = Math.Max(rowFirst, rowLast);
            ColumnFirst = Math.Min(columnFirst, columnLast);
            ColumnLast = Math.Max(columnFirst, columnLast);
            SheetId = sheetId;
        }

        public int RowFirst { get; }
        public int RowLast { get; }
        public int ColumnFirst { get; }
        public int ColumnLast { get; }
        public IntPtr SheetId { get; }

        /// <summary>The value of a single cell, or an object[,] for a block.</summary>
        public object GetValue()
        {
            return XlCall.Excel(XlCall.xlCoerce, this);
        }

        /// <summary>Writes one value into every cell, or an object[,] over the block from its top-left cell.</summary>
        public bool SetValue(object value)
        {
            return (bool)XlCall.Excel(XlCall.xlSet, this, value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExcelReference;
            return other != null && other.SheetId == SheetId && other.RowFirst == RowFirst && other.RowLast == RowLast
                   && other.ColumnFirst == ColumnFirst && other.ColumnLast == ColumnLast;
        }

        public override int GetHashCode()
        {
            return ((SheetId.GetHashCode() * 31 + RowFirst) * 31 + RowLast) * 31 + ColumnFirst * 7 + ColumnLast;
        }
    }
}
