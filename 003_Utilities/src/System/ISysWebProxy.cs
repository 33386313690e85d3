using System;
using System.Net;

namespace Utilities.System
{
    /// <summary>
    /// Abstraction over WebProxy creation and the WinHTTP PAC lookup.
    /// </summary>
    public interface ISysWebProxy
    {
        WebProxy GetProxy(string url);
        string GetProxyFromPac(string destinationUrl, string pacUri);
        int GetLastError();
        Uri GetUri(string url);
    }
}
