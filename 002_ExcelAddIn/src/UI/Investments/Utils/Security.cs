/*
 * Turns server search responses into Security objects and converts between securities and the text
 * keys that identify them. A key has the form exchange:ticker, or secid;universe when there is no
 * ticker-and-exchange pair; getKey builds one and SplitKey takes one apart. getSecuritiesbyKey and
 * querySecurityInfoBySercurityID split the caller's key into an exchange filter, a universe filter
 * and a bare key, then send the bare key to ServerAction. The response and the filters then go to
 * parseSecurityResponse, which builds one candidate per row and narrows the list when a row
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using Newtonsoft.Json.Linq;
using ExcelAddIn.FormulaData;
using ExcelAddIn.Utils;

namespace ExcelAddIn.UI.Investments.Utils
{
    /// <summary>
    /// Wrapper class for security with it's properties.
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Response field names read from each result row; parseSecurityResponse copies each one
        /// into the property its constant is named after.
        /// </summary>
        private static readonly string ID_NAME = "OS01W";
        private static readonly string ID_TICKER = "OS001";
        private static readonly string ID_ISIN = "OS05J";
        private static readonly string ID_CUSIP = "OS05K";
        private static readonly string ID_EXCHANGE = "LS01Z";
        private static readonly string ID_DOMICILE = "XI018";
        private static readonly string ID_UNIVERSE_TYPE = "OS010"; // e.g. EQUITY , FIXED INCOME etc
        private static readonly string ID_CATEGORY_SUB_UNIVERSE_TYPE = "CA678"; // e.g. ADRBR , ADRCV
        private static readonly string ID_SECID = "SecId";

        private static readonly string ID_MANAGED_PORTFOLIO = "MPM01";
        private static readonly string ID_DOMICILE_NAME = "OS017";

        private string name;
        private string ticker;
        private string universeType;
        private string exchange;
        private string domicile;
        private string isin;
        private string cusip;
        private string secID;
        private string managedPortfolio;
        private string domicileName;

        public Security()
        {
        }

        public Security(
            string ticker,
            string name,
            string universeType,
            string exchange,
            string domicile
            ,string managedPortfolio
            , string domicileName
            )
        {
            this.name = name;
            this.ticker = ticker;
            this.universeType = universeType;
            this.exchange = exchange;
            this.domicile = domicile;
            this.managedPortfolio = managedPortfolio;
            this.domicileName = domicileName;
        }

        public string Name { get => name; set => name = value; }
        public string Ticker { get => ticker; set => ticker = value; }
        public string UniverseType { get => universeType; set => universeType = value; }
        public string Exchange { get => exchange; set => exchange = value; }
        public string Domicile { get => domicile; set => domicile = value; }
        public string ISIN { get => isin; set => isin = value; }
        public string CUSIP { get => cusip; set => cusip = value; }
        public string SecID { get => secID; set => secID = value; }
        public string ManagedPortfolio { get => managedPortfolio; set => managedPortfolio = value; }
        public string DomicileName { get => domicileName; set => domicileName = value; }
        /// <summary>
        /// Set once during parsing from getKey; it is not recomputed when Ticker, Exchange or the
        /// other parts change later.
        /// </summary>
        public string Key { get; set; }


        private static string getProperty(JObject sec, string propertyName)
        {
            // A missing field gives an empty string rather than null, so the emptiness checks in
            // getKey treat it as absent.
            if (sec[propertyName] == null)
            {
                return "";
            }
            return sec[propertyName].ToString();
        }

        private static string convertExchange(string exchange)
        {
            // Removes every occurrence of three marker strings. EX$$$$X is removed before EX$$$$,
            // otherwise the shorter one would match first and leave a stray X.
            return exchange.Replace("EXTP$$$", "")
                .Replace("EX$$$$X", "")
                .Replace("EX$$$$", "");
        }

        /// <summary>
        /// Not case sensitive compare.
        /// </summary>
        private static bool isMatch(string input, string dest)
        {
            // Null or empty on either side never matches, so an empty filter from SplitKey matches
            // no row; equality uses the current culture and ignores case.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(dest))
            {
                return false;
            }
            if (input.Equals(dest,StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public static bool isUniqueMatch(string input, string dest)
        {
            // Same null and empty rule as isMatch, but the comparison is ordinal and
            // case-sensitive.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(dest))
            {
                return false;
            }
            if (input.Equals(dest))
            {
                return true;
            }
            return false;
        }

        private static List<Security> parseSecurityResponse(string response, string exchange, string universe, string orginKey)
        {
            var sList = new List<Security>();
            try
            {
                var jObj = JObject.Parse(response);
                var mArray = (JArray) jObj["m"];
                // Only a single-element m array is read; an empty one gives no securities without
                // logging, and a larger one is logged and ignored.
                if (mArray.Count == 1)
                {
                    var rArray = (JArray) mArray[0]["r"];

                    for (int j = 0; j < rArray.Count; j++)
                    {
                        var sec = (JObject) rArray[j];

                        var secInfo = new Security();
                        secInfo.SecID = getProperty(sec, ID_SECID);
                        secInfo.Name = getProperty(sec, ID_NAME);
                        secInfo.Ticker = getProperty(sec, ID_TICKER);
                        string universe_type = getProperty(sec, ID_UNIVERSE_TYPE);
                        string sub_universe_type = getProperty(sec, ID_CATEGORY_SUB_UNIVERSE_TYPE);
                        // A sub-universe is appended after a ] separator, so EQUITY and ADRBR give
                        // EQUITY]ADRBR; this combined text is what the universe filter is compared
                        // with.
                        if (!string.IsNullOrEmpty(sub_universe_type))
                        {
                            universe_type = $"{universe_type}]{sub_universe_type}";
                        }
                        secInfo.UniverseType = universe_type;
                        secInfo.ISIN = getProperty(sec, ID_ISIN);
                        secInfo.CUSIP = getProperty(sec, ID_CUSIP);
                        secInfo.Domicile = getProperty(sec, ID_DOMICILE);
                        string exchg = getProperty(sec, ID_EXCHANGE);
                        secInfo.Exchange = convertExchange(exchg);
                        secInfo.DomicileName = getProperty(sec, ID_DOMICILE_NAME);
                        secInfo.ManagedPortfolio = getProperty(sec, ID_MANAGED_PORTFOLIO);
                        secInfo.Key = secInfo.getKey();
                        // A row that matches the caller's exchange or universe filter discards all
                        // earlier candidates. If its bare key also equals the caller's exactly, it
                        // becomes the only result and scanning stops; otherwise it is added below
                        // and later rows keep being appended. Example: origin EXA:ABC gives
                        // exchange EXA and bare key ABC, and a row with Exchange EXA and Ticker
                        // ABC has bare key ABC, so the list ends as that one row.
                        if (isMatch(exchange, secInfo.Exchange)
                            || isMatch(universe, secInfo.UniverseType))
                        {
                            sList.Clear();
                            // SplitKey overwrites its ref arguments, so copies are split here and
                            // the filters used for later rows stay the caller's originals.
                            string keyExchange = exchange;
                            string keyUniverse = universe;
                            string key1 =SplitKey(orginKey, ref keyExchange, ref keyUniverse);
                            string key2 = SplitKey(secInfo.Key, ref keyExchange, ref keyUniverse);
                            if (isUniqueMatch(key1, key2))
                            {
                                //full match situation, still clear other candidates.
                                //Add to the last.
                                sList.Add(secInfo);
                                break;
                            }
                        }

                        // Rows that match no filter are simply kept, so with no filters every row
                        // is returned.
                        sList.Add(secInfo);
                    }
                }
                else if (mArray.Count != 0)
                {
                    Helper.LogDebug($"Abnormal response, response = {response}");
                }
            }
            catch (Exception e)
            {
                // Any parse or shape error, such as a missing m field, is logged, and the rows
                // collected before it are returned.
                Helper.LogDebug($"Error occured while parse json string {response}, {e.Message}");
            }

            return sList;
        }
        private static string querySecuritiesbyKey(string key)
        {
            key.ToUpper();
            // A cached response is tried first; an empty or missing entry triggers a server query
            // whose result is cached under the same key, so an empty response is requested again
            // next time.
            string ret = FunctionResultCache.GetCachedItem(key) as string;
            if (string.IsNullOrEmpty(ret))
            {
                ret = ServerAction.QuerySecuritiesbyKey(key);
                FunctionResultCache.AddToCache(key, ret);
            }
            return ret;
        }

        /// <summary>
        /// Tracing the example below: the text before the first colon, BMRSKDM, becomes exchange;
        /// from the rest, everything after the first semicolon, CCOMINDEX;BMRK, becomes universe,
        /// and 15040633 is returned. Without a separator, the matching ref argument keeps the
        /// caller's value, and a null key throws.
        /// </summary>
        public static string SplitKey(string key, ref string exchange, ref string universe)
        {
            //BMRSKDM:15040633;CCOMINDEX;BMRK
            if (key.Contains(":"))
            {
                exchange = key.Substring(0, key.IndexOf(":"));
                key = key.Substring(key.IndexOf(":") + 1);
            }

            if (key.Contains(";"))
            {
                universe = key.Substring(key.IndexOf(";") + 1);
                key = key.Substring(0,key.IndexOf(";"));
            }

            return key;
        }

        public static List<Security> getSecuritiesbyKey(string key)
        {
            string exchange = "";
            string orginKey = key;
            string universe = "";
            key = SplitKey(key, ref exchange, ref universe);

            // There is no empty-response check here; an empty or null reply fails in
            // JObject.Parse, and the catch in parseSecurityResponse turns that into an empty list.
            string rsp = ServerAction.QuerySecuritiesbyKey(key);
            return parseSecurityResponse(rsp, exchange, universe,orginKey);
        }

        public static List<Security> querySecurityInfoBySercurityID(string key)
        {
            string exchange = "";
            string orginKey = key;
            string universe = "";
            key = SplitKey(key, ref exchange, ref universe);

            string rsp = ServerAction.QuerySecurityInfoBySecurityID(key);
            // An empty reply returns an empty list before any parsing is tried.
            if (string.IsNullOrEmpty(rsp))
            {
                return new List<Security>();
            }
            var ret = parseSecurityResponse(rsp, exchange, universe,orginKey);
            return ret ?? new List<Security>();
        }

        public string getKey()
        {
            string str = "";

            // Prefers exchange:ticker when both parts exist, for example EXA:ABC; otherwise falls
            // back to getInternalKey.
            if (!string.IsNullOrEmpty(Ticker) && !string.IsNullOrEmpty(Exchange))
            {
                str = getTickerExchange();
            }
            else
            {
                str = getInternalKey();
            }

            return str;
        }

        public string getInternalKey()
        {
            string str = "";

            // The order of preference is SecID, ticker, ISIN, then CUSIP; a ticker with no
            // exchange gives :ABC. When none of them is set, the error is logged and an empty key
            // is returned.
            if (!string.IsNullOrEmpty(SecID))
            {
                str = getSecIdUniverse();
            }
            else if (!string.IsNullOrEmpty(Ticker))
            {
                str = getTickerExchange();
            }
            else if (!string.IsNullOrEmpty(ISIN))
            {
                str = ISIN;
            }
            else if (!string.IsNullOrEmpty(CUSIP))
            {
                str = CUSIP;
            }
            else
            {
                Helper.LogError("This security could not find a proper key!");
            }

            return str;
        }

        private string getSecIdUniverse()
        {
            string str = "";

            if (!string.IsNullOrEmpty(SecID))
            {
                // UniverseType may include the sub-universe, so S1 with EQUITY]ADRBR gives
                // S1;EQUITY]ADRBR, and SplitKey later yields EQUITY]ADRBR as the universe filter.
                str = SecID + ";" + UniverseType;
            }
            return str;
        }

        private string getTickerExchange()
        {
            string str = "";

            if (!string.IsNullOrEmpty(Ticker))
            {
                // Exchange comes first, matching what SplitKey expects before the colon; an empty
                // ticker gives an empty key even if Exchange is set.
                str = Exchange + ":" + Ticker;
            }

            return str;
        }
    }
}
