/*
 * Provides token-range helpers for building formula layers: slicing a range, splitting a range at
 * top-level commas, matching parentheses, and mapping token types to component types. The
 * index-returning methods use -1 when nothing matches.
 */
using SelraVik.MPTimeSeries.Class;
using System.Collections.Generic;

namespace SelraVik.Services.Formula
{
    public class FormulaLayerHelper : IFormulaLayerHelper
    {
        /// <summary>
        /// Both ends are inclusive, so indexes 2 to 4 give three tokens; when endIndex is less than
        /// startIndex the result is empty.
        /// </summary>
        public IList<IFormulaTokenSymbolized> GetSymbolizedTokenRange(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int startIndex, int endIndex)
        {
            var symbolizedTokenRange = new List<IFormulaTokenSymbolized>();
            for (int symbolizedTokenIdx = startIndex; symbolizedTokenIdx <= endIndex; symbolizedTokenIdx++)
                symbolizedTokenRange.Add(symbolizedFormulaTokens[symbolizedTokenIdx]);
            return symbolizedTokenRange;
        }
        /// <summary>
        /// Splits an inclusive range at commas outside nested parentheses; those commas are dropped and trailing or adjacent commas
        /// give empty groups, e.g. "a,,b" gives [a], [], [b].
        /// </summary>
        public IList<IList<IFormulaTokenSymbolized>> GetMultipleSymbolizedTokenRange(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int startIndex, int endIndex)
        {
            IList<IList<IFormulaTokenSymbolized>> symbolizedTokenRangeList = new List<IList<IFormulaTokenSymbolized>>();
            var symbolizedTokenRange = new List<IFormulaTokenSymbolized>();
            var parenDepth = 0;
            for (int symbolizedTokenIdx = startIndex; symbolizedTokenIdx <= endIndex; symbolizedTokenIdx++)
            {
                var tokenType = symbolizedFormulaTokens[symbolizedTokenIdx].FormulaToken.TokenType;
                if (tokenType == FormulaTokenType.LeftParen)
                    parenDepth++;
                else if (tokenType == FormulaTokenType.RightParen)
                    parenDepth--;
                // Depth is updated before this check, so a comma inside parentheses stays in the
                // current group, and the parentheses themselves are kept: tokens f(a,b),c give
                // [f(a,b)] and [c].
                if (tokenType == FormulaTokenType.Comma && parenDepth == 0) //aggregation comma seperator
                {
                    symbolizedTokenRangeList.Add(symbolizedTokenRange);
                    symbolizedTokenRange = new List<IFormulaTokenSymbolized>();
                }
                else
                {
                    symbolizedTokenRange.Add(symbolizedFormulaTokens[symbolizedTokenIdx]);
                }
            }
            // The last group is always added, so a range with no top-level comma gives one group,
            // and an empty range gives one empty group.
            symbolizedTokenRangeList.Add(symbolizedTokenRange);
            return symbolizedTokenRangeList;
        }

        /// <summary>
        /// A left parenthesis starts a ParentheticalPhrase. Types with no component of their own,
        /// such as RightParen, Comma and Whitespace, give null.
        /// </summary>
        public FormulaEquationComponentType? GetFormulaEquationComponentType(FormulaTokenType formulaTokenType)
        {
            switch (formulaTokenType)
            {
                case FormulaTokenType.Letter:
                    return FormulaEquationComponentType.Letter;
                case FormulaTokenType.Number:
                    return FormulaEquationComponentType.Number;
                case FormulaTokenType.Text:
                    return FormulaEquationComponentType.Text;
                case FormulaTokenType.Plus:
                    return FormulaEquationComponentType.Plus;
                case FormulaTokenType.Minus:
                    return FormulaEquationComponentType.Minus;
                case FormulaTokenType.Times:
                    return FormulaEquationComponentType.Times;
                case FormulaTokenType.DivideBy:
                    return FormulaEquationComponentType.DivideBy;
                case FormulaTokenType.LeftParen:
                    return FormulaEquationComponentType.ParentheticalPhrase;
                case FormulaTokenType.JSFormula:  // fxagg token js formula
                    return  FormulaEquationComponentType.JSFormula;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Depth starts at 1 just after the given index and returns where it reaches 0. For "( a (
        /// b ) )" with the open paren at 0, depth goes 2 at index 2, 1 at index 4, and 0 at index
        /// 5, so 5 is returned. If the parentheses never balance, -1 is returned.
        /// </summary>
        public int FindRelatedCloseParen(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int openParenTokenNumber)
        {
            var parenCount = 1;
            for (int i = openParenTokenNumber + 1; i < symbolizedFormulaTokens.Count; i++)
            {
                if (symbolizedFormulaTokens[i].FormulaToken.TokenType == FormulaTokenType.LeftParen)
                    parenCount++;
                else if (symbolizedFormulaTokens[i].FormulaToken.TokenType == FormulaTokenType.RightParen)
                {
                    parenCount--;
                    if (parenCount == 0)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Whitespace and Invalid tokens after the JSFormula token are skipped. The index of the
        /// first other token is returned if it is a left parenthesis; otherwise, or when the list
        /// runs out, the result is -1.
        /// </summary>
        public int FindRelatedJSFormulaOpenParen(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int JSFormulaTokenNumber)
        {
            for (int i = JSFormulaTokenNumber + 1; i < symbolizedFormulaTokens.Count; i++)
            {
                if (i >= symbolizedFormulaTokens.Count) return -1;

                switch (symbolizedFormulaTokens[i].FormulaToken.TokenType)
                {
                    case FormulaTokenType.Whitespace:
                    case FormulaTokenType.Invalid:
                        continue;
                    default:
                        if (symbolizedFormulaTokens[i].FormulaToken.TokenType == FormulaTokenType.LeftParen)
                            return i;
                        else
                            return -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// When checkTimesDivide is true it matches only Times and DivideBy; when false it matches
        /// only Plus and Minus.
        /// </summary>
        public static bool IsExpectedMathComponent(FormulaEquationComponentType formulaEquationComponentType,
                                                   bool checkTimesDivide)
        {
            return checkTimesDivide
                       ? formulaEquationComponentType == FormulaEquationComponentType.Times ||
                         formulaEquationComponentType == FormulaEquationComponentType.DivideBy
                       : formulaEquationComponentType == FormulaEquationComponentType.Plus ||
                         formulaEquationComponentType == FormulaEquationComponentType.Minus;
        }
    }
}
