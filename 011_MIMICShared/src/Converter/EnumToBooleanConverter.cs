namespace MIMICShared.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Binds a radio button to one value of an enum property: checked when the property holds the
    /// value named by the converter parameter; checking it sets that value.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && string.Equals(value.ToString(), parameter.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value && parameter != null) ? Enum.Parse(targetType, parameter.ToString(), true) : Binding.DoNothing;
        }
    }
}
