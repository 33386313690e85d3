/*
 * Wraps a formula request string. The public constructor stores null or whitespace input as an
 * empty string, so a freshly constructed item never holds null.
 */
using System;

namespace SelraVik.Models
{
    public class FormulaJSQueryItem
    {
        // Necessary to avoid issues with serialization.
        private FormulaJSQueryItem() { }

        public FormulaJSQueryItem(string formulaRequest)
        {
            if (String.IsNullOrWhiteSpace(formulaRequest))
            {
                FormulaRequest = "";
            }
            else
            {
                FormulaRequest = formulaRequest;
            }
        }
        public string FormulaRequest { get; set; }
    }
}
