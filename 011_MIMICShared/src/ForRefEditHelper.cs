using System;
using System.Runtime.InteropServices;
using System.Windows;
using NetOffice;
using NetOffice.ExcelApi;

namespace MIMICShared
{
    /// <summary>
    /// Range picking from the option windows (the part of a RefEdit control): the windows step
    /// aside, Excel's range input box takes the user's selection, and the windows come back. Also
    /// releases the Excel objects the report templates hold.
    /// </summary>
    public static class ForRefEditHelper
    {
        /// <summary>
        /// Excel's InputBox Type for a cell reference: the box returns a Range, or false when
        /// cancelled.
        /// </summary>
        private const int InputBoxTypeRange = 8;

        /// <summary>
        /// Hides the option window and its owner so the sheet can be seen and selected.
        /// </summary>
        public static void hideWindow(Window owner, Window current)
        {
            if (current != null) current.Visibility = Visibility.Hidden;
            if (owner != null) owner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the owner and the option window again, in that order.
        /// </summary>
        public static void restoreWindow(Window owner, Window current)
        {
            if (owner != null) owner.Visibility = Visibility.Visible;
            if (current != null) current.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lets the user select cells in Excel, starting from defaultAddress. Returns the address
        /// of the selection (e.g. "$A$1:$B$3"), or an empty string when the box was cancelled.
        /// </summary>
        public static string PromptForRangeAddress(string title, string prompt, string defaultAddress)
        {
            var result = Helper.ExcelApp.InputBox(prompt, title, defaultAddress, Type.Missing, Type.Missing, Type.Missing, Type.Missing, InputBoxTypeRange);
            var range = result as Range;
            if (range == null)
            {
                return string.Empty;
            }
            var address = range.Address;
            range.Dispose();
            return address;
        }

        /// <summary>
        /// Releases an Excel object (a NetOffice wrapper or a raw COM object); null is ignored.
        /// </summary>
        public static void MRCO(object obj)
        {
            try
            {
                var comObject = obj as COMObject;
                if (comObject != null)
                {
                    comObject.Dispose();
                }
                else if (obj != null && Marshal.IsComObject(obj))
                {
                    Marshal.ReleaseComObject(obj);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
    }
}
