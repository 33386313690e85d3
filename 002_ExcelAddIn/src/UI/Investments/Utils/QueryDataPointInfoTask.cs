/*
 * Fetches and parses the attributes of one data point for a security. Callers go through the
 * QueryDataPointInfoTask singleton, which rejects empty ids and hands off to
 * DataPointExtended.getDataPointInfo. That method asks queryDataPointInfo for the raw reply, which
 * is served from FunctionResultCache when present and otherwise fetched from the server and
 * cached. The reply is a "||"-separated record whose first 24 fields map by position onto the
 * properties, and an optional 25th field holds a bracketed list of v2 data point types. A reply
 * with fewer than 24 fields is logged and yields null.
 */
using ExcelAddIn.FormulaData;
using ExcelAddIn.Utils;
using MIMICShared;
using System;
using System.Collections.Generic;

namespace ExcelAddIn.UI.Investments.Utils
{
    // Implements Singleton Pattern
    public class QueryDataPointInfoTask
    {
        // Created in static constructor, hence fully @thread-safe
        private static QueryDataPointInfoTask _controller;

        // Explicit static constructor
        static QueryDataPointInfoTask()
        {
            _controller = new QueryDataPointInfoTask();
        }

        private QueryDataPointInfoTask()
        {            
        }
 
        public static QueryDataPointInfoTask getInstance()
        {
            return _controller;
        }

        /// <summary>
        /// Returns null without querying when either id is null or empty; tab is passed through
        /// unchanged.
        /// </summary>
        public DataPointExtended doSynchronizedSearch(string secId, string dpId, string tab)
        {
            if (string.IsNullOrEmpty(secId) || string.IsNullOrEmpty(dpId))
                return null;
            return DataPointExtended.getDataPointInfo(secId, dpId, tab);
        }
    }

    public class DataPointExtended
    {
        /// <summary>
        /// Minimum number of "||"-separated fields a reply must have, because fields 0 to 23 are
        /// read unconditionally.
        /// </summary>
        private static readonly int TOTAL_PROPERTY_COUNT = 24;

        string _universe = "";
        string _finalSecName = "";
        string _finalDpName = "";
        string _shortName = "";
        string _currency = "";
        string _decimalNum = "";
        string _frequency = "";
        bool _isSeries = false;
        string _realTKStr = "";
        string _specOptStr = "";
        bool _currActive = true;
        string _dpId = "";
        string _returnType = "";
        bool _isReturnTypeDisable = false;
        string _sourceInFormula = "";
        bool _isDCS = false;
        bool _hasbmk = false;
        bool _isANN = false;
        bool _hasRfid = false;
        string _bmkId = "";
        string _rfkId = "";
        string _supportLogarithm = "";
        string _sources = "";
        bool _isRollingReturn = false;
        /// <summary>
        /// Starts empty and is only ever added to.
        /// </summary>
        List<string> _v2DataPointType = new List<string>();

        public string Universe { get { return _universe; } set { _universe = value; } }
        public string FinalSecName { get { return _finalSecName; } set { _finalSecName = value; } }
        public string FinalDpName { get { return _finalDpName; } set { _finalDpName = value; } }
        public string ShortName { get { return _shortName; } set { _shortName = value; } }
        public string Currency { get { return _currency; } set { _currency = value; } }
        public string DecimalNum { get { return _decimalNum; } set { _decimalNum = value; } }
        public string Frequency { get { return _frequency; } set { _frequency = value; } }
        public bool IsSeries { get { return _isSeries; } set { _isSeries = value; } }
        public string RealTKStr { get { return _realTKStr; } set { _realTKStr = value; } }
        public string SpecOptStr { get { return _specOptStr; } set { _specOptStr = value; } }
        public bool CurrActive { get { return _currActive; } set { _currActive = value; } }
        public string DPId { get { return _dpId; } set { _dpId = value; } }
        public string ReturnType { get { return _returnType; } set { _returnType = value; } }
        public bool IsReturnTypeDisable { get { return _isReturnTypeDisable; } set { _isReturnTypeDisable = value; } }
        public string SourceInFormula { get { return _sourceInFormula; } set { _sourceInFormula = value; } }
        public bool IsDCS { get { return _isDCS; } set { _isDCS = value; } }
        public bool HasBMK { get { return _hasbmk; } set { _hasbmk = value; } }
        public bool IsANN { get { return _isANN; } set { _isANN = value; } }
        public bool HasRfId { get { return _hasRfid; } set { _hasRfid = value; } }
        public string BmkId { get { return _bmkId; } set { _bmkId = value; } }
        public string RfkId { get { return _rfkId; } set { _rfkId = value; } }
        public string SupportLogarithm { get { return _supportLogarithm; } set { _supportLogarithm = value; } }
        public string Sources { get { return _sources; } set { _sources = value; } }

        public bool IsRollingReturn { get { return _isRollingReturn; } set { _isRollingReturn = value; } }

        /// <summary>
        /// The setter appends value to the existing list instead of replacing it, so assigning
        /// twice accumulates entries and a null value throws from AddRange.
        /// </summary>
        public List<string> V2DataPointType { get { return _v2DataPointType; } set { _v2DataPointType.AddRange(value); } }

        private static string queryDataPointInfo(string secId, string dpId, string tab)
        {
            // The cache key ignores tab and case: secId "abc" with dpId "x1" gives "ABC$$$$X1" for
            // any tab.
            string key = string.Format("{0}$$$${1}", secId.ToUpper(), dpId.ToUpper());
            string value = FunctionResultCache.GetCachedItem(key) as string;

            // A null or empty cached value counts as a miss, so an empty server reply is fetched
            // again on every call.
            if (string.IsNullOrEmpty(value))
            {
                value = ServerAction.GetDataPointAttributes(secId, dpId, tab, "", "", "", "", "");
                FunctionResultCache.AddToCache(key, value);
            }

            return value;
        }

        public static DataPointExtended getDataPointInfo(string secId, string dpId, string tab)
        {
            // Fields are taken by position, and StringSplitOptions.None keeps empty fields so
            // positions don't shift; for example, "a||||c" gives three fields with an empty middle
            // one.
            string[] returnVal = queryDataPointInfo(secId, dpId, tab).Split(new string[] { "||" },
                                                                                    StringSplitOptions.None);

            if (returnVal.Length < TOTAL_PROPERTY_COUNT)
            {
                Helper.LogError(string.Format("Failed to getDataPointInfo, secId={0}, dpId={1}", secId, dpId));
                return null;
            }

            DataPointExtended DP = new DataPointExtended();

            DP.Universe = returnVal[0];
            DP.FinalSecName = returnVal[1];
            DP.FinalDpName = returnVal[2];
            DP.ShortName = returnVal[3];
            DP.Currency = returnVal[4];
            DP.DecimalNum = returnVal[5];
            DP.Frequency = returnVal[6];
            // Flags are true only on an exact match: "1" for these, and "yes" for IsDCS, HasBMK
            // and HasRfId; any other value, such as "true", gives false.
            DP.IsSeries = returnVal[7].CompareTo("1") == 0;
            DP.RealTKStr = returnVal[8];
            DP.SpecOptStr = returnVal[9];
            DP.CurrActive = returnVal[10].CompareTo("1") == 0;
            DP.DPId = returnVal[11];
            DP.ReturnType = returnVal[12];
            DP.IsReturnTypeDisable = returnVal[13].CompareTo("1") == 0;
            DP.SourceInFormula = returnVal[14];
            DP.IsDCS = returnVal[15].CompareTo("yes") == 0;
            DP.HasBMK = returnVal[16].CompareTo("yes") == 0;
            DP.IsANN = returnVal[17].CompareTo("1") == 0;
            DP.HasRfId = returnVal[18].CompareTo("yes") == 0;
            DP.BmkId = returnVal[19];
            DP.RfkId = returnVal[20];
            DP.SupportLogarithm = returnVal[21];
            DP.Sources = returnVal[22];
            DP.IsRollingReturn = returnVal[23].CompareTo("1") == 0;

            // get v2 data type
            string val = GetAttr(returnVal, 24);
            // GetAttr yields "" when the reply has only 24 fields, so the optional list is
            // skipped. A value of length 2 or less, such as "[]", is also treated as empty.
            if(val.Length > 2)
            {
                // Brackets are stripped before splitting: "[A, B]" becomes "A, B" and then the
                // entries "A" and "B", while "[A]" becomes the single entry "A".
                string cleaned = returnVal[24].Replace("[", "").Replace("]", "").Trim();
                if (val.IndexOf(",") == -1)
                    DP.V2DataPointType.Add(cleaned);
                else
                {
                    foreach (string v2 in cleaned.Split(new string[] { "," }, StringSplitOptions.None))
                        DP.V2DataPointType.Add(v2.Trim());
                }
            }

            return DP;
        }

        /// <summary>
        /// Returns "" rather than throwing when pos is past the end of attributes.
        /// </summary>
        public static string GetAttr(string[] attributes, int pos)
        {
            if (attributes.Length <= pos)
                return "";

            return attributes[pos];
        }
    }
}
