/*
 * Holds two values; FORM_JSON is zero and therefore the default.
 */
namespace ExcelAddIn.Utils
{
    public enum FormulaParserPurpose
    {
        FORM_JSON,
        CHECK_START_DATE_REFERENCE
    }
}
