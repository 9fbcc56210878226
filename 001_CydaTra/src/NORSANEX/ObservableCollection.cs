using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace NORSANEX
{
    /// <summary>
    /// An observable list (an IList, so its collection views can sort and filter it) whose
    /// content can also be replaced in one step.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Replaces every item with the given ones and raises a single Reset notification.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            CheckReentrancy();
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
