namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Member names are used as written; IXTEVIK is zero and the default.
    /// </summary>
    public enum FormulaType
    {
        IXTEVIK, MSDP, MSDATE, MSMEMBER, MSHOLDING, MSECON, MSOWNER
    }
}
