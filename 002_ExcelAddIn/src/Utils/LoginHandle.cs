using System;

namespace ExcelAddIn.Utils
{
    public class LoginHandle
    {
        /// <summary>
        /// Set by the UI layer; when it is null, login results are dropped.
        /// </summary>
        public static Action<bool> HandleAfterLogin { get; set; }
        /// <summary>
        /// For WinForm & WPF
        /// </summary>
        public static void CheckLoginStatus(bool loginSuccess)
        {
            HandleAfterLogin?.Invoke(loginSuccess);
        }
    }
}
