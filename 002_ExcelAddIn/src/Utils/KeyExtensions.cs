using System.Windows.Input;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Key filters of the number boxes of the formula wizards: their KeyDown handlers set Handled (refuse the key)
    /// when these return true, so they are true for every key a number box does not take. Digits and the keys that
    /// move or delete pass.
    /// </summary>
    public static class KeyExtensions
    {
        public static bool IsNotNumberKey(this Key key)
        {
            return !(IsDigit(key) || IsEditKey(key));
        }

        public static bool IsNotNumberKeyOrDot(this Key key)
        {
            return !(IsDigit(key) || IsEditKey(key) || key == Key.OemPeriod || key == Key.Decimal);
        }

        private static bool IsDigit(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        private static bool IsEditKey(Key key)
        {
            return key == Key.Back || key == Key.Delete || key == Key.Tab || key == Key.Enter
                || key == Key.Left || key == Key.Right || key == Key.Home || key == Key.End;
        }
    }
}
