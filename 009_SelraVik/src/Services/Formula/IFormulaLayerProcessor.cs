/*
 * Declares the processing steps for symbolized tokens: stripping whitespace, grouping
 * parenthetical components into a layer, setting a layer's complexity, and layering with or
 * without multiply/divide. Three of these methods take a recursion counter, and two of them
 * default it to 0.
 */
using System.Collections.Generic;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaLayerProcessor
    {
        IList<IFormulaTokenSymbolized> StripWhitespace(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens);

        IFormulaLayer CalculateFormulaParentheticalComponents(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0);

        bool SetFormulaComplexity(IFormulaLayer formulaEquationComponents, bool withMultiplyDivide, int recursionCounter);

        IFormulaLayer CalculateFormulaLayers(IFormulaLayer formulaLayer, bool withMultiplyDivide, int recursionCounter = 0);
    }
}
