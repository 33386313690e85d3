/*
 * Declares the formula entry points. ProcessFormula turns formula text and basket rows into
 * symbolized tokens. ValidateFormula checks those tokens against the formula letter and the
 * letters already used, returning a string. Further methods build the full formula text, the row
 * symbol function data, and a map of reference info from a string key to three strings.
 */
using System.Collections.Generic;
using SelraVik.Class;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaManager
    {
        IList<IFormulaTokenSymbolized> ProcessFormula(string formulaText,
            IEnumerable<PreviewItem> basketControlRows);

        string ValidateFormula(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, string formulaText, string currentFormulaLetter, IList<string> usedLetters);

        string GetFullFormula(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0);

        string GetRowSymbolFunctionData(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens);

        Dictionary<string, System.Tuple<string, string, string>> GetFormulaReferenceInfo(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0);
    }
}
