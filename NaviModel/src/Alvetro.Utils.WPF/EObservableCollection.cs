using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Alvetro.Utils.WPF
{
    /// <summary>
    /// ObservableCollection whose change notifications can be switched off (UserSelectionControl
    /// creates its lists with notifications off and fills them before the view binds).
    /// </summary>
    public class EObservableCollection<T> : ObservableCollection<T>
    {
        public bool NotifyEnabled { get; set; } = true;

        public EObservableCollection() { }

        public EObservableCollection(bool notifyEnabled)
        {
            NotifyEnabled = notifyEnabled;
        }

        public EObservableCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>
        /// Reorders the items in place by the key (stable), then reports one reset.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            List<T> sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(keySelector).ToList()
                : Items.OrderByDescending(keySelector).ToList();
            Items.Clear();
            foreach (T item in sorted)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (NotifyEnabled)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (NotifyEnabled)
                base.OnPropertyChanged(e);
        }
    }
}
