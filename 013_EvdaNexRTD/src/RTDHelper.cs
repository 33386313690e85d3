using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MIMICShared;
using Utilities;
using Utilities.Environmental;
using Utilities.Proxy;
using Unity;

namespace EvdaNex.RTD
{
    /// <summary>
    /// The market-data (LDS) and real-time (RTD) settings shared by the parts: server addresses,
    /// the RTD login, the user's market-data preferences, and the RTD session objects. The
    /// settings are kept in the add-in's data folder (IEnvironmentUtils.GetPathFromEnv); the RTD
    /// login and server come from the connection settings (ServerSettingViewModel pushes them
    /// here, 009 Credentials.SetCredentials reads the stored ones).
    /// </summary>
    public static class RTDHelper
    {
        #region Constants

        // Status codes a quote cell holds instead of a value; all lie below -88880.
        public const int ERROR_HANDSHAKING_NEGATIVE = -88882;
        public const int ERROR_REGISTERING_NEGATIVE = -88883;
        public const int ERROR_SUBSCRIBING_NEGATIVE = -88884;
        public const int ERROR_WAITING_FOR_VALUE_NEGATIVE = -88885;
        public const int ERROR_NO_SYMBOL_FOUND_NEGATIVE = -88886;
        public const int ERROR_WAITING_SUBSCRIPTION_NEGATIVE = -88887;

        public const string LOGIN_ERROR = "Login failed";

        /// <summary>The market-data server used while no host is set or saved.</summary>
        public const string DEFAULT_LDS_HOST = "http://localhost:8080";

        private const string LDSHostFileName = "LDSHostURL.txt";
        private const string LDSSettingsFileName = "LDSSettings.xml";
        private const string NewFeaturesFileName = "NewFeaturesReadStatus.txt";

        #endregion

        private static readonly object Sync = new object();
        private static string _ldsHost;
        private static string _rtdUserName;
        private static string _rtdPassword;
        private static string _rtdServerUrl;
        private static LDSSettings _ldsSettings;
        private static TORNERO.MarketPlace.Credentials _credentials;
        private static Connector _connector;
        private static Subscriber _subscriber;

        #region Data folder

        /// <summary>The add-in's data folder, where the other parts keep their settings too.</summary>
        private static string DataFolder
        {
            get { return UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(); }
        }

        private static string DataFile(string name)
        {
            return Path.Combine(DataFolder, name);
        }

        private static string SubFolder(string name)
        {
            var folder = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetFolderForSourceFile()
        {
            return SubFolder("SourceFiles");
        }

        public static string GetFavoriteExportFolderForMarketPlace()
        {
            return SubFolder("FavoriteExport");
        }

        #endregion

        #region Market-data (LDS) server

        /// <summary>
        /// The market-data server: the last one set, else the one saved in the data folder, else
        /// DEFAULT_LDS_HOST.
        /// </summary>
        public static string LDS_HOST
        {
            get
            {
                if (_ldsHost == null)
                {
                    var file = DataFile(LDSHostFileName);
                    var lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                    _ldsHost = lines.Length > 0 ? lines[0].Trim() : string.Empty;
                }
                return string.IsNullOrWhiteSpace(_ldsHost) ? DEFAULT_LDS_HOST : _ldsHost;
            }
            set { _ldsHost = value; }
        }

        /// <summary>The base of the market-data service paths: the LDS host ending in one slash.</summary>
        public static string URL_BASE
        {
            get { return LDS_HOST.TrimEnd('/') + "/"; }
        }

        public static string COMMODITY_TEMPLATE_URL
        {
            get { return URL_BASE + "templates/"; }
        }

        /// <summary>Answers an authenticated GET with the "Token" header that AddFeedUrl takes as ?jwt=.</summary>
        public static string accessCommodityURL
        {
            get { return URL_BASE + "addin/token"; }
        }

        public static string AddFeedUrl
        {
            get { return URL_BASE + "feeds/add"; }
        }

        /// <summary>The entitlement server (authws, ent_server) is served by the market-data host.</summary>
        public static string Get_EntSeverURL
        {
            get { return LDS_HOST.TrimEnd('/'); }
        }

        public static string Get_EntServerEnv_URL
        {
            get { return Get_EntSeverURL; }
        }

        /// <summary>Saves the host as the first line of the LDS host file and uses it from now on.</summary>
        public static void SaveLDSHostURLToFile(string url)
        {
            try
            {
                File.WriteAllText(DataFile(LDSHostFileName), url + Environment.NewLine);
                LDS_HOST = url;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>Copies the LDS host file the installer left beside the add-in into the data folder, unless one is there already.</summary>
        public static void MoveLDSHostURLFromInstall2AppData()
        {
            try
            {
                var oldFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LDSHostFileName);
                var newFile = DataFile(LDSHostFileName);
                if (File.Exists(oldFile) && !File.Exists(newFile))
                {
                    File.Copy(oldFile, newFile);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>The server shown on the market-data windows: the LDS host's name and port.</summary>
        public static string DisplayServer
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(LDS_HOST, UriKind.Absolute, out uri) ? uri.Authority : LDS_HOST;
            }
        }

        /// <summary>True while the market-data host is the default (production) one.</summary>
        public static bool IsServerProd
        {
            get { return string.Equals(LDS_HOST.TrimEnd('/'), DEFAULT_LDS_HOST, StringComparison.OrdinalIgnoreCase); }
        }

        public static string GetDisplayServer()
        {
            return DisplayServer;
        }

        public static bool IsCreateFeedAuthenticated { get; set; }

        public static string XLVersion { get; set; }

        /// <summary>Symbols per page of a feed's symbol list; -1 asks for all.</summary>
        public static int PageSize { get; set; } = 25;

        public static int TotSymsOfCurrentFeed { get; set; }

        public static int TotalNumOfPagesOfCurrentFeed
        {
            get
            {
                if (PageSize <= 0 || TotSymsOfCurrentFeed <= PageSize)
                {
                    return 1;
                }
                return (TotSymsOfCurrentFeed + PageSize - 1) / PageSize;
            }
        }

        #endregion

        #region Market-data preferences

        /// <summary>The user's market-data preferences, read from the data folder on first use.</summary>
        public static LDSSettings LDSSettings
        {
            get
            {
                lock (Sync)
                {
                    if (_ldsSettings == null)
                    {
                        _ldsSettings = ReadLDSSettings();
                    }
                    return _ldsSettings;
                }
            }
        }

        private static LDSSettings ReadLDSSettings()
        {
            try
            {
                var file = DataFile(LDSSettingsFileName);
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        return (LDSSettings)new XmlSerializer(typeof(LDSSettings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            return new LDSSettings();
        }

        public static void SaveLDSSetings()
        {
            try
            {
                lock (Sync)
                {
                    using (var stream = File.Create(DataFile(LDSSettingsFileName)))
                    {
                        new XmlSerializer(typeof(LDSSettings)).Serialize(stream, LDSSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>Which windows have new features the user has not seen yet; set by readStatusOfNewFeatures.</summary>
        public static NewFeaturesStatus NewFeaturesReadStatus { get; } = new NewFeaturesStatus();

        /// <summary>
        /// A window has unseen new features while the release version of NewFeatures.xml differs
        /// from the version recorded as seen for it.
        /// </summary>
        public static void readStatusOfNewFeatures()
        {
            var version = SelraVik.Utils.NewFeatures.GetInstance().getVersion();
            var seen = ReadNewFeaturesSeen();
            Func<string, bool> unseen = name => !string.IsNullOrEmpty(version) && (!seen.ContainsKey(name) || seen[name] != version);
            NewFeaturesReadStatus.Series = unseen("Series");
            NewFeaturesReadStatus.Curve = unseen("Curve");
            NewFeaturesReadStatus.Upload = unseen("Upload");
        }

        /// <summary>Records the current release version as seen for each window whose flag is now false.</summary>
        public static void SaveNewFeaturesReadStatus()
        {
            try
            {
                var version = SelraVik.Utils.NewFeatures.GetInstance().getVersion();
                var seen = ReadNewFeaturesSeen();
                if (!NewFeaturesReadStatus.Series) seen["Series"] = version;
                if (!NewFeaturesReadStatus.Curve) seen["Curve"] = version;
                if (!NewFeaturesReadStatus.Upload) seen["Upload"] = version;
                var lines = new List<string>();
                foreach (var pair in seen)
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }
                File.WriteAllLines(DataFile(NewFeaturesFileName), lines);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        private static Dictionary<string, string> ReadNewFeaturesSeen()
        {
            var seen = new Dictionary<string, string>();
            var file = DataFile(NewFeaturesFileName);
            if (File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        seen[parts[0].Trim()] = parts[1].Trim();
                    }
                }
            }
            return seen;
        }

        #endregion

        #region RTD login and server

        /// <summary>The real-time user, as the connection settings give it.</summary>
        public static string RTDUserName
        {
            get { return _rtdUserName; }
            set
            {
                var changed = _rtdUserName != value;
                _rtdUserName = value;
                if (changed) RenewCredentials();
            }
        }

        public static string RTDPassword
        {
            get { return _rtdPassword; }
            set
            {
                var changed = _rtdPassword != value;
                _rtdPassword = value;
                if (changed) RenewCredentials();
            }
        }

        /// <summary>The real-time quote server the entitlement server named for the user.</summary>
        public static string RTDServerURL
        {
            get { return _rtdServerUrl; }
            set
            {
                var changed = _rtdServerUrl != value;
                _rtdServerUrl = value;
                if (changed) RenewCredentials();
            }
        }

        public static bool RTDSaveAuth { get; set; }

        /// <summary>Seconds between two refreshes of the quote cells.</summary>
        public static int UpdateFrequency { get; set; } = 1;

        public static string DecodePassword(string encoded)
        {
            return TORNERO.MarketPlace.Credentials.DecodePassword(encoded);
        }

        /// <summary>HTTP Basic header of the real-time login.</summary>
        public static string GetAuthHeader()
        {
            return GetAuthHeader(RTDUserName, RTDPassword);
        }

        public static string GetAuthHeader(string username, string password)
        {
            return Helper.GetAuthHeader(username, password);
        }

        public static string GetUserAgent()
        {
            return Helper.GetUserAgent();
        }

        /// <summary>The proxy for the real-time server, from the global proxy settings.</summary>
        public static IWebProxy GetProxy
        {
            get
            {
                var url = string.IsNullOrEmpty(RTDServerURL) ? LDS_HOST : RTDServerURL;
                return UnityUtils.UnityContainer.Resolve<IProxyUtils>().GetProxy(url, "RTD Request", false);
            }
        }

        public static HttpWebRequest GetHttpWebRequest4RT(string url, string username, string password, string acceptHeader, bool reGetProxy)
        {
            return Helper.GetHttpWebRequestForMP(url, username, password, acceptHeader, reGetProxy, "GET");
        }

        /// <summary>
        /// Asks the entitlement server which real-time server serves the user: the answer's text
        /// is the server's URL. Empty when the request fails.
        /// </summary>
        public static string GetEntitledRTDServerUrl(string uuid, string username, string password)
        {
            try
            {
                var request = GetHttpWebRequest4RT(Get_EntSeverURL + "/ent_server/ws/rtdserver?uuid=" + Uri.EscapeDataString(uuid ?? string.Empty), username, password, string.Empty, false);
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                return string.Empty;
            }
        }

        #endregion

        #region RTD session

        /// <summary>The real-time session's credentials; renew starts a new session object from the current settings.</summary>
        public static TORNERO.MarketPlace.Credentials Credentials(bool renew)
        {
            lock (Sync)
            {
                if (_credentials == null || renew)
                {
                    _credentials = new TORNERO.MarketPlace.Credentials();
                    FillCredentials(_credentials);
                }
                return _credentials;
            }
        }

        /// <summary>Login and server of the session: user and password as 009 Credentials finds them, the server from RTDServerURL.</summary>
        private static void FillCredentials(TORNERO.MarketPlace.Credentials credentials)
        {
            string email = null;
            string password = null;
            var success = false;
            TORNERO.MarketPlace.Credentials.SetCredentials(ref email, ref password, ref success);
            credentials.Email = email;
            credentials.Password = password;
            credentials.BaseUrl = string.IsNullOrWhiteSpace(RTDServerURL) ? null : RTDServerURL.Trim().TrimEnd('/');
            Uri uri;
            if (credentials.BaseUrl != null && Uri.TryCreate(credentials.BaseUrl, UriKind.Absolute, out uri))
            {
                credentials.Protocol = uri.Scheme;
                credentials.Server = uri.Host;
                credentials.Domain = uri.Host;
                credentials.Port = uri.Port.ToString();
            }
            else
            {
                credentials.Protocol = credentials.Server = credentials.Domain = credentials.Port = null;
            }
        }

        /// <summary>A session not logged on takes new login settings at once, and may try to log on again.</summary>
        private static void RenewCredentials()
        {
            lock (Sync)
            {
                if (_credentials != null && !_credentials.IsLoggedOn && !_credentials.LogProcessStart)
                {
                    FillCredentials(_credentials);
                    _credentials.LoginError = null;
                }
            }
        }

        public static Connector GetAnInstanceOfConnector(bool renew)
        {
            lock (Sync)
            {
                if (_connector == null || renew)
                {
                    _connector = new Connector();
                }
                return _connector;
            }
        }

        public static Subscriber GetAnInstanceOfSubscriber(bool renew)
        {
            lock (Sync)
            {
                if (_subscriber == null || renew)
                {
                    _subscriber = new Subscriber();
                }
                return _subscriber;
            }
        }

        /// <summary>
        /// A request of the session to the real-time server: BaseUrl + path, with the session's
        /// cookies, the real-time login and the proxy.
        /// </summary>
        internal static HttpWebRequest CreateSessionRequest(TORNERO.MarketPlace.Credentials credentials, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(credentials.BaseUrl + path);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Timeout = 30000;
            request.CookieContainer = new CookieContainer();
            var uri = request.RequestUri;
            if (!string.IsNullOrEmpty(credentials.SessionId))
                request.CookieContainer.Add(uri, new Cookie("JSESSIONID", credentials.SessionId));
            if (!string.IsNullOrEmpty(credentials.AmazonSessionId))
                request.CookieContainer.Add(uri, new Cookie("AWSELB", credentials.AmazonSessionId));
            if (!string.IsNullOrEmpty(credentials.BayeuxBrowserSessionId))
                request.CookieContainer.Add(uri, new Cookie("BAYEUX_BROWSER", credentials.BayeuxBrowserSessionId));
            request.Headers[HttpRequestHeader.Authorization] = GetAuthHeader(credentials.Email, credentials.Password);
            if (GlobalSettingsUtils.SendUserAgent)
                request.UserAgent = GetUserAgent();
            var proxy = GetProxy;
            if (proxy != null)
                request.Proxy = proxy;
            return request;
        }

        /// <summary>
        /// Logs the session on to the real-time server (POST BaseUrl/login with the login as HTTP
        /// Basic); the server's JSESSIONID and AWSELB cookies become the session. Runs in the
        /// background unless wait is set; LogProcessStart is cleared when it ends, after
        /// IsLoggedOn or LoginError are set.
        /// </summary>
        public static void RTDLoginOnly(TORNERO.MarketPlace.Credentials credentials, bool wait)
        {
            var task = Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(credentials.Email) || string.IsNullOrEmpty(credentials.Password) || string.IsNullOrEmpty(credentials.BaseUrl))
                    {
                        credentials.LoginError = LOGIN_ERROR;
                        return;
                    }
                    var request = CreateSessionRequest(credentials, "/login");
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        var session = response.Cookies["JSESSIONID"];
                        var amazon = response.Cookies["AWSELB"];
                        credentials.CookieCollection = response.Cookies;
                        credentials.SessionId = session == null ? null : session.Value;
                        credentials.AmazonSessionId = amazon == null ? null : amazon.Value;
                        credentials.IsLoggedOn = !string.IsNullOrEmpty(credentials.SessionId);
                        credentials.LoginError = credentials.IsLoggedOn ? null : LOGIN_ERROR;
                    }
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    credentials.LoginError = response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                        ? LOGIN_ERROR
                        : ex.Message;
                    Helper.LogError(ex);
                }
                catch (Exception ex)
                {
                    credentials.LoginError = ex.Message;
                    Helper.LogError(ex);
                }
                finally
                {
                    credentials.LogProcessStart = false;
                }
            });
            if (wait)
            {
                task.Wait();
            }
        }

        #endregion

        #region Usage

        public static void PostUsage(string function, string username, string password, string host)
        {
            PostUsage(new Usage(function, username, password, host));
        }

        /// <summary>Posts the usage record as JSON to the usage's host (host/usage) in the background; failures are only logged.</summary>
        public static void PostUsage(Usage usage)
        {
            Task.Run(() =>
            {
                try
                {
                    var body = Encoding.UTF8.GetBytes(usage.ToJson());
                    var request = Helper.GetHttpWebRequestForMP(usage.Host.TrimEnd('/') + "/usage", usage.User, usage.Password, string.Empty, false, "POST");
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    request.GetResponse().Close();
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                }
            });
        }

        #endregion
    }

    /// <summary>Windows that have new features the user has not seen; unknown counts as unseen.</summary>
    public class NewFeaturesStatus
    {
        public bool Series { get; set; } = true;
        public bool Curve { get; set; } = true;
        public bool Upload { get; set; } = true;
    }

    /// <summary>The user's market-data preferences (global preferences and curve settings), stored as XML.</summary>
    public class LDSSettings
    {
        // Time-series date range
        public bool FromDateEnabled { get; set; }
        public DateTime FromDateTime { get; set; } = DateTime.Today;
        public bool ToDateEnabled { get; set; }
        public DateTime ToDateTime { get; set; } = DateTime.Today;
        public bool TodayEnabled { get; set; }
        public bool TodaySelected { get; set; }
        public bool RelativeEnabled { get; set; }
        public bool RelativeSelected { get; set; }
        public bool TimePeriodsEnabled { get; set; }
        public int SelectedTimePeriodIndex { get; set; }
        public bool NumOfTimePeriodsEnabled { get; set; }
        public int SelectedNumOfTimePeriods { get; set; }
        public int NumOfTimePeriodsMaxValue { get; set; } = 73000; // 200 years of days, as DateOptionsControlModel bounds it

        // Search
        public bool ExcludeFuturesChecked { get; set; }
        public bool FuturesOnlyChecked { get; set; }
        public bool QuickSearchResultsGrouping { get; set; }

        // Output
        public bool ShowCorrectionChecked { get; set; }
        public bool PlotHorizontal { get; set; }
        public bool ClearWorksheetChecked { get; set; }
        public bool SortAscend { get; set; }
        public bool DisplayHourEndingChecked { get; set; }
        public bool SeparateDateandTimeChecked { get; set; }
        public bool HourlyTableChecked { get; set; }
        public bool ShowStatsChecked { get; set; }
        public string SelectedFillOption { get; set; } = AddinConstants.FillOptionSetting[0];
        public int HandleMissingSelectedIndex { get; set; }
        public int DecimalPrecision { get; set; } = 2; // as in the example option "DecimalPrecision=2" of MpCurveFormulaBuilder
        public string DefaultTimeZone { get; set; } = "America/Chicago";
        public int SelectedIndex { get; set; }

        // Curves
        public bool SortContractDescend { get; set; }
        public bool DisplayNaNs { get; set; }
        public bool CompactPlot { get; set; }

        // Tabs shown, and the one opened first
        public bool Search { get; set; } = true;
        public bool Browse { get; set; } = true;
        public bool History { get; set; } = true;
        public bool Favorite { get; set; } = true;
        public bool Profile { get; set; } = true;
        public int TabIndex { get; set; }

        // Preview panels
        public bool ExpandPreviewPanel { get; set; }
        public double PreviewPanelWidth { get; set; }
        public bool CurveExpandPreviewPanel { get; set; }
        public double CurvePreviewPanelWidth { get; set; }
    }
}
