/*
 * Keeps one shared, process-wide set of add-in options (proxy mode, proxy host, port and script
 * URL, request and data-point flags) and persists them as "Label:value" lines in a text file in a
 * folder that comes from the environment. LoadGlobalSettings is the entry point. It calls
 * ReadGlobalSettings, which resets every option to its default and then overrides it from the
 * file. When the file gives no ProxySetting line, the proxy is taken from the application config
 * instead and the whole set is written back with SaveGlobalSettings. The static accessors read the
 * shared instance live, so they show whatever the last load or direct assignment left there.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;

using Utilities.Logging;
using Utilities.Proxy;
using Unity;

namespace Utilities
{
    /// <summary>
    /// Plain holder of option values. Defaults are applied by
    /// GlobalSettingsUtils.ReadGlobalSettings, not here, so a fresh instance has false, null and 0
    /// until that runs.
    /// </summary>
    public class GlobalSettings
    {
        public bool ForwardMimDataPoint { get; set; }
        public bool DisableRefreshErrMsg { get; set; }
        public bool UseSychronousDataPoint { get; set; }
        public bool ReturnNaAsExcelError { get; set; }
        private string _host;
        public ProxySetting ProxySetting { get; set; }
        public string Host
        {
            get { return this._host; }
            // A null value becomes an empty string, and surrounding whitespace is trimmed. A file
            // line "Host: myproxy " therefore stores "myproxy".
            set { this._host = (value ?? string.Empty).Trim(); }
        }
        private string _port;
        public string Port
        {
            get { return this._port; }
            // Trims the value in the same way as Host.
            set { this._port = value.Trim(); }
        }
        private string _scriptUrl;
        public string ScriptUrl
        {
            get { return this._scriptUrl; }
            set { this._scriptUrl = (value ?? string.Empty).Trim(); }
        }
        public bool UseDefaultCr { get; set; }
        public bool SendUserAgent { get; set; }
        public int NumOfParallelRequests { get; set; }

        public bool ProxyChanged { get; set; }
    }

    public static class GlobalSettingsUtils
    {
        /// <summary>
        /// The single shared instance behind every accessor below. The reference is readonly but
        /// its properties are mutable, so loading updates this object in place rather than
        /// replacing it.
        /// </summary>
        public static readonly GlobalSettings GlobalSettings = new GlobalSettings();

        private const string GlobalSettingsFileName = "GlobalSettings.txt";

        private static string _appDataPath;
        private static string _getFileNameofGlobalSettings;
        public static ProxySetting ProxySetting { get { return GlobalSettings.ProxySetting; } }
        public static bool NoProxy { get { return GlobalSettings.ProxySetting == ProxySetting.NoProxy; } }
        public static bool SystemProxy { get { return GlobalSettings.ProxySetting == ProxySetting.SystemProxy; } }
        public static bool ManualProxy { get { return GlobalSettings.ProxySetting == ProxySetting.ManualProxy; } }
        public static bool ManualProxyScript { get { return GlobalSettings.ProxySetting == ProxySetting.ScriptProxy; } }
        public static string ProxyHost { get { return GlobalSettings.Host; } }
        public static string ProxyPort { get { return GlobalSettings.Port; } }
        public static string ProxyScriptUrl { get { return GlobalSettings.ScriptUrl; } }
        public static bool UseDefaultCr { get { return GlobalSettings.UseDefaultCr; } }
        public static bool SendUserAgent { get { return GlobalSettings.SendUserAgent; } }
        public static int NumOfParallelRequests { get { return GlobalSettings.NumOfParallelRequests; } }
        public static bool ForwardMimDataPoint { get { return GlobalSettings.ForwardMimDataPoint; } }
        public static bool DisableRefreshErrMsg { get { return GlobalSettings.DisableRefreshErrMsg; } }
        public static bool UseSychronousDataPoint { get { return GlobalSettings.UseSychronousDataPoint; } }
        public static bool ReturnNaAsExcelError { get { return GlobalSettings.ReturnNaAsExcelError; } }

        /// <summary>
        /// Resolved lazily through the Unity container. Only a non-empty result is cached, so an
        /// empty result makes the next access resolve again.
        /// </summary>
        private static string AppDataPath
        {
            get
            {
                if (String.IsNullOrEmpty(_appDataPath))
                {
                    _appDataPath = UnityUtils.UnityContainer.Resolve<Environmental.IEnvironmentUtils>().GetPathFromEnv();
                }
                return _appDataPath;
            }
        }

        /// <summary>
        /// Built once from AppDataPath and cached. The setter can point the file elsewhere, and
        /// setting null or empty makes the next get rebuild the default path. The result stays null
        /// while AppDataPath is empty.
        /// </summary>
        public static string GetFileNameOfGlobalSettings
        {
            get
            {
                if (String.IsNullOrEmpty(_getFileNameofGlobalSettings) && !String.IsNullOrEmpty(AppDataPath))
                {
                    _getFileNameofGlobalSettings = Path.Combine(AppDataPath, GlobalSettingsFileName);
                }
                return _getFileNameofGlobalSettings;
            }
            set { _getFileNameofGlobalSettings = value; }
        }

        /// <summary>
        /// Any value other than "no", "false" or "0", compared after ToLower, counts as true. An
        /// empty value is true, and "False" as written by SaveGlobalSettings reads back as false.
        /// The value is not trimmed, so " no" is true.
        /// </summary>
        private static bool ValAsBool(string val)
        {
            string v = val.ToLower();
            return !(
                v.Equals("no") ||
                v.Equals("false") ||
                v.Equals("0")
                );
        }
        /// <summary>
        /// A false result covers both a missing file and a file without a ProxySetting line. In
        /// either case the config-file proxy is applied on top of the values already read, and the
        /// full set is saved. This creates the file, or completes it, for the next start.
        /// </summary>
        public static void LoadGlobalSettings()
        {
            if (!ReadGlobalSettings())
            {
                LoadProxySettingsFromConfigFile();
                SaveGlobalSettings(GlobalSettings);
            }
        }

        /// <summary>
        /// returns true, if proxy settings are defined in the file
        /// </summary>
        /// <returns></returns>
        public static bool ReadGlobalSettings()
        {
            // Defaults are set before the file is opened. A missing file, an unreadable file or an
            // absent label therefore leaves these values in place, and a second call discards
            // earlier in-memory changes.
            GlobalSettings.ProxySetting = ProxySetting.SystemProxy;
            GlobalSettings.UseDefaultCr = true;
            GlobalSettings.SendUserAgent = true;
            GlobalSettings.ForwardMimDataPoint = true;
            GlobalSettings.UseSychronousDataPoint = false;
            GlobalSettings.DisableRefreshErrMsg = true;
            GlobalSettings.ReturnNaAsExcelError = false;
            GlobalSettings.NumOfParallelRequests = 10;
            // Becomes true only when a ProxySetting line is seen, even if its value matches none
            // of the four names.
            bool returnValue = false;
            try
            {
                // File.Exists returns false for a null path as well, so an unresolved data folder
                // is handled here as "file not found".
                if (!File.Exists(GetFileNameOfGlobalSettings))
                {
                    LogUtils.LogError("Global Setting file not exist.\nFile: " + GetFileNameOfGlobalSettings);
                    return false;
                }
                // Create an instance of StreamReader to read from a file.
                // The using statement also closes the StreamReader.
                using (StreamReader sr = File.OpenText(GetFileNameOfGlobalSettings))
                {
                    string lineRead;
                    // Read lines from the file until the end of
                    // the file is reached.
                    while ((lineRead = sr.ReadLine()) != null)
                    {
                        int index = lineRead.IndexOf(':');
                        if (index >= 1)
                        {
                            // Labels are lower-cased so that the mixed-case labels written by
                            // SaveGlobalSettings match these cases. Unknown labels fall to the
                            // default case and are ignored.
                            string label = lineRead.Substring(0, index).ToLower();
                            string value = string.Empty;
                            // When the colon is the last character the Substring yields an empty
                            // value, so "Host:" sets Host to "".
                            if (lineRead.Length > index)
                            {
                                value = lineRead.Substring(index + 1);
                            }
                            switch (label)
                            {
                                case "forwardgetmimdatapoint":
                                    GlobalSettings.ForwardMimDataPoint = ValAsBool(value);
                                    break;
                                case "usesynchronousdatapoint":
                                    GlobalSettings.UseSychronousDataPoint = ValAsBool(value);
                                    break;
                                case "disablerefresherrmsg":
                                    GlobalSettings.DisableRefreshErrMsg = ValAsBool(value);
                                    break;
                                case "returnnaasexcelerror":
                                    GlobalSettings.ReturnNaAsExcelError = ValAsBool(value);
                                    break;
                                case "proxysetting":
                                    returnValue = true;
                                    // An unrecognised value leaves the SystemProxy default in
                                    // place but still marks the proxy as defined in the file.
                                    if (value.Equals("NoProxy", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        GlobalSettings.ProxySetting = ProxySetting.NoProxy;
                                    }
                                    else if (value.Equals("SystemProxy", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        GlobalSettings.ProxySetting = ProxySetting.SystemProxy;
                                    }
                                    else if (value.Equals("ScriptProxy", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        GlobalSettings.ProxySetting = ProxySetting.ScriptProxy;
                                    }
                                    else if (value.Equals("ManualProxy", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        GlobalSettings.ProxySetting = ProxySetting.ManualProxy;
                                    }
                                    break;
                                case "host":
                                    GlobalSettings.Host = value;
                                    break;
                                case "port":
                                    GlobalSettings.Port = value;
                                    break;
                                case "scripturl":
                                    GlobalSettings.ScriptUrl = value;
                                    break;
                                case "usedefaultcredentials":
                                    GlobalSettings.UseDefaultCr = ValAsBool(value);
                                    break;
                                case "senduseragent":
                                    GlobalSettings.SendUserAgent = ValAsBool(value);
                                    break;
                                case "numofrequests":
                                    int requests;
                                    // A non-numeric value keeps the default of 10. Zero or
                                    // negative counts are raised to 1, so "NumOfRequests:0" gives
                                    // 1.
                                    if (Int32.TryParse(value, out requests))
                                    {
                                        GlobalSettings.NumOfParallelRequests = Math.Max(requests, 1);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading is logged and not rethrown. Options parsed before the
                // failure are kept, and the return value reflects only the lines already read.
                LogUtils.LogError(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Checks the config keys in priority order. A non-empty scriptLocation wins. Otherwise a
        /// non-empty proxyaddress that the resolved ISysWebProxy turns into a Uri selects manual
        /// mode. Anything else falls back to the system proxy.
        /// </summary>
        private static void LoadProxySettingsFromConfigFile()
        {
            string scriptLocation = ConfigurationManager.AppSettings["scriptLocation"];
            string proxyAddress = ConfigurationManager.AppSettings["proxyaddress"];
            if (!String.IsNullOrEmpty(scriptLocation))
            {
                GlobalSettings.ProxySetting = ProxySetting.ScriptProxy;
                // Only the script URL is set for script mode. Host and Port keep whatever the file
                // supplied.
                GlobalSettings.ScriptUrl = scriptLocation;
                return;
            }
            if (!String.IsNullOrEmpty(proxyAddress))
            {
                GlobalSettings.ProxySetting = ProxySetting.ManualProxy;
                // When GetUri returns null, ManualProxy is replaced by SystemProxy below, and Host
                // and Port are left unchanged.
                Uri convertedUri = UnityUtils.UnityContainer.Resolve<Utilities.System.ISysWebProxy>().GetUri(proxyAddress);
                if (convertedUri != null)
                {
                    GlobalSettings.Host = convertedUri.Host;
                    // The invariant culture keeps the port as plain digits, so port 8080 is stored
                    // as "8080".
                    GlobalSettings.Port = convertedUri.Port.ToString(CultureInfo.InvariantCulture);
                    return;
                }
            }
            GlobalSettings.ProxySetting = ProxySetting.SystemProxy;
        }

        /// <summary>
        /// Writes every option, one "Label:value" line each, in the form ReadGlobalSettings parses.
        /// Booleans are written as "True" or "False" and the proxy mode as its enum member name.
        /// </summary>
        public static void SaveGlobalSettings(GlobalSettings globalSettings)
        {
            try
            {
                // Overwrites any existing file at that path. The path is read again on each access
                // below, so it must not change while settings are being saved.
                StreamWriter sw = new StreamWriter(GetFileNameOfGlobalSettings);
                string line = "ForwardGetMIMDataPoint:" + globalSettings.ForwardMimDataPoint.ToString();
                sw.WriteLine(line);
                line = "UseSynchronousDataPoint:" + globalSettings.UseSychronousDataPoint.ToString();
                sw.WriteLine(line);
                line = "DisableRefreshErrMsg:" + globalSettings.DisableRefreshErrMsg.ToString();
                sw.WriteLine(line);
                line = "ReturnNAAsExcelError:" + globalSettings.ReturnNaAsExcelError.ToString();
                sw.WriteLine(line);
                line = "ProxySetting:" + globalSettings.ProxySetting.ToString();
                sw.WriteLine(line);
                line = "Host:" + globalSettings.Host;
                sw.WriteLine(line);
                line = "Port:" + globalSettings.Port;
                sw.WriteLine(line);
                line = "ScriptUrl:" + globalSettings.ScriptUrl;
                sw.WriteLine(line);
                line = "UseDefaultCredentials:" + globalSettings.UseDefaultCr.ToString();
                sw.WriteLine(line);
                line = "SendUserAgent:" + globalSettings.SendUserAgent.ToString();
                sw.WriteLine(line);
                line = "NumOfRequests:" + globalSettings.NumOfParallelRequests.ToString();
                sw.WriteLine(line);
                sw.Close();
            }
            catch (Exception ex)
            {
                // Write failures, including a null path, are logged only. The caller cannot tell
                // whether the file was written.
                LogUtils.LogError(ex);
            }

        }
    }
}
