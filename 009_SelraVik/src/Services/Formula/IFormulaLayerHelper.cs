/*
 * Declares helpers over lists of symbolized tokens. They slice a range between start and end
 * indices, or split it into several lists, and find the index of a matching open or close
 * parenthesis. They also map a token type to an equation component type, which is nullable, so a
 * token type may have no counterpart.
 */
using System.Collections.Generic;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaLayerHelper
    {
        IList<IFormulaTokenSymbolized> GetSymbolizedTokenRange(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int startIndex, int endIndex);

        IList<IList<IFormulaTokenSymbolized>> GetMultipleSymbolizedTokenRange(
            IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int startIndex, int endIndex);

        FormulaEquationComponentType? GetFormulaEquationComponentType(FormulaTokenType formulaTokenType);

        int FindRelatedJSFormulaOpenParen(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens,
            int JSFormulaTokenNumber);

        int FindRelatedCloseParen(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int openParenTokenNumber);
    }
}
