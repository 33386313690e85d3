/*
 * Describes one equation component by its type, along with a nested formula layer and a symbolized
 * token.
 */
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaEquationComponent
    {
        FormulaEquationComponentType ComponentType { get; set; }

        IFormulaLayer ParentheticalComponents { get; set; }

        IFormulaTokenSymbolized SymbolizedToken { get; set; }
    }
}
