using System.Net;

namespace Utilities.Proxy
{
    /// <summary>
    /// Rules that tell a usable proxy from a direct (loopback or empty) one.
    /// </summary>
    public interface IProxyHelper
    {
        bool ValidProxyUrl(string url);
        bool IsLocalHost(WebProxy proxy);
    }
}
