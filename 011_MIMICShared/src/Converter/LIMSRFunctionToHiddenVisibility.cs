using Utilities;

namespace MIMICShared.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// Converter that converts to Visibility.
    /// </summary>
    public class LIMSRFunctionToHiddenVisibility : BELDALORFunctionToHiddenVisibility
    {
        /// <summary>
        /// Function to convert an integer value into a visibility.
        /// Convert BELDALOR functions
        /// 1) If a function(LI,LIR,LIMSR)  argument is BELDALOR, and the BELDALOR status is '140'
        ///    return Hidden
        /// </summary>
        /// <param name="value">integer value.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">this parameter will determine return Visibility when Function is BELDALOR.</param>
        /// <param name="culture">Culture Info.</param>
        /// <returns>visibility.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The base check runs first with no function filter; only a Hidden result from it is
            // checked again against LIMSR, so any other result is returned as the base gave it.
            Visibility res = (Visibility)this.Convert(value, targetType, parameter, culture, AddinConstants.Functions.NO_FUNCTION);
            // A second call is made only here, so Visible or Collapsed from the first check is
            // never overridden.
            if (res == Visibility.Hidden)
                return this.Convert(value, targetType, parameter, culture, AddinConstants.Functions.LIMSR);

            return res;
        }
    }
}
