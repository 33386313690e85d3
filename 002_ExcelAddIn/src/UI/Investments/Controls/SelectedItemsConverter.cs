/*
 * Converts a selected-items collection between the bound source and a control, and also acts as a
 * markup extension so XAML can create it inline. Convert copies the source into a List<object>;
 * ConvertBack rebuilds an ObservableCollection<HoldingData> from that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Collections.ObjectModel;
using ExcelAddIn.UI.Investments.ViewModels;
using ExcelAddIn.UI.Investments.Models;

namespace ExcelAddIn.UI.Investments.Controls
{
    public class SelectedItemsConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        #region Overrides

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself is what lets XAML use the converter as a markup
            // expression instead of a declared resource.
            return this;
        }

        #endregion Overrides

        #region IValueConverter Members

        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The cast relies on IEnumerable<T> covariance, so it works for sequences of
                // reference types but fails for value-type elements. The new list is a snapshot,
                // so later changes to the source are not seen through it.
                return new List<object>((System.Collections.Generic.IEnumerable<object>)value);
            }

            return null;
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<HoldingData> selectedItems = new ObservableCollection<HoldingData>();

            // A null value gives an empty collection rather than null. Any element that is not a
            // HoldingData makes the cast throw.
            List<object> list = (List<object>)value;
            if (list != null)
            {
                foreach (object item in list)
                {
                    selectedItems.Add((HoldingData)item);
                }
            }

            return selectedItems;
        }

        #endregion IValueConverter Members
    }
}
