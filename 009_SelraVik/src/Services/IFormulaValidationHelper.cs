/*
 * Declares boolean checks used to validate formulas. One checks a raw string for balanced
 * parentheses, and others check which token types may open or close a formula and which may follow
 * one another. The rest check function letter tokens, the absence of metadata, and advanced
 * formulas.
 */
using System.Collections.Generic;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services
{
    public interface IFormulaValidationHelper
    {
        bool CheckForBalancedParentheses(string incomingString);

        bool IsValidFirstToken(FormulaTokenType formulaTokenType);

        bool IsValidLastToken(FormulaTokenType formulaTokenType);

        bool IsValidSuccessorToken(FormulaTokenType previousTokenType, FormulaTokenType currentTokenType);

        bool IsValidFunctionLetterToken(string tokenString, FormulaTokenType tokenType);

        bool HasNoMetadata(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens);

        bool IsValidAdvancedFormula(IList<IFormulaTokenSymbolized> tokens);
    }
}
