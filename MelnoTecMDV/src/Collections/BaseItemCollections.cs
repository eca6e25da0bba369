using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TorroNix.SystemItems;

namespace TorroNix.Collections
{
	/// <summary>
	/// The children of an item as a view gets them: an observable list it disposes when it no
	/// longer shows them.
	/// </summary>
	internal interface IBaseItemCollection : IReadOnlyList<BaseItem>, INotifyCollectionChanged, IDisposable
	{
	}

	/// <summary>
	/// A plain list of items.
	/// </summary>
	internal class BaseItemCollection : ObservableCollection<BaseItem>, IBaseItemCollection
	{
		public BaseItemCollection()
		{
		}

		public BaseItemCollection(IEnumerable<BaseItem> items) : base(items)
		{
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A view of an item collection that the owner keeps; disposing the view calls the given
	/// action once (the owner may then let its collection go).
	/// </summary>
	internal class WrappedBaseItemCollection : ProjectedCollection<BaseItem, BaseItem>, IBaseItemCollection
	{
		private Action m_viewClosed;

		public WrappedBaseItemCollection(IEnumerable<BaseItem> items, Action viewClosed = null)
			: base(items, a => a)
		{
			m_viewClosed = viewClosed;
		}

		public override void Dispose()
		{
			base.Dispose();
			var viewClosed = m_viewClosed;
			m_viewClosed = null;
			viewClosed?.Invoke();
		}
	}

	/// <summary>
	/// The items of another collection that pass a filter; disposes that collection with itself when
	/// told to.
	/// </summary>
	internal class FilteredBaseItemCollection : ProjectedCollection<BaseItem, BaseItem>, IBaseItemCollection
	{
		private readonly bool m_disposeSource;

		public FilteredBaseItemCollection(IEnumerable<BaseItem> source, Func<BaseItem, bool> filter, bool disposeSource)
			: base(source, a => a, filter)
		{
			m_disposeSource = disposeSource;
		}

		public override void Dispose()
		{
			base.Dispose();
			if (m_disposeSource)
				(Source as IDisposable)?.Dispose();
		}
	}

	/// <summary>
	/// Items made from the elements of another observable collection (connections, plug-in items).
	/// </summary>
	internal class ProxyBaseItemCollection<T> : ProjectedCollection<T, BaseItem>, IBaseItemCollection
	{
		public ProxyBaseItemCollection(IEnumerable<T> source, Func<T, BaseItem> map)
			: base(source, map)
		{
		}
	}

	/// <summary>
	/// The items of several collections one after the other (a server's fixed folders, its plug-in
	/// items and its folders and files); disposing it disposes the item collections added to it.
	/// </summary>
	internal class CompositeBaseItemCollection : CompositeCollection<BaseItem>, IBaseItemCollection
	{
		private readonly List<IBaseItemCollection> m_owned = new List<IBaseItemCollection>();

		public void AddItemCollection(IBaseItemCollection items)
		{
			if (items == null)
				return;
			lock (m_owned)
				m_owned.Add(items);
			AddCollection(items);
		}

		public void Dispose()
		{
			IBaseItemCollection[] owned;
			lock (m_owned)
			{
				owned = m_owned.ToArray();
				m_owned.Clear();
			}
			foreach (var c in owned)
			{
				RemoveCollection(c);
				c.Dispose();
			}
		}
	}
}
