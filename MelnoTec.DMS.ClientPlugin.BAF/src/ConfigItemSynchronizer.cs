/*
 * Keeps an observable list of config items in step with a source list, matching entries by the id
 * string that idAccessor returns. Each batch removes and disposes the entries whose id no longer
 * appears in the source. Source items with unseen ids are converted into new entries. When
 * applyAction is given, entries that match are updated in place; otherwise they are left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

internal sealed class ConfigItemSynchronizer<T, TCfg> : BatchProcessor<T, TCfg> where T : class where TCfg : IConfigItem
{
    private readonly ObservableCollection<IConfigItem> _items;
    private readonly Func<T, string> _idAccessor;
    private readonly Action<T, TCfg>? _applyAction;


    public ConfigItemSynchronizer(IEnumerable<T> items, Func<T, string> idAccessor, Func<T, TCfg> copyToConfigFunc, Action<T, TCfg>? applyAction = null)
        : base(copyToConfigFunc)
    {
        _idAccessor = idAccessor;
        _applyAction = applyAction;
        _items = new ObservableCollection<IConfigItem>();
        ProcessItems(items);
    }

    public ObservableCollection<IConfigItem> GetItems()
    {
        return _items;
    }

    protected override void ProcessBatch(IEnumerable<T>? items)
    {
        // A null batch disposes every disposable entry and empties the list.
        if (items == null)
        {
            foreach (var d in _items.OfType<IDisposable>())
                d.Dispose();
            _items.Clear();
            return;
        }

        // remove deleted items
        foreach (var existing in _items.ToArray())
        {
            // The incoming items are enumerated once for each existing entry, and again for the
            // additions below.
            if (!items.Any(i => _idAccessor(i) == existing.Id))
            {
                _items.Remove(existing);
                if (existing is IDisposable d)
                    d.Dispose();
            }
        }

        foreach (var item in items)
        {
            // Example: with entries {a, b} and incoming {b, c}, a is removed and disposed, b is
            // updated through applyAction, and a converted c is appended. If an incoming id
            // repeats, the later item updates the entry just added.
            var existing = _items.FirstOrDefault(i => _idAccessor(item) == i.Id);
            if (existing == null)
            {
                var newItem = (IConfigItem)converter(item);
                _items.Add(newItem);
            }
            else if (_applyAction != null)
            {
                _applyAction(item, (TCfg)existing);                    
            }
        }
    }

    protected override void HandleItem(TCfg item)
    {
        // Appends the item directly, with no id check.
        GetItems().Add(item);
    }
}
