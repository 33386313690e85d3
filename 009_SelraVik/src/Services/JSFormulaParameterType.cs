/*
 * JSFormula parameter kinds: timeseries, number, text, array, boolean, and invalid.
 */
namespace SelraVik.Services
{
    public enum JSFormulaParameterType
    {
        timeseries,
        number,
        text,
        array,
        boolean,
        invalid
    }
}
