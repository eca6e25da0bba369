using TorroNix.SystemItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    /// <summary>
    /// Builds WinForms menu items from plugin actions and collects the actions that the configured
    /// plugins offer for a parent and a selection.
    /// </summary>
    class ActionHelpers
    {
        /// <summary>
        /// Erstellt ein ToolStripItem aus der Plugin-Aktion
        /// </summary>
        /// <param name="pwin">Parent-Window</param>
        /// <param name="act">Aktion</param>
        /// <returns>Einfuegbares Item</returns>
        static ToolStripItem CreateItemFromAction(IParentWindow pwin, IAction act)
        {
            // Separators also carry the action in Tag, so UpdateContextMenu removes them with the
            // other plugin items on the next refresh.
            if (act.IsSeparator)
            {
                return new ToolStripSeparator() { Tag = act };
            }

            var mi = new ToolStripMenuItem();
            mi.Name = act.Name;
            mi.Text = act.Name;
            mi.Enabled = act.IsEnabled;
            mi.Tag = act;
            // Exceptions from a plugin action are logged and shown in an error box, so they never
            // escape the click handler.
            mi.Click += (o, e) =>
            {
                try
                {
                    act.PerformAction();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(pwin, ex.Unwrap().Message);
                }
            };
            // Child actions are built recursively. An action with null or empty ChildActions
            // becomes a plain item.
            if (act.ChildActions!=null && act.ChildActions.Count() > 0)
            {    // Untermenü!
                mi.DropDownItems.AddRange(act.ChildActions.Select(a => CreateItemFromAction(pwin, a)).ToArray());
            }
            return mi;
        }

        /// <summary>
        /// Ersetzt die Aktionen im Kontext-Menü
        /// </summary>
        /// <param name="pwin"></param>
        /// <param name="menu">Menü-Entry der gefüllt werden soll</param>
        /// <param name="after">Die Aktions-Buttons werden nach diesem Entry eingefügt</param>
        /// <param name="actions">Plugin-Aktionen</param>
        /// <returns>true wenn mindestens ein menü-item eingefügt wurde</returns>
        public static bool UpdateContextMenu(ParentWindowEx pwin,ToolStripDropDown menu, ToolStripItem after, IEnumerable<IAction> actions)
        {
            // Every item whose Tag is an IAction came from an earlier call. Removing them first
            // keeps repeated refreshes from piling up duplicates. ToArray takes a copy because
            // Items changes inside the loop.
            foreach (ToolStripItem item in menu.Items.Cast<ToolStripItem>().Where(a => a.Tag is IAction).ToArray())
            {
                menu.Items.Remove(item);
            }

            // With null actions the old plugin items are still removed, so the menu is only
            // cleared.
            if (actions == null)
                return false;

            // Without a usable anchor, the actions are appended at the end. For example, with
            // after at index 2, they start at index 3 and keep their order.
            int index = menu.Items.Count;
            if (after != null && menu.Items.Contains(after))
            {
                index = menu.Items.IndexOf(after)+1;
            }

            bool actionAdded = false;
            foreach (IAction action in actions)
            {
                ToolStripItem toodlParent = CreateItemFromAction(pwin, action);
                if (toodlParent != null)
                {
                    menu.Items.Insert(index++, toodlParent);
                    actionAdded = toodlParent is ToolStripMenuItem;
                }
            }

            return actionAdded;
        }

        /// <summary>
        /// Erstellt aus einer Liste von Plugins Aktionen fuer die angegebenen Items
        /// und fuegt sie der Actions-Liste dazu hinzu.
        /// Es werden nur Plugins beruecksichtigt die fuer die Verbindung konfiguriert sind
        /// </summary>
        /// <param name="pwin">Parent-Window</param>
        /// <param name="items">Items fuer die die Aktion gelten soll(null fuer Parent)</param>
        /// <param name="parent">Parent-Element unter dem die Aktion gelten soll</param>
        /// <param name="actions">Resultierende Aktionen</param>
        public static void UpdatePluginActions(IParentWindow pwin,ViewActions actions,TorroNix.SystemItems.BaseItem parent, List<TorroNix.SystemItems.BaseItem> items,ItemVisibility itemVis)
        {

            IEnumerable<SystemConnection.AddonInfo> plugs= parent?.Connection?.Plugins;
            // If there is no connection or no configured plugin, actions stays unchanged.
            if (plugs?.Any()!=true)
                return; //Bevor wir etwas machen wird sichergestellt, dass ueberhaupt Plugins konfiguriert wurden.

            TorroNix.SystemItems.PluginItem pluginParent = parent as TorroNix.SystemItems.PluginItem;
            // A parent that is not a plugin item is wrapped so plugins get an ISystemItem. The
            // wrapper is disposed once every plugin has been asked.
            SystemItemWrapper wrapper = pluginParent == null ? new SystemItemWrapper(parent) : null;

            var context = new ActionHelpers.ActionContext()
            {
                ParentWindow = pwin,
                Parent = pluginParent?.Item ?? wrapper
            };

            context.ItemVisibility = itemVis;
            if (items!=null)
            {
                var pluginObjects = items.OfType<TorroNix.SystemItems.PluginItem>().Select(a => a.Item).ToArray();
                context.SelectedItems = pluginObjects;
                // Exclusive is true only when every selected item is a plugin item. An empty list
                // also counts as exclusive.
                context.Exclusive = pluginObjects.Length == items.Count;
            }

            IEnumerable<IAction> contextActions=null;
            IEnumerable<IToolbarAction> toolbarActions=null;
            
            foreach (var p in parent.Connection.Plugins)
            {
                p.Addon.GetActions(context, out contextActions, out toolbarActions);
                if (contextActions != null)
                {
                    actions.AdditionalActions.AddRange(contextActions);
                }
                if (toolbarActions!=null)
                {
                    actions.AdditionalToolbarActions.AddRange(toolbarActions);
                }
            }

            wrapper?.Dispose();
        }

        public class ActionContext : IActionContext
        {
            public IParentWindow ParentWindow { get; set; }
            
            public bool Exclusive { get; set; }

            public ItemVisibility ItemVisibility { get; set; }
            
            public ISystemItem Parent { get; set; }

            public IEnumerable<ISystemItem> SelectedItems { get; set; }
        }
    }
}
