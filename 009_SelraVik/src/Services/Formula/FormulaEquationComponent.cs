/*
 * Holds one parsed formula component: its type, a nested layer for parenthetical content, and a
 * symbolized token.
 */
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public class FormulaEquationComponent : IFormulaEquationComponent
    {
        public FormulaEquationComponentType ComponentType { get; set; }
        public IFormulaLayer ParentheticalComponents { get; set; }
        public IFormulaTokenSymbolized SymbolizedToken { get; set; }
    }
}
