using ExcelDna.Integration;
using System;
using System.Windows.Forms;

namespace ExcelAddIn.Utils
{
    public class MessageBoxHelper
    {
        #region Show message box

        /// <summary>
        /// Lets Excel's window handle act as the owner, so the box is modal to Excel.
        /// </summary>
        private class Win32WindowWrapper : IWin32Window
        {
            private readonly IntPtr _handle;

            public Win32WindowWrapper(IntPtr handle)
            {
                _handle = handle;
            }
            public IntPtr Handle { get { return _handle; } }
        }

        public static void ShowMessageBox(string text, string caption)
        {
            System.Windows.Forms.MessageBox.Show(new Win32WindowWrapper(ExcelDnaUtil.WindowHandle), text, caption);
        }
        #endregion
    }
}
