/*
 * Has two members; UpdateHeader is zero, so it is the default value.
 */
namespace ExcelAddIn.Utils
{
    public enum FormulaSplitType
    {
        UpdateHeader, Others
    }
}
