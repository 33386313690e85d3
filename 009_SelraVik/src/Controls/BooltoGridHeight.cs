/*
 * Maps a value whose text parses as true to a zero-height grid row, hiding it; false, null or
 * unparsable input gives a 26-unit row, with exceptions logged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MIMICShared;

namespace SelraVik.Controls
{
    public class BooltoGridHeight : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value, or text other than true/false, throws here and falls to the
                // default height.
                if (bool.Parse(value.ToString()))
                {
                    return new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            return new GridLength(26);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
