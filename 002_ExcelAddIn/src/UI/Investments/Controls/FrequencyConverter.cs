/*
 * A one-way WPF converter that turns a ListOptionItem into a plural time-unit word. It looks up
 * the frequency code for the item's ShortName through Source.GetFrequency and maps that code to a
 * word.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using ExcelAddIn.UI.Investments.ViewModels;
using ExcelAddIn.UI.Investments.Models;


namespace ExcelAddIn.UI.Investments.Controls
{
    public class FrequencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // An empty string is the result for null, for anything that is not a ListOptionItem,
            // for an empty code and for any code not listed below.
            string fre = "";
            if ((value != null) && (value is ListOptionItem))
            {
                string shortName = (value as ListOptionItem).ShortName;
                string inputFrequency = Source.GetFrequency(shortName);
                if (string.IsNullOrEmpty(inputFrequency))
                {
                    fre = "";
                    return fre;
                }

                // The code is trimmed and upper-cased first, so " m" maps to "months". "1" and "D"
                // both give "days", and "S" gives an empty string, just like an unknown code.
                switch (inputFrequency.Trim().ToUpper())
                {
                    case "1":
                    case "D":
                        fre = "days";
                        break;
                    case "W":
                        fre = "weeks";
                        break;
                    case "M":
                        fre = "months";
                        break;
                    case "Q":
                        fre = "quarters";
                        break;
                    case "S":
                        fre = "";
                        break;
                    case "Y":
                        fre = "years";
                        break;
                }
            }
            return fre;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings are supported; a two-way binding that tries to write
            // back gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
