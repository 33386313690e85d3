using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;
using ExcelDna.Integration;
using System.Xml.Serialization;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Names and helpers for the add-in's worksheet functions. Names are matched by plain prefix or
    /// substring, case-sensitive unless noted.
    /// </summary>
    public class FormulaUtils
    {
        #region parameter name

        public static readonly string HEADER_PARA_NAME = "HEADERS";
        public static readonly string HEADER_PARA_FALSE = "FALSE";

        public static readonly string LAYOUT_PARA_NAME = "CORR";
        public static readonly string LAYOUT_PARA_ROW = "R";
        public static readonly string LAYOUT_PARA_COLUMN = "C";

        public static readonly string SHOWDATES_PARA_NAME = "DATES";

        #endregion

        /// <summary>
        /// the UDF in use
        /// </summary>
        public static string IXTEVIK = "IXTEVIK";
        public static string MSDP = "MSDP";
        public static string MSDATE = "MSDATE";
        public static string MSMEMBER = "MSMEMBER";
        public static string MSHOLDING = "MSHOLDING";
        public static string MSECON = "MSECON";

        public static string MSOWNER = "MSOWNER";

        public static string VELTERO_FUNCTION = "VELTERO Function";

        /// <summary>
        /// The order matters for prefix tests: names that are prefixes of others, such as IXTEVIK
        /// before a longer name, can match first.
        /// </summary>
        public static string[] UDFs = new string[] { IXTEVIK, MSDP, MSDATE, MSHOLDING, MSMEMBER, MSECON, MSOWNER };
        public static string[] TimeSeriesUDFs = new string[] { IXTEVIK, MSHOLDING, MSMEMBER, MSECON, MSOWNER };

        /// <summary>
        /// support UDF List indudes IXTEVIK, MSDP, MSDATE, MSHOLDING, MSMEMBER, MSECON, MSOWNER
        /// </summary>
        public static bool isUDF(string formula)
        {
            return UDFs.Any(o => {
                // Substring match, so a nested call such as "=IF(x,IXTEVIK(...))" also counts.
                return formula.Contains(o);
            });
        }

        /// <summary>
        /// 是公式style的 UDF公式
        /// </summary>
        public static bool startWithUDF(string formula)
        {
            for (int i = 0; i < UDFs.Length; i++)
            {
                if (formula.StartsWith("=" + UDFs[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool isDirectFormula(string formula, bool includeNested)
        {
            bool reslt = false;
            if (string.IsNullOrEmpty(formula))
            {
                reslt = false;
            }
            else if (includeNested && isUDF(formula))
            {
                //判断所有的udf， 即使是嵌套的udf
                reslt = true;
            }
            else if (!includeNested && startWithUDF(formula))
            {
                //判断不是嵌套的udf， =ixtevik udf
                reslt = true;
            }
            return reslt;
        }
		
		public static bool startWithWrappedUDF(string formula)
        {
            for (int i = 0; i < UDFs.Length; i++)
            {
                // Matches a call wrapped in brackets, for example "=(IXTEVIK(...))".
                if (formula.StartsWith("=(" + UDFs[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool startWithTimeSeriesUDF(string formula)
        {
            if (StringUtil.IsNullorEmpty(formula))
            {
                return false;
            }

            for (int i = 0; i < TimeSeriesUDFs.Length; i++)
            {
                // No leading "=" is expected here; the caller passes bare letter runs.
                if (formula.StartsWith(TimeSeriesUDFs[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool containTimeSriesUDF(string formula)
        {
            for (int i = 0; i < TimeSeriesUDFs.Length; i++)
            {
                if (formula.Contains(TimeSeriesUDFs[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool NestedstartWithIF(string formula)
        {
            if (formula == null || formula == "" || !isNestedFormula(formula))
            {
                return false;
            }
            // Returns true when the formula starts with IF and a time-series function appears as
            // its second or later argument. The first word must be IF, or it returns false
            // straight away.
            string _formula = formula.ToUpper().Trim().TrimStart(new char[] { '=' });
            var fstart = false;//第一个字母有没有开始记录
            var ftemp = "";//记录字母的（前一个,
            int parentCount = 0;
            int commaCount = 0;

            foreach (var item in _formula)
            {
                if (item == '(')
                {
                    parentCount++;
                    // commaCount counts only top-level commas after IF, so a function inside the
                    // condition does not count.
                    if (parentCount >= 1 && commaCount > 0 && startWithTimeSeriesUDF(ftemp))
                    {
                        return true;
                    }
                    if (!fstart && StringUtil.IsNotNullOrEmpty(ftemp))
                    {
                        //记录自变量
                        if (ftemp == "IF")
                        {
                            // Resetting parentCount makes the IF's own bracket the zero level, so
                            // later top-level commas are counted.
                            parentCount = 0;
                        }
                        else
                        {
                            return false;
                        }
                        fstart = true;
                    }
                    ftemp = "";
                }
                else if (item == ')')
                {
                    parentCount--;
                }
                else if (item == ',')
                {
                    if (parentCount == 0)
                    {
                        commaCount++;
                    }
                    ftemp = "";
                }
                else
                {
                    if (char.IsLetter(item))
                    {
                        ftemp += item;
                    }
                    else
                    {
                        ftemp = "";
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 算出UDF嵌套数
        /// 1层为直接是UDF
        /// </summary>
        public static int getFormulaCount(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return 0;
            }
            string temp = formula.ToUpper();
            // Strips every ")" and then turns each "NAME(" into ")", so the ")" count equals the
            // number of function calls. For example, "=IXTEVIK(MSDP(a))" gives 2.
            temp = temp.Replace(@")", "");

            for (int i = 0; i < UDFs.Length; i++)
            {
                temp = temp.Replace(UDFs[i] + "(", @")");
            }
            int retValue = temp.Count(x => x == ')');

            return retValue;
        }

        public static bool isMSHOLDING(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }

            if (formula.ToUpper().Trim().StartsWith("=" + MSHOLDING))
            {
                return true;
            }
            return false;
        }

        public static bool isMSECON(string formula)
        {
           return StringUtil.IsNotNullOrEmpty(formula) && formula.ToUpper().Trim().StartsWith("="+MSECON);
        }

        public static bool IsSpecifiedFormula(string formula, string specified)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }

            if (formula.ToUpper().Trim().StartsWith("=" + specified))
            {
                return true;
            }
            return false;
        }

        public static bool IsRiskFactor(string dataPoint)
        {
            return !string.IsNullOrEmpty(dataPoint) && (StringUtil.equalsIgnoreCase(dataPoint, "Portfolio_Risk_Factor_Exposures◊") || StringUtil.equalsIgnoreCase(dataPoint, "Portfolio_Holdings_Risk_Factor◊"));
        }

        public static bool isNestedFormula(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }

            // Anything not starting with a known function, or not ending in ")", or containing
            // more than one call is treated as nested.
            if (!startWithUDF(formula))
            {
                return true;
            }
            if (!formula.Trim().EndsWith(@")"))
            {
                return true;
            }
            if (getFormulaCount(formula) > 1)
            {
                return true;
            }
            return false;
        }
        public static string GetFirstParameter(string formula)
        { 
            string temp = "";
            int first = formula.IndexOf("\"");
            int second = formula.IndexOf(",");
            if (first > 0 && second > 0 && first < second) 
            {
                // The "- 2" drops the closing quote, which is assumed to sit just before the first
                // comma. For example, "=MSDP(\"AB\",x)" gives "AB".
                temp = formula.Substring(first + 1, second - first - 2);
            }
            return temp;
        }
        #region Econ API utility

        /// <summary>
        /// Expects the keys "showdates", "layout" and "formulas". A missing key throws inside the
        /// try and gives false. Items are added to the caller's list, not a new one.
        /// </summary>
        public static bool parseEconomicFormula(string jsonStr, ref System.Collections.Generic.List<string> formulas, ref string showdates, ref string layout)
        {
            try
            {
                JObject jsonObj = JObject.Parse(jsonStr);
                JValue sd = (JValue)jsonObj["showdates"];
                showdates = sd.ToString().ToLower();
                JValue ly = (JValue)jsonObj["layout"];
                layout = ly.ToString().ToLower();
                JArray attributes = (JArray)jsonObj["formulas"];
                for (int i = 0; i < attributes.Count; i++)
                {
                    JValue val = (JValue)attributes[i];
                    formulas.Add(val.ToString());
                }
            }
            catch (Exception ex)
            {
                Helper.LogDebug($"Error occured while parse json string {jsonStr}, {ex.Message}");
                return false;
            }

            // Valid JSON with an empty formulas array also counts as a failure.
            if (formulas.Count < 1)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region economic formula

        /// <summary>
        /// Replaces each ";" outside quotes with ",". The string keeps its length, so the index i
        /// stays valid.
        /// </summary>
        public static void changeFormulaComma(ref string formula)
        {
            bool inQuotationMark = false;
            for (int i = 0; i < formula.Length; i++)
            {
                if (formula[i] == '"')
                {
                    inQuotationMark = !inQuotationMark;
                }
                else if (formula[i] == ';' && !inQuotationMark)
                {
                    formula = formula.Insert(i + 1, ",");
                    formula = formula.Remove(i, 1);
                }
            }
        }

        #endregion

        #region formula handle

        public static string wrapWithQuoteMark(string para)
        {
            return string.Format("\"{0}\"", para);
        }

        public static string GetFunctionName(FormulaType type)
        {
            string udf = "";
            switch (type)
            {
                case FormulaType.MSDP:
                    udf = FormulaUtils.MSDP;
                    break;
                case FormulaType.IXTEVIK:
                    udf = FormulaUtils.IXTEVIK;
                    break;
                case FormulaType.MSDATE:
                    udf = FormulaUtils.MSDATE;
                    break;
                case FormulaType.MSHOLDING:
                    udf = FormulaUtils.MSHOLDING;
                    break;
                case FormulaType.MSMEMBER:
                    udf = FormulaUtils.MSMEMBER;
                    break;
                case FormulaType.MSECON:
                    udf = FormulaUtils.MSECON;
                    break;
                case FormulaType.MSOWNER:
                    udf = FormulaUtils.MSOWNER;
                    break;
                default:
                    udf = FormulaUtils.IXTEVIK;
                    break;
            }
            return udf;
        }

        /// <summary>
        /// calculate the amount of gap between rows, avoid return&total_ret overlapping
        /// we call this function after the first verison
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        public static int getLineGap(string formula)
        {
            FormulaSpliter spliter = new FormulaSpliter(formula, FormulaSplitType.Others);
            spliter.parseFormula();
            bool showDatesPara = spliter.getFormulaParameter(SHOWDATES_PARA_NAME, false);
            // Exact, case-sensitive match here, unlike IsRiskFactor.
            bool Portfolio_Risk_Factor_Exposures = spliter.DataPoint.ResultValue == "Portfolio_Risk_Factor_Exposures◊";
            bool Portfolio_Holdings_Risk_Factor = spliter.DataPoint.ResultValue == "Portfolio_Holdings_Risk_Factor◊";
            int gap;
            if (Portfolio_Risk_Factor_Exposures)
            {
                // Rows to leave below each result. Risk-factor data points use fixed large gaps;
                // showing dates adds one row.
                gap = 38;
            }
            else if (Portfolio_Holdings_Risk_Factor)
            {
                gap = 40;
            }
            else if (showDatesPara)
            {
                gap = 2;
            }
            else
            {
                gap = 1;
            }
            return gap;
        }

        #endregion

        #region FormulaUtils

        public static Dictionary<string, string> ParseAdditionalParameters(string parameters, bool appendDefaultParas = false, bool needAppendHeaders = true)
        {
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            if (parameters == null)
            {
                return retValue;
            }

            //Trim and uppper all para
            parameters = parameters.ToUpper();

            // Values are upper-cased and then split on ",". A pair whose value itself holds "=" or
            // "," is dropped or broken up, and for duplicate keys the last one wins.
            string[] list = parameters.Split(new char[] { ',' });
            foreach (string eachOne in list)
            {
                //去掉特殊字符报错
                if (eachOne.Split(new char[] { '=' }).Length == 2)
                {
                    string key = eachOne.Split(new char[] { '=' })[0].Trim().ToUpper();
                    string value = eachOne.Split(new char[] { '=' })[1].Trim();
                    retValue[key] = value;
                }
            }

            if (appendDefaultParas)
            {
                if (!retValue.ContainsKey(FormulaUtils.LAYOUT_PARA_NAME))
                {
                    retValue.Add(FormulaUtils.LAYOUT_PARA_NAME, FormulaUtils.LAYOUT_PARA_COLUMN);
                }
                // A plain &, so both sides are always evaluated. HEADERS is only added when
                // needAppendHeaders is true.
                if (!retValue.ContainsKey(FormulaUtils.HEADER_PARA_NAME) & needAppendHeaders)
                {
                    retValue.Add(FormulaUtils.HEADER_PARA_NAME, FormulaUtils.HEADER_PARA_FALSE);
                }
            }
            return retValue;
        }
        
        public static string GenerateParameter(string key, string value, bool appendComma = true)
        {
            string s = "{0}={1}";
            if (appendComma)
            {
                s = ", " + s;
            }
            return string.Format(s, key, value);
        }

        public static string FormAdditionalParameter(Dictionary<string, string> paras)
        {
            StringBuilder retValue = new StringBuilder();
            bool first = true;
            // Output keeps the dictionary's order. For example, {CORR:C, HEADERS:FALSE} gives
            // "CORR=C, HEADERS=FALSE".
            foreach (string key in paras.Keys)
            {
                if (first)
                {
                    retValue.Append(GenerateParameter(key, paras[key], false));
                    first = false;
                }
                else
                {
                    retValue.Append(GenerateParameter(key, paras[key], true));
                }
            }
            return retValue.ToString();
        }

        /// <summary>
        /// the two string won't submit the same if only the sequence between para is differennt
        /// 1. key: undefined, value:undefined 2. key: undefined, value: undefined
        /// </summary>
        /// <returns>need mimic refresh, no need to mimic refresh</returns>
        public static bool CompareAdditionalParameters(string previous, string current, bool needAppendShowHeaders)
        {
            // Both sides get the same defaults, so a missing default on one side and an explicit
            // default on the other still compare as equal. Key order does not matter.
            Dictionary<string, string> pre = ParseAdditionalParameters(previous, true, needAppendShowHeaders);
            Dictionary<string, string> cur = ParseAdditionalParameters(current, true, needAppendShowHeaders);

            if (pre.Count != cur.Count)
            {
                return false;
            }
            foreach (string key in pre.Keys)
            {
                // Returns true only when both sides have the same keys with values equal ignoring
                // case.
                if (!cur.ContainsKey(key) || pre[key].ToUpper().CompareTo(cur[key].ToUpper()) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only replaces an option that already exists, including added defaults. It never adds a
        /// new one. On true the whole string is rebuilt upper-cased.
        /// </summary>
        public static bool UpdateOption(ref string AdditionalParameters, string paraName, string paraValue, string input)
        {
            if (string.IsNullOrEmpty(paraValue) || AdditionalParameters == null)
            {
                return false;
            }

            //Trim and uppper all para
            AdditionalParameters = AdditionalParameters.Trim().ToUpper();
            paraValue = paraValue.Trim().ToUpper();

            //添加为MSECON 和 MSHOLDING添加不添加header情况
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // For MSECON and MSHOLDING no default HEADERS entry is added.
            if (isMSECON(input) || isMSHOLDING(input))
            {
                dic = ParseAdditionalParameters(AdditionalParameters, true, false);
            }
            else
            {
                dic = ParseAdditionalParameters(AdditionalParameters, true);
            }

            if (dic.ContainsKey(paraName) && dic[paraName].CompareTo(paraValue) != 0 )
            {
                dic[paraName] = paraValue;
                AdditionalParameters = FormAdditionalParameter(dic);
                return true;
            }
            return false;
        }

        public static readonly string DATA_POINT_SPLITTER = "|";
        public static readonly string DP_SHORT_NAME_RETURN = "Return";
        public static readonly string DP_SHORT_NAME_TOTAL_RETURN = "total_ret";
        public static readonly string DP_FULL_NAME_RETURN = "Return";
        public static readonly string DP_FULL_NAME_TOTAL_RETURN = "Total Return";
        /// <summary>
        /// Concat data point full name/ ShortName and id to unique key.
        /// Return => Return
        /// total_ret => total_ret
        /// B15330_YTD => B15330_YTD|102
        /// 
        /// output: ShortName|id
        /// </summary>
        public static string GetCombinedDataPointNameAndId(string shortName, string fullName, string id)
        {
            string retValue = shortName;
            // Return and total return never get an id suffix, so their keys stay the bare short
            // name.
            if (StringUtil.equalsIgnoreCase(FormulaUtils.DP_SHORT_NAME_RETURN, shortName) ||
                StringUtil.equalsIgnoreCase(FormulaUtils.DP_SHORT_NAME_TOTAL_RETURN, shortName) ||
                StringUtil.equalsIgnoreCase(FormulaUtils.DP_FULL_NAME_RETURN, fullName) ||
                StringUtil.equalsIgnoreCase(FormulaUtils.DP_FULL_NAME_TOTAL_RETURN, fullName))
            {
                return retValue;
            }
            if (!string.IsNullOrWhiteSpace(shortName) && !string.IsNullOrWhiteSpace(id))
            {
                retValue = string.Format("{0}{1}{2}", shortName, FormulaUtils.DATA_POINT_SPLITTER, id);
            }
            return retValue;
        }

        /// <summary>
        /// Decode dataPointNameId to dataPoint and dataPointId.
        /// Return|123  =>  Return 123
        /// Return       =>  Return ""
        /// </summary>
        /// <returns>Key Value Pair, key is data point name, value is data point id. "" for both when the input is empty.</returns>
        public static KeyValuePair<string, string> SplitCombinedDataPointNameAndId(string keyName)
        {
            if (string.IsNullOrWhiteSpace(keyName))
            {
                return new KeyValuePair<string, string>("", "");
            }
            string retFullName = keyName;
            string retId = "";
            // Splits at the last "|", so a name that itself contains "|" keeps everything before
            // the final one.
            int pos = keyName.LastIndexOf(FormulaUtils.DATA_POINT_SPLITTER);
            if (pos != -1)
            {
                retFullName = keyName.Substring(0, pos);
                retId = keyName.Substring(pos + 1);
            }
            return new KeyValuePair<string, string>(retFullName, retId);
        }
        #endregion
    }
}
