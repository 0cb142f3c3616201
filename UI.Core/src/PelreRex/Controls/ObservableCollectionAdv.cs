/*
 * Adds range insert and remove to ObservableCollection<T>, changing the backing list in one step
 * and raising a single reset notification instead of one event per item. Both range methods call
 * CheckReentrancy before touching Items and finish through OnReset.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PelreRex.Controls
{
    public class ObservableCollectionAdv<T> : ObservableCollection<T>
    {
        public void RemoveRange(int index, int count)
        {
            CheckReentrancy();
            var items = Items as List<T>;
            items.RemoveRange(index, count);
            OnReset();
        }

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckReentrancy();
            var items = Items as List<T>;
            items.InsertRange(index, collection);
            OnReset();
        }

        private void OnReset()
        {
            // Count and Item[] are the property names bindings listen to, and Reset tells
            // listeners to re-read the whole collection.
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
