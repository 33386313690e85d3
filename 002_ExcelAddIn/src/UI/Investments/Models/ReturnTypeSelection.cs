/*
 * Holds the return-type dropdown. It starts from a fixed list of names and can be rebuilt for a
 * universe and frequency from ReturnTypeParser. On a rebuild it tries to keep the current
 * selection by its short name. The monthly "ca]fc" case adds extra return types, or removes them
 * for rolling returns.
 */
using ExcelAddIn.UI.Investments.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelAddIn.UI.Investments.Models
{
    public class ReturnTypeSelection : ListboxBase
    {
        public static readonly string NON_RETURN_SYMBOL = "OPTION_NULL";

        public static readonly string RETURN = "RETURN";
        public static readonly string RETURNTYPE_NAME = "RType";

        /// <summary>
        /// Names and ShortNames are parallel arrays, and index i of each is one option. Only
        /// "Post-Tax" / "Post_Tax" differ between them.
        /// </summary>
        public static readonly string[] Names = { "Total", "Bid-Bid", "Post-Tax", "Income", "Bid Price", "Offer Bid", "Price", "Gross" };
        public static readonly string[] ShortNames = { "Total", "Bid-Bid", "Post_Tax", "Income", "Bid Price", "Offer Bid", "Price", "Gross" };
        public ReturnTypeSelection()
        {
            this.OPTION_NAME = RETURNTYPE_NAME;
            this.initOptionBase(Names, ShortNames);
        }

        public void ResetDropDownItems(string univ, string freq, bool isRollingReturn = false)
        {
            var returnTypeParaser = ReturnTypeParser.GetInstance();
            var rts = returnTypeParaser.getReturnType(univ, freq);
            // An unknown universe for this frequency falls back to the "ALL" list. If that is
            // empty too, the current options are kept unchanged.
            if (rts.Count <= 0)
            {
                // if can't find the correct univ in the current frequency
                // use the default univ, 'ALL', as the return type
                rts = returnTypeParaser.getReturnType("ALL", freq);
            }
            if (rts.Count <= 0)
                return;

            // New return types only available for Monthly Canada FC frequency
            var newRTs = returnTypeParaser.getNewReturnType();
            // Both tests ignore case, so "m" with "CA]FC" also matches.
            if (freq.Equals("M", StringComparison.CurrentCultureIgnoreCase) && univ.Equals("ca]fc", StringComparison.CurrentCultureIgnoreCase))
            {
                if (isRollingReturn)
                    rts = RemoveNewReturnTypes(rts, newRTs);
                else
                    rts.AddRange(newRTs);
            }

            // Distinct drops repeats by ReturnTypeObj equality, for example a new type that was
            // already in the list before AddRange.
            rts = rts.Distinct().ToList();

            var vals = new string[rts.Count];
            var keys = new string[rts.Count];

            for (var i = 0; i < rts.Count; i++)
            {
                vals[i] = rts[i].txt;
                keys[i] = rts[i].id;
            }
            // The short name is read before initOptionBase replaces the options, so that
            // ResetSelectedOption can find the same return type in the new list.
            var tempRT = this.SelectedOption.ShortName;
            this.initOptionBase(vals, keys);

            this.ResetSelectedOption(tempRT);
        }

        /// <summary>
        /// Changes the given list in place and returns that same list. Types not in it are skipped
        /// by List.Remove.
        /// </summary>
        private List<ReturnTypeObj> RemoveNewReturnTypes(List<ReturnTypeObj> rts, List<ReturnTypeObj> removeTypeList)
        {
            foreach (var rt in removeTypeList)
            {
                rts.Remove(rt);
            }
            return rts;
        }

        /// <summary>
        /// Returns true for any non-empty symbol other than "OPTION_NULL", and false for null, ""
        /// and "OPTION_NULL".
        /// </summary>
        public static bool IsReturnSymbol(string symbol)
        {
            return !String.IsNullOrEmpty(symbol) && symbol.CompareTo(NON_RETURN_SYMBOL) != 0;
        }
    }
}
