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
        RefreshOneWorkbook,

        /// <summary>
        /// Refresh the selected cells.
        /// </summary>
        OnButtonClick,

        // The ribbon (010) sets the mode under the names on the left; the request cache (002)
        // and the refresh window (006) read it under the names on the right, so each name
        // stands for one of the four modes above.
        RefreshOneCell = OnButtonClick, RefreshCell = OnButtonClick, NORMAL = OnButtonClick,
        RefreshOneSheet = RefreshActiveSheet, RefreshSheet = RefreshActiveSheet,
        RefreshByWorksheet = RefreshActiveSheet, SHEET = RefreshActiveSheet, SILENT = RefreshActiveSheet,
        RefreshAll = RefreshOneWorkbook, RefreshWorkbook = RefreshOneWorkbook, FORCED = RefreshOneWorkbook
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

    /// <summary>
    /// Update frequencies of real-time quotes, in seconds (RTDHelper.UpdateFrequency).
    /// </summary>
    public enum UPDATE_FREQUENCY
    {
        /// <summary>
        /// Every 30 minutes, the frequency with no marketplace account.
        /// </summary>
        TWICE_AN_HOUR = 1800
    }

    /// <summary>
    /// The sections of the connection setup window (ServerSettingViewModel.TabIndex).
    /// </summary>
    public enum SETTING_TAB_INDEX
    {
        /// <summary>
        /// Marketplace (real-time data) connections.
        /// </summary>
        MARKETPLACE = 0,

        /// <summary>
        /// Market data server (historical data) connections.
        /// </summary>
        MDATA = 1
    }
}
