/*
 * Wraps a raw integer window handle as an IWin32Window, the type WinForms APIs accept as an owner
 * window. Disposal zeroes the handle once and, on every call including from the finalizer, opens
 * the current user's Excel Resiliency StartupItems registry key for Helper.ExcelVersion and
 * deletes the first value whose text names a fixed add-in.
 */
using System;
using System.Windows.Forms;

namespace MIMICShared
{

    public class WindowHandleWrapper : IWin32Window, IDisposable
    {
        private IntPtr handle;
        private bool disposed = false;

        public WindowHandleWrapper(int WindowHandle)
        {
            handle = new IntPtr(WindowHandle);
        }

        ~WindowHandleWrapper()
        {
            // The finalizer path, Dispose(false), still runs the registry cleanup.
            Dispose(false);
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed == false)
            {
                handle = IntPtr.Zero;
            }
            disposed = true;
            // Sits outside the disposed check, so it runs on every Dispose call, not only the
            // first.
            RemoveResilencyStartupItems();
        }

        private void RemoveResilencyStartupItems()
        {
            try
            {
                var excelVersion = Helper.ExcelVersion;
                if (string.IsNullOrEmpty(excelVersion))
                {
                    return;
                }
                var relativePath = @"Software\Microsoft\Office\" + excelVersion + @"\Excel\Resiliency\StartupItems";
                var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(relativePath, true);
                if (regKey == null)
                {
                    return;
                }
                foreach (var keyName in regKey.GetValueNames())
                {
                    var valueBytes = regKey.GetValue(keyName);
                    // Values are decoded as UTF-16 text; a value that is not a byte array makes
                    // the cast throw, which ends the scan through the catch below.
                    var valueStr = System.Text.Encoding.Unicode.GetString((byte[])valueBytes);
                    // Case-insensitive search for the add-in name; the loop stops after deleting
                    // one matching value.
                    if (!string.IsNullOrEmpty(valueStr) && valueStr.IndexOf("Pelvefen Add-In".ToLower(), StringComparison.CurrentCultureIgnoreCase) > 0)
                    {
                        regKey.DeleteValue(keyName);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }
    }

}
