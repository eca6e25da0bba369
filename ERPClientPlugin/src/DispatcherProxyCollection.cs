/*
 * A read-only, change-notifying view of an ObservableCollection<Source> that keeps a transformed
 * copy as an ObservableCollection<T>. That copy is updated only on the dispatcher of the thread
 * that constructed the proxy. Each source change is queued to that dispatcher together with a
 * snapshot of the source. It is then applied to the local copy as a single-item insert, move,
 * removal or replacement, or as a full rebuild from the snapshot. Changes to the local copy are
 * forwarded to CollectionChanged subscribers with this proxy as sender, all reads go to the local
 * copy, and the IList mutators throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DispatcherProxyCollection<T, Source> : INotifyCollectionChanged, IList, ICollection, IEnumerable, IReadOnlyList<T>, IReadOnlyCollection<T>, IEnumerable<T>, IDisposable
    {
        /// <summary>
        /// Captured at construction, so the proxy must be created on the thread whose dispatcher
        /// should apply all updates.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private ObservableCollection<T> _localCollection;
        private ObservableCollection<Source> _wrappedCollection;
        /// <summary>
        /// Each source element is run through this once when it is copied, and the local copy holds
        /// the results rather than the source items.
        /// </summary>
        private Func<Source, T> transformFunction;

        /// <summary>
        /// CollectionChanged subscribers are kept here and called by
        /// localCollection_CollectionChanged. A handler added twice is held, and called, twice.
        /// </summary>
        private List<NotifyCollectionChangedEventHandler> wrappedHandlers = new List<NotifyCollectionChangedEventHandler>();

        public DispatcherProxyCollection(ObservableCollection<Source> wrappedCollection, Func<Source, T> transform)
        {
            this._wrappedCollection = wrappedCollection;
            this.transformFunction = transform;

            this._wrappedCollection.CollectionChanged += this.wrappedCollection_CollectionChanged;

            // The initial copy is built synchronously on the constructing thread from the source's
            // current contents.
            this._localCollection = new ObservableCollection<T>(_wrappedCollection.Select(transform));
            this._localCollection.CollectionChanged += this.localCollection_CollectionChanged;

        }

        /// <summary>
        /// Only detaches from the source, so the local copy and its subscribers remain and the
        /// proxy keeps serving its last contents. A second call returns early.
        /// </summary>
        public void Dispose()
        {
            if (this._wrappedCollection == null)
                return;
            this._wrappedCollection.CollectionChanged -= this.wrappedCollection_CollectionChanged;
            this._wrappedCollection = null;
        }

        private void wrappedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The source contents are snapshotted now on the source thread: a reset carries no
            // items, and changes that cannot be applied in place fall back to a rebuild; by the
            // time the queued call runs the source may already have changed again.
            Source[] forReset = _wrappedCollection.ToArray();

            // BeginInvoke queues the change without waiting, so queued changes are applied in the
            // order raised, but after the source thread has moved on.
            this._dispatcher.BeginInvoke(new Action(() =>
                                                        this.PerformCollectionChange(sender, e, forReset)
                                                   ));
        }

        /// <summary>
        /// Applies one queued change to the local copy. Single-item changes reuse the event's
        /// indices; for example, an Add of one item at NewStartingIndex 2 inserts the transformed
        /// item at 2. Multi-item changes, Reset, and a Replace whose old and new indices differ
        /// fall through to the rebuild. The method is virtual, so derived types can change how
        /// updates are applied.
        /// </summary>
        protected virtual void PerformCollectionChange(object sender, NotifyCollectionChangedEventArgs e, IEnumerable<Source> forReset)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null && e.NewItems.Count == 1)
                    {
                        this._localCollection.Insert(e.NewStartingIndex, this.transformFunction((Source)e.NewItems[0]));
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (e.NewItems != null && e.NewItems.Count == 1 && e.OldItems != null && e.OldItems.Count == 1)
                    {
                        this._localCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null && e.OldItems.Count == 1)
                    {
                        this._localCollection.RemoveAt(e.OldStartingIndex);
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null && e.NewItems.Count == 1 && e.OldItems != null && e.OldItems.Count == 1 && e.OldStartingIndex == e.NewStartingIndex)
                    {
                        this._localCollection[e.OldStartingIndex] = this.transformFunction((Source)e.NewItems[0]);
                        return;
                    }
                    break;
                default:
                    break;
            }
            // fallback to Reset
            this._localCollection.Clear();
            // The rebuild clears the copy and re-adds from the snapshot, so subscribers see one
            // Reset followed by one Add per item.
            foreach (var item in forReset)
                this._localCollection.Add(this.transformFunction(item));
        }

        public int Add(object value)
        {
            // Every IList mutator throws because the proxy only mirrors the source, so changes
            // must be made to the source collection.
            throw new InvalidOperationException();
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        public void Insert(int index, object value)
        {
            throw new InvalidOperationException();
        }

        public void Remove(object value)
        {
            throw new InvalidOperationException();
        }

        public void RemoveAt(int index)
        {
            throw new InvalidOperationException();
        }

        public T this[int index]
        {
            get
            {
                // Reads come from the local copy, so they reflect only the changes the dispatcher
                // has applied so far.
                return _localCollection[index];
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this._localCollection[index];
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public bool Contains(T value)
        {
            return _localCollection.Contains(value);
        }

        bool IList.Contains(object value)
        {
            return ((IList)_localCollection).Contains(value);
        }

        public int IndexOf(T value)
        {
            return _localCollection.IndexOf(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IList)_localCollection).IndexOf(value);
        }

        public int Count
        {
            get { return _localCollection.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this._localCollection.GetEnumerator();
        }

        #region not required members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_localCollection).GetEnumerator();
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            // Reported as read-only to match the throwing mutators. IsFixedSize is false because
            // the contents still change through the source.
            get { return true; }
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)_localCollection).CopyTo(array, index);
        }

        public void CopyTo(T[] array, int index)
        {
            _localCollection.CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        ///  Don't handle access via SyncRoot after DispatcherCollection update.
        /// </summary>
        public object SyncRoot
        {
            // Returns the local copy itself, which no update in this class locks.
            get { return _localCollection; }
        }
        #endregion

        /// <summary>
        /// Handlers are stored on the proxy rather than on the local copy, so events reach them
        /// with this proxy as sender. Removing a handler that was never added is ignored.
        /// </summary>
        event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add
            {
                this.wrappedHandlers.Add(value);
            }
            remove
            {
                if (this.wrappedHandlers.Contains(value))
                    this.wrappedHandlers.Remove(value);
            }
        }
        /// <summary>
        /// Runs on the dispatcher thread as each local change is made, and passes the local event
        /// args on unchanged.
        /// </summary>
        private void localCollection_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in this.wrappedHandlers)
                item(this, e);
        }
    }
}
