// Stand-in for DevExpress.Mvvm.UI (behaviors, view services, converters, tree helper): working, only the members this project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            if (obj == AssociatedObject) return;
            AssociatedObject = obj;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviors of one element: attached to it when added, detached when removed.</summary>
    public class BehaviorCollection : ObservableCollection<Behavior>
    {
        readonly DependencyObject owner;

        public BehaviorCollection(DependencyObject owner) { this.owner = owner; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (Behavior b in e.OldItems) b.Detach();
            if (e.NewItems != null) foreach (Behavior b in e.NewItems) b.Attach(owner);
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (var b in this) b.Detach();
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null);

        public static BehaviorCollection GetBehaviors(DependencyObject d)
        {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null) d.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection(d));
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    /// <summary>A view service: while attached to an element, it is registered with the view model in that element's DataContext.</summary>
    public abstract class ServiceBase : Behavior<FrameworkElement>
    {
        ISupportServices registeredWith;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            Register(AssociatedObject.DataContext);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            Register(null);
            base.OnDetaching();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => Register(e.NewValue);

        void Register(object dataContext)
        {
            registeredWith?.ServiceContainer.UnregisterService(this);
            registeredWith = dataContext as ISupportServices;
            registeredWith?.ServiceContainer.RegisterService(this);
        }
    }

    public class CurrentWindowService : ServiceBase, ICurrentWindowService
    {
        public void Close() => (AssociatedObject as Window ?? Window.GetWindow(AssociatedObject))?.Close();
    }

    public class BooleanToVisibilityConverter : IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is bool b && b;
            if (Inverse) visible = !visible;
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is Visibility v && v == Visibility.Visible;
            return Inverse ? !visible : visible;
        }
    }

    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child)
        {
            for (var parent = Parent(child); parent != null; parent = Parent(parent))
                yield return parent;
        }

        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            if (parent == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var grandChild in GetVisualChildren(child)) yield return grandChild;
            }
        }

        static DependencyObject Parent(DependencyObject d) =>
            d == null ? null : d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
    }
}
