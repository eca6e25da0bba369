/*
 * Keeps an observable menu list in step with a set of context objects matched by string id. Items
 * whose context disappeared are removed and disposed. New contexts get items from the converter,
 * and existing ones are optionally updated in place. The constructor builds the list and hands the
 * initial contexts to the base's ProcessItems.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

internal sealed class MenuItemSynchronizer<TContext, TMenuItem> : BatchProcessor<TContext, TMenuItem>
    where TContext : class
    where TMenuItem : IMenuItem
{
    private ObservableCollection<IMenuItem> menuItems;

    private Func<TContext, string> geContextId;

    private Action<TContext, TMenuItem> updateAction;

    public MenuItemSynchronizer(IEnumerable<TContext> contexts, Func<TContext, string> getContextId, Func<TContext, TMenuItem> createFunction, Action<TContext, TMenuItem> updateAction = null)
        : base(createFunction)
    {
        geContextId = getContextId;
        this.updateAction = updateAction;
        menuItems = [];
        ProcessItems(contexts);
    }

    public ObservableCollection<IMenuItem> GetMenuItems()
    {
        return menuItems;
    }

    protected override void ProcessBatch(IEnumerable<TContext> entries)
    {
        // A null batch clears the whole list and disposes every disposable item.
        if (entries == null)
        {
            foreach (var menuItem in menuItems.OfType<IDisposable>())
            {
                menuItem.Dispose();
            }

            menuItems.Clear();
            return;
        }

        // A snapshot is iterated, because items are removed from menuItems inside the loop.
        var itemsToRemove = menuItems.ToArray();

        foreach (var itemToRemove in itemsToRemove)
        {
            var hasEntry = entries.Any(e => geContextId(e) == itemToRemove.Id);
            if (!hasEntry)
            {
                menuItems.Remove(itemToRemove);
                if (itemToRemove is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        // Example: items A and B with entries B and C. A was removed above, B goes to
        // updateAction, and C is created by the converter and appended.
        foreach (var entry in entries)
        {
            var id = geContextId(entry);
            var menuItem = menuItems.FirstOrDefault(p => p.Id == id);

            if (menuItem == null)
            {
                IMenuItem newMenu = converter(entry);
                menuItems.Add(newMenu);
            }
            else if (updateAction != null)
            {
                updateAction(entry, (TMenuItem)menuItem);
            }
        }
    }

    protected override void HandleItem(TMenuItem menuItem)
    {
        GetMenuItems().Add(menuItem);
    }
}
