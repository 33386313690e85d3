/*
 * Reads a data-point mapping XML file into a dictionary of DataIdMappingObj records keyed by
 * upper-cased id, with one lazily built instance per file. The constructor fills the type-name
 * sets and return-index tables, then loads the file, and the StartElement and EndElement overrides
 * handle the elements as they are read. An "f" element opens a data point whose id stays in dpId
 * until its end tag, so the general, s, source and calculation elements inside it update that
 * point's object. Ids and names flagged with futuredate="1" go into a case-insensitive set that
 * isFutureDateAllowed checks.
 */
using Utilities;
using ExcelDna.Integration;

using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

using ExcelAddIn.DataObject;
using QuickReturn = Utilities.RetType;

namespace ExcelAddIn.Utils
{
    class DataIdMappings : XmlHandle
    {
        private static DataIdMappings _instance;
        private static DataIdMappings _instanceCloud;

        /// <summary>
        /// Holds both upper-cased ids and full names as written, so the case-insensitive comparer
        /// lets either form match.
        /// </summary>
        private readonly HashSet<string> _futureDateDpIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Non-string input goes through Convert.ToString, and null or blank input gives false.
        /// Underscores become spaces so that "Total_Return" can match a stored name "Total Return".
        /// Only the first two '|' segments are checked.
        /// </summary>
        public bool isFutureDateAllowed(object datapoint)
        {
            string str = datapoint as string ?? Convert.ToString(datapoint);
            if (string.IsNullOrWhiteSpace(str)) return false;

            // Split on '|' so we handle "63svpQT5... |1" as well as the plain reference "hs457"
            string[] parts = str.Split('|');
            // For "hs457|1", head is "hs457", which matches a stored "HS457" because the set
            // ignores case.
            string head = parts[0].Trim().Replace("_", " ");
            string refHead = parts.Length > 1 ? parts[1].Trim().Replace("_", " ") : null;

            return _futureDateDpIds.Contains(head) ||
                   (!string.IsNullOrEmpty(refHead) && _futureDateDpIds.Contains(refHead));
        }

        private HashSet<string> setDailyReturnIndex = new HashSet<string>();
        /// <summary>
        /// Keyed by return type; week-to-date and month-to-date both map to "HP002".
        /// </summary>
        private Dictionary<RetType, string> dictWeeeklyReturnIndex = new Dictionary<RetType, string>();

        /// <summary>
        /// Id of the currently open "f" element; EndElement resets it to empty, so child elements
        /// read afterwards find no object unless an id is empty.
        /// </summary>
        private string dpId = "";
        /// <summary>
        /// Full name of the latest "f" element; it is not reset at the end tag, and ReadNodeSource
        /// adds it to the future-date set together with the id.
        /// </summary>
        private string dpName = "";

        private Dictionary<string, DataIdMappingObj> dictIdToDPObj = new Dictionary<string, DataIdMappingObj>();

        private HashSet<string> setText = new HashSet<string>();
        private HashSet<string> setNumber = new HashSet<string>();
        private HashSet<string> setDate = new HashSet<string>();

        /// <summary>
        /// The type sets must be filled before loading, because ReadNodeF calls parseDataPointType
        /// while the file is read.
        /// </summary>
        private DataIdMappings(string fileName)
        {
            FileName = fileName;

            InitDataPointType();
            InitDailyReturnIndex();
            InitWeeklyReturnIndex();
            LoadConfiguionFile();
        }

        public static DataIdMappings GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DataIdMappings("DataIdMapping.xml");
            }
            return _instance;
        }

        public static DataIdMappings GetCloudInstance()
        {
            if (_instanceCloud == null)
            {
                _instanceCloud = new DataIdMappings("NonDirectDataIdMapping.xml");
            }

            return _instanceCloud;
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "f":
                    ReadNodeF(xr);
                    break;
                case "general":
                    ReadNodeGeneral(xr);
                    break;
                case "s":
                    ReadNodeS(xr);
                    break;
                case "source":
                    ReadNodeSource(xr);
                    break;
                case "calculation":
                    ReadNodeCalculation(xr);
                    break;
            }
        }

        /// <summary>
        /// Clearing the id closes the point's scope, so later child elements don't update the
        /// previous point.
        /// </summary>
        protected override void EndElement(XmlReader xr)
        {
            if (xr.Name == "f")
                dpId = "";
        }

        /// <summary>
        /// A missing "i" attribute makes ToUpper throw. On a duplicate id, the first object stays
        /// in the dictionary and the object built here is filled but dropped, while child elements
        /// still update the first one through dpId.
        /// </summary>
        private void ReadNodeF(XmlReader xr)
        {
            dpId = xr.GetAttribute("i").ToUpper();
            DataIdMappingObj obj = new DataIdMappingObj();

            if (!dictIdToDPObj.ContainsKey(dpId))
                dictIdToDPObj.Add(dpId, obj);

            string fullname = xr.GetAttribute("udlbl");
            if (fullname != null)
            {
                // Removes literal two-character backslash-n sequences, not real newline
                // characters.
                fullname = fullname.Trim().Replace("\\n", "");
            }
            obj.Fullname = fullname;
            dpName = fullname;

            obj.Type = parseDataPointType((xr.GetAttribute("type")));

            string displaytype = xr.GetAttribute("displaytype");
            // Enum.Parse is case-sensitive and throws on a name not defined in DPDisplayType.
            if (!string.IsNullOrEmpty(displaytype))
                obj.Displaytype = (DPDisplayType)Enum.Parse(typeof(DPDisplayType), displaytype);

            Int32 spv = -1;
            // Spv keeps its default when the attribute is missing or not an integer.
            if (Int32.TryParse(xr.GetAttribute("spv"), out spv))
                obj.Spv = spv;

            obj.AdditionalId = xr.GetAttribute("additionalreqid");

            string defaultIdx = xr.GetAttribute("idx");
            if (!string.IsNullOrEmpty(defaultIdx))
                obj.DefaultIdx = defaultIdx;

            string dataSource = xr.GetAttribute("dataSource");
            // The source is stored only when it equals "dataAPIV2" by StringUtil.equalsIgnoreCase;
            // any other value leaves DataSource unchanged.
            if (!string.IsNullOrEmpty(dataSource) && StringUtil.equalsIgnoreCase(dataSource, "dataAPIV2"))
                obj.DataSource = dataSource;

            // Any non-empty value, even "0", sets the flag.
            if (StringUtil.IsNotNullOrEmpty(xr.GetAttribute("isApiV2Rolling")))
                obj.IsApiV2Rolling = true;

            string productAreaType = xr.GetAttribute("productAreaType");
            if (StringUtil.IsNotNullOrEmpty(productAreaType))
                obj.ProductAreaType = productAreaType;

            string riskLevelType = xr.GetAttribute("riskLevelType");
            if (StringUtil.IsNotNullOrEmpty(riskLevelType))
                obj.RiskLevelType = riskLevelType;

            string calculationType = xr.GetAttribute("calculationType");
            if (StringUtil.IsNotNullOrEmpty(calculationType))
                obj.CalculationType = calculationType;

            string riskScoreType = xr.GetAttribute("riskScoreType");
            if (StringUtil.IsNotNullOrEmpty(riskScoreType))
                obj.RiskScoreType = riskScoreType;

            string carbonInvolvementType = xr.GetAttribute("carbonInvolvementType");
            if (StringUtil.IsNotNullOrEmpty(carbonInvolvementType))
                obj.CarbonInvolvementType = carbonInvolvementType;

        }

        /// <summary>
        /// Missing cur or dec attributes overwrite earlier values with null.
        /// </summary>
        private void ReadNodeGeneral(XmlReader xr)
        {
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj != null)
            {
                obj.Currency = xr.GetAttribute("cur");

                obj.Decimal = xr.GetAttribute("dec");
            }
        }

        private void ReadNodeS(XmlReader xr)
        {
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj != null)
            {
                obj.SVal = xr.GetAttribute("val");
            }

        }

        private void ReadNodeSource(XmlReader xr)
        {
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj == null)
                return;

            string freq = xr.GetAttribute("freq");
            // Without a freq attribute, Freq keeps the object's existing value.
            if (!string.IsNullOrEmpty(freq))
                obj.Freq = IXTEVIKFreqConv.Parse(freq);

            obj.SourceId = xr.GetAttribute("id");
            string futureDate = xr.GetAttribute("futuredate");
            // Only the exact string "1" counts. Registering both the id and the name lets
            // isFutureDateAllowed accept either reference.
            if (!string.IsNullOrEmpty(futureDate) && futureDate == "1")
            {
                _futureDateDpIds.Add(dpId);
                _futureDateDpIds.Add(dpName);
            }
        }

        private void ReadNodeCalculation(XmlReader xr)
        {
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj == null)
                return;

            CalculationObj calc = new CalculationObj();

            calc.Sdtype = (xr.GetAttribute("sdtype"));
            calc.Sdfreq = xr.GetAttribute("sdfreq");
            calc.Bmk = xr.GetAttribute("bmk");
            calc.Ann = xr.GetAttribute("ann");
            calc.Rfid = xr.GetAttribute("rfid");
            calc.Curtype = xr.GetAttribute("curtype");
            calc.Calc = xr.GetAttribute("calc");


            obj.EndDateId = xr.GetAttribute("enddateid");
            obj.TrailingPeriod = xr.GetAttribute("trailingperiod");

            // Curtype "1" leaves CurrencyType untouched. Other values are parsed as a member name
            // or a number, so "2" becomes the CurrencyType with value 2.
            if (calc.Curtype != null && calc.Curtype.CompareTo("1") != 0)
                obj.CurrencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), calc.Curtype);

            // Only the exact string "1" turns annualization on; other values leave Annliz
            // unchanged.
            if (calc.Ann != null && calc.Ann.CompareTo("1") == 0)
                obj.Annliz = true;

            Int32 id = -1;
            // CalcId keeps its default when id is missing or not numeric.
            if (Int32.TryParse(xr.GetAttribute("id"), out id))
                obj.CalcId = id;

            // A second calculation element inside the same point replaces the earlier
            // CalculationObj.
            obj.Calculation = calc;
        }

        /// <summary>
        /// The lookup is case-sensitive and any unknown value falls back to TEXT. For example,
        /// "float" gives NUMBER, while "Float" or "decimal" gives TEXT.
        /// </summary>
        private string parseDataPointType(string val)
        {
            string type = TypeUtil.ValueType.TEXT;

            if (string.IsNullOrEmpty(val) || setText.Contains(val))
            {
                type = TypeUtil.ValueType.TEXT;
            }
            else if (setNumber.Contains(val))
            {
                type = TypeUtil.ValueType.NUMBER;
            }
            else if (setDate.Contains(val))
            {
                type = TypeUtil.ValueType.DATE_NORMAL;
            }

            return type;
        }

        private void InitDataPointType()
        {
            setText.Add("text");
            setText.Add("string");
            setText.Add("char");
            setText.Add("bit");

            setNumber.Add("int");
            setNumber.Add("float");

            setDate.Add("datetime");
        }

        private void InitDailyReturnIndex()
        {
            setDailyReturnIndex.Add("HS793");
            setDailyReturnIndex.Add("HS459");
            setDailyReturnIndex.Add("HS855");
            setDailyReturnIndex.Add("HS872");
            setDailyReturnIndex.Add("HS780");
            setDailyReturnIndex.Add("UB060");
        }

        private void InitWeeklyReturnIndex()
        {
            dictWeeeklyReturnIndex.Add(QuickReturn.RT_WEEKLY, "HP004");
            dictWeeeklyReturnIndex.Add(QuickReturn.RT_WEEK_TO_DATE, "HP002");
            dictWeeeklyReturnIndex.Add(QuickReturn.RT_MONTH_TO_DATE, "HP002");
            dictWeeeklyReturnIndex.Add(QuickReturn.RT_MONTHLY, "HP005");
        }

        /// <summary>
        /// Returns the live dictionary, so a caller's changes show in every later lookup on this
        /// instance.
        /// </summary>
        public Dictionary<string, DataIdMappingObj> GetDPMappingData()
        {
            return dictIdToDPObj;
        }

        public DataIdMappingObj GetDPMappingObj(string dpId)
        {
            // Upper-casing matches the keys stored by ReadNodeF, so "hs793" finds "HS793". A null
            // id throws here.
            dpId = dpId.ToUpper();
            if (!dictIdToDPObj.ContainsKey(dpId))
            {
                return null;
            }
            return dictIdToDPObj[dpId];
        }

        /// <summary>
        /// An unknown id gives an empty string, but a known point without a udlbl attribute gives
        /// null.
        /// </summary>
        public string GetFullName(string dpId)
        {
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj == null)
                return "";

            return obj.Fullname;
        }

        /// <summary>
        /// Unknown ids give IXTEVIKFreq.Auto. A point without a freq attribute returns whatever
        /// default its object holds.
        /// </summary>
        public IXTEVIKFreq GetFreq(string dpId)
        {
            IXTEVIKFreq freq = IXTEVIKFreq.Auto;
            DataIdMappingObj obj = GetDPMappingObj(dpId);
            if (obj != null)
                freq = obj.Freq;

            return freq;
        }
    }
}
