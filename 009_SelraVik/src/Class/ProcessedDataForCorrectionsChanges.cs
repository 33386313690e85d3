namespace SelraVik.Class
{
    /// <summary>
    /// A parsed corrections table with, cell by cell, the flags of the cells to highlight (the
    /// original value of a date) and to colour (its later corrections). The flag arrays have the
    /// shape of Data, or are null when nothing is flagged.
    /// </summary>
    public class ProcessedDataForCorrectionsChanges
    {
        public object[,] Data;

        public bool[,] Coordinates4Highlight { get; set; }

        public bool[,] Coordinates4Coloring { get; set; }

        public int RowCount
        {
            get { return Data == null ? 0 : Data.GetLength(0); }
        }

        public int ColCount
        {
            get { return Data == null ? 0 : Data.GetLength(1); }
        }
    }
}
