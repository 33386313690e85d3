/*
 * Returns every value unchanged in both directions, so putting it into a binding leaves the bound
 * data exactly as it was.
 */
using System;
using System.Windows.Data;

namespace MIMICWPFLib.Converter
{
    public class DebugConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
