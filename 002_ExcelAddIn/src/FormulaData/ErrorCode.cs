namespace ExcelAddIn.FormulaData
{
    /// <summary>
    /// Error codes of a reply (vecResult.IErrorCode) that the add-in tells apart.
    /// </summary>
    public enum ErrorCode
    {
        LimitationError = 1
    }
}
