/*
 * One entry of the formula basket. It is built either empty for a given view type or from a
 * worksheet Position, whose formula text is split by FormulaSpliter into security, data point,
 * indicator, dates and extra parameters. generateFormula rebuilds the Formula text from those
 * fields, and Type decides which function and argument shape to use. When the entry came from a
 * sheet, the kept spliter lets the getFinal* methods put back an argument's original
 * cell-reference text instead of its resolved value. Most setters raise a change notification only
 * when the value really changes.
 */
using Utilities;
using System;
using System.Linq;
using ExcelAddIn.DataObject;
using ExcelAddIn.Utils;
using System.Windows;
using ExcelAddIn.FormulaData;
using System.Windows.Markup;

namespace ExcelAddIn.UI.Investments.Models
{
    public class FormulaInput : MIMICWPFLib.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Stays null for entries built from a view type, and also when parsing returns before the
        /// split. In both cases every getFinal* method falls back to a quoted literal.
        /// </summary>
        private FormulaSpliter spliter;

        private string _asOfDate;
        private string _startDate;
        private string _endDate;
        private string _dataOption;
        private string _securityId;
        private string _securityName;
        private string _dataPointId;
        private string _formula;
        private string _indicator;
        private bool _hasOriginalPosition;
        /// <summary>
        /// Public field, not a notifying property. The Position constructor never sets it, so it
        /// stays Account_DPTS unless parsing assigns another type.
        /// </summary>
        public ViewType Type = ViewType.Account_DPTS;

        /// <summary>
        /// Defaults to a comma and is replaced by the separator found in a parsed formula, so a
        /// rebuilt formula uses the same separator as the original.
        /// </summary>
        private string separator = ",";

        public FormulaInput(ViewType type)
        {
            HasOriginalPosition = false;
            FormulaPosition = null;
            Type = type;
        }

        public FormulaInput(Position pos)
        {
            HasOriginalPosition = true;
            FormulaPosition = pos;
            // If parsing returns early, the fields and Formula stay unset even though
            // HasOriginalPosition is true.
            parseFormula(pos.formulaString);
        }

        private FormulaInput()
        {

        }

        private void parseFormula(string formulaInput)
        {
            // Parsing stops silently for text that does not start with a UDF and for nested
            // formulas. It also stops after the split when one formula names several securities or
            // data points; spliter is already assigned at that point.
            if (!FormulaUtils.startWithUDF(formulaInput))
                return;

            // skip nested formula
            if (FormulaUtils.isNestedFormula(formulaInput))
                return;

            spliter = new FormulaSpliter(formulaInput,FormulaSplitType.Others);
            spliter.parseFormula();

            if (spliter.IsMultipleSecDPFormula)
                return;
            separator = spliter.Separator;

            // MSMEMBER, MSECON and MSOWNER set Type inside their own parsers. Every other formula
            // type is read as a plain data-point or holding formula, and ParseType then works out
            // its type from the security id.
            if (spliter.Type == FormulaType.MSMEMBER)
            {
                ParseMSMEMBER(spliter);
            }
            else if (spliter.Type == FormulaType.MSECON)
            {
                ParseMSECON(spliter);
            }
            else if (spliter.Type == FormulaType.MSOWNER)
            {
                ParseMSOWNER(spliter);
            }
            else
            {
                ParseNormal(spliter);
                ParseType(spliter);
            }
            // The text is rebuilt without references, so Formula holds quoted resolved values
            // rather than the original cell addresses.
            generateFormula(false);
        }

        private void ParseMSMEMBER(FormulaSpliter parser)
        {
            Type = ViewType.Security_Identifier;
            this.IdentifierSource = parser.SourceType.ResultValue;
            this.SecurityId = parser.Security.ResultValue;
            // An identifier-lookup formula has no separate display name, so the id is also used as
            // the name.
            this.SecurityName = this.SecurityId;
            this.DataPointId = parser.DataPoint.ResultValue;
            this.AdditionalParameters = parser.AdditionalPara.ResultValue;
        }

        private void ParseNormal(FormulaSpliter parser)
        {
            SecurityId = parser.Security.ResultValue;
            DataPointId = parser.DataPoint.ResultValue;
            // A data point found in the cloud data list gets CloudDataSymbol appended to its id.
            if (ExcelDatapoints.GetInstance().getCloudDataList().Contains(DataPointId))
            {
                DataPointId = string.Format("{0}{1}", DataPointId, ExcelDatapoints.GetInstance().CloudDataSymbol);
            }
            
            if(Type ==ViewType.Account_DPTS ||Type == ViewType.Account_Holding){
                SecurityName = UserSetting.GetAccountName(SecurityId);
            }else{
                SecurityName = SecurityId;
            }
            AdditionalParameters = parser.AdditionalPara.ResultValue;
            StartDate = parser.StartDate.ResultValue;
            EndDate = parser.EndDate.ResultValue;
        }

        private void ParseMSECON(FormulaSpliter parser)
        {
            Type = ViewType.EconomicData;
            Indicator = parser.Indicator.ResultValue;
            AdditionalParameters = parser.AdditionalPara.ResultValue;
            DataOPtion = parser.DataOption.ResultValue;
            StartDate = parser.StartDate.ResultValue;
            EndDate = parser.EndDate.ResultValue;
        }

        private void ParseMSOWNER(FormulaSpliter parser)
        {
            Type = ViewType.Security_Ownership;
            SecurityId = parser.Security.ResultValue;
            DataPointId = parser.DataPoint.ResultValue;
            AdditionalParameters = parser.AdditionalPara.ResultValue;
            StartDate = parser.StartDate.ResultValue;
            EndDate = parser.EndDate.ResultValue;
        }

        private void ParseType(FormulaSpliter parser)
        {
            // The security id is reduced with getSecId and tested for GUID form. A GUID marks an
            // account, anything else a security. For example, an MSHOLDING formula with a GUID id
            // becomes Account_Holding, and a non-holding formula with a non-GUID id becomes
            // Security_DPTS.
            bool isGuid = Utilities.StringUtil.IsGuid(SecurityUtils.getSecId(SecurityId));
            if (parser.Type == FormulaType.MSHOLDING)
            {
                if (isGuid)
                {
                    Type = ViewType.Account_Holding;
                }
                else
                {
                    Type = ViewType.Security_Holding;
                }
            }
            else
            {
                if (isGuid)
                {
                    Type = ViewType.Account_DPTS;
                }
                else
                {
                    Type = ViewType.Security_DPTS;
                }
            }
        }

        public string AsOfDate
        {
            get
            {
                return this._asOfDate;
            }
            set
            {
                if (this._asOfDate != value)
                {
                    this._asOfDate = value;
                    this.OnPropertyChanged("AsOfDate");
                }
            }
        }

        public string StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                if (this._startDate != value)
                {
                    this._startDate = value;
                    this.OnPropertyChanged("StartDate");
                }
            }
        }

        public string DataOPtion
        {
            get
            {
                return this._dataOption;
            }
            set
            {
                if (this._dataOption != value)
                {
                    this._dataOption = value;
                    this.OnPropertyChanged("DataOPtion");
                }
            }
        }

     /// <summary>
     /// With showReference true and a parsed formula whose start-date argument held a reference,
     /// the original argument text is returned unquoted. Any other case gives the current StartDate
     /// wrapped in quote marks. A referenced date keeps its reference even if StartDate has been
     /// edited since.
     /// </summary>
     public string getFinalStartDate(bool showReference)
        {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(this.StartDate);

            string startDate = spliter.StartDate.OriginalValue;
            if (spliter.StartDate.HasReference())
                return startDate;
            else
                return FormulaUtils.wrapWithQuoteMark(this.StartDate);
        }


        public string EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                if (this._endDate != value)
                {
                    this._endDate = value;
                    this.OnPropertyChanged("EndDate");
                }
            }
        }
        /// <summary>
        /// Same rule as getFinalStartDate, applied to the end-date argument.
        /// </summary>
        public string getFinalEndDate(bool showReference) {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(EndDate);

            string endDate = spliter.EndDate.OriginalValue; ;
            if (spliter.EndDate.HasReference())
                return endDate;
            else
                return FormulaUtils.wrapWithQuoteMark(this.EndDate);
        }

        private string _identifierSource = "";

        public string IdentifierSource {
            get { return _identifierSource; }
            set {
                if (this._identifierSource != value)
                {
                    this._identifierSource = value;
                    this.OnPropertyChanged("IdentifierSource");
                }
            }
        }


        public string Indicator {
            get { return this._indicator; }
            set {
                if (this._indicator != value)
                {
                    this._indicator = value;
                    this.OnPropertyChanged("Indicator");
                }
            }
        }

        public string SecurityId
        {
            get
            {
                return this._securityId;
            }
            set
            {
                if (this._securityId != value)
                {
                    this._securityId = value;
                    this.OnPropertyChanged("SecurityId");
                }
            }
        }

        /// <summary>
        /// Same reference-or-quoted rule, applied to the security argument.
        /// </summary>
        public string getFinalSecurityId(bool showReference)
        {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(SecurityId);

            string securityId = spliter.Security.OriginalValue;
            if (spliter.Security.HasReference())
                return securityId;
            else
                return FormulaUtils.wrapWithQuoteMark(this.SecurityId);
        }

        public string SecurityName
        {
            get
            {
                return this._securityName;
            }
            set
            {
                if (this._securityName != value)
                {
                    this._securityName = value;
                    
                    this.OnPropertyChanged("SecurityId");
                }
            }
        }

        public string DataPointId
        {
            get
            {
                return this._dataPointId;
            }
            set
            {
                if (this._dataPointId != value)
                {
                    this._dataPointId = value;
                    this.OnPropertyChanged("DataPointId");
                }
            }
        }

        /// <summary>
        /// Same reference-or-quoted rule, applied to the data-point argument.
        /// </summary>
        public string getFinalDataPointId(bool showReference)
        {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(DataPointId);

            string dataPointId = spliter.DataPoint.OriginalValue;
            if (spliter.DataPoint.HasReference())
                return dataPointId;
            else
                return FormulaUtils.wrapWithQuoteMark(this.DataPointId);
        }

        private string additionalParameters = "";
        public string AdditionalParameters
        {
            get
            {
                return this.additionalParameters;
            }
            set
            {
                // Assigned without any change notification.
                this.additionalParameters = value;
            }
        }

        /// <summary>
        /// Unlike the other arguments, the original reference is kept only while the current
        /// AdditionalParameters still compares equal to the parsed result. The comparison mode
        /// passed in is true for MSECON and MSHOLDING formulas. After an edit through
        /// UpdateLayoutOption, the parameters are written as a quoted literal.
        /// </summary>
        public string getFinalAdditionalParameters(bool showReference)
        {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(AdditionalParameters);

            string originalPara = spliter.AdditionalPara.OriginalValue;
            string resultPara = spliter.AdditionalPara.ResultValue;

           if(spliter.AdditionalPara.HasReference())
           {
                bool ParametersEquals = FormulaUtils.CompareAdditionalParameters(AdditionalParameters, resultPara, FormulaUtils.isMSECON(spliter.OriginalFormula) || FormulaUtils.isMSHOLDING(spliter.OriginalFormula));
                if (ParametersEquals)
                    return originalPara;
           }
            
           return FormulaUtils.wrapWithQuoteMark(AdditionalParameters);
        }

        public string getFinalDataOPtions(bool showReference)
        {
            if (spliter == null || !showReference)
                return FormulaUtils.wrapWithQuoteMark(DataOPtion);

            string originalDataOPtions = spliter.DataOption.OriginalValue;
            string resultDataOPtions = spliter.DataOption.ResultValue;

            // A referenced data option keeps its original text with no equality check, like the
            // dates.
            if(spliter.DataOption.HasReference())
           {
               return originalDataOPtions;
           }

           return FormulaUtils.wrapWithQuoteMark(DataOPtion);
        }

        public string Formula
        {
            get
            {
                return this._formula;
            }
            set
            {
                if (this._formula != value)
                {
                    this._formula = value;
                    this.OnPropertyChanged("Formula");
                }
            }
        }

        /// <summary>
        /// Picks one of three shapes. With both dates: the long name plus id, data point, start and
        /// end. With only a start date: the long name plus id, data point and start; an end date
        /// without a start is dropped. With no start: the short name plus id and data point. Each
        /// shape adds a trailing parameters argument when AdditionalParameters is non-empty. For
        /// example, id and data point with a start date but no end or parameters give
        /// "=long(id,dp,start)", each value quoted.
        /// </summary>
        private void generateFormula(string longFuncName, string shortFuncName, bool showReference)
        {
            if (StringUtil.IsNotNullOrEmpty(StartDate) && StringUtil.IsNotNullOrEmpty(EndDate))
            {
                if (string.IsNullOrEmpty(AdditionalParameters))
                    Formula = string.Format("={0}({1}{2}{3}{4}{5}{6}{7})", longFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference), separator, getFinalStartDate(showReference),
                         separator, getFinalEndDate(showReference));
                else
                    Formula = string.Format("={0}({1}{2}{3}{4}{5}{6}{7}{8}{9})", longFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference), separator, getFinalStartDate(showReference),
                        separator, getFinalEndDate(showReference), separator, getFinalAdditionalParameters(showReference));
            }
            else if (StringUtil.IsNotNullOrEmpty(StartDate))
            {
                if (string.IsNullOrEmpty(AdditionalParameters))
                    Formula = string.Format("={0}({1}{2}{3}{4}{5})", longFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference), separator, getFinalStartDate(showReference));
                else
                    Formula = string.Format("={0}({1}{2}{3}{4}{5}{6}{7})", longFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference), separator, getFinalStartDate(showReference), separator, getFinalAdditionalParameters(showReference));
            }
            else
            {
                if (string.IsNullOrEmpty(AdditionalParameters))
                    Formula = string.Format("={0}({1}{2}{3})", shortFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference));
                else
                    Formula = string.Format("={0}({1}{2}{3}{4}{5})", shortFuncName, getFinalSecurityId(showReference),
                        separator, getFinalDataPointId(showReference), separator, getFinalAdditionalParameters(showReference));
            }
        }

        private void generateMSMEMBERFormula(bool showReference)
        {
            
            // IdentifierSource is always embedded in literal quote marks, so it is never written
            // back as a reference.
            if (string.IsNullOrEmpty(AdditionalParameters))
                Formula = string.Format("={0}(\"{1}\"{2}{3}{4}{5})", 
                    FormulaUtils.GetFunctionName(FormulaType.MSMEMBER), IdentifierSource, separator, getFinalSecurityId(showReference),
                    separator, getFinalDataPointId(showReference));
            else
                Formula = string.Format("={0}(\"{1}\"{2}{3}{4}{5}{6}{7})",
                    FormulaUtils.GetFunctionName(FormulaType.MSMEMBER), IdentifierSource, separator, getFinalSecurityId(showReference),
                    separator, getFinalDataPointId(showReference), separator, getFinalAdditionalParameters(showReference));
        }


        /// <summary>
        /// For DPTS types the long name is IXTEVIK and the short name MSDP; holding and ownership
        /// types use one name for both. For any Type not listed here, Formula is left unchanged and
        /// its current value is returned.
        /// </summary>
        public string generateFormula(bool showReference = false) {
            if (Type == ViewType.Account_DPTS || Type == ViewType.Security_DPTS)
            {
                generateFormula(FormulaUtils.GetFunctionName(FormulaType.IXTEVIK), FormulaUtils.GetFunctionName(FormulaType.MSDP), showReference);
            }
            else if (Type == ViewType.Account_Holding || Type == ViewType.Security_Holding)
            {
                generateFormula(FormulaUtils.GetFunctionName(FormulaType.MSHOLDING), FormulaUtils.GetFunctionName(FormulaType.MSHOLDING), showReference);
            }
            else if (Type == ViewType.Security_Identifier)
            {
                generateMSMEMBERFormula(showReference);
            }
            else if (Type == ViewType.EconomicData)
            {
                generateMSECONFormula(showReference);
            }
            else if (Type == ViewType.Security_Ownership)
            {
                generateFormula(FormulaUtils.GetFunctionName(FormulaType.MSOWNER), FormulaUtils.GetFunctionName(FormulaType.MSOWNER), showReference);
            }

          

            return Formula;
        }

        public string generateMSECONFormula(bool showReference) {
           
            // The argument shape depends on the parameters. With no parameters the formula is
            // indicator, start and end, and DataOPtion is left out. With parameters it is
            // indicator, data option, start, end and parameters. The dates are always included,
            // even when empty.
            if (string.IsNullOrEmpty(AdditionalParameters))
                Formula = string.Format("={0}(\"{1}\"{2}{3}{4}{5})",
                    FormulaUtils.GetFunctionName(FormulaType.MSECON), Indicator, separator, getFinalStartDate(showReference),
                    separator, getFinalEndDate(showReference));
            else
                Formula = string.Format("={0}(\"{1}\"{2}{3}{4}{5}{6}{7}{8}{9})",
                    FormulaUtils.GetFunctionName(FormulaType.MSECON), Indicator, separator, getFinalDataOPtions(showReference),
                    separator, getFinalStartDate(showReference), separator,  getFinalEndDate(showReference), separator, getFinalAdditionalParameters(showReference));
            return Formula;
        }

        public string getFinalFormula()
        {
            // The only entry point that asks for references, so its output can contain the
            // original cell addresses where the argument rules allow.
            return generateFormula(true);
        }


        public bool HasOriginalPosition
        {
            get
            {
                return this._hasOriginalPosition;
            }
            set
            {
                // Unlike most setters, this one raises the notification on every assignment, even
                // when the value is the same.
                this._hasOriginalPosition = value;
                this.OnPropertyChanged("HasOriginalPosition");
            }
        }
        public Position FormulaPosition {get;set;}

        /// <summary>
        /// Rebuilds the text without references and clears HasOriginalPosition, which marks the
        /// entry as no longer matching its source position.
        /// </summary>
        public void UpdateLayoutOption(string paras)
        {
            AdditionalParameters = paras;
            generateFormula(false);
            HasOriginalPosition = false;
        }

        /// <summary>
        /// Rebuilds the text like UpdateLayoutOption but leaves HasOriginalPosition as it was.
        /// </summary>
        public void UpdateShowHeaderOption(string paras)
        {
            AdditionalParameters = paras;
            generateFormula(false);
        }
    }
}
