namespace Utilities.Proxy
{
    /// <summary>
    /// Runs a PAC script for a destination url.
    /// </summary>
    public interface IProxyPac
    {
        string GetProxyForUrlUsingPac(string destinationUrl, string pacUri);
    }
}
