/*
 * Classifies a formula token: letters, numbers and text, whitespace, operators, brackets and
 * punctuation, JSFormula, or Invalid.
 */
namespace SelraVik.Services
{
    public enum FormulaTokenType
    {
        Letter,
        Number,
        Text,
        Whitespace,
        Plus,
        Minus,
        Times,
        DivideBy,
        LeftParen,
        RightParen,
        Comma,
        Dash,
        Colon,
        DoubleQuotes,
        LeftBracket,
        RightBracket,
        JSFormula,
        Invalid
    }
}
