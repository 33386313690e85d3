/*
 * Assigns a token type to one piece of formula text. Null is Invalid and any text longer than one
 * character is JSFormula. A single character becomes a letter, a number part, one of a fixed set
 * of punctuation types, or Invalid if it is none of these.
 */
using SelraVik.Services;
using System;
using Utilities;

namespace SelraVik
{
    public class FormulaTokenTypeCalculator : IFormulaTokenTypeCalculator
    {
        public FormulaTokenType GetFormulaTokenType(string formulaText)
        {
            if(formulaText == null)
            {
                return FormulaTokenType.Invalid;
            }

            if(formulaText.Length > 1)
            {
                return FormulaTokenType.JSFormula;
            }

            // Precondition: the text is non-empty, since an empty string reaches this index and
            // throws.
            char c = formulaText[0];
            // The letter and digit tests run before the switch. Char.IsLetter also accepts
            // non-ASCII letters, and digits and the decimal point never reach the switch.
            if(Char.IsLetter(c))
                return FormulaTokenType.Letter;
            else if(Char.IsDigit(c) || c.Equals(AddinConstants.DecimalPoint))
                return FormulaTokenType.Number;
            switch(c)
            {
                case ' ':
                    return FormulaTokenType.Whitespace;
                case '+':
                    return FormulaTokenType.Plus;
                case '-':
                    return FormulaTokenType.Minus;
                case '*':
                    return FormulaTokenType.Times;
                case '/':
                    return FormulaTokenType.DivideBy;
                case '(':
                    return FormulaTokenType.LeftParen;
                case ')':
                    return FormulaTokenType.RightParen;
                case ',':
                    return FormulaTokenType.Comma;
                // The underscore maps to the type named Dash, which MergeAdjacentLetters in the
                // tokenizer joins with letters and colons.
                case '_':
                    return FormulaTokenType.Dash;
                case ':':
                    return FormulaTokenType.Colon;
                case '"':
                    return FormulaTokenType.DoubleQuotes;
                case '[':
                    return FormulaTokenType.LeftBracket;
                case ']':
                    return FormulaTokenType.RightBracket;
                default:
                    return FormulaTokenType.Invalid;
            }
        }
    }
}
