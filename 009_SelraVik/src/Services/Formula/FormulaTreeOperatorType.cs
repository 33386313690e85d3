/*
 * The four arithmetic operators: plus, minus, times and divide.
 */
namespace SelraVik.Services.Formula
{
    public enum FormulaTreeOperatorType
    {
        Plus,
        Minus,
        Times,
        DivideBy
    }
}
