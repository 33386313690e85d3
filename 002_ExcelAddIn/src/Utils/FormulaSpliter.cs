using System;
using System.Collections.Generic;
using System.Linq;
using ExcelDna.Integration;
using System.Xml.Serialization;
using ExcelAddIn.FormulaData;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Splits one add-in worksheet formula into named parameters. Quoted values are first swapped
    /// for numbered place holders kept in Contents, so separators inside quotes never split a
    /// parameter.
    /// </summary>
    public class FormulaSpliter
    {
        /// <summary>
        /// Set once in the constructor; every ParameterObj except AdditionalPara gets its last flag
        /// from whether this is something other than Others.
        /// </summary>
        private FormulaSplitType splitType = FormulaSplitType.Others;

        /// <summary>
        /// define what kind of parameter
        /// </summary>
        public static readonly string UNKOWN_PARA_NAME = "Unkown";

        public static readonly string SOURCE_TYPE_PARA_NAME = "SourceType";

        public static readonly string SECURITY_PARA_NAME = "SEC";

        public static readonly string DATA_POINT_PARA_NAME = "DataPoint";

        public static readonly string START_DATE_PARA_NAME = "SD";

        public static readonly string END_DATE_PARA_NAME = "ED";

        public static readonly string PARAMETER_PARA_NAME = "Para";

        public static readonly string INDICATOR_PARA_NAME = "Indicator";

        public static readonly string DATAOPTION_PARA_NAME = "Value";

        /// <summary>
        /// Prefix of the place-holder keys: the first quoted value becomes "#####000", the second
        /// "#####001", and so on.
        /// </summary>
        public static readonly string PARA_POSITION_HOLDER = "#####";

        /// <summary>
        /// all the parameters in the formula
        /// </summary>
        private Dictionary<string, string> Contents = new Dictionary<string, string>();
        /// <summary>
        /// parameters
        /// </summary>
        private Dictionary<string, string> parameterMap = new Dictionary<string, string>();

        private static readonly string SEPARATOR_COMMA = ",";

        private static readonly string SEPARATOR_SEMICOLON = ";";

        private static readonly string SYMBOL_EQUAL = "=";

        /// <summary>
        /// Starts true and only turns false when a split finds too few segments.
        /// </summary>
        private bool SuccessfullyParsed = true;

        private FormulaSpliter() { }

        /// <summary>
        /// 0=normal security/datapoint or IXTEVIK/MSDP/MSDATE
        /// 1=MSMEMBER
        /// 2=MSECON
        /// 
        /// DemoFormula
        /// 0. =IXTEVIK/MSDP/MSDATE(SecurityTickerOrAdditionalPara, DataPoint, StartDate, EndDate, Separator)
        /// 1. =MSMEMBER(SourceType, SecurityTickerOrAdditionalPara, DataPoint, AdditionalPara)
        /// 2. =MSECON(Indicator, DataOption, StartDate, EndDate)
        /// </summary>
        public FormulaSpliter(string Formula, FormulaSplitType type = FormulaSplitType.Others)
        {
            splitType = type;
            this.OriginalFormula = Formula;
            this.Separator = SEPARATOR_COMMA;

            // AdditionalPara always gets true here, whatever the split type.
            bool shouldRet = (type != FormulaSplitType.Others);
            SourceType = new ParameterObj(SOURCE_TYPE_PARA_NAME, false, Contents, shouldRet);
            Security = new ParameterObj(SECURITY_PARA_NAME, false, Contents, shouldRet);
            DataPoint = new ParameterObj(DATA_POINT_PARA_NAME, false, Contents, shouldRet);
            StartDate = new ParameterObj(START_DATE_PARA_NAME, true, Contents, shouldRet);
            EndDate = new ParameterObj(END_DATE_PARA_NAME, true, Contents, shouldRet);
            AdditionalPara = new ParameterObj(PARAMETER_PARA_NAME, false, Contents, true);

            Indicator = new ParameterObj(INDICATOR_PARA_NAME, false, Contents, shouldRet);
            DataOption = new ParameterObj(DATAOPTION_PARA_NAME, false, Contents, shouldRet);
            // Must run before CheckMultipleSecDPFormula, which returns false for nested formulas.
            IsNestedFormula = FormulaUtils.isNestedFormula(Formula);
            // Type decides which split routine parseFormula uses, so it has to be set before
            // parsing.
            CheckFormulaType(Formula);
            IsMultipleSecDPFormula = false;
            ParameterCount = 0;
            ReferenceJson = "";
        }

        /// <summary>
        /// original formula which input by user
        /// </summary>
        public string OriginalFormula { get; set; }
        /// <summary>
        /// maybe , or;
        /// </summary>
        public string Separator { get; set; }

        public ParameterObj SourceType { get; set; }

        public ParameterObj Security { get; set; }

        public ParameterObj DataPoint { get; set; }

        public ParameterObj StartDate { get; set; }

        public ParameterObj EndDate { get; set; }

        public ParameterObj AdditionalPara { get; set; }

        public ParameterObj Indicator { get; set; }

        public ParameterObj DataOption { get; set; }
        /// <summary>
        /// check IXTEVIK/MSHOLDING/MSMEMBER/...(...)
        /// </summary>
        public bool IsNestedFormula { get; set; }

        public FormulaType Type { get; set; }
        public bool IsMultipleSecDPFormula { get; set; }

        public int ParameterCount { get; set; }

        public string ReferenceJson { get; set; }

        public void parseFormula()
        {
            // Leaves every parameter as built by the constructor, with ParameterCount still 0.
            if (string.IsNullOrEmpty(OriginalFormula))
            {
                return;
            }

            // The steps below depend on their order: quoted values must be replaced before the
            // separator is chosen, or a comma or semicolon inside quotes could decide it.
            string tempFormula = OriginalFormula;

            //1. remove function name
            tempFormula = RemoveFuctionName(tempFormula);

            //2. replace each quoted value with a position holder
            tempFormula = RemoveQuotationMark(tempFormula);

            // 3. generate seperator
            Separator = GetSeparator(tempFormula);

            //4. get the param count
            string[] segments = GetParameterCount(tempFormula);

            //use the segment to parse
            SplitFormula(segments);

            // Needs Security and DataPoint to be parsed already, so it stays last.
            IsMultipleSecDPFormula = CheckMultipleSecDPFormula();
        }

        /// <summary>
        /// check formula/another formula, maybe not support this function
        /// </summary>
        /// <param name="formula"></param>
        private void CheckFormulaType(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                // An empty formula counts as MSDP. A formula matching no prefix leaves Type at its
                // default value.
                Type = FormulaType.MSDP;
                return;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSDP))
            {
                Type = FormulaType.MSDP;
            }
            else if (formula.StartsWith("=" + FormulaUtils.IXTEVIK))
            {
                Type = FormulaType.IXTEVIK;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSDATE))
            {
                Type = FormulaType.MSDATE;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSHOLDING))
            {
                Type = FormulaType.MSHOLDING;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSMEMBER))
            {
                Type = FormulaType.MSMEMBER;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSECON))
            {
                Type = FormulaType.MSECON;
            }
            else if (formula.StartsWith("=" + FormulaUtils.MSOWNER))
            {
                Type = FormulaType.MSOWNER;
            }
        }

        /// <summary>
        /// determine if the MSDP has multiple parameter
        /// </summary>
        private bool CheckMultipleSecDPFormula()
        {
            // Only a non-nested formula whose split succeeded goes on to the comma checks.
            if (this.IsNestedFormula)
            {
                return false;
            }
            if (!this.SuccessfullyParsed)
            {
                return false;
            }

            if (Security.ResultValue.Contains(','))
            {
                return true;
            }
            if (DataPoint.ResultValue.Contains(','))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// seperate by comma or semicolon
        /// </summary>
        public static string GetSeparator(string formula)
        {
            // depending on the result 
            int commaIndex = formula.IndexOf(SEPARATOR_COMMA);
            int semicolonIndex = formula.IndexOf(SEPARATOR_SEMICOLON);

            // Whichever separator appears first wins; with neither, comma is used. For example,
            // "a;b,c" gives ";".
            string sep = SEPARATOR_COMMA;
            if (semicolonIndex != -1)
            {
                if (commaIndex != -1)
                {
                    if (semicolonIndex < commaIndex)
                    {
                        sep = SEPARATOR_SEMICOLON;
                    }
                }
                else
                {
                    sep = SEPARATOR_SEMICOLON;
                }
            }
            return sep;
        }

        /// <summary>
        /// remove function name
        /// </summary>
        public static string RemoveFuctionName(string formula)
        {
            // The trimmed copy is only returned when no matching pair of brackets is found; the
            // indexes come from the untrimmed text.
            string tempFormula = formula.Trim();

            // remove the function name
            int leftParenthese = formula.IndexOf("(");
            int rightParenthese = formula.LastIndexOf(")");

            if ((leftParenthese != -1) && (rightParenthese != -1) && (leftParenthese < rightParenthese))
            {
                // Takes the text between the first "(" and the last ")", so brackets of nested
                // calls stay inside. For example, "=IXTEVIK(a,f(b))" gives "a,f(b)".
                tempFormula = formula.Substring(leftParenthese + 1, (rightParenthese - leftParenthese - 1));
            }

            return tempFormula;
        }

        /// <summary>
        /// 判断参数是否含有公式
        /// =IXTEVIK("f00centitf0",,,,2,,,,,,,,,,,,,,,,,"CSV(30にChart Type))","τιτλε"),,,,,,,,"20/04/2018","12/04/2019"))
        /// </summary>
        public static bool IsParamContainFormula(string parameters)
        {
            int left = parameters.IndexOf("(");
            int right = parameters.IndexOf(")");
            // left > 0 means a "(" at the very start does not count.
            return left > 0 && right != -1 && left < right;
        }

        public static string GenerateParameter(string value, string separator, bool appendSeparator = true)
        {
            string s = "{0}";
            if (appendSeparator)
            {
                s += "{1} ";
            }
            return string.Format(s, value, separator);
        }

        /// <summary>
        /// get all value between "" and replace them with position mark
        /// store them in the dictionary
        /// </summary>
        public string RemoveQuotationMark(string formula)
        {
            string retFormula = formula;
            // Quotes are taken in pairs from the left, and each pair is replaced before searching
            // again. An unmatched last quote stays in the text.
            int firstQuotation = formula.IndexOf(@""""), secondQuotation = -1;
            if (firstQuotation != -1)
            {
                secondQuotation = formula.IndexOf(@"""", firstQuotation + 1);
            }
            int position = 0;
            while (firstQuotation != -1 && secondQuotation != -1 && firstQuotation < secondQuotation)
            {
                string value = retFormula.Substring(firstQuotation + 1, secondQuotation - firstQuotation - 1);

                string key = string.Format("{0}{1}", PARA_POSITION_HOLDER, position.ToString("000"));
                // The stored value has its surrounding quotes removed. For example, "\"AAPL\",x"
                // becomes "#####000,x" with Contents["#####000"] = "AAPL".
                Contents[key] = value;

                string left = retFormula.Substring(0, firstQuotation);
                string right = retFormula.Substring(secondQuotation + 1);

                retFormula = left + key + right;

                firstQuotation = retFormula.IndexOf(@"""");
                secondQuotation = -1;
                if (firstQuotation != -1)
                {
                    secondQuotation = retFormula.IndexOf(@"""", firstQuotation + 1);
                }

                position++;
            }
            return retFormula;
        }

        #region split formula into MyMacros or ReferenceData

        /// <summary>
        /// formula with no function name or overall "()"
        /// </summary>
        public string[] GetParameterCount(string formula)
        {
            // Separator must already be set, because it decides how the text is split.
            string[] segments = RegexUtils.Split(formula, Separator);

            this.ParameterCount = segments.Length;

            return segments;
        }

        /// <summary>
        /// MSMEMBER must contains 3 or 4 parameters
        /// </summary>
        private void SplitMSMEMBER(string[] segments)
        {
            if (segments.Length < 3)
            {
                // Fewer than 3 segments marks the parse as failed. More than 4 are read as 4 and
                // the rest are ignored.
                this.SuccessfullyParsed = false;
                return;
            }

            this.SourceType.Parse(segments[0]);
            this.Security.Parse(segments[1]);
            this.DataPoint.Parse(segments[2]);
            if (segments.Length == 4)
            {
                this.AdditionalPara.Parse(segments[3]);
            }
        }

        private void SplitECON(string[] segments)
        {
            //"Date", Date, Date, "=Actual&
            //or
            //"Indicator", Date, Date,
            //or 
            //"Indicator", Date, Date, "=Actual&

            //have 4 parameters in all
            ParameterObj additionalPara = new ParameterObj(UNKOWN_PARA_NAME, false, Contents, true);
            // An "=" in the last segment marks it as name=value options. segments must have at
            // least 4 items, or the date lines throw.
            additionalPara.Parse(segments[segments.Length - 1]);
            if (additionalPara.ResultValue.Contains(SYMBOL_EQUAL))
            {
                // if symbol "=" appear, must be the additional parameter
                additionalPara.PARAMETER_NAME = PARAMETER_PARA_NAME;
                this.AdditionalPara = additionalPara;
            }

            Indicator.Parse(segments[0]);
            DataOption.Parse(segments[1]);

            StartDate.Parse(segments[2]);
            EndDate.Parse(segments[3]);
        }

        /// <summary>
        /// IXTEVIK(SecurityTicker, DataPoint, StartDate, EndDate, AdditionalPara, Separator)
        /// MSDP(SecurityTicker, DataPoint, StartDate, EndDate, AdditionalPara, Separator)
        /// 
        /// IXTEVIK(SecurityTicker, DataPoint,"ED", Para, Separator)
        ///   ED is date, AdditionalPara is Symbol
        /// 
        /// IXTEVIK(SecurityTicker, DataPoint,"SD", "ED", Separator)
        /// 
        /// IXTEVIK(SecurityTicker, DataPoint, "Para", Separator)
        ///   Symbol & Date
        /// 
        /// IXTEVIK(SecurityTicker, DataPoint, Separator)
        /// 
        /// the Separator and Function Name has been removed
        /// </summary>
        private void SplitOthers(string[] segments)
        {
            // Security and DataPoint are both required; anything after them is treated as dates or
            // options.
            if (segments.Length < 2)
            {
                this.SuccessfullyParsed = false;
                return;
            }

            //must have security or datapoint
            Security.Parse(segments[0]);
            DataPoint.Parse(segments[1]);
            if (segments.Length > 2)
            {
                //determines it's AdditionalPara or StartDate
                ParameterObj additionalPara = new ParameterObj(UNKOWN_PARA_NAME, false, Contents, true);
                // Checking the last segment for "=" tells options apart from dates, so the segment
                // count alone gives the date positions.
                additionalPara.Parse(segments[segments.Length - 1]);
                if (additionalPara.ResultValue.Contains(SYMBOL_EQUAL))
                {
                    // if symbol "=" appear, must be the additional parameter
                    additionalPara.PARAMETER_NAME = PARAMETER_PARA_NAME;
                    this.AdditionalPara = additionalPara;

                    //may be "SD", "SD","ED", "ED"
                    if (segments.Length == 3)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint, Para)
                    }
                    else if (segments.Length == 4)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint, "SD", Para)
                        StartDate.Parse(segments[2]);
                    }
                    else if (segments.Length == 5)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint, "SD", "ED", Para)
                        StartDate.Parse(segments[2]);
                        EndDate.Parse(segments[3]);
                    }
                    else
                    {
                        // Too many segments is only logged; the dates stay unparsed and the parse
                        // still counts as successful.
                        Helper.LogDebug($"Error occured while split formula, {OriginalFormula}");
                    }
                }
                else
                {
                    if (segments.Length == 2)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint)
                    }
                    else if (segments.Length == 3)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint, "SD")
                        StartDate.Parse(segments[2]);
                    }
                    else if (segments.Length == 4)
                    {
                        //IXTEVIK(SecurityTicker, DataPoint, "SD", "ED")
                        StartDate.Parse(segments[2]);
                        EndDate.Parse(segments[3]);
                    }
                    else
                    {
                        Helper.LogDebug($"Error occured while split formula, {OriginalFormula}");
                    }
                }
            }
        }

        private void SplitFormula(string[] segments)
        {
            if (this.Type == FormulaType.MSMEMBER)
            {
                SplitMSMEMBER(segments);
            }
            else if (this.Type == FormulaType.MSECON)
            {
                SplitECON(segments);
            }
            else
            {
                SplitOthers(segments);
            }
        }

        #endregion

        public string getFormulaParameter(string key)
        {
            // Rebuilt from AdditionalPara on every call, so it always reflects the latest parse.
            this.parameterMap = Formula.splitParameters(this.AdditionalPara.ResultValue);
            string retValue = "";
            if (this.parameterMap.ContainsKey(key))
            {
                string tempV = ExternsionUtil.GetValue(this.parameterMap, key);
                if (!string.IsNullOrEmpty(tempV))
                {
                    retValue = tempV;
                }
                else
                {
                    // A key that is present with an empty value gives "", the same as a missing
                    // key.
                    retValue = "";
                }
            }
            return retValue;
        }

        public bool getFormulaParameter(string key, bool defaultRet)
        {
            bool retValue = defaultRet;
            bool tempRetValue = false;
            // Only "true" or "false", in any case, overrides the default; any other text keeps
            // defaultRet.
            bool result = bool.TryParse(getFormulaParameter(key), out tempRetValue);
            if (result)
            {
                retValue = tempRetValue;
            }
            return retValue;
        }

        public string getFormulaParameter(string key, string defaultRet)
        {
            string retValue = defaultRet;
            string result = getFormulaParameter(key);
            if (!string.IsNullOrEmpty(result))
            {
                retValue = result;
            }
            return retValue;
        }

		public bool IsRangeFormula()
        {
            bool isRange = false;
            // A cell reference with ":" is a range. Without a reference, a comma in the literal
            // text counts as a list of several items.
            if (this.Security.HasReference() && this.Security.References.Keys.First().Contains(":"))
            {
                isRange = true;
            }
            else if(!this.Security.HasReference() && this.Security.OriginalValue.Contains(","))
            {
                isRange = true;
            }
            else if (this.DataPoint.HasReference() && this.DataPoint.References.Keys.First().Contains(":"))
            {
                isRange = true;
            }
            else if (!this.DataPoint.HasReference() && this.DataPoint.OriginalValue.Contains(","))
            {
                isRange = true;
            }
            return isRange;
        }
    }
}
