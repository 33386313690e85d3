/*
 * Wraps a bound string in a SearchParameter of type Add for use in a binding; converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using MIMICWPFLib.Model;

namespace MIMICWPFLib.Converter
{
    internal class AddToBasketConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string gives a parameter whose Text is null, rather than an
            // exception.
            return new SearchParameter() { Text = value as string, Type = SearchType.Add };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
