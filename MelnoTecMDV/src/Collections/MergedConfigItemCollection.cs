using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Collections
{
    /// <summary>
    /// The plug-ins' configuration items as one list: items with the same Id (a page several plug-ins add to) stand
    /// once, their child items merged the same way; it follows the source's changes.
    /// </summary>
    internal class MergedConfigItemCollection : ProjectedCollection<IConfigItem, IConfigItem>
    {
        public MergedConfigItemCollection(IEnumerable<IConfigItem> source)
            : base(new MergedSource(source), a => a)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            ((MergedSource)Source).Dispose();
        }

        /// <summary>The source grouped by Id: a single item as it is, several as one MergedConfigItem.</summary>
        private class MergedSource : ProjectedCollection<IConfigItem, IConfigItem>
        {
            private readonly IEnumerable<IConfigItem> m_items;
            private readonly Dictionary<string, MergedConfigItem> m_merged = new Dictionary<string, MergedConfigItem>();

            public MergedSource(IEnumerable<IConfigItem> items)
                : base(items, a => a)
            {
                m_items = items;
                Merge();
            }

            protected override void OnSourceChanged()
            {
                base.OnSourceChanged();
                Merge();
            }

            private void Merge()
            {
                var merged = new List<IConfigItem>();
                foreach (var group in Items.ToArray().GroupBy(a => a.Id))
                {
                    var parts = group.ToArray();
                    if (parts.Length == 1)
                    {
                        merged.Add(parts[0]);
                        continue;
                    }
                    if (!m_merged.TryGetValue(group.Key ?? string.Empty, out var item) || !item.Parts.SequenceEqual(parts))
                        m_merged[group.Key ?? string.Empty] = item = new MergedConfigItem(parts);
                    merged.Add(item);
                }
                Items.Clear();
                foreach (var item in merged)
                    Items.Add(item);
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }
    }

    /// <summary>
    /// Items of several plug-ins with one Id: name, icon, order and editor of the first that has them, the children of
    /// all; events of every part are passed on.
    /// </summary>
    internal class MergedConfigItem : IConfigItem
    {
        private readonly CompositeCollection<IConfigItem> m_children = new CompositeCollection<IConfigItem>();

        public MergedConfigItem(IConfigItem[] parts)
        {
            Parts = parts;
            foreach (var part in parts)
                m_children.AddCollection(part.ChildItems);
            ChildItems = new MergedConfigItemCollection(m_children);
        }

        public IConfigItem[] Parts { get; }

        public string Id => Parts[0].Id;

        public string Name => Parts.Select(a => a.Name).FirstOrDefault(a => !string.IsNullOrEmpty(a));

        public string ImageName => Parts.Select(a => a.ImageName).FirstOrDefault(a => !string.IsNullOrEmpty(a));

        public int SortIndex => Parts.Select(a => a.SortIndex).FirstOrDefault(a => a != 0);

        public ObservableCollection<IConfigItem> ChildItems { get; }

        public IConfigItemControlWrapper ControlWrapper => Parts.Select(a => a.ControlWrapper).FirstOrDefault(a => a != null);

        public event EventHandler UpdateItem
        {
            add { foreach (var part in Parts) part.UpdateItem += value; }
            remove { foreach (var part in Parts) part.UpdateItem -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { foreach (var part in Parts) part.PropertyChanged += value; }
            remove { foreach (var part in Parts) part.PropertyChanged -= value; }
        }
    }
}
