/*
 * A one-way converter that gives true for a positive int and false for zero or below.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ExcelAddIn.UI.Investments.Controls
{
    public class IntToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing with (int) throws for null or for any boxed type other than int.
            if ((int)value <= 0)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
