/*
 * Loads a catalogue of formula definitions from an XML file into one shared instance and answers
 * the lookups used while a formula is typed. Parsing dispatches on element names: a "JSFormula"
 * element clears the collections, each "l" element creates a formula keyed by its upper-cased name
 * and makes it current, and each following "para" element appends a parameter to that formula.
 * Lookup methods upper-case their input to match those keys. The editing helpers change the
 * display state of the shared formula objects through UpdateDisplayName, so a returned formula
 * keeps the highlight set by the last call that touched it.
 */
using MIMICShared;
using SelraVik.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SelraVik.Utils
{
    public class JSFormulaConfig : ExcelAddIn.Utils.XmlHandle
    {
        private static JSFormulaConfig _instance = null;
        /// <summary>
        /// Formula most recently opened by an "l" element; "para" elements attach to it, and it is
        /// null before the first one.
        /// </summary>
        private JSFormula currentJSFormula = null;

        /// <summary>
        /// Key is JSFormula name
        /// </summary>
        private Dictionary<string, JSFormula> formulas = new Dictionary<string, JSFormula>();

        /// <summary>
        /// Key is JSFormula name
        /// </summary>
        private Dictionary<string, string> defaultJSFormulas = new Dictionary<string, string>();

        private JSFormulaConfig() : base()
        {
            // The file name must be set before loading. Once every formula is read, display names
            // are reset with no parameter highlighted (-1).
            this.FileName = "JSFormulaConfig.xml";
            this.LoadConfiguionFile();

            this.UpdateJSFormulaDisplayName();
        }

        /// <summary>
        /// The first call builds and loads the configuration; every later call returns the same
        /// instance without rereading the file.
        /// </summary>
        public static JSFormulaConfig GetInstance()
        {
            if (_instance == null)
            {
                _instance = new JSFormulaConfig();
            }
            return _instance;
        }

        private void UpdateJSFormulaDisplayName()
        {
            foreach (var formula in this.formulas.Values)
            {
                formula.UpdateDisplayName(-1);
            }
        }


        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "JSFormula":
                    // Because the collections are cleared here, a file with more than one
                    // "JSFormula" element keeps only the formulas after the last one.
                    this.ResetResults();
                    break;
                case "l":
                    this.ReadXMLOption(xr);
                    break;
                case "para":
                    this.ReadXMLSubOption(xr);
                    break;
                default:
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
        }

        private void ResetResults()
        {
            this.formulas.Clear();
            this.defaultJSFormulas.Clear();
            this.currentJSFormula = null;
        }

        private void ReadXMLOption(XmlReader xr)
        {
            // A blank name becomes the empty key. Other names are trimmed and upper-cased so
            // lookups ignore case, and a second formula with the same key makes Dictionary.Add
            // throw.
            var name = xr.GetAttribute("name");
            if (string.IsNullOrWhiteSpace(name))
            {
                name = string.Empty;
            }
            else
            {
                name = name.Trim().ToUpper();
            }

            var returnType = JSFormulaParameterType.invalid;
            var returnTypeValue = xr.GetAttribute("returnType");
            if (!string.IsNullOrWhiteSpace(returnTypeValue))
            {
                try
                {
                    // Unlike parameter types, the return type is matched without lower-casing, so
                    // its text must have the enum member's exact case; a failure is logged and the
                    // type stays invalid.
                    returnType = (JSFormulaParameterType)Enum.Parse(typeof(JSFormulaParameterType), returnTypeValue.Trim());
                }
                catch (Exception e)
                {
                    Helper.LogError($"Failed to parse JSFormula returnTypeValue, {e.Message}");
                }
            }

            this.currentJSFormula = new JSFormula()
            {
                Name = name,
                ReturnType = returnType,
                Parameters = new List<Tuple<string, JSFormulaParameterType, bool, bool>>(),
            };

            this.formulas.Add(name, this.currentJSFormula);

            var @default = xr.GetAttribute("default");
            if (!string.IsNullOrEmpty(@default))
            {
                // The default is stored upper-cased under the formula's key; a formula without a
                // default attribute gets no entry.
                this.defaultJSFormulas.Add(name, @default.ToUpper());
            }
        }

        private void ReadXMLSubOption(XmlReader xr)
        {
            var name = xr.GetAttribute("name");
            if (string.IsNullOrWhiteSpace(name))
            {
                name = string.Empty;
            }
            else
            {
                name = name.Trim();
            }

            // Parameters are stored as (name, type, repeatable, optional) tuples in the order of
            // the "para" elements; the name is trimmed but keeps its case.
            var type = this.ParseParameterTypeProperty(xr);
            var isRepeatable = ParseBooleanProperty(xr, "repeatable");
            var isOptional = ParseBooleanProperty(xr, "optional");
            // A "para" element that comes before any "l" element has no current formula and is
            // dropped.
            if (this.currentJSFormula != null && this.currentJSFormula.Parameters != null)
            {
                this.currentJSFormula.Parameters.Add(new Tuple<string, JSFormulaParameterType, bool, bool>(name, type, isRepeatable, isOptional));
            }
        }

        private static bool ParseBooleanProperty(XmlReader xr, string attribute)
        {
            // A missing or unparsable attribute yields false; parse failures are logged rather
            // than thrown.
            bool result = false;

            var sValue = xr.GetAttribute(attribute);
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                try
                {
                    result = Boolean.Parse(sValue.Trim().ToLower());
                }
                catch (Exception e)
                {
                    Helper.LogError($"Failed to parse JSFormula parameter {attribute}, {e.Message}");
                }
            }
            return result;
        }

        private JSFormulaParameterType ParseParameterTypeProperty(XmlReader xr)
        {
            var result = JSFormulaParameterType.invalid;
            var typeValue = xr.GetAttribute("type");
            if (!string.IsNullOrWhiteSpace(typeValue))
            {
                try
                {
                    // The text is lower-cased before a case-sensitive Enum.Parse, so only enum
                    // members with all-lower-case names can match; otherwise the result stays
                    // invalid.
                    result = (JSFormulaParameterType)Enum.Parse(typeof(JSFormulaParameterType), typeValue.Trim().ToLower());
                }
                catch (Exception e)
                {
                    Helper.LogError($"Failed to parse JSFormula parameter TypeValue, {e.Message}");
                }
            }
            return result;
        }

        public bool IsJSFormula(string formulaText)
        {
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return false;
            }
            formulaText = formulaText.Trim().ToUpper();
            // True only for a whole formula name, not for a prefix of one.
            return this.formulas.ContainsKey(formulaText);
        }

        /// <summary>
        /// Prefix mode returns every formula whose key starts with the text, so "su" finds all keys
        /// starting with "SU"; exact mode returns at most one. Blank keys are never returned, and
        /// the order follows the dictionary's enumeration.
        /// </summary>
        public List<JSFormula> GetMatchJSFormula(string formulaText, bool exactMatch = false)
        {
            var result = new List<JSFormula>();
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return result;
            }

            formulaText = formulaText.Trim().ToUpper();
            foreach (var aFormula in this.formulas)
            {
                if (string.IsNullOrWhiteSpace(aFormula.Key))
                {
                    continue;
                }

                if (exactMatch)
                {
                    if (aFormula.Key.Equals(formulaText))
                    {
                        result.Add(aFormula.Value);
                    }
                }
                else
                {
                    if (aFormula.Key.StartsWith(formulaText))
                    {
                        result.Add(aFormula.Value);
                    }
                }
            }

            return result;
        }

        public List<JSFormula> GetAllJSFormula()
        {
            var result = new List<JSFormula>();
            if (this.formulas == null)
            {
                return result;
            }
            // Builds a new list on each call, so callers can change the list without touching the
            // stored formulas.
            return this.formulas.Values.ToList();
        }

        public Dictionary<string, string> GetAllDefaultJSFormulas()
        {
            // Returns the stored dictionary itself, so a caller's changes alter the configuration
            // held by the shared instance.
            return this.defaultJSFormulas;
        }

        public JSFormula FindOutEndFormulaInText(string formulaText)
        {
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return null;
            }
            formulaText = formulaText.Trim().ToUpper();
            // Takes the first formula whose name ends the text, so "X+FOO" matches a formula named
            // FOO; when several names are suffixes, dictionary order decides.
            var possibleFormula = this.GetAllJSFormula().Where(o => formulaText.EndsWith(o.Name)).ToList();
            if (possibleFormula.Count() > 0)
            {
                return possibleFormula[0];
            }
            return null;
        }

        /// <summary>
        /// To find out which parameter should be highlighted.
        /// </summary>
        private int FindOutHighLightParameter(string formulaText, int focusPos)
        {
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return -1;
            }

            // Only the text left of the cursor counts. The result is -1 when that text has no "(",
            // already ends with ")", contains more than one "(" (a nested call), or has a comma
            // before the "(".
            formulaText = formulaText.Substring(0, focusPos);
            if (-1 == formulaText.IndexOf("(") || formulaText.EndsWith(")"))
            {
                return -1;
            }
            else if (formulaText.IndexOf("(") != formulaText.LastIndexOf("("))
            {
                return -1;
            }
            else if (-1 != formulaText.IndexOf(",") && formulaText.IndexOf("(") >= formulaText.IndexOf(","))
            {
                return -1;
            }

            // Positions hold the "(" followed by each comma. The text was cut at focusPos, so
            // every position lies before it, and the result comes out as the number of commas
            // before the cursor: "FOO(a,b" with focus 7 gives positions 3 and 5 and returns 1, the
            // second parameter.
            var positions = new List<int>();
            positions.Add(formulaText.IndexOf("("));
            var pos = formulaText.IndexOf(",");
            while (pos != -1)
            {
                positions.Add(pos);
                pos = formulaText.IndexOf(",", pos + 1);
            }

            if (positions.Count < 1)
            {
                return -1;
            }
            else if (positions.Count == 1)
            {
                return 0;
            }

            for (int i = 1; i < positions.Count; i++)
            {
                if (focusPos < positions[i])
                {
                    return i - 1;
                }
            }

            return positions.Count - 1;
        }

        public JSFormula FindOutStartFormulaInText(string formulaText, int focusPos)
        {
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return null;
            }

            //when has candidates menu show, user select the formula, and dismiss candidates menu.
            var focusAtEnd = focusPos == formulaText.Length;
            // When the cursor is at the end or only whitespace follows it, the trimmed text before
            // it must end with "," or "(", which marks the start of a parameter; otherwise null is
            // returned.
            var textBeforeFocus = formulaText.Substring(0, focusAtEnd ? formulaText.Length : focusPos).Trim();
            var textAfterFocus = formulaText.Substring(focusPos, focusAtEnd ? 0 : formulaText.Length - focusPos).Trim();
            if (focusAtEnd || string.IsNullOrWhiteSpace(textAfterFocus))
            {
                if (!textBeforeFocus.EndsWith(",") && !textBeforeFocus.EndsWith("("))
                {
                    return null;
                }
            }

            var originalFormulaText = formulaText;
            formulaText = formulaText.Trim();

            // The text before the first "(" must be a known formula name; text without "(" or with
            // an unknown name yields null.
            var leftParen = formulaText.IndexOf("(");
            if (leftParen != -1)
            {
                var str = formulaText.Substring(0, leftParen);
                if (this.IsJSFormula(str))
                {
                    formulaText = formulaText.Substring(0, leftParen).ToUpper();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            // The matched formula's display name is updated to highlight the parameter at the
            // cursor; "FOO(a," with the cursor at the end highlights index 1.
            var possibleFormulas = this.GetAllJSFormula().Where(o => formulaText.EndsWith(o.Name)).ToList();
            if (possibleFormulas.Count() > 0)
            {
                var highLightedPara = this.FindOutHighLightParameter(originalFormulaText, focusPos);
                possibleFormulas[0].UpdateDisplayName(highLightedPara);
                return possibleFormulas[0];
            }
            return null;
        }

        public List<JSFormula> FindOutProspectiveFormulas(string formulaText)
        {
            if (string.IsNullOrWhiteSpace(formulaText))
            {
                return null;
            }
            formulaText = formulaText.Trim().ToUpper();
            // Matches any formula whose name contains the text anywhere, not only at the start,
            // and clears each match's highlight. Blank input returns null, not an empty list.
            var prospectiveFormulas = this.GetAllJSFormula().Where(o => o.Name.Contains(formulaText)).ToList();
            foreach (var formula in prospectiveFormulas)
            {
                formula.UpdateDisplayName(-1);
            }
            return prospectiveFormulas;
        }
    }
}
