namespace MIMICShared
{
    /// <summary>
    /// Enum used to indicate ColorType
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// No changes are made to the cells color and incremental SR is on.
        /// </summary>
        COLORLESS = 0,

        /// <summary>
        /// Cells are colored gray if changes are made indicating the user can hit refresh to update.
        /// </summary>
        GRAY,

        /// <summary>
        /// Cells are colored yellow and a refresh is forced.
        /// </summary>
        YELLOW
    }

    /// <summary>
    /// Enum used to indicate how formulas are updated
    /// </summary>
    public enum RefreshMode
    {
        /// <summary>
        /// Refresh all the workbooks loaded.
        /// </summary>
        Refresh = 0,

        /// <summary>
        /// Refresh the sheet in focus only.
        /// </summary>
        RefreshActiveSheet,

        /// <summary>
        /// Refresh the workbook associated with the specified cell.
        /// </summary>
        RefreshOneWorkbook
    }

    /// <summary>
    /// Enum for the formula order
    /// </summary>
    public enum FormulaOrder
    {
        /// <summary>
        /// no processing is to be done for the formula
        /// </summary>
        None = 0,

        /// <summary>
        /// SR only
        /// </summary>
        SROnly,

        /// <summary>
        /// SR first, then CS
        /// </summary>
        SRCS,

        /// <summary>
        /// CS only
        /// </summary>
        CSOnly,

        /// <summary>
        /// CS first, then SR
        /// </summary>
        CSSR
    }
}
