// Compile-only stand-in for DevExpress WPF layout control (DevExpress.Xpf.LayoutControl): only the members this project uses.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public enum LayoutGroupView { Group, GroupBox }

    public class LayoutGroup : StackPanel
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(LayoutGroup), null);
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(LayoutGroupView), typeof(LayoutGroup), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(LayoutGroup), null);

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public LayoutGroupView View { get => (LayoutGroupView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    public class LayoutControl : LayoutGroup { }

    public class FlowLayoutControl : LayoutControl { }

    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(LayoutItem), null);
        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    }
}
