/*
 * Extends BindingList<T> so WPF can listen through INotifyCollectionChanged while ListChanged
 * consumers keep working. Every change passes through OnListChanged, which turns the
 * ListChangedEventArgs into NotifyCollectionChangedEventArgs before the base event runs.
 * RemoveItem keeps the outgoing item in a field, because ItemDeleted arrives after the item has
 * left the list, and ConvertEventArgs reads that field to build the Remove args. PropertyChanged
 * is raised only through RaisePropertyChanged.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    using MelnoTec.Common;

    /// <summary>
    /// Our own version of ObservableBindingList.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableBindingList<T> : BindingList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Written by RemoveItem just before the base removal. It keeps the last removed item until
        /// the next removal.
        /// </summary>
        private T m_lastDeletedItem;

        public ObservableBindingList(IList<T> list)
            : base(list)
        {
        }

        public ObservableBindingList()
        {
        }

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// ItemChanged for a property is left out because WPF item changes go through each item's own
        /// PropertyChanged. Collection listeners are notified before the base ListChanged event.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // A whole-item replacement (ItemChanged with no descriptor) is still forwarded and
            // becomes a Reset, because ConvertEventArgs has no case for it.
            if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor == null)
            {
                CollectionChanged?.Invoke(this, ConvertEventArgs(e));
            }

            base.OnListChanged(e);
        }

        protected override void RemoveItem(int index)
        {
            // The check only guards the read. An out-of-range index still reaches the base call,
            // which throws.
            if (index >= 0 && index < Count)
            {
                this.m_lastDeletedItem = this[index];
            }

            base.RemoveItem(index);
        }

        private NotifyCollectionChangedEventArgs ConvertEventArgs(ListChangedEventArgs e)
        {
            try
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        // The added item is already in the list when ItemAdded fires, so indexing
                        // by NewIndex finds it.
                        return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this[e.NewIndex], e.NewIndex);
                    case ListChangedType.ItemDeleted:
                        // The item has already gone from the list, so the value stored by
                        // RemoveItem stands in for this[e.NewIndex].
                        return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this.m_lastDeletedItem, e.NewIndex);
                    case ListChangedType.ItemMoved:
                        return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[e.NewIndex], e.NewIndex, e.OldIndex);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            // Reset, ItemChanged and any exception raised while building the args all end here,
            // and listeners then reread the whole list.
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Maps a ListChangedType to the matching collection action, returning Reset for every
        /// unmatched type.
        /// </summary>
        private NotifyCollectionChangedAction ConvertAction(ListChangedType lct)
        {
            switch (lct)
            {
                case ListChangedType.ItemAdded:
                    return NotifyCollectionChangedAction.Add;
                case ListChangedType.ItemDeleted:
                    return NotifyCollectionChangedAction.Remove;
                case ListChangedType.ItemMoved:
                    return NotifyCollectionChangedAction.Move;
                case ListChangedType.Reset:
                    return NotifyCollectionChangedAction.Reset;
            }

            return NotifyCollectionChangedAction.Reset;
        }
        
        /// <summary>
        /// Sorts in place through an ArrayList wrapper. Items are written back by index, so
        /// listeners see a Reset for each write.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            var adapter = ArrayList.Adapter(this);
            // Wraps the delegate in the IComparer that ArrayList.Sort takes.
            var comparer = new ComparisonComparer<T>(comparison);
            adapter.Sort(comparer);
        }

        /// <summary>
        /// The list raises no PropertyChanged by itself, so callers use this method to announce a
        /// property name.
        /// </summary>
        public void RaisePropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
