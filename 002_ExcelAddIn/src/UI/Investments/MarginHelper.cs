/*
 * Defines an attached boolean property that gives a NavBarGroupControl a bottom margin of 5 when
 * its value changes, whether it is set from XAML or through SetIsMarginSet.
 */
using DevExpress.Xpf.NavBar;
using System.Windows;

namespace ExcelAddIn.UI.Investments
{
    public class MarginHelper
    {
        /// <summary>
        /// The default is false, so the callback first runs when the property is set to true;
        /// setting false again on an unchanged element does not invoke it.
        /// </summary>
        public static readonly DependencyProperty IsMarginSetProperty = DependencyProperty.RegisterAttached(
            "IsMarginSet",
            typeof(bool),
            typeof(MarginHelper),
            new PropertyMetadata(false, OnPropertyChabged));

        public static bool GetIsMarginSet(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMarginSetProperty);
        }

        public static void SetIsMarginSet(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMarginSetProperty, value);
        }

        /// <summary>
        /// The new value is not read, so a change from true back to false also applies the same
        /// margin.
        /// </summary>
        private static void OnPropertyChabged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NavBarGroupControl).Margin = new Thickness(0, 0, 0, 5);
        }
    }
}
