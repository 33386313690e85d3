/*
 * Holds the JSON body of a data profile, whose lowercase property names are serialized as they
 * stand by Newtonsoft.Json, together with the steps that fill it from a curve or time-series
 * model. A caller creates it with a name and type, sets the owner through FormatOwnerName, parses
 * the parameter text with PrepareParams, adds symbols with PrepareSymbols and stores the JS
 * formula with PrepareJSFormula. A Prepare method that returns false leaves the profile
 * incomplete. ReplaceWithCorrectParameters fills the placeholder map from parameters when only the
 * latter holds entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using TORNERO.MarketPlace;

namespace SelraVik.Class
{
    public class Profile //profile is a json object sent to mp database, don't change the property
    {
        private Profile() { }

        /// <summary>
        /// Starts public, with empty symbol and parameter collections so the later steps can add to
        /// them without null checks.
        /// </summary>
        public Profile(string name, ProfileType type)
        {
            this.name = name;
            this.version = "9.5.3";
            this.isPublic = true;
            this.type = type;
            this.symbols = new List<ProfileSymbol>();
            this.formulaName = "";
            this.additionalparamplaceholder = new Dictionary<string, string>();
            this.parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// The enum is written as its member name rather than its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProfileType type { get; set; } 

        public string version { get; set; }

        public string startDate { get; set; }

        public string endDate { get; set; }

        public bool isPublic { get; set; }

        /// <summary>
        /// not used
        /// </summary>
        public string formulaName { get; set; }

        public List<ProfileSymbol> symbols { get; set; }

        public Dictionary<string, string> additionalparamplaceholder  { get; set; }

        public Dictionary<string, string> parameters { get; set; }

        public String jsFormula { get; set; }

        public string owner { get; set; }

        public string name { get; set; }

        public void FormatOwnerName(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                owner = "";
                return;
            }
            // Owner keys in ProfileData and ProfileOwnerGroup depend on this form: " UserA "
            // becomes "usera".
            owner = email.Trim().ToLower(); 
        }

        /// <summary>
        /// convert kvpPhrase to list
        /// </summary>
        /// <param name="kvpPhrase">e.g., "important=important,ToT=important ,changeto=1, Temp=, bo, NEW "</param>
        public void PrepareParams(String kvpPhrase)
        {
            // Example: "important=important,ToT=important ,changeto=1, Temp=, bo, NEW " yields
            // important=important, ToT=important, changeto=1, bo="" and NEW="". Temp= is dropped
            // because its value is blank, and an item like a=b=c splits into three parts and is
            // dropped too.
            Dictionary<string, string> paramList = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(kvpPhrase))
            {
                string[] phraseItems = kvpPhrase.Split(new string[] { "," }, StringSplitOptions.None);
                foreach (string item in phraseItems)
                {
                    String kvp = "";
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        kvp = item.Trim(); // remove space around
                        String[] kvpStr = kvp.Split(new string[] { "=" }, StringSplitOptions.None);
                        if (kvpStr.Length == 1)
                        {
                            string key = kvpStr[0];
                            if (!string.IsNullOrWhiteSpace(key))
                            {
                                // A repeated key keeps the value given last.
                                paramList[key.Trim()] = "";
                            }
                        }
                        else if (kvpStr.Length == 2)
                        {
                            string key = kvpStr[0];
                            string value = kvpStr[1];
                            if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
                            {
                                paramList[key.Trim()] = value.Trim();
                            }
                        }
                    }
                }
            }

            // Both properties get the same dictionary instance, so a later change through one is
            // visible through the other.
            this.additionalparamplaceholder = paramList;
            this.parameters = paramList;
        }

        public bool PrepareSymbols(IEnumerable<string> grossFeeds, IEnumerable<string> grossSymbols,
            IEnumerable<string> grossColumns, IEnumerable<string> grossFunctionLetters)
        {
            if (grossFeeds == null || grossSymbols == null || grossColumns == null) return false;
            var grossFeedsList = grossFeeds.ToList();
            var grossSymbolsList = grossSymbols.ToList();
            var grossColumnsList = grossColumns.ToList();
            // Feeds, symbols and columns are parallel by index and must have equal, non-zero
            // counts.
            if (grossFeedsList.Count <= 0 || grossFeedsList.Count != grossSymbolsList.Count
                || grossFeedsList.Count != grossColumnsList.Count) return false;

            var funLetters = new List<string>();
            if (grossFunctionLetters != null)
            {
                funLetters = grossFunctionLetters.ToList();
                // Function letters are optional: a count mismatch clears them, and every symbol
                // then gets an empty letter.
                if (grossFeedsList.Count != funLetters.Count)
                {
                    funLetters.Clear();
                }
            }

            int n = 0;
            foreach (var feed in grossFeedsList)
            {
                var symbol = grossSymbolsList[n];
                var col = grossColumnsList[n];
                var funLetter = funLetters.Count > n ? funLetters[n] : "";

                // Example: feeds [F1, ""], symbols [S1, ""], columns [C1, ""] and letters [A] give
                // one ProfileSymbol with letter "", F1, S1 and C1, because the letter count
                // differs; the all-blank second row is skipped.
                if ( string.IsNullOrWhiteSpace(feed) && string.IsNullOrWhiteSpace(symbol) 
                    && string.IsNullOrWhiteSpace(col)) 
                {
                    n++;
                    continue;
                }

                ProfileSymbol symbolObj = new ProfileSymbol(funLetter, feed, symbol, col);
                symbols.Add(symbolObj);

                n++;
            }
            // Symbols are appended to the existing list, so the result counts every call so far,
            // not just this one.
            return symbols.Count > 0;
        }

        public bool PrepareJSFormula(MpCurve mpCurve)
        {
            if (mpCurve == null) return false;
            IList<string> jsFormulaList = mpCurve.AssembleJSFormulaRequests(true);
            if (jsFormulaList.Count <= 0)
            {
                System.Windows.Forms.MessageBox.Show("No JS script created, you can try again after adding some formulas into the basket.", 
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Only the last formula string in the assembled list is kept.
            this.jsFormula = jsFormulaList[jsFormulaList.Count - 1];
            return true;
        }


        public bool PrepareJSFormula(MpTimeSeries mpts)
        {
            if (mpts == null) return false;
            IList<string> jsFormulaList = mpts.AssembleJSFormulaRequests(true);
            if (jsFormulaList.Count <= 0)
            {
                System.Windows.Forms.MessageBox.Show("No JS script created, you can try again after adding some formulas into the basket.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            this.jsFormula = jsFormulaList[jsFormulaList.Count - 1];
            return true;
        }

        /// <summary>
        /// replace both additionalparamplaceholder and parameters by some check strategy 
        /// </summary>
        public void ReplaceWithCorrectParameters()
        {
            // A non-empty placeholder map is kept as it is; otherwise a non-empty parameters map
            // is shared into it. When both are empty nothing changes.
            if (additionalparamplaceholder != null && additionalparamplaceholder.Count > 0)
            {
                return;
            }
            if (parameters != null && parameters.Count > 0)
            {
                additionalparamplaceholder = parameters;
            }
        }
    }
}
