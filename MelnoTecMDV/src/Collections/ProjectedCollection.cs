using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TorroNix.Collections
{
	/// <summary>
	/// A read-only observable view of a source sequence: each source element is mapped once (the same
	/// source element keeps its mapped element) and filtered; the view follows the source's
	/// collection changes (when it raises them) and stops following it when disposed.
	/// </summary>
	internal class ProjectedCollection<TSource, T> : ObservableCollection<T>, IDisposable
	{
		private readonly IEnumerable<TSource> m_source;
		private readonly Func<TSource, T> m_map;
		private readonly Func<T, bool> m_filter;
		private Dictionary<object, T> m_mapped = new Dictionary<object, T>();
		private bool m_disposed;

		public ProjectedCollection(IEnumerable<TSource> source, Func<TSource, T> map, Func<T, bool> filter = null)
		{
			m_source = source ?? Enumerable.Empty<TSource>();
			m_map = map;
			m_filter = filter;
			if (m_source is INotifyCollectionChanged notify)
				notify.CollectionChanged += Source_CollectionChanged;
			Rebuild();
		}

		protected IEnumerable<TSource> Source => m_source;

		private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnSourceChanged();
		}

		protected virtual void OnSourceChanged() => Rebuild();

		/// <summary>
		/// Builds the view again from the source and tells the listeners that it was reset.
		/// </summary>
		protected void Rebuild()
		{
			var mapped = new Dictionary<object, T>();
			var items = new List<T>();
			lock (this)
			{
				foreach (var s in m_source.ToArray())
				{
					if (s == null)
						continue;
					if (!m_mapped.TryGetValue(s, out var t))
						t = m_map(s);
					mapped[s] = t;
					if (t != null && (m_filter == null || m_filter(t)))
						items.Add(t);
				}
				m_mapped = mapped;
				Items.Clear();
				foreach (var t in items)
					Items.Add(t);
			}
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public virtual void Dispose()
		{
			if (m_disposed)
				return;
			m_disposed = true;
			if (m_source is INotifyCollectionChanged notify)
				notify.CollectionChanged -= Source_CollectionChanged;
		}
	}

	/// <summary>
	/// Observable view of a source collection whose elements are turned into other elements.
	/// </summary>
	internal class ProxyCollection<T, TSource> : ProjectedCollection<TSource, T>
	{
		public ProxyCollection(IEnumerable<TSource> wrappedCollection, Func<TSource, T> transform)
			: base(wrappedCollection, transform)
		{
		}
	}

	/// <summary>
	/// A ProxyCollection that takes the source's changes on the UI thread (the source may change on any thread).
	/// </summary>
	internal class DispatcherProxyCollection<T, TSource> : ProxyCollection<T, TSource>
	{
		private readonly System.Windows.Threading.Dispatcher m_dispatcher = System.Windows.Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;

		public DispatcherProxyCollection(IEnumerable<TSource> wrappedCollection, Func<TSource, T> transform)
			: base(wrappedCollection, transform)
		{
		}

		protected override void OnSourceChanged()
		{
			if (m_dispatcher.CheckAccess())
				Rebuild();
			else
				m_dispatcher.BeginInvoke(Rebuild);
		}
	}

	/// <summary>
	/// One observable collection made of the elements of several observable collections, in the order
	/// they were added; it follows the changes of each of them.
	/// </summary>
	internal class CompositeCollection<T> : ObservableCollection<T>
	{
		private readonly List<IEnumerable> m_collections = new List<IEnumerable>();

		public void AddCollection(IEnumerable collection)
		{
			if (collection == null)
				return;
			lock (m_collections)
				m_collections.Add(collection);
			if (collection is INotifyCollectionChanged notify)
				notify.CollectionChanged += Part_CollectionChanged;
			Rebuild();
		}

		public void RemoveCollection(IEnumerable collection)
		{
			bool removed;
			lock (m_collections)
				removed = m_collections.Remove(collection);
			if (!removed)
				return;
			if (collection is INotifyCollectionChanged notify)
				notify.CollectionChanged -= Part_CollectionChanged;
			Rebuild();
		}

		public IEnumerable<IEnumerable> Collections
		{
			get { lock (m_collections) return m_collections.ToArray(); }
		}

		private void Part_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Rebuild();
		}

		/// <summary>An element added on its own is a part of one element, after the parts added so far.</summary>
		protected override void InsertItem(int index, T item) => AddCollection(new[] { item });

		/// <summary>Removes an element added on its own.</summary>
		protected override void RemoveItem(int index)
		{
			var item = this[index];
			IEnumerable part;
			lock (m_collections)
				part = m_collections.OfType<T[]>().FirstOrDefault(a => a.Length == 1 && Equals(a[0], item));
			if (part != null)
				RemoveCollection(part);
		}

		/// <summary>Drops all parts.</summary>
		protected override void ClearItems()
		{
			foreach (var c in Collections)
				if (c is INotifyCollectionChanged notify)
					notify.CollectionChanged -= Part_CollectionChanged;
			lock (m_collections)
				m_collections.Clear();
			Rebuild();
		}

		private void Rebuild()
		{
			lock (m_collections)
			{
				Items.Clear();
				foreach (var c in m_collections)
					foreach (var item in c.Cast<object>().ToArray())
						if (item is T t)
							Items.Add(t);
			}
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
