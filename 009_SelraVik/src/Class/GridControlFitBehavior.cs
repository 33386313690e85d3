/*
 * Attaches to a DevExpress GridControl and best-fits the TableView's columns when the bound
 * collection reports new items. It follows ItemsSource replacement, moving its CollectionChanged
 * handler from the old source to the new one, and removes all handlers on detach. Sources that
 * don't implement INotifyCollectionChanged are never watched.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using System.Collections.Specialized;
using System.Windows;

namespace SelraVik.Class
{
    /// <summary>
    /// Automatically fit columns in real-time if control has source update
    /// Row limitation is 100 for performance
    /// </summary>
    public class GridControlFitBehavior : Behavior<GridControl>
    {
        /// <summary>
        /// Compared with the number of items in one change notification, not with the grid's total
        /// row count.
        /// </summary>
        private static readonly int BESTFIT_COLUMNS_ROW_LIMITATION = 100;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.ItemsSourceChanged += AssociatedObject_ItemsSourceChanged;
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        /// <summary>
        /// Reassigning ItemsSource through null raises ItemsSourceChanged, so a source bound before
        /// the behavior attached also gets the collection handler.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var theObj = AssociatedObject.ItemsSource;
            AssociatedObject.ItemsSource = null;
            AssociatedObject.ItemsSource = theObj;
        }

        protected override void OnDetaching()
        {
            UnSubscribeCollectionChanged(AssociatedObject.ItemsSource);
            AssociatedObject.ItemsSourceChanged -= AssociatedObject_ItemsSourceChanged;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.OnDetaching();
        }

        /// <summary>
        /// Unsubscribing from a source that was never subscribed is a no-op for a standard event.
        /// </summary>
        void AssociatedObject_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            if (e.OldItemsSource != null)
            {
                UnSubscribeCollectionChanged(e.OldItemsSource);
            }

            if (e.NewItemsSource != null)
            {
                SubscribeCollectionChanged(e.NewItemsSource);
            }
        }

        public void SubscribeCollectionChanged(object source)
        {
            if ((source as INotifyCollectionChanged) != null)
                (source as INotifyCollectionChanged).CollectionChanged += notifyCollection_CollectionChanged;
        }

        public void UnSubscribeCollectionChanged(object source)
        {
            if ((source as INotifyCollectionChanged) != null)
                (source as INotifyCollectionChanged).CollectionChanged -= notifyCollection_CollectionChanged;
        }

        void notifyCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TableView tableView = AssociatedObject.View as TableView;
            BestFitColumns(tableView, e);
        }

        /// <summary>
        /// Fits only when the change carries fewer than 100 new items. Removals and resets carry no
        /// NewItems and never trigger a fit, and views other than TableView are ignored.
        /// </summary>
        private void BestFitColumns(TableView view, NotifyCollectionChangedEventArgs e)
        {
            if (view == null || e == null)
            {
                return;
            }

            if (e.NewItems != null && e.NewItems.Count < BESTFIT_COLUMNS_ROW_LIMITATION)
            {
                view.BestFitColumns();
            }
        }
    }
}
