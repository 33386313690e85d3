/*
 * Chooses the proxy for outgoing requests from either the global settings or a passed
 * GlobalSettings object, and temporarily overrides the system proxy registry settings. Each choice
 * funnels into GetProxyUrl, which tries a PAC script first, then a fixed proxy address, then the
 * browser settings if allowed, and returns null when no proxy applies. The cached proxy and the
 * override state are static, so every instance shares them. OverrideSystemProxySettingsForDirect
 * must run before ResetSystemProxySettingsForDirect, which undoes only changes the override
 * actually made.
 */
using System;
using System.Diagnostics;
using System.Net;
using Utilities.ExternalFunctions;
using Utilities.Logging;
using Utilities.System;

namespace Utilities.Proxy
{
    public class ProxyUtils : IProxyUtils
    {
        private const string NullLogString = "(null)";

        /// <summary>
        /// The registry snapshot taken by the override; the reset writes it back and then clears
        /// it.
        /// </summary>
        private static SystemProxySettings _saveProxySettings;
        /// <summary>
        /// True only after ForceInternetProxyForDirect reported a write; the reset acts only when
        /// this is set.
        /// </summary>
        private static bool _settingsChanged;
        /// <summary>
        /// While this is set, a second override returns at once, so the first snapshot is not
        /// replaced by already forced values.
        /// </summary>
        private static bool _settingsChangeInProgress;
        /// <summary>
        /// Cache for GetProxy: once it is filled, the same proxy is returned for any URL until
        /// force is passed.
        /// </summary>
        private static bool _proxyRetrieved;
        private static IWebProxy _webProxy;

        private IProxyPac ProxyPac { get; }
        private IProxyHelper ProxyHelper { get; }
        private IProxySettings ProxySettings { get; }
        private ISysWebProxy SysWebProxy { get; }

        public ProxyUtils(IProxyPac proxyPac, IProxyHelper proxyHelper, IProxySettings proxySettings, ISysWebProxy sysWebProxy)
        {
            ProxyPac = proxyPac;
            ProxyHelper = proxyHelper;
            ProxySettings = proxySettings;
            SysWebProxy = sysWebProxy;
        }

        /// <summary>
        /// The first call, or any call with force, resolves and caches a proxy; later calls return
        /// the cache even for a different uriStr. A cached null still counts as retrieved, so it is
        /// not looked up again.
        /// </summary>
        public IWebProxy GetProxy(string uriStr, string proxyDescription, bool force = false)
        {
            if (!_proxyRetrieved || force)
            {
                LogUtils.LogInfo(string.Format("Getting new proxy for {0}, url = {1}, force = {2}.", proxyDescription, uriStr, force));
                _webProxy = GetProxyFromGlobalSettings(uriStr, proxyDescription);
                _proxyRetrieved = true;
            }
            return _webProxy;
        }

        /// <summary>
        /// Bypasses the cache: each call resolves afresh from the given settings and leaves the
        /// static cache untouched.
        /// </summary>
        public IWebProxy GetProxy(GlobalSettings globalSettings, string uriStr, string proxyDescription)
        {
            LogUtils.LogInfo("Getting new proxy with passed in global settings for " + proxyDescription + ", url = " + uriStr + ".");
            return GetProxyFromGlobalSettings(uriStr, proxyDescription, globalSettings);
        }

        /// <summary>
        /// A non-empty script URL decides alone, even when it yields no proxy. Otherwise a
        /// non-empty proxy address decides alone. Only when both are empty are the browser settings
        /// consulted, and only if getBrowserProxy is true. Exceptions are logged and become a null
        /// result.
        /// </summary>
        public WebProxy GetProxyUrl(string proxyScriptUrl, string proxyUrlAddr, string url, string proxyDescription, bool getBrowserProxy = true)
        {
            try
            {
                LogUtils.LogInfo(string.Format("Getting proxy for {0}, url = {1}, script = {2}, proxy url = {3}, get browser = {4}.",
                                    proxyDescription, url, proxyScriptUrl, proxyUrlAddr, getBrowserProxy));
                WebProxy proxy;
                if (!string.IsNullOrEmpty(proxyScriptUrl))
                {
                    var scriptProxy = ProxyPac.GetProxyForUrlUsingPac(url, proxyScriptUrl);
                    LogUtils.LogInfo("Proxy address " + (scriptProxy ?? NullLogString) + " retrieved from script file " + proxyScriptUrl +
                        " for " + proxyDescription + ", url " + url + ".");
                    if (!ProxyHelper.ValidProxyUrl(scriptProxy))
                    {
                        LogUtils.LogInfo("This is a non-proxy for " + proxyDescription + ", null returned.");
                        return null;
                    }
                    proxy = SysWebProxy.GetProxy(scriptProxy);
                    return proxy;
                }
                if (!string.IsNullOrEmpty(proxyUrlAddr))
                {
                    LogUtils.LogInfo("Proxy " + proxyUrlAddr + " specified for " + proxyDescription + ", url " + url + ".");
                    // A proxy address equal to the target URL, or a loopback address, means no
                    // proxy.
                    if (proxyUrlAddr.Equals(url) || !ProxyHelper.ValidProxyUrl(proxyUrlAddr))
                    {
                        LogUtils.LogInfo("This is an non-proxy for " + proxyDescription + ", null returned.");
                        return null;
                    }
                    proxy = SysWebProxy.GetProxy(proxyUrlAddr);
                    return proxy;
                }
                if (getBrowserProxy)
                {
                    LogUtils.LogInfo("Getting internet settings proxy for " + proxyDescription + ", url " + url + ".");
                    var systemProxy = ProxySettings.GetProxyFromBrowserSettings(url);
                    if (systemProxy != null)
                    {
                        LogUtils.LogInfo(proxyDescription + " uses proxy " + (systemProxy.Address == null ? NullLogString : systemProxy.Address.AbsoluteUri) + " from browser settings. ");
                        return systemProxy;
                    }
                    LogUtils.LogInfo("Internet settings returned a null proxy for " + proxyDescription + ", url " + url + ".");
                }
            }
            catch (Exception exception)
            {
                LogUtils.LogError(string.Format("Exception occurred retrieving proxy for {0}, url = {1}, script = {2}, proxy url = {3}, get browser = {4}.",
                                    proxyDescription, url, proxyScriptUrl, proxyUrlAddr, getBrowserProxy));
                LogUtils.LogError(exception);
            }
            LogUtils.LogInfo("Null proxy returned for " + proxyDescription + ".");
            return null;
        }

        public IWebProxy GetProxyFromGlobalSettings(string uriStr, string proxyDescription)
        {
            LogUtils.LogInfo("Getting proxy from global settings for " + proxyDescription + ", url = " + uriStr + ".");
            // The flags are checked in the order NoProxy, ManualProxy, ManualProxyScript, so a set
            // NoProxy wins; this overload then returns an empty WebProxy, whereas the overload
            // below returns null.
            if (GlobalSettingsUtils.NoProxy)
            {
                LogUtils.LogInfo("NoProxy specified for " + proxyDescription + ", url = " + uriStr + ", null returned.");
                return new WebProxy();
            }
            var proxyUrl = string.Empty;
            var scriptUrl = string.Empty;
            if (GlobalSettingsUtils.ManualProxy)
            {
                proxyUrl = ProxySettings.GetManualProxy();
                LogUtils.LogInfo("ManualProxy " + proxyUrl + " specified for " + proxyDescription + ", url = " + uriStr + ".");
            }
            else if (GlobalSettingsUtils.ManualProxyScript)
            {
                scriptUrl = GlobalSettingsUtils.ProxyScriptUrl;
                LogUtils.LogInfo("ManualProxyScript " + scriptUrl + " specified for " + proxyDescription + ", url = " + uriStr + ".");
            }
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // With ManualProxy set but no host, proxyUrl is empty, so GetProxyUrl falls through to
            // the browser step, which still runs only when the SystemProxy flag is set.
            var proxy = GetProxyUrl(scriptUrl, proxyUrl, uriStr, proxyDescription, GlobalSettingsUtils.SystemProxy);
            stopwatch.Stop();
            LogUtils.LogInfo(string.Format("Got {0} Proxy in {1} ms.", proxyDescription, stopwatch.ElapsedMilliseconds));
            return proxy;
        }

        /// <summary>
        /// Follows the same flow as above, driven by a single ProxySetting value, so only one mode
        /// can apply; NoProxy returns null, and browser settings are used only for SystemProxy.
        /// </summary>
        public IWebProxy GetProxyFromGlobalSettings(string uriStr, string proxyDescription, GlobalSettings globalSettings)
        {
            LogUtils.LogInfo("Getting proxy from passed in global settings for " + proxyDescription + ", url = " + uriStr + ".");
            if (globalSettings.ProxySetting == ProxySetting.NoProxy)
            {
                LogUtils.LogInfo("NoProxy specified for " + proxyDescription + ", url = " + uriStr + ", null returned.");
                return null;
            }
            var proxyUrl = string.Empty;
            var scriptUrl = string.Empty;
            if (globalSettings.ProxySetting == ProxySetting.ManualProxy)
            {
                proxyUrl = ProxySettings.GetManualProxy(globalSettings);
                LogUtils.LogInfo("ManualProxy " + proxyUrl + " specified for " + proxyDescription + ", url = " + uriStr + ".");
            }
            else if (globalSettings.ProxySetting == ProxySetting.ScriptProxy)
            {
                scriptUrl = globalSettings.ScriptUrl;
                LogUtils.LogInfo("ManualProxyScript " + scriptUrl + " specified for " + proxyDescription + ", url = " + uriStr + ".");
            }
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var proxy = GetProxyUrl(scriptUrl, proxyUrl, uriStr, proxyDescription, globalSettings.ProxySetting == ProxySetting.SystemProxy);
            stopwatch.Stop();
            LogUtils.LogInfo(string.Format("Got {0} Proxy in {1} ms.", proxyDescription, stopwatch.ElapsedMilliseconds));
            return proxy;
        }

        /// <summary>
        /// Snapshots the registry and forces the configured mode into it; only when something was
        /// written does it make the three WinINet calls. Exceptions are logged, not thrown.
        /// </summary>
        public void OverrideSystemProxySettingsForDirect()
        {
            if (_settingsChangeInProgress)
            {
                return;
            }
            try
            {
                _settingsChangeInProgress = true;
                LogUtils.LogInfo("Checking for system proxy settings override for Direct");
                _saveProxySettings = ProxySettings.SaveSystemProxySettings();
                _settingsChanged = ProxySettings.ForceInternetProxyForDirect();
                if (_settingsChanged)
                {
                    ExternWinInet.InternetInitializeAutoProxyDll(0);
                    ExternWinInet.InternetSetOption(IntPtr.Zero, 39, IntPtr.Zero, 0);
                    ExternWinInet.InternetSetOption(IntPtr.Zero, 37, IntPtr.Zero, 0);
                }
            }
            catch (Exception exception)
            {
                LogUtils.LogError(exception);
            }
        }

        /// <summary>
        /// Does nothing unless the override changed settings. When it did, it restores the
        /// snapshot, repeats the same WinINet calls and clears all three fields, so a later
        /// override can run.
        /// </summary>
        public void ResetSystemProxySettingsForDirect()
        {
            if (_settingsChanged)
            {
                if (_settingsChangeInProgress)
                {
                    LogUtils.LogInfo("Performing system proxy settings reset for Direct.");
                    ProxySettings.ResetSystemProxySettings(_saveProxySettings);
                    ExternWinInet.InternetInitializeAutoProxyDll(0);
                    ExternWinInet.InternetSetOption(IntPtr.Zero, 39, IntPtr.Zero, 0);
                    ExternWinInet.InternetSetOption(IntPtr.Zero, 37, IntPtr.Zero, 0);
                    _settingsChanged = false;
                    _settingsChangeInProgress = false;
                    _saveProxySettings = null;
                }
                else
                {
                    LogUtils.LogInfo("Settings change not in progress for Direct.");
                }
            }
        }

        public bool TestConnection(string uriStr)
        {
            return string.IsNullOrEmpty(uriStr);
        }
    }
}
