/*
 * Reads and writes proxy configuration. It resolves a proxy for a URL from the current user's
 * Internet settings and builds host:port strings from manual settings. It also saves, overwrites
 * and restores the Internet Settings registry values. SaveSystemProxySettings captures the four
 * values that ForceInternetProxyForDirect may overwrite, and ResetSystemProxySettings writes that
 * snapshot back, so the snapshot has to be taken before forcing and handed to the reset
 * afterwards. Proxy objects are built through the injected wrapper, so their credential setting is
 * applied in one place.
 */
using System;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Utilities.ExternalFunctions;
using Utilities.Logging;
using Utilities.System;

namespace Utilities.Proxy
{
    public class ProxySettings : IProxySettings
    {
        /// <summary>
        /// Static and filled by ref on each browser-settings lookup; if the native call throws, the
        /// struct keeps whatever an earlier call stored, or its default values on the first call.
        /// </summary>
        private static ExternWinHttp.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG _ieProxyConfig;

        private const string NullLogString = "(null)";

        private const string ProxyEnableValueName = "ProxyEnable";
        private const string AutoConfigUrlValueName = "AutoConfigURL";
        private const string ProxyServerValueName = "ProxyServer";
        private const string ProxyOverrideValueName = "ProxyOverride";

        /// <summary>
        /// The registry key that holds the four values named above; the same path is opened
        /// read-only for the snapshot and writable for changes.
        /// </summary>
        private const string InternetSettingsKeyName = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        private IProxyHelper ProxyHelper { get; }
        private IProxyPac ProxyPac { get; }
        private ISysWebProxy SysWebProxy { get; }

        public ProxySettings(IProxyHelper proxyHelper, IProxyPac proxyPac, ISysWebProxy sysWebProxy)
        {
            ProxyHelper = proxyHelper;
            ProxyPac = proxyPac;
            SysWebProxy = sysWebProxy;
        }

        /// <summary>
        /// Returns a proxy only when one was found, and null in every other case. When the user
        /// settings carry an auto-config script URL, the script's answer must be a non-loopback
        /// address. Otherwise the system proxy for the URL must differ from the URL itself and must
        /// not be loopback.
        /// </summary>
        public WebProxy GetProxyFromBrowserSettings(string url)
        {
            WebProxy proxy;
            var proxyFound = false;
            try
            {
                ExternWinHttp.WinHttpGetIEProxyConfigForCurrentUser(ref _ieProxyConfig);
            }
            catch (Exception e)
            {
                LogUtils.LogError("Exception occurred retrieving proxy config for current user, url = " + url + ".");
                LogUtils.LogError(e);
            }
            if (!string.IsNullOrEmpty(_ieProxyConfig.AutoConfigUrl))
            {
                LogUtils.LogInfo("Getting proxy using script for url = " + url + ".");
                // This proxy, built from the target URL itself, is what remains when the script
                // gives no usable address; in that case it is only logged, because proxyFound
                // stays false and null is returned.
                proxy = SysWebProxy.GetProxy(url);
                var urlProxy = ProxyPac.GetProxyForUrlUsingPac(url, _ieProxyConfig.AutoConfigUrl);
                LogUtils.LogInfo("Proxy address " + urlProxy + " returned from script for url = " + url + ".");
                if (ProxyHelper.ValidProxyUrl(urlProxy))
                {
                    proxy = SysWebProxy.GetProxy(urlProxy);
                    proxyFound = true;
                }
            }
            else
            {
                LogUtils.LogInfo("Getting system web proxy for url = " + url + ".");
                var uri = new Uri(url);
                var systemProxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);
                LogUtils.LogInfo("Get system web proxy returned " + (systemProxyUri == null ? NullLogString : systemProxyUri.AbsoluteUri) + " for url = " + url + ".");
                proxy = SysWebProxy.GetProxy(systemProxyUri?.AbsoluteUri);
                // The order matters: systemProxyUri is checked before proxy.Address is touched.
                // The system proxy returns the URL itself when that URL bypasses the proxy, which
                // the Equals test turns into "not found".
                if (systemProxyUri != null && !string.IsNullOrEmpty(systemProxyUri.AbsoluteUri) && !proxy.Address.Equals(uri) && !ProxyHelper.IsLocalHost(proxy))
                {
                    proxyFound = true;
                }
            }
            LogUtils.LogInfo((proxyFound ? "Valid proxy" : "Non-proxy") + " address " + (proxy.Address == null ? NullLogString : proxy.Address.AbsoluteUri) + " returned from system settings for url = " + url + ".");
            return !proxyFound ? null : proxy;
        }

        /// <summary>
        /// Builds the proxy string from the global settings: no host gives an empty string, and a
        /// host without a port gives the host alone; host "px" with port "8080" gives "px:8080".
        /// </summary>
        public string GetManualProxy()
        {
            string proxy;
            if (string.IsNullOrEmpty(GlobalSettingsUtils.ProxyHost))
            {
                proxy = string.Empty;
            }
            else if (string.IsNullOrEmpty(GlobalSettingsUtils.ProxyPort))
            {
                proxy = GlobalSettingsUtils.ProxyHost;
            }
            else
            {
                proxy = GlobalSettingsUtils.ProxyHost + ":" + GlobalSettingsUtils.ProxyPort;
            }
            return proxy;
        }

        /// <summary>
        /// Follows the same rules as the overload above, but reads Host and Port from the passed
        /// settings instead of the global ones.
        /// </summary>
        public string GetManualProxy(GlobalSettings globalSettings)
        {
            string proxy;
            if (string.IsNullOrEmpty(globalSettings.Host))
            {
                proxy = string.Empty;
            }
            else if (string.IsNullOrEmpty(globalSettings.Port))
            {
                proxy = globalSettings.Host;
            }
            else
            {
                proxy = globalSettings.Host + ":" + globalSettings.Port;
            }
            return proxy;
        }

        /// <summary>
        /// Writes the registry for the first mode that matches, checked in the order script,
        /// manual, no proxy. Returns true when something was written, and false, leaving the
        /// registry untouched, when no mode applies.
        /// </summary>
        public bool ForceInternetProxyForDirect()
        {
            var registryKey = RegistryUtils.OpenCurrentUserRegistryKey(InternetSettingsKeyName, true);
            if (GlobalSettingsUtils.ManualProxyScript)
            {
                // Script mode disables the fixed proxy and sets the script URL; ProxyServer and
                // ProxyOverride keep their current values.
                RegistryUtils.SetValue(registryKey, ProxyEnableValueName, 0);
                RegistryUtils.SetValue(registryKey, AutoConfigUrlValueName, GlobalSettingsUtils.ProxyScriptUrl);
                LogUtils.LogInfo("System proxy script set to " + GlobalSettingsUtils.ProxyScriptUrl + ".");
                return true;
            }
            if (GlobalSettingsUtils.ManualProxy)
            {
                var proxy = new StringBuilder();
                proxy.Append(GlobalSettingsUtils.ProxyHost);
                // The port is appended only when set, so host "px" with no port is written as
                // "px"; the fixed proxy is enabled, and ProxyOverride and AutoConfigURL are
                // cleared.
                if (!string.IsNullOrEmpty(GlobalSettingsUtils.ProxyPort))
                {
                    proxy.Append(":").Append(GlobalSettingsUtils.ProxyPort);
                }
                RegistryUtils.SetValue(registryKey, ProxyEnableValueName, 1);
                RegistryUtils.SetValue(registryKey, ProxyServerValueName, proxy.ToString());
                RegistryUtils.SetValue(registryKey, ProxyOverrideValueName, string.Empty);
                RegistryUtils.SetValue(registryKey, AutoConfigUrlValueName, string.Empty);
                LogUtils.LogInfo(string.Format("System proxy url set to {0}.", proxy));
                return true;
            }
            if (GlobalSettingsUtils.NoProxy)
            {
                // No-proxy mode disables the fixed proxy and clears ProxyOverride and
                // AutoConfigURL, leaving ProxyServer in place.
                RegistryUtils.SetValue(registryKey, ProxyEnableValueName, 0);
                RegistryUtils.SetValue(registryKey, ProxyOverrideValueName, string.Empty);
                RegistryUtils.SetValue(registryKey, AutoConfigUrlValueName, string.Empty);
                LogUtils.LogInfo("System proxy settings cleared.");
                return true;
            }
            LogUtils.LogInfo("System proxy not overwritten.");
            return false;
        }

        /// <summary>
        /// Takes a snapshot of the four registry values; a value that is absent keeps whatever
        /// default SystemProxySettings gives it.
        /// </summary>
        public SystemProxySettings SaveSystemProxySettings()
        {
            var registryKey = RegistryUtils.OpenCurrentUserRegistryKey(InternetSettingsKeyName, false);
            var proxySettings = new SystemProxySettings();
            var proxyEnable = RegistryUtils.GetValue(registryKey, ProxyEnableValueName);
            var proxyScript = RegistryUtils.GetValue(registryKey, AutoConfigUrlValueName);
            var proxyServer = RegistryUtils.GetValue(registryKey, ProxyServerValueName);
            var proxyOverride = RegistryUtils.GetValue(registryKey, ProxyOverrideValueName);
            if (proxyEnable != null)
            {
                // ResetSystemProxySettings later treats only the value 1 as enabled.
                proxySettings.ProxyEnable = Convert.ToInt32(proxyEnable);
            }
            if (proxyScript != null)
            {
                proxySettings.AutoConfigUrl = proxyScript.ToString();
            }
            if (proxyServer != null)
            {
                proxySettings.ProxyServer = proxyServer.ToString();
            }
            if (proxyOverride != null)
            {
                proxySettings.ProxyOverride = proxyOverride.ToString();
            }
            return proxySettings;
        }

        /// <summary>
        /// A null snapshot makes this a no-op. ProxyEnable is written as 1 only when the snapshot
        /// holds exactly 1, and as 0 for anything else. Null or empty strings are written back as
        /// empty strings, so absent values come back empty rather than deleted.
        /// </summary>
        public void ResetSystemProxySettings(SystemProxySettings saveProxySettings)
        {
            if (saveProxySettings == null)
            {
                return;
            }
            var registryKey = RegistryUtils.OpenCurrentUserRegistryKey(InternetSettingsKeyName, true);
            RegistryUtils.SetValue(registryKey, ProxyEnableValueName, saveProxySettings.ProxyEnable == 1 ? 1 : 0);
            RegistryUtils.SetValue(registryKey, ProxyServerValueName, string.IsNullOrEmpty(saveProxySettings.ProxyServer) ? string.Empty : saveProxySettings.ProxyServer);
            RegistryUtils.SetValue(registryKey, ProxyOverrideValueName, string.IsNullOrEmpty(saveProxySettings.ProxyOverride) ? string.Empty : saveProxySettings.ProxyOverride);
            RegistryUtils.SetValue(registryKey, AutoConfigUrlValueName, string.IsNullOrEmpty(saveProxySettings.AutoConfigUrl) ? string.Empty : saveProxySettings.AutoConfigUrl);
            LogUtils.LogInfo($"System proxy settings reset to: ProxyEnable = {saveProxySettings.ProxyEnable}, ProxyServer = {saveProxySettings.ProxyServer}, ProxyOverride = {saveProxySettings.ProxyOverride}, AutoConfigUrl = {saveProxySettings.AutoConfigUrl}.");
        }
    }
}
