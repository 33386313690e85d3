/*
 * Turns a parameter string of "&"-joined segments into two forms. OriginalValue is the input with
 * placeholder segments replaced by quoted contents. ResultValue is the resolved value of each
 * segment joined with no separator. Parse splits the input and then calls ParseSegment, which
 * resolves plain segments through GetReferenceContent and the automation controller, and
 * placeholder segments through the Contents dictionary. The isDate flag and the References cache
 * are shared state that carry over from segment to segment and from one Parse call to the next on
 * the same object.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;
using System;
using System.Text;
using ExcelAddIn.Automation;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    public class ParameterObj
    {

        private static readonly String PARA_CONNECTOR = "&";
        private Dictionary<String, String> Contents;
        private IList<string> ParaSegments = new List<string>();
        /// <summary>
        /// Both lists hold one slot per segment, in order. ParaDistinctValues starts as a copy of
        /// the raw segments, so a slot that is never resolved keeps its untrimmed original text.
        /// </summary>
        private IList<string> ParaDistinctValues = new List<string>();
        /// <summary>
        /// Passed to the automation lookup. It starts from the constructor value, but each
        /// placeholder segment found in Contents rewrites it, which affects only the segments after
        /// that one.
        /// </summary>
        private Boolean isDate;

        private ParameterObj() { }

        public ParameterObj(String name, Boolean isDate, Dictionary<String, String> contents, Boolean needCheckReference = true)
        {
            this.PARAMETER_NAME = name;
            this.OriginalValue = "";
            this.ResultValue = "";
            this.References = new Dictionary<String, String>();
            this.NeedToCheckReference = needCheckReference;
            this.isDate = isDate;
            this.Contents = contents;
        }
        public String PARAMETER_NAME { get; set; }
        public String OriginalValue { get; set; }

        public String ResultValue { get; set; }

        public Dictionary<String, String> References { get; set; }

        public Boolean HasReference()
        {
            return this.References.Count > 0;
        }

        public Boolean NeedToCheckReference { get; set; }

        public void Parse(String value)
        {
            // Null or empty input leaves OriginalValue and ResultValue as they were: "" after
            // construction, or the previous result.
            if (StringUtil.IsNullorEmpty(value))
            {
                return;
            }

            String[] paraArr = RegexUtils.Split(value, PARA_CONNECTOR);
            ParaSegments = new List<String>(paraArr);
            ParaDistinctValues = new List<String>(paraArr);
            ParseSegment(value);
        }

        private void ParseSegment(String segmentValue)
        {
            String originalValue = segmentValue;
            Int32 size = ParaSegments.Count;
            for (Int32 i = 0; i < size; i++)
            {
                String value = ParaSegments[i].Trim();
                // Segments without the placeholder marker are treated as reference keys. They are
                // upper-cased first, so "abc" and "ABC" share one cache entry.
                if (value.IndexOf(FormulaSpliter.PARA_POSITION_HOLDER) == -1)
                {
                    String realValue = value.ToUpper();
                    var valueResult = GetReferenceContent(realValue);
                    // The entry is written even when the lookup gives "", so HasReference turns
                    // true for any plain segment, even when NeedToCheckReference is false.
                    References[realValue] = valueResult;
                    ParaDistinctValues[i] = valueResult;
                }
                else
                {
                    /*
                     * when SECID#DPF_TOT_RET&#180# happens, below code can make it work as SECID#DPF_TOT_RET&REF_CONSTACT_PARA&180
                     */
                    String key = value;

                    if (Contents.ContainsKey(key))
                    {
                        String valueReplacement = Contents[key];
                        // Every occurrence of the key anywhere in the input is replaced, not only
                        // this segment's position.
                        originalValue = originalValue.Replace(key,
                            FormulaUtils.wrapWithQuoteMark(valueReplacement));
                        ParaDistinctValues[i] = valueReplacement;
                        if (ParaDistinctValues[i].ToUpper().Contains("ASOFDATE=")) {
                            isDate = true;
                        } else {
                            isDate = false;
                        }
                    }
                    else
                    {
                        // The slot keeps the raw segment text, which then flows into ResultValue.
                        Helper.LogError(String.Format("Can't parse this value, value={0}, key={1}", segmentValue,
                            key));
                    }

                }

            }
            OriginalValue = originalValue;
            StringBuilder resultBuilder = new StringBuilder();
            int po = ParaDistinctValues.Count;
            // Example: "a&b" with a resolving to "1" and b resolving to "2" gives ResultValue
            // "12".
            for (int i = 0; i < po; i++)
            {
                resultBuilder.Append(ParaDistinctValues[i]);
            }
            ResultValue = resultBuilder.ToString();
        }

        private String GetReferenceContent(String referenceKey)
        {
            if (!NeedToCheckReference)
            {
                return "";
            }
            string res = "";
            // A repeated key, whether within one input or across calls on this object, reuses the
            // first value fetched.
            if (References.ContainsKey(referenceKey))
            {
                return References[referenceKey];
            }
            res = AutomationController.GetInstance().GetValue(referenceKey, isDate);
            if (String.IsNullOrEmpty(res)) {
                res = "";
            }

            return res;
        }
    }
}
