using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelraVik.Class
{
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
    {
        // Have to update notification calls to notify more than one item changed
        public void AddRange(IEnumerable<T> enumerable)
        {
            // Throws if a CollectionChanged handler is already changing this collection.
            CheckReentrancy();
            // The start index for the notification is the count before adding. For example, with 3
            // items, adding 2 reports them at index 3.
            int index = Count;
            List<T> added = new List<T>(enumerable);
            foreach (T item in added)
            {
                // Items are added to the inner list directly, so no event is raised per item, only
                // the single Add event below.
                Items.Add(item);
            }
            // The enumerable is enumerated only once, so the event reports exactly the items added.
            OnCollectionChanged(
              new NotifyCollectionChangedEventArgs(
            NotifyCollectionChangedAction.Add,
            added,
            index));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

        }
    }

}
