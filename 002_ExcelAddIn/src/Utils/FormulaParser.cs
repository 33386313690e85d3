using System;
using System.Collections.Generic;
using System.Linq;
using ExcelAddIn.Automation;
using ExcelAddIn.FormulaData;
using MIMICShared;
using Newtonsoft.Json.Linq;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Parses an add-in cell formula into security, data point, dates and parameters, replacing
    /// cell references with their values.
    /// </summary>
    public class FormulaParser
    {
        // #### represents the position of parameter which in quotation mark 
        // for separating parameter values which contain ",". 
        // Due to the comma will influence the subsequent segmentation of parameters on comma,
        // we have to store the parameter value temporarily for the final combination.
        private static readonly string PARA_POSITION_HOLDER = "#####";
        public static readonly string SECURITY_JSON_NAME = "SEC";
        public static readonly string DATA_POINT_JSON_NAME = "DataPoint";
        public static readonly string START_DATE_JSON_NAME = "SD";
        public static readonly string END_DATE_JSON_NAME = "ED";
        public static readonly string PARAMETER_JSON_NAME = "Para";

        bool isNestedFormula = false;
        bool isMultipleSecDPFormula = false;

        string formula = "";
        string formulaJson = "";

        Queue<string> parametersInQuotationMark = new Queue<string>();

        FormulaType type = FormulaType.MSDP;
        string security = "";
        string datapoint = "";
        string startdate = "";
        string enddate = "";
        string parameters = "";
        string startdateFormula = "";
        Dictionary<string, string> parameterMap = new Dictionary<string, string>();

        //Instance of this class shouldn't be created without giving formula String in constructor.
        FormulaParser() { }

        public FormulaParser(string formula)
        {
            // Upper-casing makes function names and cell references match the upper-case constants
            // and later searches.
            this.formula = formula.Trim().ToUpper();
        }

        public bool getIsMultipleSecDPFormula()
        {
            return isMultipleSecDPFormula;
        }

        public static String EliminateFuctionName(String formula)
        {
            String ret = formula.Trim();
            int i = formula.IndexOf("(");
            int j = formula.LastIndexOf(")");
            // Keeps the text between the first "(" and last ")"; with no parentheses the trimmed
            // input is returned.
            if (-1 != i && -1 != j && i < j)
            {
                ret = formula.Substring(i + 1, j - i - 1);
            }
            return ret;
        }

        string eliminateQuotationMark(string formula)
        {
            string ret = formula;
            int idx1 = formula.IndexOf("\""), idx2 = -1;
            if (idx1 != -1)
            {
                idx2 = formula.IndexOf("\"", idx1 + 1);
            }

            // Each quoted section goes into the queue in order and is replaced by the placeholder;
            // formJsonRootObj dequeues them in the same order.
            while (idx1 != -1 && idx2 != -1 && idx1 < idx2)
            {
                string parameterSubStr = ret.Substring(idx1 + 1, idx2 - idx1 - 1);
                parametersInQuotationMark.Enqueue(parameterSubStr);
                string chrsBeforeQuote = ret.Substring(0, idx1);
                string chrsAfterQuote = ret.Substring(idx2 + 1);

                ret = chrsBeforeQuote + PARA_POSITION_HOLDER + chrsAfterQuote;
                idx1 = ret.IndexOf("\"");
                idx2 = -1;
                if (idx1 != -1)
                {
                    idx2 = ret.IndexOf("\"", idx1 + 1);
                }
            }

            return ret;
        }

        public FormulaType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }

        }

        public String Security
        {
            get
            {
                return this.security;
            }
            set
            {
                this.security = value;
            }
        }

        public String Datapoint
        {
            get
            {
                return this.datapoint;
            }
            set
            {
                this.datapoint = value;
            }
        }

        public String Startdate
        {
            get
            {
                return this.startdate;
            }
            set
            {
                this.startdate = value;
            }
        }

        public String Enddate
        {
            get
            {
                return this.enddate;
            }
            set
            {
                this.enddate = value;
            }
        }

        public String Parameters
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
            }
        }

        public String getStartDate()
        {
            return startdate;
        }

        public String getStartDateFormula()
        {
            return this.startdateFormula;
        }


        private void splitFormula(string formula)
        {
            // Splitting on commas is only safe here because quoted values were first replaced by
            // placeholders.
            string[] elements = formula.Split(',');
            int idx = 0;
            int count = elements.Count();
            foreach (var element in elements) 
            {
                string trimmedElement = element.Trim();
                if (0 == idx)
                {
                    security = trimmedElement;
                }
                else if (1 == idx)
                {
                    datapoint = trimmedElement;
                }
                else if (2 == idx)
                {
                    // MSDP and a three-argument MSHOLDING have parameters as the third argument;
                    // other types have a start date there.
                    if (Type == FormulaType.MSDP ||
                        (FormulaType.MSHOLDING == Type && count == 3))
                    {
                        parameters = trimmedElement;
                    }
                    else
                    {
                        startdate = trimmedElement;
                    }
                }
                else if (3 == idx)
                {
                    if (Type != FormulaType.MSDP)
                    {
                        enddate = trimmedElement;
                    }
                }
                else if (4 == idx)
                {
                    if (Type != FormulaType.MSDP)
                    {
                        parameters = trimmedElement;
                    }
                }
                ++idx;
            }
        }
        
        private void prepareFormulaAdditionalParameter()
        {
            formJson();
            
            if (String.IsNullOrEmpty(this.parameters))
            {
                parameters = "";
                return;
            }

            parameterMap = Formula.splitParameters(this.parameters);
        }

        private void checkStartDateReference()
        {
            if (String.IsNullOrEmpty(this.startdate))
            {
                startdateFormula = "";
                return;
            }

            startdateFormula = getFormula(this.startdate);
        }

        private String formJson()
        {
            String json = "";
            try
            {
                JObject formulaJson = new JObject();
                bool hasReference = false;

                if (Type == FormulaType.MSMEMBER)
                {
                    // MSMEMBER discards its first quoted value so the queue matches the fields
                    // read after it.
                    parametersInQuotationMark.Dequeue();
                }
                // The field order must match the order of quoted values, because each placeholder
                // consumes the next queue entry.
                formJsonRootObj(formulaJson, ref hasReference, ref security, SECURITY_JSON_NAME);
                formJsonRootObj(formulaJson, ref hasReference, ref datapoint, DATA_POINT_JSON_NAME);

                if (Type != FormulaType.MSMEMBER)
                {
                    formJsonRootObj(formulaJson, ref hasReference, ref startdate, START_DATE_JSON_NAME);
                    formJsonRootObj(formulaJson, ref hasReference, ref enddate, END_DATE_JSON_NAME);
                }
                formJsonRootObj(formulaJson, ref hasReference, ref parameters, PARAMETER_JSON_NAME);
                

                // An empty string is returned unless at least one field resolved to a cell value.
                if (hasReference)
                {
                    json = formulaJson.ToString();
                    // remove \r\n for restonse json format
                    json = json.Replace("\r\n", "");
                }
            }
            catch (Exception e)
            {
                Helper.LogError(String.Format("Error occured while trying to formJson, e={0}", e.Message));
            }
            return json;
        }

        private static object locker = new object();
        /// <summary>
        /// A shared static cache of cell to formula, accessed under the lock.
        /// </summary>
        private static Dictionary<String, String> referenceFormulas = new Dictionary<String, String>();
        public static void ClearFormulaCache()
        {
            if (referenceFormulas.Count == 0)
            {
                return;
            }
            Helper.LogDebug("ClearFormulaTable start");
            lock (locker)
            {
                referenceFormulas.Clear();
            }
            Helper.LogDebug("ClearFormulaTable end");
        }

        public static void AddtoFormulaCache(String cell, String formula)
        {
            Helper.LogDebug("AddtoFormulaTable start");
            lock (locker)
            {
                // The first formula cached for a cell is kept; later adds do not overwrite it.
                if (!referenceFormulas.ContainsKey(cell))
                {
                    //参照される格子にまだ数式がない場合、次には格子にある数式を一時格納する
                    referenceFormulas.Add(cell, formula);
                }
            }
            Helper.LogDebug("AddtoFormulaTable end");
        }

        public static String GetFormulafromCache(String cell)
        {
            String ret = null;
            lock (locker)
            {
                if (referenceFormulas.ContainsKey(cell))
                {
                    ret = referenceFormulas[cell];
                }
            }

            return ret;
        }

        private String getFormula(String cell)
        {
            String formula = "";
            try
            {
                formula = GetFormulafromCache(cell);
                if (formula == null)
                {
                    // A cache miss reads through the automation controller and caches the result,
                    // even if it is null.
                    formula = AutomationController.GetInstance().GetFormula(cell);
                    AddtoFormulaCache(cell, formula);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(String.Format("Error occured while getFormula from {0}, e={1}", cell, e.Message));
            }
            return formula;
        }

        private void formJsonRootObj(JObject root, ref bool hasReference, ref string paraContent, string nodeName)
        {
            // Non-placeholder text is treated as a cell reference; if it has a value, the field
            // takes that value.
            if (!String.IsNullOrEmpty(paraContent) && paraContent.CompareTo(PARA_POSITION_HOLDER) != 0)
            {
                string content = "";
                JObject obj = formJsonObj(paraContent, false, ref content);

                if (obj != null)
                {
                    root[nodeName] = obj;
                    hasReference = true;
                }

                if (content != null)
                {
                    paraContent = content;
                }
            }
            else if (paraContent.CompareTo(PARA_POSITION_HOLDER) == 0)
            {
                paraContent = parametersInQuotationMark.Dequeue();
            }
        }


        /// <summary>
        /// Resolves a cell to its value and rewrites the stored formula, quoting the value in place
        /// of each standalone reference.
        /// </summary>
        private JObject formJsonObj(String cell, bool isDate, ref String content)
        {
            content = AutomationController.GetInstance().GetValue(cell, isDate);
            if (String.IsNullOrEmpty(content))
            {
                return null;
            }

            JObject obj = new JObject();
            obj["cell"] = cell;
            obj["content"] = content;

            int cellBeginIndex = formula.IndexOf(cell);
            char[] leftSideSplitter = { '(', ',', '"' };
            char[] rightSideSplitter = { 'B', 'P', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            while (cellBeginIndex != -1)
            {
                // Only occurrences after "(" or "," are replaced; text after a quote mark is left
                // alone.
                int leftSideSplitterIndex = formula.LastIndexOfAny(leftSideSplitter, cellBeginIndex);
                if (-1 != leftSideSplitterIndex && formula[leftSideSplitterIndex] != '"'
                    && String.IsNullOrWhiteSpace(formula.Substring(leftSideSplitterIndex + 1, Math.Max(0, cellBeginIndex - leftSideSplitterIndex - 1))))
                {
                    string formulaBeforeCell = formula.Substring(0, cellBeginIndex);
                    string formulaAfterCell = formula.Substring(cellBeginIndex + cell.Length);
                    // A following B, P or digit means the match belongs to a longer token, so it is
                    // skipped.
                    if (formula.Substring(cellBeginIndex + cell.Length, 1).IndexOfAny(rightSideSplitter) != -1)
                    {
                        cellBeginIndex += cell.Length;
                    }
                    else
                    {
                        formula = $"{formulaBeforeCell}\"{content}\"{formulaAfterCell}";
                        cellBeginIndex += content.Length;
                    }
                }
                else
                {
                    cellBeginIndex += cell.Length;
                }
                cellBeginIndex = formula.IndexOf(cell, cellBeginIndex);
            }
            return obj;
        }

        private bool checkMultipleSecDPFormula()
        {
            if (isNestedFormula)
            {
                return false;
            }

            String strNoSpaceNoFormula = EliminateFuctionName(formula.Trim()).Replace(" ", "");
            // Quote-comma boundaries become "]}" so that a comma left inside the first two pieces
            // indicates several securities or data points.
            String[] strSec_DP = RegexUtils.Split(strNoSpaceNoFormula.Replace("\",\"", "]}").Replace(",\"", "]}").Replace("\",", "]}"), "]}");

            if (strSec_DP.Length < 2)
            {
                return false;
            }

            string firstStr = strSec_DP[0];
            string secondStr = strSec_DP[1];

            if (firstStr.Contains(',') || secondStr.Contains(','))
            {
                return true;
            }

            return false;
        }

        public void checkFormulaType(string formula)
        {
            if (formula.StartsWith("=" + FormulaUtils.MSDP))
            {
                this.Type = FormulaType.MSDP;
            }
            else if (formula.StartsWith("=" + FormulaUtils.IXTEVIK))
            {
                this.Type = FormulaType.IXTEVIK;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSDATE))
            {
                this.Type = FormulaType.MSDATE;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSHOLDING))
            {
                this.Type = FormulaType.MSHOLDING;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSMEMBER))
            {
                this.Type = FormulaType.MSMEMBER;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSECON))
            {
                this.Type = FormulaType.MSECON;
            }
        }

        public void parseFormula(FormulaParserPurpose purpose)
        {
            if (String.IsNullOrEmpty(formula))
            {
                return;
            }

            // Nested formulas are never treated as multi-security formulas.
            this.isNestedFormula = FormulaUtils.isNestedFormula(formula);

            checkFormulaType(formula);

            // The order matters: strip the function name, then protect quoted values, then split
            // on commas.
            string formulaCopy = formula;
            formulaCopy = EliminateFuctionName(formulaCopy);
            formulaCopy = eliminateQuotationMark(formulaCopy);
            splitFormula(formulaCopy);

            this.isMultipleSecDPFormula = checkMultipleSecDPFormula();

            doSpecifiedWork(purpose);
        }

        private void doSpecifiedWork(FormulaParserPurpose purpose)
        {
            switch (purpose)
            {
                case FormulaParserPurpose.FORM_JSON:
                    formulaJson = formJson();
                    break;
                case FormulaParserPurpose.CHECK_START_DATE_REFERENCE:
                    checkStartDateReference();
                    break;
                default:
                    break;
            }
        }


        public String getFormula()
        {
            return formula;
        }

        public String getformulaJson()
        {
            return formulaJson;
        }

        public String getFormulaParameter(string key)
        {
            string ret = "";
            if (parameterMap.ContainsKey(key))
            {
                // An empty or null value gives "" the same as a missing key.
                String value = ExternsionUtil.GetValue(parameterMap, key);
                if (!String.IsNullOrEmpty(value))
                {
                    ret = value;
                }
                else
                {
                    ret = "";
                }
            }
            return ret;
        }

        public bool getFormulaParameter(string key, bool defaultRet)
        {
            bool ret = defaultRet;
            bool value;
            // Values that do not parse as a bool fall back to defaultRet.
            if (bool.TryParse(getFormulaParameter(key), out value))
            {
                ret = value;
            }

            return ret;
        }

        public string getFormulaParameter(string key, string defaultRet)
        {
            string ret = defaultRet;
            string value = getFormulaParameter(key);
            if (!String.IsNullOrEmpty(value))
            {
                ret = value;
            }

            return ret;
        }
    }
}
