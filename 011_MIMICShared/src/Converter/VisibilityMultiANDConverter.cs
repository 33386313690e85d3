using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MIMICShared.Converter
{
    /// <summary>
    /// Multi-value converter used to make visiblity depends on multiple condition.
    /// </summary>
    public class VisibilityMultiANDConverter : IMultiValueConverter
    {
        /// <summary>
        /// Gets the operator of AND or OR. Default is AND.
        /// </summary>
        /// <param name="first">first boolean value.</param>
        /// <param name="second">second boolean value.</param>
        /// <returns>boolean value.</returns>
        protected virtual bool MultiOpr(bool first, bool second)
        {
            return first && second;
        }

        #region IMultiValueConverter Members

        /// <summary>
        /// Function to convert expression true/false to visibility
        /// </summary>
        /// <param name="values">the boolean values to be combined.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">not used.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>The converted visibility object.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no boolean values at all the result stays true, so an empty binding shows the
            // element.
            bool retVal = true;
            try
            {
                // A non-boolean first value is skipped, and the fold then starts from true; for OR
                // this makes the whole result Visible.
                if ((values.Length >= 1) && (values[0] is bool))
                {
                    retVal = (bool)values[0];
                }

                if (values.Length > 1)
                {
                    // Values are folded left to right through MultiOpr, so a subclass changes AND
                    // to OR by overriding only that method. Example: true, false, true gives
                    // Collapsed for AND and Visible for OR.
                    for (int index = 1; index < values.Length; index++)
                    {
                        // Values that are not bool, such as unset binding values, are ignored
                        // instead of counting as false.
                        if (values[index] is bool)
                        {
                            bool temp = (bool)values[index];
                            retVal = this.MultiOpr(retVal, temp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null values array lands here, and the method then returns Visible.
                Helper.LogError(string.Format("Error occured in Covert, e={0}", ex.Message));                
            }

            // False gives Collapsed rather than Hidden, so the element takes no layout space.
            return retVal ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Function to Convert back to the original boolean values.
        /// </summary>
        /// <param name="value">the bool values to be converted into.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">paramter is not used.</param>
        /// <param name="culture">Culture Info.</param>
        /// <returns>The orginal array of boolean values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack should never be called");
        }

        #endregion
    }
}
