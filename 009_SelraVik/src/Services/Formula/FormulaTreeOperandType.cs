/*
 * Operand kinds a formula tree node can hold, including parenthetical phrases and JSFormula.
 */
namespace SelraVik.Services.Formula
{
    public enum FormulaTreeOperandType
    {
        Letter,
        Number,
        Text,
        ParentheticalPhrase,
        JSFormula
    }
}
