// Compile-only stand-in for DevExpress WPF navigation bar (DevExpress.Xpf.NavBar): only the members this project uses.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.NavBar
{
    public class NavBarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(NavBarItem), null);
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    [ContentProperty("Items")]
    public class NavBarGroup : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(NavBarGroup), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ObservableCollection<NavBarItem> Items { get; } = new ObservableCollection<NavBarItem>();
    }

    public class NavBarGroupControl : ContentControl { }

    public abstract class NavBarViewBase : Control
    {
        internal NavBarControl NavBar { get; set; }

        public void SelectItem(NavBarItem item) { if (NavBar != null) NavBar.SelectedItem = item; }

        /// <summary>The item or group that the event came from, or null.</summary>
        public NavBarItem GetNavBarItem(RoutedEventArgs e) => Find<NavBarItem>(e);
        public NavBarGroup GetNavBarGroup(RoutedEventArgs e) => Find<NavBarGroup>(e);

        static T Find<T>(RoutedEventArgs e) where T : class
        {
            for (var d = e.OriginalSource as DependencyObject; d != null; d = LogicalTreeHelper.GetParent(d))
                if (d is T t) return t;
            return null;
        }
    }

    public class ExplorerBarView : NavBarViewBase { }

    [ContentProperty("Groups")]
    public class NavBarControl : Control
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(NavBarViewBase), typeof(NavBarControl),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is NavBarViewBase v) v.NavBar = (NavBarControl)d; }));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(NavBarControl), null);

        public NavBarViewBase View { get => (NavBarViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ObservableCollection<NavBarGroup> Groups { get; } = new ObservableCollection<NavBarGroup>();
    }
}
