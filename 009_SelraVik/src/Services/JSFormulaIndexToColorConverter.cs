/*
 * Multi-binding converter that takes an index in value[0] and a PreviewItem in value[1] and gives
 * the matching palette brush, or transparent for a missing item, a function row, or an index that
 * is negative or not a boxed int.
 */
using SelraVik.Class;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

    namespace SelraVik.Services
    {
        public class JSFormulaIndexToColorConverter : MarkupExtension, IMultiValueConverter
        {
            public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
            {
                var index = -1;

                PreviewItem item = value[1] as PreviewItem;
                
                if (item == null || item.BasketRowIsFunction)
                {
                    return Brushes.Transparent;
                }

                try
                {
                    // The unboxing cast needs exactly a boxed int; anything else throws, is logged
                    // and leaves index at -1, so the result is transparent.
                    index = (int)value[0];
                }
                catch (Exception ex)
                {
                    MIMICShared.Helper.LogError($"Error occured in Covert, e={ex.Message}");
                }

                if (index >= 0)
                {
                    // Same wrap-around as JSFormulaComponent, e.g. index 8 gives palette entry 1.
                    index %= JSFormulaComponent.Colors.Count;
                    return JSFormulaComponent.Colors[index];
                }
                return Brushes.Transparent;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            public object ConvertBack(object[] value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                return this;
            }
        }
    }
