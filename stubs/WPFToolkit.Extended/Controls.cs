// Compile-only stand-in for the Extended WPF Toolkit up-down controls (Microsoft.Windows.Controls in WPFToolkit.Extended).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public enum DateTimeFormat { FullDateTime, ShortTime }

    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }

    public class IntegerUpDown : UpDownBase<int?>
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int?), typeof(IntegerUpDown), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int?), typeof(IntegerUpDown), null);
        public int? Minimum { get => (int?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public int? Maximum { get => (int?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    }

    public class DateTimeUpDown : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimeUpDown), null);
        public DateTimeFormat Format { get => (DateTimeFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    }
}
