/*
 * Builds WebProxy objects, asks WinHTTP for a PAC script's proxy for a URL, reads the native last
 * error and parses URIs.
 */
using System;
using System.Net;
using Utilities.ExternalFunctions;
using Utilities.Logging;

namespace Utilities.System
{
    public class SysWebProxy : ISysWebProxy
    {
        /// <summary>
        /// BypassOnLocal is false, and UseDefaultCredentials follows the global setting on every
        /// proxy built here.
        /// </summary>
        public WebProxy GetProxy(string url) => new WebProxy(url, false) { UseDefaultCredentials = GlobalSettingsUtils.UseDefaultCr };

        public string GetProxyFromPac(string destinationUrl, string pacUri)
        {
            LogUtils.LogInfo("Getting proxy from pac file " + pacUri + " for url " + destinationUrl + ".");
            var hSession = ExternWinHttp.WinHttpOpen("User", 0, IntPtr.Zero, IntPtr.Zero, 0);
            var autoProxyOptions = new ExternWinHttp.WINHTTP_AUTOPROXY_OPTIONS {dwFlags = 0x0002, dwAutoDetectFlags = 0x0003, lpszAutoConfigUrl = pacUri, fAutoLoginIfChallenged = true};
            var proxyInfo = new ExternWinHttp.WINHTTP_PROXY_INFO();
            // The session handle is closed before returning; on failure an empty string is
            // returned, which ProxyPac treats as no proxy.
            var ret = ExternWinHttp.WinHttpGetProxyForUrl(hSession, destinationUrl, ref autoProxyOptions, ref proxyInfo);
            ExternWinHttp.WinHttpCloseHandle(hSession);
            return !ret ? string.Empty : proxyInfo.lpszProxy;
        }

        public int GetLastError() => ExternKernel32.GetLastError();

        /// <summary>
        /// Returns null and logs the exception, instead of throwing, when the string is not a valid
        /// URI.
        /// </summary>
        public Uri GetUri(string url)
        {
            try
            {
                return new Uri(url);
            }
            catch (Exception exception)
            {
                LogUtils.LogError(exception);
                return null;
            }
        }
    }
}
