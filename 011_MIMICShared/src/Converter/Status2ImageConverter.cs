using System;
using System.Globalization;
using System.Windows.Data;
using MIMICShared.Images;
using Utilities;

namespace MIMICShared.Converter
{
    /// <summary>
    /// Convert Connection Status Text to Image
    /// </summary>
    public class Status2ImageConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Function to convert the connection status text to a status image
        /// </summary>
        /// <param name="value">the connection status text.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">not used.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>The status image, or an empty string when no image applies.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = string.Empty;
            try
            {
                string result = (string)value;
                if (string.IsNullOrEmpty(result))
                {
                    // Null or empty text falls through to the checks below; since null is guarded
                    // there, null ends in the red image, not an empty string.
                    retVal = string.Empty;
                }

                // Any status containing "success" in any case, for the current culture, shows the
                // green image, even when the text says more.
                if ((result != null) && (result.IndexOf("success", StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    retVal = ImageHelper.ConnectionStatusGreen;
                } 
                else if ((result != null) && result.Equals(AddinConstants.NO_CONNECT_TEXT))
                {
                    // The no-connection text shows no image rather than the red one, because it
                    // must match exactly, with case.
                    retVal = string.Empty;
                }
                else
                {
                    retVal = ImageHelper.ConnectionStatusRed;
                }
            }
            catch (Exception ex)
            {
                // A non-string value makes the cast throw; the error is logged and an empty string
                // is returned, so no image is shown.
                Helper.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Function to Convert back to the original value.
        /// </summary>
        /// <param name="value">the value to be converted back.</param>
        /// <param name="targetType">The target types.</param>
        /// <param name="parameter">paramter is not used.</param>
        /// <param name="culture">Culture Info.</param>
        /// <returns>The unchanged value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
