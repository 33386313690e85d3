using System.Net;

namespace Utilities.Proxy
{
    /// <summary>
    /// Chooses the proxy for outgoing requests; resolved from UnityUtils.UnityContainer.
    /// </summary>
    public interface IProxyUtils
    {
        IWebProxy GetProxy(string uriStr, string proxyDescription, bool force = false);
        IWebProxy GetProxy(GlobalSettings globalSettings, string uriStr, string proxyDescription);
        WebProxy GetProxyUrl(string proxyScriptUrl, string proxyUrlAddr, string url, string proxyDescription, bool getBrowserProxy = true);
        IWebProxy GetProxyFromGlobalSettings(string uriStr, string proxyDescription);
        IWebProxy GetProxyFromGlobalSettings(string uriStr, string proxyDescription, GlobalSettings globalSettings);
        void OverrideSystemProxySettingsForDirect();
        void ResetSystemProxySettingsForDirect();
        bool TestConnection(string uriStr);
    }
}
