/*
 * Combines the bool entries of a WPF multi-binding into one bool with MultiOpr, which is logical
 * AND here and can be replaced by a subclass. Entries of any other type are skipped, and
 * ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using Utilities;

namespace MIMICShared.Converter
{
    public class BooleanMultiANDConverter : IMultiValueConverter
    {
        protected virtual bool MultiOpr(bool first, bool second)
        {
            return first && second;
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts at true, so an empty array, or one with no bools at all, yields true. A
            // non-bool first entry leaves true as the seed for the later entries.
            bool ret = true;
            // A null values array throws inside the try, the error is logged, and the initial true
            // is returned.
            try
            {
                if (values.Length >= 1 && values[0] is bool)
                {
                    ret = (bool)values[0];
                }
                if (values.Length > 1)
                {
                    for (int i = 1; i < values.Length; i++)
                    {
                        if (values[i] is bool)
                        {
                            var v = (bool)values[i];
                            ret = MultiOpr(ret, v);
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                Helper.LogError(string.Format("Error occured in Covert, e={0}", exp.Message));
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack should never be called");
        }
        #endregion
    }
}
