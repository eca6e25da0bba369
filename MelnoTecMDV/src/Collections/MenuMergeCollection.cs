using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using TorroNix.HomeView.Models;

namespace TorroNix.Collections
{
    /// <summary>
    /// A page's menu made of the entries of all its sources: the visible ones, ordered by their group
    /// index and then by their SortIndex (entries of equal rank keep their order); it follows the
    /// sources and the entries' visibility.
    /// </summary>
    internal class MenuMergeCollection : ProjectedCollection<MenuItemModel, MenuItemModel>
    {
        private readonly CompositeCollection<MenuItemModel> m_source;

        public MenuMergeCollection(CompositeCollection<MenuItemModel> source)
            : base(source, a => a, a => a.IsVisible)
        {
            m_source = source;
            source.CollectionChanged += Source_Changed;
            Sort();
        }

        private void Source_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in m_source.ToArray())
            {
                PropertyChangedEventManager.RemoveHandler(item, Item_PropertyChanged, nameof(MenuItemModel.IsVisible));
                PropertyChangedEventManager.AddHandler(item, Item_PropertyChanged, nameof(MenuItemModel.IsVisible));
            }
            Sort();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) { Rebuild(); Sort(); }

        private void Sort()
        {
            var sorted = Items.Select((a, i) => new { a, i }).OrderBy(x => x.a.Index).ThenBy(x => x.a.SortIndex).ThenBy(x => x.i).Select(x => x.a).ToArray();
            if (sorted.SequenceEqual(Items))
                return;
            Items.Clear();
            foreach (var item in sorted)
                Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
