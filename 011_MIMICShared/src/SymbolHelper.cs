/*
 * Pulls the symbol and column arguments out of a quote formula string. ExtractQuoteParameters
 * matches the formula against "=" plus AddinConstants.MORNGETQUOTERegEx, takes the captured
 * argument text and calls ParseSymbolCol twice: once for the first argument and once for the text
 * after it. Quoted arguments keep their quotes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Utilities;

namespace MIMICShared
{
    public class SymbolHelper
    {
        public static void ExtractQuoteParameters(string formula, ref string sym, ref string col)
        {
            // sym and col are passed by ref and keep their previous values on any early return.
            if (string.IsNullOrEmpty(formula))
            {
                return;
            }

            var formulaRegex = new Regex("=" + AddinConstants.MORNGETQUOTERegEx);
            var formulaRegexMatch = formulaRegex.Match(formula);
            
            if (formulaRegexMatch.Groups.Count != 2)
            {
                return;
            }

            var morngetQuoteParam = formulaRegexMatch.Groups[1].Value.Trim();
            int commaIdx = 0;
            // Example: for the arguments "IBM", "Last" the first call returns "IBM" with its
            // quotes and sets commaIdx to 6, past the comma and space; the trimmed rest then
            // yields "Last" with its quotes.
            sym = ParseSymbolCol(morngetQuoteParam, ref commaIdx);
            col = ParseSymbolCol(morngetQuoteParam.Substring(commaIdx).Trim(), ref commaIdx);
        }

        /// <summary>
        /// Static, so one dictionary and one flag exist for the whole process.
        /// </summary>
        public static Dictionary<string, object> ListOfActiveElements = new Dictionary<string, object>();
        public static bool RefetchSelectedElement;

        /// <summary>
        /// Reads one argument from the start of paramStr and adds to endIndex the offset where the
        /// next argument begins. A quoted value runs to the next quote and is returned with both
        /// quotes; an unquoted value runs to the first comma, or the whole string if there is none.
        /// </summary>
        private static string ParseSymbolCol(string paramStr, ref int endIndex)
        {
            var valueParam = string.Empty;
            int nextIdx;
            if (paramStr.StartsWith("\""))
            {
                nextIdx = paramStr.IndexOf("\"", 1, StringComparison.Ordinal);
                
                // With no closing quote the value stays empty and nextIdx ends up as 1 after the
                // Math.Min below.
                if (nextIdx != -1)
                {
                    valueParam = paramStr.Substring(0, nextIdx + 1);
                }

                //Skip an extra 1 since there should be a comma right after.
                nextIdx = Math.Min(nextIdx + 2, paramStr.Length);
            }
            else
            {
                nextIdx = paramStr.IndexOf(",", StringComparison.Ordinal);
                if (nextIdx != -1)
                {
                    valueParam = paramStr.Substring(0, nextIdx);
                }
                else
                {
                    valueParam = paramStr;
                    nextIdx = paramStr.Length;
                }

                //Skip an extra 1 since there should be a comma right after.
                nextIdx = Math.Min(nextIdx + 1, paramStr.Length);
            }

            // Adds rather than assigns, so the caller's index accumulates across calls.
            endIndex += nextIdx;
            return valueParam;
        }
    }
}
