using System;
using System.Runtime.InteropServices;

namespace Utilities.ExternalFunctions
{
    /// <summary>
    /// WinINet imports that make changed Internet Settings take effect in the running process
    /// (option 39 = INTERNET_OPTION_SETTINGS_CHANGED, 37 = INTERNET_OPTION_REFRESH).
    /// </summary>
    public static class ExternWinInet
    {
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetInitializeAutoProxyDll(int dwReserved);
    }
}
