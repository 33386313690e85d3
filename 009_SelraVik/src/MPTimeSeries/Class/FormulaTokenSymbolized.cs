/*
 * Implements IFormulaTokenSymbolized by holding a formula token and a preview item in two settable
 * properties.
 */
namespace SelraVik.MPTimeSeries.Class
{
    public class FormulaTokenSymbolized : IFormulaTokenSymbolized
    {
        public SelraVik.Services.IFormulaToken FormulaToken { get; set; }
        public SelraVik.Class.PreviewItem BasketControlRow { get; set; }
    }
}
