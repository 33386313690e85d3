using Utilities;

namespace MIMICShared.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using MIMICXLUIFunc.Models;

    /// <summary>
    /// Converts the status of a BELDALOR value to a Visibility: a value the user is not entitled to
    /// (status 140) is hidden, everything else is visible.
    /// </summary>
    public class BELDALORFunctionToHiddenVisibility : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(value, targetType, parameter, culture, AddinConstants.Functions.NO_FUNCTION);
        }

        /// <summary>
        /// value is the status (Status, its number or its text). The hidden state is the
        /// Visibility named by parameter ("Collapsed"), Hidden by default. With a function given,
        /// a not-entitled value is hidden only when the user lacks the advanced entitlement, which
        /// covers every function.
        /// </summary>
        protected object Convert(object value, Type targetType, object parameter, CultureInfo culture, AddinConstants.Functions function)
        {
            int status;
            if (value == null || !int.TryParse(value is Status ? ((int)(Status)value).ToString(CultureInfo.InvariantCulture) : value.ToString(), out status)
                || status != (int)Status.NOTENTITLED)
            {
                return Visibility.Visible;
            }

            if (function != AddinConstants.Functions.NO_FUNCTION && Helper.IsAdvancedEntitled)
            {
                return Visibility.Visible;
            }

            Visibility hidden;
            return parameter != null && Enum.TryParse(parameter.ToString(), true, out hidden) ? hidden : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
