/*
 * Kinds of equation component: operands, the four arithmetic operators, parenthetical phrases, and
 * the JSFormula parts.
 */
namespace SelraVik.Services.Formula
{
    public enum FormulaEquationComponentType
    {
        Letter,
        Number,
        Text,
        Plus,
        Minus,
        Times,
        DivideBy,
        ParentheticalPhrase,
        JSFormula,
        JSFormulaPara
    }
}
