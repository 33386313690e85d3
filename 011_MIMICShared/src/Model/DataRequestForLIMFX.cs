/*
 * Parses a LIMFX Excel formula into comma-separated sub-formulas and common parameters, then turns
 * each sub-formula into a LET attribute and a SHOW column. ParseFunction must run first because it
 * fills SubFormulaString, which BuildLetShowForEitherLIMSROrLIMFX walks. BuildQueryString hands
 * the actual query assembly to the builder shared with LIMSR in the base class. BuildMetaData
 * fetches nothing and only signals completion.
 */
using Unity;
using NetOffice.ExcelApi;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MIMICShared.Model
{
    public class DataRequestForLIMFX : DataRequest
    {
        /// <summary>
        /// The expected length is not passed on, so the comma splitter below decides how many
        /// pieces come back.
        /// </summary>
        protected override string[] GetArrayFromString(string str, char[] separator, int expectedLength)
        {
            return GetArrayFromString(str, separator);
        }

        /// <summary>
        /// Splits on commas outside parentheses, so "A(1,2),B" gives "A(1,2)" and "B". Depth is not
        /// counted: the first ')' turns splitting back on even inside nested brackets. Only the
        /// last segment is trimmed, and an empty input yields one empty string.
        /// </summary>
        public static string[] GetArrayFromString(string str, char[] separator)
        {
            List<string> strList = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool shouldNotSplit = false;

            foreach (char c in str)
            {
                switch (c)
                {
                    case ',':
                        if (!shouldNotSplit)
                        {
                            strList.Add(sb.ToString());
                            sb.Remove(0, sb.Length);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                    case '(':
                        sb.Append(c);
                        shouldNotSplit = true;
                        break;
                    case ')':
                        sb.Append(c);
                        shouldNotSplit = false;
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            strList.Add(sb.ToString().Trim());

            return strList.ToArray();
        }

 

        private string[] subFormulaString;
        public string[] SubFormulaString
        {
            get { return subFormulaString; }
            set { subFormulaString = value; }
        }

        public DataRequestForLIMFX(IUnityContainer container, Application app, ExcelFormulaCell formulaCell)
            : base(container, app, formulaCell)
        { }

        /// <summary>
        /// Takes the query from capture group 1 of the LIMFX pattern, stores it as
        /// SymbolReferenceInOriginalFormula and splits it into SubFormulaString. The remaining
        /// parameters go to the shared LIMSR/LIMFX parser. Each failure is logged and then thrown
        /// as ArgumentException.
        /// </summary>
        public override void ParseFunction()
        {
            int queryLength = 3;

            Regex rx = new Regex(DataRequestBase.GetLIMFXRegex, RegexOptions.IgnoreCase);

            Match m = rx.Match(EffectiveFormulaString);

            if (m.Groups.Count != 2)
            {
                string errorMsg = string.Format("Excel function is invalid: {0}", OriginalFormulaString);
                Helper.LogError(errorMsg);
                throw new ArgumentException(errorMsg);
            }
            ResetSettings();
            int brackets = 0;
            // brackets comes back as an offset into group 1, which is used below to skip past the
            // query part.
            string queryWithRef = ParseBELDALORRelCol(m.Groups[1].Value, ref brackets, HorizontalPlot);
            SymbolReferenceInOriginalFormula = queryWithRef;
            SubFormulaString = GetArrayFromXL(queryWithRef, DataRequestBase.commaseperator, -1);

            if (SubFormulaString == null || SubFormulaString.Length == 0)
            {
                string errorMsg = "Query is empty";
                Helper.LogError(errorMsg);
                throw new ArgumentException(errorMsg);
            }

            // Only the part of group 1 from offset brackets onward is split here. Fewer than
            // queryLength (3) pieces is rejected as an invalid formula.
            string[] vals = m.Groups[1].Value.Substring(brackets).Split(DataRequestBase.commaseperator);
            if (vals.Length < queryLength)
            {
                string errorMsg = string.Format("Excel function is invalid {0}", OriginalFormulaString);
                Helper.LogError(errorMsg);
                throw new ArgumentException(errorMsg);
            }

            ParseCommonParametersForLIMSR_LIMFX(vals);

        }


        /// <summary>
        /// Invokes the completion callback with 0 straight away, without fetching any metadata for
        /// this function type.
        /// </summary>
        public override void BuildMetaData()
        {
            if (MetacompleteCallBack != null)
            {
                MetacompleteCallBack.Invoke(0);
            }
        }

        /// <summary>
        /// Emits one LET ATTR per sub-formula, named xmimqueryAttr followed by its index (0, 1,
        /// ...), plus a SHOW column labelled with the same index. Each ATTR gets its own preceding
        /// LET line.
        /// </summary>
        protected override void BuildLetShowForEitherLIMSROrLIMFX(ref StringBuilder letStmt, ref StringBuilder showStmt)
        {
            int index = 0;

            showStmt.Append("SHOW");
            foreach (var subformula in SubFormulaString)
            {
                // This Contains test is case-sensitive, while the token test below ignores case,
                // so only sub-formulas containing exactly "Mid*" take this path.
                if (subformula.Contains("Mid*"))
                {
                    string[] symSplit = subformula.Split(' ');
                    StringBuilder subFormula = new StringBuilder();
                    for (int strIndex = 0; strIndex < symSplit.Length; strIndex++)
                    {
                        if (symSplit[strIndex].Equals("Mid*", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // For tokens "Mid* x SYM", this writes the average of "(1) * (1) * (
                            // High of front SYM)" and the matching Low term. It then skips two
                            // tokens, so "x" is dropped and "SYM" is not copied again. A Mid*
                            // without two following tokens is dropped. Other tokens are rejoined
                            // with a leading space.
                            if ((strIndex + 2 < symSplit.Length) && symSplit[strIndex + 2] != null)
                            {
                                subFormula.AppendFormat(
                                    "( ( ({0} * ({1} {2} of front {4}) ) +  ({0} * ({1} {3} of front {4}) ) )/2)",
                                    "(1) * (1)", string.Empty, "High", "Low",
                                    symSplit[strIndex + 2]);
                                strIndex = strIndex + 2;
                            }
                        }
                        else
                        {
                            subFormula.Append(' ').Append(symSplit[strIndex]);
                        }
                    }

                    letStmt.AppendLine("LET");
                    letStmt.AppendFormat("ATTR {0}{1} = {2}", DataRequestBase.xmimqueryAttr, index, subFormula);
                    letStmt.AppendLine();
                }
                else
                {
                    letStmt.AppendLine("LET");
                    // Sub-formulas without Mid* are wrapped as (1*...).
                    letStmt.AppendFormat("ATTR {0}{1} = (1*{2})", DataRequestBase.xmimqueryAttr, index, subformula);
                    letStmt.AppendLine();
                }

                // With a Fill_End or Fill End option, a column shows the attribute where it is
                // defined. Otherwise it shows the value "on previous { attr is DEFINED }", closed
                // by ENDIF. For example, index 0 refers to attribute 0 throughout.
                if (FillOpt.Contains("Fill_End") || FillOpt.Contains("Fill End"))
                {
                    showStmt.AppendFormat(" {0}: IF {2}{0} is DEFINED THEN {2}{0} ELSE {2}{0} on previous ",
                        index, "", DataRequestBase.xmimqueryAttr);

                    showStmt.Append("{");
                    showStmt.AppendFormat(" {1}{0} is DEFINED ", index, DataRequestBase.xmimqueryAttr);
                    showStmt.Append("} ENDIF ");
                }
                else
                {
                    showStmt.AppendFormat(" {0}: {2}{0} ", index, "", DataRequestBase.xmimqueryAttr);
                }

                showStmt.AppendLine();
                index++;
            }
        }

        public override string BuildQueryString()
        {
            return BuildQueryStringForLIMSR_LIMFX();
        }

    }

}
