/*
 * Keeps the add-in's user settings in static fields, loads them from the server on first use, and
 * can send edits back. Each getter calls InitUserSetting, which under a lock fetches an XML reply
 * once and parses the zip file URL, display and cache flags, and custom data points. It then
 * fetches a JSON member list and marks the class initialized only after every step has finished.
 * Repeated empty replies are counted, and after enough of them a new attempt is made at most every
 * two minutes. Setters only change memory: SetUserSetting sends the current values as query
 * parameters, and Clear makes the next getter reload.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Linq;
using ExcelAddIn.Utils;
using MIMICShared;
using Newtonsoft.Json.Linq;
using Utilities;

namespace ExcelAddIn.DataObject
{
    public class UserSetting
    {
        #region Data Members
        /// <summary>
        /// Display text for a missing value shown as a dash; its web token is "Dash".
        /// </summary>
        public static readonly string ERROR_MESSAGE_DASH = "-";
        public static readonly string ERROR_MESSAGE_BLANK = "";
        /// <summary>
        /// Limit for failedCount; once the count goes above it, InitUserSetting throttles further
        /// fetches.
        /// </summary>
        private const int RETRY_MAX = 3;
        /// <summary>
        /// Set only by a complete InitUserSetting run and reset by Clear; while it is false, every
        /// getter call attempts a fetch.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// Text shown for a missing value. The constructor and TranslateNullValueFromWeb replace
        /// this start value with the LPT_N_A text, the dash or the blank.
        /// </summary>
        private static string noValueDisplay = "-N/A";
        private static string ratingAndStyleBox = "ShowAsSymbol";
        private static bool enableLocalCache = true;
        private static bool useCacheOnRefreshCell = false;
        private static bool useCacheOnRefreshSheet = true;
        private static bool useCacheOnRefreshWorkbook = true;
        private static bool showReleaseNote = true;
        /// <summary>
        /// Defaults to true and, unlike the other flags, stays true when the server reply has no
        /// AutoCalculate element.
        /// </summary>
        private static bool atuoCalculate = true;
        /// <summary>
        /// Filled from the ZipFile element and stays empty if no reply has carried one.
        /// </summary>
        private static string zipFileUrl = "";

        //for the CustomDataPoint
        private static List<CustomDataPoint> lstCdp = new List<CustomDataPoint>();
        private static string styleBoxType = "";
        #endregion

        #region Static Method
        /// <summary>
        /// Guards InitUserSetting and Clear, so only one thread fetches or resets at a time.
        /// </summary>
        static object lockObj = new object();
        /// <summary>
        /// Counts empty server replies; exceptions while parsing are logged without raising it. Set
        /// back to 0 after a complete load.
        /// </summary>
        private static int failedCount = 0;
        /// <summary>
        /// Time of the last throttled log. MinValue makes the first two-minute check pass at once.
        /// </summary>
        private static DateTime _lastLogTime = DateTime.MinValue;

        public static bool Initalized { get { return initialized; } }

        public static string StyleBoxType
        {
            get { return styleBoxType; }
            set { styleBoxType = value; }
        }

        /// <summary>
        /// An instance constructor that writes the shared static display text, so creating any
        /// instance changes what GetNoValueDisplay returns for everyone.
        /// </summary>
        public UserSetting()
        {
            noValueDisplay = XMLSetting.getTextInfo("LPT_N_A");
        }

        public static List<CustomDataPoint> GetCdplst()
        {
            InitUserSetting();
            return lstCdp;
        }

        /// <summary>
        /// urlAppend reaches the server only when this call is the one that performs the fetch.
        /// Once the class is initialized, the cached URL is returned whatever urlAppend is.
        /// </summary>
        public static string GetZipFileUrl(string urlAppend)
        {
            InitUserSetting(urlAppend);
            return zipFileUrl;
        }

        public static string GetNoValueDisplay()
        {
            InitUserSetting();
            return noValueDisplay;
        }

        // translate back to web display
        public static string GetNoValueDisplay2Web()
        {
            // Called only so the settings get loaded; the web token is then derived from
            // noValueDisplay.
            GetNoValueDisplay();
            return TranslateNullValue2WebDispalay();
        }

        public static void SetNoValueDisplay(string noValueDisplayIn)
        {
            // Stores the value, then maps a web token over it: "Dash" becomes "-", and text that
            // matches no token is kept as given.
            noValueDisplay = noValueDisplayIn;
            TranslateNullValueFromWeb(noValueDisplay);
        }

        public static string GetRatingAndStyleBox()
        {
            InitUserSetting();
            return ratingAndStyleBox;
        }

        public static bool GetAutoCalculate()
        {
            InitUserSetting();
            return atuoCalculate;
        }

        /// <summary>
        /// Setters do not call InitUserSetting. A value set before the first getter runs is
        /// therefore overwritten when that getter loads the server reply.
        /// </summary>
        public static void SetAutoCalculate(bool val)
        {
            atuoCalculate = val;
        }

        public static void SetEnableLocalCache(bool enableLocalCacheIn)
        {
            enableLocalCache = enableLocalCacheIn;
        }

        public static bool GetEnableLocalCache()
        {
            InitUserSetting();
            return enableLocalCache;
        }

        public static void SetUseCacheOnRefreshCell(bool useCacheOnRefreshCellIn)
        {
            useCacheOnRefreshCell = useCacheOnRefreshCellIn;
        }

        public static bool GetUseCacheOnRefreshCell()
        {
            InitUserSetting();
            return useCacheOnRefreshCell;
        }

        public static void SetUseCacheOnRefreshSheet(bool useCacheOnRefreshSheetIn)
        {
            useCacheOnRefreshSheet = useCacheOnRefreshSheetIn;
        }

        public static bool GetUseCacheOnRefreshSheet()
        {
            InitUserSetting();
            return useCacheOnRefreshSheet;
        }

        public static void SetUseCacheOnRefreshWorkbook(bool useCacheOnRefreshWorkbookIn)
        {
            useCacheOnRefreshWorkbook = useCacheOnRefreshWorkbookIn;
        }

        public static bool GetUseCacheOnRefreshWorkbook()
        {
            InitUserSetting();
            return useCacheOnRefreshWorkbook;
        }

        public static void SetShowReleaseNote(bool showReleaseNoteIn)
        {
            showReleaseNote = showReleaseNoteIn;
        }

        public static bool GetShowReleaseNote()
        {
            InitUserSetting();
            return showReleaseNote;
        }

        public static void SetRatingAndStyleBox(string ratingAndStyleBoxIn)
        {
            ratingAndStyleBox = ratingAndStyleBoxIn;
        }
        #endregion

        #region Instance Method
        /// <summary>
        /// Maps the server's token to display text: "NA" to the LPT_N_A text, "Dash" to "-", and
        /// "Blank" to "". Any other token leaves noValueDisplay unchanged.
        /// </summary>
        private static void TranslateNullValueFromWeb(string nullValueFromWeb)
        {
            if (nullValueFromWeb.CompareTo("NA") == 0)
            {
                noValueDisplay = XMLSetting.getTextInfo("LPT_N_A");
            }
            else if (nullValueFromWeb.CompareTo("Dash") == 0)
            {
                noValueDisplay = ERROR_MESSAGE_DASH;
            }
            else if (nullValueFromWeb.CompareTo("Blank") == 0)
            {
                noValueDisplay = ERROR_MESSAGE_BLANK; ;
            }
        }

        /// <summary>
        /// Reverses TranslateNullValueFromWeb, checking N/A, then dash, then blank. For example,
        /// "-" gives "Dash", and custom text that matches none of them is returned as is.
        /// </summary>
        private static string TranslateNullValue2WebDispalay()
        {
            string txtDisplay = noValueDisplay;
            if (noValueDisplay.CompareTo(XMLSetting.getTextInfo("LPT_N_A")) == 0)
            {
                txtDisplay = "NA";
            }
            else if (noValueDisplay.CompareTo(ERROR_MESSAGE_DASH) == 0)
            {
                txtDisplay = "Dash";
            }
            else if (noValueDisplay.CompareTo(ERROR_MESSAGE_BLANK) == 0)
            {
                txtDisplay = "Blank";
            }
            return txtDisplay;
        }

        /// <summary>
        /// Reads a 0/1 flag child. A missing element gives bDefVal, and any text other than "0"
        /// counts as true, so "1", "yes" and an empty element all give true.
        /// </summary>
        private static bool GetValue(XElement parent, string key, bool bDefVal = false)
        {
            bool bVal = bDefVal;
            XElement cmn;
            cmn = parent.Element(key);
            if (cmn != null)
            {
                bVal = cmn.Value.CompareTo("0") != 0;
            }
            return bVal;
        }

        /// <summary>
        /// Empties the custom data point and member lists and clears initialized. The scalar
        /// settings and failedCount stay as they are until the next load overwrites them.
        /// </summary>
        public static void Clear()
        {
            lock (lockObj)
            {
                lstCdp.Clear();
                memberList.Clear();
                initialized = false;
            }
        }

        private static void InitUserSetting(string urlAppend = "")
        {
            lock (lockObj)
            {
                if (initialized)
                    return;

                // After four failed fetches (failedCount above 3), a new attempt is made only if
                // more than two minutes have passed since the last log. That path logs, records
                // the time and sets the count back to 3, so one more failure returns it to 4 and
                // throttles again.
                if (failedCount > RETRY_MAX)
                {
                    //Have more than 2 minutes after last log
                    if ((DateTime.Now - _lastLogTime).TotalMinutes > 2)
                    {
                        Helper.LogError($@"We can't get the User setting from server. Please retry later.");
                        _lastLogTime = DateTime.Now;
                        failedCount = RETRY_MAX;
                    }
                    else
                    {
                        return;
                    }
                }
                // The same request sends the settings in SetUserSetting. Here an empty or null
                // reply counts as a failure and leaves initialized false.
                string response = ServerAction.GetUserSetting(urlAppend);
                if (StringUtil.IsNullorEmpty(response))
                {
                    failedCount++;
                    return;
                }

                try
                {
                    XDocument oM = XDocument.Parse(response);
                    XElement res = oM.Root;
                    if (res != null)
                    {
                        // The XML parsers run before the member list fetch and
                        // ClientAttribution.ReloadDirectUserSetting, and initialized is set last.
                        // An exception in any step, including the JSON member list, keeps the
                        // values already parsed, and the next getter repeats the whole load.
                        ParseZipFileUrl(res);
                        ParseEpiSetting(res);
                        ParseCustomDataPoint(res);
                        InitMemeberList();
                        ClientAttribution.ReloadDirectUserSetting();
                        failedCount = 0;
                        initialized = true;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are only logged and do not raise failedCount, so a reply that
                    // keeps failing to parse is fetched again on every getter call.
                    Helper.LogError($@"GetUserSetting exception, {e.Message}");
                }
            }
        }

        /// <summary>
        /// Encodes a flag as "1" or "0", the form GetValue reads back as false only for "0".
        /// </summary>
        private static string GetParameter(bool flag)
        {
            string para = "1";
            if (flag == false)
                para = "0";
            return para;
        }

        /// <summary>
        /// Sends the in-memory values, not freshly loaded ones, through the same GetUserSetting
        /// request used for loading, with the settings as the appended text. It returns true when
        /// the server's reply is non-empty; the reply content is not parsed.
        /// </summary>
        public static bool SetUserSetting()
        {
            string para_enableLocalCache = GetParameter(enableLocalCache);
            string para_useCacheOnRefreshCell = GetParameter(useCacheOnRefreshCell);
            string para_useCacheOnRefreshSheet = GetParameter(useCacheOnRefreshSheet);
            string para_useCacheOnRefreshWorkbook = GetParameter(useCacheOnRefreshWorkbook);
            string para_showReleaseNote = GetParameter(showReleaseNote);
            string para_autoCalculate = GetParameter(atuoCalculate);
            
            // Each parameter starts with "&" so the string can be appended to the request. Only
            // the two free-text values are URL-encoded, because the flags are already "0" or "1".
            // For example, a dash display gives "&nullValue=Dash", and a false showReleaseNote
            // gives "&showReleaseNote=0".
            string httpGetStr = $@"&nullValue={HttpUtility.UrlEncode(TranslateNullValue2WebDispalay())}" +
                            $@"&ratingAndStyleBox={HttpUtility.UrlEncode(ratingAndStyleBox)}" +
                            $@"&showReleaseNote={para_showReleaseNote}" +
                            $@"&LocalCache={para_enableLocalCache}" +
                            $@"&OnRefreshSheet={para_useCacheOnRefreshSheet}" +
                            $@"&OnRefreshWorkbook={para_useCacheOnRefreshWorkbook}" +
                            $@"&OnRefreshCell={para_useCacheOnRefreshCell}" +
                            $@"&AutoCalculate={para_autoCalculate}";
            string response = ServerAction.GetUserSetting(httpGetStr);
            return StringUtil.IsNotNullOrEmpty(response);
        }

        /// <summary>
        /// NullValue and RatingAndStyleBox are replaced only when present. The four cache flags and
        /// ShowReleaseNote are always reassigned and become false when their element is absent.
        /// </summary>
        private static void ParseEpiSetting(XElement res)
        {
            XElement nullValueElement;

            nullValueElement = res.Element("NullValue");
            if(nullValueElement != null)
            {
                TranslateNullValueFromWeb(nullValueElement.Value);
            }

            nullValueElement = res.Element("RatingAndStyleBox");
            if (nullValueElement != null)
            {
                ratingAndStyleBox = nullValueElement.Value;
            }

            enableLocalCache = GetValue(res, "EnableLocalCache");
            useCacheOnRefreshCell = GetValue(res, "OnRefreshCell");
            useCacheOnRefreshSheet = GetValue(res, "OnRefreshSheet");
            useCacheOnRefreshWorkbook = GetValue(res, "OnRefreshWorkbook");

            showReleaseNote = GetValue(res, "ShowReleaseNote");

            atuoCalculate = GetValue(res, "AutoCalculate", true);
        }

        /// <summary>
        /// Keeps the previous URL when the reply has no ZipFile element.
        /// </summary>
        private static void ParseZipFileUrl(XElement res)
        {
            XElement xzipFileUrl;
            xzipFileUrl = res.Element("ZipFile");
            if (xzipFileUrl != null)
            {
                zipFileUrl = xzipFileUrl.Value;
            }
        }

        private static void ParseCustomDataPoint(XElement res)
        {
            // Without a CustomDataPoint element the old list is kept; otherwise the list is
            // rebuilt from its c children.
            XElement cmn = res.Element("CustomDataPoint");
            if (cmn == null)
                return;
            lstCdp.Clear();
            foreach (XElement item in cmn.Elements("c"))
            {
                CustomDataPoint cdp = new CustomDataPoint();
                // Each c element must carry id, name, freq, type and level attributes. A missing
                // one throws, which InitUserSetting catches and logs, leaving the class
                // uninitialized.
                cdp.Id = item.Attribute("id").Value;
                cdp.Name = item.Attribute("name").Value;
                string strVal = item.Attribute("freq").Value;
                if (StringUtil.IsNotNullOrEmpty(strVal))
                {
                    // An empty attribute leaves the property at its default. Otherwise Enum.Parse
                    // accepts a member name (case-sensitive) or a number, and an unknown name
                    // throws.
                    cdp.Freq = (CustomDataPoint.CdpFreq)Enum.Parse(typeof(CustomDataPoint.CdpFreq), strVal);
                }
                strVal = item.Attribute("type").Value;
                if (StringUtil.IsNotNullOrEmpty(strVal))
                {
                    cdp.Type = (CustomDataPoint.CdpType)Enum.Parse(typeof(CustomDataPoint.CdpType), strVal);
                }
                strVal = item.Attribute("level").Value;
                if (StringUtil.IsNotNullOrEmpty(strVal))
                {
                    cdp.DbType = (CustomDataPoint.CdpDbType)Enum.Parse(typeof(CustomDataPoint.CdpDbType), strVal);
                }
                lstCdp.Add(cdp);
            }
        }
        #endregion

        #region MyFactsetTootip
        /// <summary>
        /// Keys of the JSON member list reply. ParseObject stores each list under its upper-cased
        /// form, for example "bm" as "BM".
        /// </summary>
        public static string INVESTMENT_LIST = "l";
        public static string SEARCH_LIST = "s";
        public static string CUSTOM_BENCHMARK = "bm";
        public static string ACCOUNTS = "ua";
        public static string MODEL_PORTFOLIO = "md";

        /// <summary>
        /// Maps an upper-cased type key to that type's id-to-name pairs. It is rebuilt on each load
        /// and emptied by Clear.
        /// </summary>
        private static Dictionary<string,Dictionary<string, string>> memberList = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Returns the stored dictionary itself, not a copy, or null when the type is absent. The
        /// lookup is case-sensitive, so "UA" matches and "ua" does not.
        /// </summary>
        public static Dictionary<string, string> GetMemberList(string type)
        {
            InitUserSetting();
            if (memberList.ContainsKey(type))
            {
                return memberList[type];
            }
            return null;
        }

        /// <summary>
        /// Runs only inside InitUserSetting, which already holds lockObj. The map is emptied before
        /// parsing so a reload does not add duplicate keys.
        /// </summary>
        private static void InitMemeberList()
        {
            string response = ServerAction.GetMemberList();
            memberList.Clear();
            ParseMemberList(response);
        }

        /// <summary>
        /// parse JSON string to Dictionarys
        /// f.e
        /// { 
        /// "s":
        /// [{"id":"SE0007867137;SH","n":"IBM"},
        /// {"id":"SE0007867145;SU","n":"AMZN"}],
        /// "l":
        /// [{"id":"SE0007834267;LH","n":"Nasdaq 100"},
        /// {"id":"SE0008306719;LH","n":"Sample List"}],
        /// "bm":
        /// [{"id":"SE0008141840","n":"Sample Benchmark"}],
        /// "ua":
        /// [{"id":"CA0008155415;t","n":"Sample Account"}],
        /// "md":
        /// [{"id":"","n":""}]
        /// }
        /// </summary>
        /// <param name="response"></param>
        private static void ParseMemberList(string response)
        {
            JObject root = JObject.Parse(response);
            
            ParseObject(root, INVESTMENT_LIST);
            ParseObject(root, SEARCH_LIST);
            ParseObject(root, CUSTOM_BENCHMARK);
            ParseObject(root, ACCOUNTS);
            ParseObject(root, MODEL_PORTFOLIO);
        }

        /// <summary>
        /// An empty array adds no entry, so GetMemberList returns null for that type. Duplicate ids
        /// within one array make Dictionary.Add throw, which aborts the load.
        /// </summary>
        private static void ParseObject(JObject root, string type)
        {
            JArray list = (JArray)root[type];
            if (list.Count <= 0)
                return;
            string sid, sName;
            Dictionary<string, string> mList = new Dictionary<string, string>();
            for (int i = 0; i < list.Count; i++)
            {
                var item = (JObject)list[i];
                sid = item["id"].ToString();
                sName = item["n"].ToString();
                mList.Add(sid, sName);
            }
            //always use uppercase
            memberList.Add(type.ToUpper(), mList);
        }

        public static string GetAccountName(string accountId)
        {
            if (string.IsNullOrEmpty(accountId))
            {
                return "";
            }

            // Only ids with a ';' followed by a suffix are looked up. "CA1;ua" looks up the list
            // keyed "UA"; other ids come back unchanged.
            if (!(accountId.Contains(";") && !accountId.EndsWith(";")))
            {
                return accountId;
            }

            // LastIndexOf takes only the text after the final ';' as the type, so "A;B;ua" is
            // looked up in the "UA" list.
            int idx = accountId.LastIndexOf(";");
            // Member list keys are upper case, so the suffix is upper-cased for the lookup.
            var mDic = GetMemberList(accountId.Substring(idx + 1,accountId.Length - idx-1).ToUpper());
            // The full id, suffix included, is the lookup key; a miss returns the id unchanged.
            if(mDic!= null && mDic.ContainsKey(accountId))
            {
                return mDic[accountId];
            }

            return accountId;
        }
        #endregion
    }
}
