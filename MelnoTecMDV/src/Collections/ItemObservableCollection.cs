using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TorroNix.Collections
{
    /// <summary>
    /// An observable collection that also reports when a property of one of its elements changes
    /// (ItemPropertyChanged; the sender is the element).
    /// </summary>
    internal class ItemObservableCollection<T> : ObservableCollection<T>
    {
        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, T item)
        {
            // The replaced element is detached first, so it no longer raises events or stays
            // referenced by the handler.
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Detached before the base clear, since the Reset notification carries no old items.
            foreach (var item in this)
                Detach(item);
            base.ClearItems();
        }

        private void Attach(T item)
        {
            // Elements without INotifyPropertyChanged are kept but never reported. The same
            // instance added twice is subscribed twice and reported twice.
            if (item is INotifyPropertyChanged notify)
                notify.PropertyChanged += Item_PropertyChanged;
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notify)
                notify.PropertyChanged -= Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, new ItemPropertyChangedEventArgs(sender, e.PropertyName));
        }
    }
}
