using System;
using System.Net;

namespace Utilities.Proxy
{
    public class ProxyHelper : IProxyHelper
    {
        private const string LocalUrl = "127.0.0.1";
        private const string LocalHost = "localhost";

        public bool ValidProxyUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && !url.Equals(LocalUrl) && !url.Equals(LocalHost, StringComparison.CurrentCultureIgnoreCase);
        }

        public bool IsLocalHost(WebProxy proxy)
        {
            // Only the host part is compared, so a loopback host with any port or scheme still
            // counts as local.
            return proxy != null && proxy.Address != null &&
                   (proxy.Address.Host.Equals(LocalUrl) || proxy.Address.Host.Equals(LocalHost, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
