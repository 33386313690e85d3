using System.Net;

namespace Utilities.Proxy
{
    /// <summary>
    /// Browser proxy settings and the current user's Internet Settings registry values.
    /// </summary>
    public interface IProxySettings
    {
        WebProxy GetProxyFromBrowserSettings(string url);
        string GetManualProxy();
        string GetManualProxy(GlobalSettings globalSettings);
        bool ForceInternetProxyForDirect();
        SystemProxySettings SaveSystemProxySettings();
        void ResetSystemProxySettings(SystemProxySettings saveProxySettings);
    }
}
