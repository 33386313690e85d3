// Compile-only stand-in for DevExpress WPF bars (DevExpress.Xpf.Bars): only the members this project uses.
using System;
using System.Windows;

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public abstract class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BarItem), null);
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public event ItemClickEventHandler ItemClick;
    }

    public class BarButtonItem : BarItem { }

    public class BarLinkContainerItem : BarItem
    {
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(BarLinkContainerItem), null);
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    }
}
