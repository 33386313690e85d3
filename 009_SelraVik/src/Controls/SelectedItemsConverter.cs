/*
 * Lets XAML bind a List<FeedFields> to a property that takes a List<object>, and converts back the
 * other way. Because ProvideValue returns the instance itself, it can be written inline as a
 * markup extension. Convert copies every item across. ConvertBack keeps only the FeedFields items.
 * A null input, or an input of another type, yields an empty list in both directions.
 */
using SelraVik.Class;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;

namespace SelraVik.Controls
{
    public class SelectedItemsConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as List<FeedFields>;
            var colList = new List<object>();
            if (list == null)
                return colList;
            foreach (FeedFields item in list)
            {
                colList.Add(item);
            }
            return colList;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var colList = value as List<object>;
            var list = new List<FeedFields>();
            if (colList == null)
                return list;
            foreach (object col in colList)
            {
                var feed = col as FeedFields;
                if (feed != null)
                    list.Add(feed);
            }

            return list;
        }
    }
}
