/*
 * Contract that splits formula text into an ordered list of formula tokens.
 */
using System.Collections.Generic;

namespace SelraVik.Services
{
    public interface IFormulaTokenizer
    {
        IList<IFormulaToken> TokenizeFormula(string formulaText);
    }
}
