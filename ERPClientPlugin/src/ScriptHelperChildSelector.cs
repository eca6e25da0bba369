/*
 * Works out the child nodes of each kind of node in an ERP element tree, so a tree view can expand
 * items on demand. SelectChildren tests the runtime type of the parent item in a fixed order and
 * hands it to one of the GetChildren overloads. Those overloads build new tree items from the
 * item's element cache, dialog, view, configuration or script data. The overloads also call each
 * other: script nodes go through the ScriptContainerTreeItem overload, table-like nodes through
 * the table/field overload, and control template properties recurse into hidden sub-controls. Only
 * AllowInterfaces and IgnoreTableIDs shape the output, and only for application nodes; where
 * nothing applies, many paths return null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI.Native;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Child-Selektor für die Suchergebnis-Anzeige.
    /// </summary>
    class ScriptHelperChildSelector : IChildNodesSelector
    {
        /// <summary>
        /// Gibt an, ob Interfaces abgefragt werden sollten.
        /// </summary>
        public bool AllowInterfaces { get; set; }

        /// <summary>
        /// Die IDs der Tabellen, die ignorier werden sollen (aus der Gruppe)
        /// </summary>
        public IEnumerable<int> IgnoreTableIDs { get; set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ScriptHelperChildSelector() { }

        /// <summary>
        /// Gibt die Children für die TreeViewItems zurück
        /// </summary>
        /// <param name="item">Das übergeordnete Item, für das eine Childs zurück gegeben werden sollen.</param>
        /// <returns></returns>
        public System.Collections.IEnumerable SelectChildren(object item)
        {
            #region Data Access Model

            // Branches are tested top to bottom, so an item whose type passes more than one `is`
            // check is handled by the first matching branch.
            if (item is ERPAppTreeItem)
            {
                var appItem = item as ERPAppTreeItem;
                // Keeps the application's tables whose Id is not in IgnoreTableIDs (a null set
                // keeps all), sorts them by display name and wraps each as a table node. For
                // example, ids 3, 5 and 7 with IgnoreTableIDs {5} give nodes for 3 and 7. ToList
                // makes a concrete list so interfaces can be appended below.
                var childList = appItem.ElementCache.GetApplicationTables(appItem.Application.Id).Where(a => IgnoreTableIDs == null || !IgnoreTableIDs.Contains(a.Id)).OrderBy(a => a.DisplayName).Select(a => new MgmtTableWrapper(a, appItem.ElementCache)).Select(a => (ERPTreeItem)new ERPTableTreeItem(a, false)).ToList();

                // ggf. Interfaces hinzufügen
                if (AllowInterfaces)
                {
                    // Interfaces are sorted only among themselves and appended after all tables,
                    // so tables always come before interfaces whatever their names.
                    childList.AddRange(appItem.ElementCache.GetApplicationInterfaces(appItem.Application.Id).OrderBy(a => a.DisplayName).Select(a =>new MgmtInterfaceWrapper(a, appItem.ElementCache)).Select(a => (ERPTreeItem)new ERPInterfaceTreeItem(a)));
                }

                return childList;
            }
            else if (item is ERPTableTreeItem)
            {
                var tableItem = item as ERPTableTreeItem;
                // Default arguments list the non-system fields and add a system group node if the
                // table has any system fields.
                return GetChildren(tableItem.Table, tableItem.ElementCache);
            }
            else if (item is ERPInterfaceTreeItem)
            {
                var ifcItem = item as ERPInterfaceTreeItem;
                // The interface wrapper goes through the same overload as tables, so interfaces
                // expand exactly like tables.
                return GetChildren(ifcItem.Interface, ifcItem.ElementCache);
            }
            else if (item is ERPTableColumnTreeItem)
            {
                // zusammenfassung untersichten
                var erpItem = item as ERPTableColumnTreeItem;
                // A system group node lists only the system fields of its table, with no parent
                // column.
                if (erpItem.IsSystemGroup)
                {
                    return GetChildren(erpItem.Table, erpItem.ElementCache, null, true);
                }
                else
                {
                    // A regular column expands only if it references another table; its children
                    // are that table's fields with this column as their parent. Other columns fall
                    // through to the final null.
                    var columnRef = erpItem.Column.ReferencedTable;
                    if (columnRef != null)
                    {
                        return GetChildren(columnRef, erpItem.ElementCache, erpItem);
                    }
                }
            }
            else if (item is DialogCurrentEntityItem)
            {
                return GetChildren(item as DialogCurrentEntityItem);
            }
            else if (item is DialogControlRootItem)
            {
                return GetChildren(item as DialogControlRootItem);
            }
            else if (item is DialogFieldRootItem)
            {
                return GetChildren(item as DialogFieldRootItem);
            }
            else if (item is DialogFieldItem)
            {
                return GetChildren(item as DialogFieldItem);
            }
            else if (item is DialogControlItem)
            {
                return GetChildren(item as DialogControlItem);
            }
            else if (item is ERPConfigTreeItem)
            {
                var config = item as ERPConfigTreeItem;
                // Comparing with true treats a null Item like a non-group, so only group entries
                // that have sub-items expand.
                if (config.Item?.IsGroup == true)
                { 
                    var group = config.Item as ApplicationConfigParameterGroup;
                    if(group != null && group.SubItems !=null)
                    {
                        // Child configuration nodes reuse the parent's element cache; the Select
                        // is lazy, so each enumeration creates new node objects.
                        return group.SubItems.Select(a => new ERPConfigTreeItem(a, config.ElementCache));
                    }
                }
            }
            else if (item is VirtualGroupContainerTreeItem)
            {
                return GetChildren(item as VirtualGroupContainerTreeItem);
            }
            else if (item is ScriptTreeItem)
            {
                return GetChildren(item as ScriptTreeItem);
            }
            else if (item is ScriptClassTreeItem)
            {
                return GetChildren(item as ScriptClassTreeItem);
            }
            else if (item is DialogFieldActionRootItem)
            {
                return GetChildren(item as DialogFieldActionRootItem);
            }
            else if (item is DialogFieldFieldRootItem)
            {
                return GetChildren(item as DialogFieldFieldRootItem);
            }
            else if (item is DialogFieldScriptRootItem)
            {
                return GetChildren(item as DialogFieldScriptRootItem);
            }
            else if (item is DialogToolbarRootItem)
            {
                return GetChildren(item as DialogToolbarRootItem);
            }
            else if (item is DialogPreviewRootItem)
            {
                return GetChildren(item as DialogPreviewRootItem);
            }
            else if (item is DialogPreviewFieldItem)
            {
                return GetChildren(item as DialogPreviewFieldItem);
            }
            else if (item is DialogPreviewItem)
            {
                return GetChildren(item as DialogPreviewItem);
            }
            else if (item is ControlTemplateRootItem)
            {
                return GetChildren(item as ControlTemplateRootItem);
            }
            else if (item is ControlTemplateItem)
            {
                return GetChildren(item as ControlTemplateItem);
            }
            else if (item is ControlTemplatePropertyItem)
            {
                return GetChildren(item as ControlTemplatePropertyItem);
            }
            #endregion
            // Reached for unknown item types and for known ones that have nothing to expand, such
            // as a column without a referenced table.
            return null;
        }

        /// <summary>
        /// Gibt die Server-Dialog-Field-Root Children zurück.
        /// </summary>
        /// <param name="item">das Field-Root-Item</param>
        /// <returns>die Liste von untergeordneten Funktionen</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogFieldFieldRootItem item)
        {
            // A view takes precedence over a referenced interface when a field has both.
            if (item?.Field?.View != null)
            {
                // One column node per view column, in view order, each linked back to this root
                // item.
                return new List<DialogFieldColumnItem>(item.Field.View.Columns
                            .Select(a => new DialogFieldColumnItem(item, a, item.ElementCache)));

            }
            else if (item?.Field?.Field?.ReferencedInterfaceId != null)
            {
                // Looks the interface up by its id. The null-conditional access means a missing
                // lookup result leads to null instead of an exception.
                var ifc = item.ElementCache.GetInterfaces(new int[] { item.Field.Field.ReferencedInterfaceId.Value })?.FirstOrDefault();

                if (ifc != null)
                {
                    // Lists the interface fields without a system group node and passes the prefix
                    // to every column node created.
                    return GetChildren(new MgmtInterfaceWrapper(ifc, item.ElementCache), item.ElementCache, getSystemFieldGroup: false, prefix: w.bcm(-643480717));
                }
            }
            return null;
        }

        /// <summary>
        /// Gibt die Function-Root Children zurück.
        /// </summary>
        /// <param name="item">das Function-Root-Item</param>
        /// <returns>die Liste von untergeordneten Funktionen</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogFieldActionRootItem item)
        {
            // Actions are returned only when there is at least one, so an empty set gives null
            // rather than an empty sequence.
            if (item.Field.View.Actions?.Any() == true)
            {
                return item.Field.View.Actions.Select(a => new DialogFieldActionItem(a, item.ElementCache));
            }

            return null;
        }

        /// <summary>
        /// Gibt die Server-Function-Root Children zurück.
        /// </summary>
        /// <param name="item">das Field-Root-Item</param>
        /// <returns>die Liste von untergeordneten Funktionen</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogFieldScriptRootItem item)
        {
            // The cast picks the ScriptContainerTreeItem overload, so the field's script members
            // become the children.
            return GetChildren((ScriptContainerTreeItem)item);
        }

        /// <summary>
        /// Gibt die Dialog-Toolbar Children zurück.
        /// </summary>
        /// <param name="item">das DialogToolbarRootItem</param>
        /// <returns>die Liste von untergeordneten Aktionen</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogToolbarRootItem item)
        {
            // es können auch mehr als 6 Toolbar-Items vorhanden sein, laut ERP ist die Sortierung in der Toolbar aber wie im Explorer
            if (item.Dialog.Actions?.Any(a => a.ShowInToolbar) == true)
            {
                // The check above needs at least one toolbar action, but this result also drops
                // names listed in DialogActionHelper.IntActionNames. It can therefore still be
                // empty. Order follows Dialog.Actions.
                return item.Dialog.Actions.Where(a => !DialogActionHelper.IntActionNames.Contains(a.Name) && a.ShowInToolbar).Select(a => new DialogToolbarItem(a, item.ElementCache));
            }
            return null;
        }

        /// <summary>
        /// Gibt die DialogFieldItem Children zurück.
        /// </summary>
        /// <param name="item">das Item</param>
        /// <returns>die Liste von untergeordneten Items</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogFieldItem item)
        {
            // This overload always returns this list, possibly empty, and never null.
            var list = new List<ERPTreeItem>();
            // Reference children (view columns, view actions or interface fields) are added only
            // when the item was created with WithRefChilds.
            if (item.WithRefChilds)
            {
                if (item?.Field?.View != null)
                {
                    // Eine Ansicht
                    if (item.Field.View.Columns?.Any() == true)
                    {
                        // Separate root nodes for columns and for actions; each is added only if
                        // its collection is non-empty.
                        list.Add(new DialogFieldFieldRootItem(item.Field, item.ElementCache));

                    }
                    if (item.Field.View.Actions?.Any() == true)
                    {
                        list.Add(new DialogFieldActionRootItem(item.Field, item.ElementCache));
                    }
                }
                else if (item?.Field?.Field?.ReferencedInterfaceId != null)
                {
                    // eine Schnittstelle
                    var ifc = item.Field != null ? item.ElementCache.GetInterfaces(new int[] { item.Field.Field.ReferencedInterfaceId.Value })?.FirstOrDefault() : null;

                    // The interface is only checked for existence here. The added root node
                    // resolves it again when expanded, in the DialogFieldFieldRootItem overload.
                    if (ifc != null)
                    {
                        // eine Schnittstelle
                        list.Add(new DialogFieldFieldRootItem(item.Field, item.ElementCache));
                    }
                }


            }

            // Script members either go under one script root node, added only when it has members,
            // or are added directly to this list. A null result from the container overload is
            // replaced by an empty array.
            if (item.ScriptAsSubnode)
            {
                DialogFieldScriptRootItem scriptRoot = new DialogFieldScriptRootItem(item.Field, item.ElementCache);
                if (scriptRoot.ScriptMembers?.Any() == true)
                {
                    list.Add(scriptRoot);
                }
            }
            else
            {
                // wenn Script nicht als Subnode dann Elemente direkt zum aktuellen Item hinzufügen
                list.AddRange(GetChildren((ScriptContainerTreeItem)item) ?? Array.Empty<ERPTreeItem>());
            }

            return list;
        }

        /// <summary>
        /// Gibt die DialogCurrentEntityItem Children zurück.
        /// </summary>
        /// <param name="item">das Item</param>
        /// <returns>die Liste von untergeordneten Items</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogCurrentEntityItem item)
        {
            if (item != null)
            {
                // The field root node always comes first. A script class node follows only when
                // the entity has a script container.
                var list = new List<ERPTreeItem>
            {
                new DialogFieldRootItem(item),
            };

                if (item.ScriptContainer != null)
                {
                    list.Add(new ScriptClassTreeItem(item, item.ScriptContainer));
                }

                return list;
            }
            return null;
        }

        /// <summary>
        /// Gibt die DialogFieldRootItem Children zurück.
        /// </summary>
        /// <param name="item">das Item</param>
        /// <returns>die Liste von untergeordneten Items</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogFieldRootItem item)
        {
            if (item != null)
            {
                // Skips fields whose lowercased IsVisibleExpr equals the compared value. A null
                // expression stays visible because null never equals a string here. WithRefchilds
                // is passed to each field so it knows whether to show reference children.
                return new List<DialogFieldItem>(item.Dialog.Fields.Where(a => a.IsVisibleExpr?.ToLower() != w.bcm(-643510913))
                    .Select(a => new DialogFieldItem(item, a, item.ElementCache, item.WithRefchilds)));
            }
            return null;
        }

        /// <summary>
        /// Gibt die DialogControlRootItem Children zurück.
        /// </summary>
        /// <param name="item">das Item</param>
        /// <returns>die Liste von untergeordneten Items</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogControlRootItem item)
        {
            if (item != null)
            {
                // Uses the same visibility filter as the field root. Control nodes come first,
                // then the additional fields as script class nodes.
                var childList = new List<ScriptContainerTreeItem>(item.Dialog.Fields.Where(a => a.IsVisibleExpr?.ToLower() != w.bcm(-643510913)).Select(a => new DialogControlItem(item, a)));
                if (item.AdditionalFields?.Any() == true)
                {
                    childList.AddRange(item.AdditionalFields.Select(a => new ScriptClassTreeItem(item, a)));
                }
                // Moves the children named in FieldOrder to the front, in that order, and keeps
                // the rest in their original order. Example: children A, B, C with FieldOrder [C,
                // X, A] give C, A, B; names without a match, such as X, are ignored.
                if (item.FieldOrder?.Any() == true)
                {
                    var tmpList = new List<ScriptContainerTreeItem>();
                    foreach (var fieldName in item.FieldOrder)
                    {
                        // Name matching uses ordinal, case-sensitive string.Equals. Matched
                        // children are removed as they are moved, so a repeated name in FieldOrder
                        // takes the next child with that name, if any.
                        var child = childList.FirstOrDefault(a => string.Equals(a.InternalName, fieldName));
                        if (child != null)
                        {
                            childList.Remove(child);
                            tmpList.Add(child);
                        }
                    }
                    tmpList.AddRange(childList);
                    childList = tmpList;
                }
                return childList;
            }
            return null;
        }

        /// <summary>
        /// Gibt die DialogPreviewRootItem Children zurück.
        /// </summary>
        /// <param name="item">das Item</param>
        /// <returns>die Liste von untergeordneten Items</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogPreviewRootItem item)
        {
            if (item != null)
            {
                var list = new List<ERPTreeItem>();
                // Text fields (String or FixedString) whose configuration value for the compared
                // key converts to true become preview nodes. A null Dialog or Fields adds nothing.
                list.AddRange(item.Dialog?.Fields?.Where(a =>
                        (a.Field.Type == ERPDataType.String || a.Field.Type == ERPDataType.FixedString) &&
                         MelnoTec.Common.UtilityFunctions.ToBool(a.Configuration?.FirstOrDefault(c =>
                             string.Equals(c.Key, w.bcm(-643562908)))?.Value))
                    .Select(a => new DialogPreviewItem(a, item.ElementCache)) ?? Enumerable.Empty<DialogPreviewItem>());

                // Numeric fields (Int or Double) with the same flag become preview field nodes,
                // kept only if HasPreviews. They follow all text preview nodes.
                list.AddRange((item.Dialog?.Fields?.Where(a =>
                                    (a.Field.Type == ERPDataType.Int || a.Field.Type == ERPDataType.Double) &&
                                    MelnoTec.Common.UtilityFunctions.ToBool(a.Configuration?.FirstOrDefault(c =>
                                        string.Equals(c.Key, w.bcm(-643562908)))?.Value))
                                .Select(a => new DialogPreviewFieldItem(a, item.ElementCache)))?
                            .Where(a => a.HasPreviews) ?? Enumerable.Empty<DialogPreviewFieldItem>());

                return list;
            }
            return null;
        }


        /// <summary>
        /// Gibt die Children für die Preview-Field zurück.
        /// </summary>
        /// <param name="item">Das Item</param>
        /// <returns>Liste der untergeordneten Elemente.</returns>
        public IEnumerable<ERPTreeItem> GetChildren(DialogPreviewFieldItem item)
        {
            if (item != null)
            {
                var list = new List<ERPTreeItem>();
                // Without a view the list stays empty. With one, only its text-typed columns
                // become preview nodes.
                if (item?.Field?.View != null)
                {
                    list.AddRange(item.Field.View.Columns?.Where(a =>
                        a.TableColumn?.Type == ERPDataType.String || a.TableColumn?.Type == ERPDataType.FixedString).Select(a => new DialogPreviewItem(a, item.ElementCache)) ?? Enumerable.Empty<DialogPreviewItem>());
                }

                return list;
            }
            return null;
        }

        /// <summary>
        /// Gibt die Server-Children zurück.
        /// </summary>
        /// <param name="table">die Tabelle für die Felder gelistet werden sollen</param>
        /// <param name="colItem">gibt eine übergeordneten Spalte an, für die nur Unterspalten zurückgegeben werden sollen</param>
        /// <param name="getSystemFields">gibt an, ob die Systemfelder geholt werden sollen</param>
        /// <returns></returns>
        public IEnumerable<ERPTableColumnTreeItem> GetChildren(MgmtTableWrapperBase table, MgmtCache cache, ERPTableColumnTreeItem colItem=null, bool getSystemFields=false, bool getSystemFieldGroup = true, string prefix = null)
        {
            if(table != null)
            {
                // Keeps only the fields whose IsSystemField equals getSystemFields: false lists
                // normal fields, true lists only system fields. Each list is sorted by display
                // name, and every node receives the parent column and prefix.
                var list = new List<ERPTableColumnTreeItem>(table.Fields.Where(a => a.IsSystemField == getSystemFields).OrderBy(a => a.DisplayName).Select(a => new ERPTableColumnTreeItem(a, cache, true, colItem, prefix)));

                // The system group node is appended last, and only when listing normal fields with
                // getSystemFieldGroup set. Expanding it calls back here with getSystemFields true.
                if(!getSystemFields && getSystemFieldGroup)
                {
                    if (table.Fields.Any(a => a.IsSystemField))
                    {
                        list.Add(ERPTableColumnTreeItem.GetSystemGroupItem(cache, table, colItem));
                    }
                }

                return list;
            }
            return null;
        }

        /// <summary>
        /// Gibt die Server-Children zurück.
        /// </summary>
        /// <param name="item">das übergeordnete Item</param>
        /// <returns></returns>
        public IEnumerable<ERPTreeItem> GetChildren(VirtualGroupContainerTreeItem item)
        {
            // A null item, a missing parent application, or null or empty virtual groups all give
            // null.
            if(item?.ParentApp?.VirtualGroups?.Any() != true)
            {
                return null;
            }

            return item.ParentApp.VirtualGroups.Select(a => new VirtualGroupTreeItem(item, a));
        }

        /// <summary>
        /// Gibt die Script.Children zurück.
        /// </summary>
        /// <param name="item">das ScriptTreeItem.</param>
        /// <returns>die Liste der Children.</returns>
        public IEnumerable<ERPTreeItem> GetChildren(ScriptTreeItem item)
        {
            // Returns null if the item or its FixedClasses is null; otherwise one class node per
            // fixed class.
            return item?.FixedClasses?.Select(a => new ScriptClassTreeItem(item, a));
        }

        /// <summary>
        /// Gibt die Script-Class.Children zurück.
        /// </summary>
        /// <param name="item">das ScriptClassTreeItem.</param>
        /// <returns>die Liste der Children.</returns>
        public IEnumerable<ERPTreeItem> GetChildren(ScriptClassTreeItem item)
        {
            // Keeps the script member nodes from the container overload and sets IncludePath on
            // each. ToList runs this at once, so the returned objects carry the flag.
            return GetChildren((ScriptContainerTreeItem)item)?.OfType<ScriptMemberTreeItem>().Select(a => {
                a.IncludePath = true;
                return a;
            }).ToList();
        }

        /// <summary>
        /// Gibt die Script-Container.Children zurück.
        /// </summary>
        /// <param name="item">das ScriptContainerTreeItem.</param>
        /// <returns>die Liste der Children.</returns>
        public IEnumerable<ERPTreeItem> GetChildren(ScriptContainerTreeItem item)
        {
            if (item?.ScriptMembers?.Any() == true)
            {
                // The Select is lazy, so each enumeration of the result creates new member node
                // objects.
                return item.ScriptMembers.Select(a => new ScriptMemberTreeItem(item, a, false));
            }
            return null;
        }

        public IEnumerable<ERPTreeItem> GetChildren(ControlTemplateRootItem item)
        {
            if(item != null)
            {
                // One template node per template; null Templates gives null.
                return item.Templates?.Select(a => new ControlTemplateItem(a, item.ElementCache));
            }
            return null;
        }
        public IEnumerable<ERPTreeItem> GetChildren(ControlTemplateItem item)
        {
            if(item != null)
            {
                // One property node per control property of the template; null ControlProperties
                // gives null.
                return item.ControlProperties?.Select(a => new ControlTemplatePropertyItem(a, item.ElementCache));
            }
            return null;
        }
        public IEnumerable<ERPTreeItem> GetChildren(ControlTemplatePropertyItem item)
        {
            if(item != null)
            {
                // Wraps the property's sub-controls as template nodes; a missing ProperyData or
                // SubControls yields null.
                var childList = item.ProperyData?.SubControls?.Select(a => new ControlTemplateItem(a, item.ElementCache));
                if(childList?.Any() == true)
                {
                    var childs = new List<ERPTreeItem>();
                    // Sub-controls shown in the tree come first. Each hidden one is replaced by
                    // its own property children, which are added after. Example: shown V1, hidden
                    // H with properties P1 and P2, and shown V2 give V1, V2, P1, P2.
                    childs.AddRange(childList.Where(a => a.ShowInTree));
                    foreach(var ctrl  in childList.Where(a => !a.ShowInTree))
                    {
                        childs.AddRange(GetChildren(ctrl) ?? Array.Empty<ERPTreeItem>());
                    }

                    return childs;
                }
            }
            // Also reached when there are no sub-controls at all, so such a property node has no
            // children.
            return null;
        }
    }

}
