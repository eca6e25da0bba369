/*
 * Provides a read-only, observable view of an ObservableCollection<Source>, with each item
 * converted by the supplied transform. Change events from the source are applied to an inner
 * ObservableCollection<T>. The inner collection's own events are then relayed, with this view as
 * sender, to handlers subscribed through INotifyCollectionChanged. Single-item changes are
 * mirrored at the same index; any other change rebuilds the whole view. Every mutating IList
 * member throws, and Dispose stops tracking the source.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class ProxyCollection<T, Source> : INotifyCollectionChanged, IList, IReadOnlyList<T>, IDisposable
	{
		ObservableCollection<T> collection;
		readonly object syncRoot = new object();
		ObservableCollection<Source> sourceCollection;
		Func<Source, T> sourceTransform;
		/// <summary>
		/// Handlers attached through the explicit CollectionChanged event; each gets every
		/// inner-collection event.
		/// </summary>
		List<NotifyCollectionChangedEventHandler> hookedCollections = new List<NotifyCollectionChangedEventHandler>();

		public ProxyCollection(ObservableCollection<Source> wrappedCollection, Func<Source, T> transform)
		{
			this.sourceCollection = wrappedCollection;
			this.sourceTransform = transform;

			this.sourceCollection.CollectionChanged += PerformCollectionChange;
			this.collection = new ObservableCollection<T>(this.sourceCollection.Select(this.sourceTransform));
			this.collection.CollectionChanged += OnWrappedCollectionChanged;

			// Registers syncRoot with WPF so bound views lock it when reading this collection, the
			// same lock PerformCollectionChange holds while updating.
			BindingOperations.EnableCollectionSynchronization(this, syncRoot);
		}

		public void Dispose()
		{
			if (sourceCollection == null)
				return;
			
			// After Dispose the view keeps its last contents and stays readable; a second call
			// returns early.
			this.sourceCollection.CollectionChanged -= PerformCollectionChange;
			this.sourceCollection = null;
		}

		#region Performance Optimization of collection update

		/// <summary>
		/// Example: a source Add of one item at index 3 inserts transform(item) at 3. Multi-item
		/// changes, Reset, and a Replace whose old and new indexes differ all fall through to the
		/// rebuild below.
		/// </summary>
		protected virtual void PerformCollectionChange(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock (this.syncRoot)
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						if (e.NewItems != null && e.NewItems.Count == 1)
						{
							// Only the new item is transformed; existing converted items are kept
							// as they are.
							this.collection.Insert(e.NewStartingIndex, sourceTransform(((Source)e.NewItems[0])));
							return;
						}
						break;
					case NotifyCollectionChangedAction.Move:
						if (e.NewItems != null && e.NewItems.Count == 1 && e.OldItems != null && e.OldItems.Count == 1)
						{
							this.collection.Move(e.OldStartingIndex, e.NewStartingIndex);
							return;
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						if (e.OldItems != null && e.OldItems.Count == 1)
						{
							this.collection.RemoveAt(e.OldStartingIndex);
							return;
						}
						break;
					case NotifyCollectionChangedAction.Replace:
						if (e.NewItems != null && e.NewItems.Count == 1 && e.OldItems != null && e.OldItems.Count == 1 && e.OldStartingIndex == e.NewStartingIndex)
						{
							this.collection[e.OldStartingIndex] = sourceTransform(((Source)e.NewItems[0]));
							return;
						}
						break;
				}
				// The rebuild raises a Reset and then one Add per item, transforming every source
				// item again in source order.
				this.collection.Clear();
				foreach (var item in this.sourceCollection.ToArray())
					this.collection.Add(sourceTransform(item));
			}
		}

		#endregion

		public int Add(object value)
		{
			// The view changes only through its source; IsReadOnly reports true to match.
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
			get { return this.collection[index]; }
		}
		object IList.this[int index]
		{
			get { return this.collection[index]; }
			set { throw new InvalidOperationException(); }
		}

		public bool Contains(T value)
		{
			return this.collection.Contains(value);
		}
		bool IList.Contains(object value)
		{
			return ((IList)this.collection).Contains(value);
		}
		public int IndexOf(T value)
		{
			return this.collection.IndexOf(value);
		}
		int IList.IndexOf(object value)
		{
			return ((IList)this.collection).IndexOf(value);
		}
		public int Count
		{
			get { return this.collection.Count; }
		}
		public IEnumerator<T> GetEnumerator()
		{
			return this.collection.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)this.collection).GetEnumerator();
		}
		public bool IsFixedSize
		{
			get { return false; }
		}
		public bool IsReadOnly
		{
			get { return true; }
		}
		public void CopyTo(Array array, int index)
		{
			((ICollection)this.collection).CopyTo(array, index);
		}
		public void CopyTo(T[] array, int index)
		{
			this.collection.CopyTo(array, index);
		}
		public bool IsSynchronized
		{
			get { return false; }
		}
		public object SyncRoot
		{
			get { return this.collection; }
		}
		#region INotifyCollectionChanged Members

		event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
		{
			// Adding the same handler twice stores it twice, so it runs twice per change, and each
			// remove takes out one copy.
			add { this.hookedCollections.Add(value); }
			remove
			{
				if (this.hookedCollections.Contains(value))
				{
					this.hookedCollections.Remove(value);
				}
			}
		}
		void OnWrappedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The event arguments pass through unchanged, so their indexes are positions in this
			// view, which match the source for incremental changes.
			foreach (var handler in this.hookedCollections)
				handler(this, e);
		}
		#endregion
	}
}
