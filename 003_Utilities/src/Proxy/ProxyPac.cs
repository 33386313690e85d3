/*
 * Resolves a destination URL to a single proxy address through a PAC script, using the injected
 * web-proxy wrapper, and logs the outcome.
 */
using System;
using Utilities.Logging;
using Utilities.System;

namespace Utilities.Proxy
{
    public class ProxyPac : IProxyPac
    {
        private ISysWebProxy SysWebProxy { get; }

        public ProxyPac(ISysWebProxy sysWebProxy)
        {
            SysWebProxy = sysWebProxy;
        }

        public string GetProxyForUrlUsingPac(string destinationUrl, string pacUri)
        {
            var proxy = SysWebProxy.GetProxyFromPac(destinationUrl, pacUri);
            if (!string.IsNullOrEmpty(proxy))
            {
                LogUtils.LogInfo("Proxy " + proxy + " retrieved from pac file " + pacUri + " for url " + destinationUrl + ".");
                // The script may return a semicolon-separated list; only the first entry, trimmed,
                // is used, so "a:80; b:80" gives "a:80".
                var splitProxies = proxy.Split(';');
                if (splitProxies.Length != 0)
                {
                    return splitProxies[0].Trim();
                }
            }
            // Reached when the wrapper returns null or empty; the native last-error code is logged
            // and null is returned.
            LogUtils.LogError(string.Format("Error {0} retrieving proxy from pac file {1} for url {2}.", SysWebProxy.GetLastError(), pacUri, destinationUrl));
            return null;
        }
    }
}
