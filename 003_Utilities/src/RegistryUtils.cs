/*
 * Thin wrappers over the current user's registry hive plus a holder for proxy values; the key
 * returned by OpenCurrentUserRegistryKey belongs to the caller to dispose.
 */
using Microsoft.Win32;

namespace Utilities
{
    public static class RegistryUtils
    {
        /// <summary>
        /// OpenSubKey returns null for a missing path; only a key opened with openForEdit true
        /// accepts SetValue.
        /// </summary>
        public static RegistryKey OpenCurrentUserRegistryKey(string subPath, bool openForEdit = true)
        {
            return Registry.CurrentUser.OpenSubKey(subPath, openForEdit);
        }

        public static object GetValue(RegistryKey key, string valueName)
        {
            return key.GetValue(valueName);
        }

        public static void SetValue(RegistryKey key, string valueName, object value)
        {
            key.SetValue(valueName, value);
        }
    }

    public class SystemProxySettings
    {
        public int ProxyEnable { get; set; }

        public string AutoConfigUrl { get; set; }

        public string ProxyServer { get; set; }

        public string ProxyOverride { get; set; }
    }
}
