/*
 * Pairs a formula token with a PreviewItem basket row; both properties are settable.
 */
using SelraVik.Class;
using SelraVik.Services;

namespace SelraVik.MPTimeSeries.Class
{
    public interface IFormulaTokenSymbolized
    {
        IFormulaToken FormulaToken { get; set; }

        PreviewItem BasketControlRow { get; set; }
    }
}
