namespace Utilities.Proxy
{
    /// <summary>
    /// The proxy mode chosen in the settings. The member names are written to and read from
    /// GlobalSettings.txt.
    /// </summary>
    public enum ProxySetting
    {
        NoProxy,
        SystemProxy,
        ScriptProxy,
        ManualProxy
    }
}
