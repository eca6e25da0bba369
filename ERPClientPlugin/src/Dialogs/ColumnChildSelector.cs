/*
 * Supplies child nodes for a tree of table columns and handles two node kinds. For a
 * MgmtTableColumnSelectorColumn it lists the fields of the node's table, of a linked table, or of
 * a system group, reading linked tables in a background task shown through a wait window. For a
 * TableColumnWithMetaField it builds children with a dotted name prefix taken from the parent or
 * node name. Both kinds drop long_text fields. Outside system groups, ordinary fields come first,
 * followed by one system group node when the table has system fields. Exceptions caught in the
 * outer and link handlers are logged and lead to a null result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs {
    internal class ColumnChildSelector : IChildNodesSelector {
        public ColumnChildSelector() {
        }

        public IEnumerable SelectChildren(object item) {
            try {
                if (item is MgmtTableColumnSelectorColumn column) {
                    MgmtTableColumnSelectorColumn selectedColumn = item as MgmtTableColumnSelectorColumn;

                    MgmtTableWrapperBase childTable = null;
                    List<MgmtTableColumnSelectorColumn> fieldData = null;
                    bool showSystemColumnGroup = false;

                    // Systemfelder hinzufügen
                    if (selectedColumn.IsSystemGroup) {
                        // nur ausgewählte Felder
                        if (selectedColumn.Table != null)
                            fieldData = selectedColumn.Table.Fields.Where(a => a.Type != ERPDataType.long_text && a.IsSystemField).Select(a => new MgmtTableColumnSelectorColumn(selectedColumn, a)).ToList();
                    } else {
                        // A node with a table but no column is a table root. Its own non-system
                        // fields become children, and childTable is set so that the system group
                        // can follow.
                        if (selectedColumn.Column == null && selectedColumn.Table != null) {
                            childTable = selectedColumn.Table;
                            fieldData = selectedColumn.Table.Fields
                                .Where(a => a.Type != ERPDataType.long_text && !a.IsSystemField)
                                .Select(a => new MgmtTableColumnSelectorColumn(selectedColumn, a)).ToList();
                            // Only records whether a system group is needed; the group itself is
                            // appended after the branches.
                            showSystemColumnGroup = selectedColumn.Table.Fields.Any(a => a.Type != ERPDataType.long_text && a.IsSystemField);
                        } else {
                            // Only table_link columns expand; any other column type leaves
                            // fieldData null, so the node gets no children.
                            if (selectedColumn.Column.Type == ERPDataType.table_link) {
                                // The referenced table is read inside the task, which is handed to
                                // the wait window below; the captured locals childTable, fieldData
                                // and showSystemColumnGroup are filled there.
                                var task = System.Threading.Tasks.Task.Run(() => {
                                    childTable = selectedColumn.Column.ReferencedTable;
                                    // Keeps only fields whose NumInPath count for this node is
                                    // below 2; the same filter recurs in the other link branch.
                                    fieldData = childTable.Fields.Where(a => a.Type != ERPDataType.long_text && selectedColumn.NumInPath(a) < 2 && !a.IsSystemField).Select(a => new MgmtTableColumnSelectorColumn(selectedColumn, a)).ToList();
                                    showSystemColumnGroup = childTable.Fields.Any(a => a.Type != ERPDataType.long_text && a.IsSystemField);
                                });
                                try {
                                    WaitWindow.Show(tr._("Retrieving data"), task, selectedColumn.HelperService);
                                } catch (Exception e) {
                                    // A failure here is logged, and the method still returns
                                    // whatever fieldData holds.
                                    Logging.WriteException(e);
                                }
                            }
                        }
                    }

                    // The system group is added only for table roots and links, never inside a
                    // system group, because childTable stays null there.
                    if (fieldData != null && showSystemColumnGroup && childTable != null)
                        fieldData.Add(MgmtTableColumnSelectorColumn.GetSystemColumnGroup(selectedColumn, childTable));

                    // Returns null when no branch filled the list, for example for a column that
                    // is not a link.
                    return fieldData;
                } else if (item is TableColumnWithMetaField) {
                    var table = item as TableColumnWithMetaField;
                    if (table.IsSystemGroup && table.Table != null) {
                        // Prefix for child names: a parent named Order gives "Order.", and no
                        // parent gives null.
                        string path = table.Parent == null ? null : table.Parent.Name + ".";
                        // The query is returned unevaluated, so the system fields are enumerated
                        // when the tree reads them, and no further group node is added.
                        return table.Table.Fields.Where(a => a.Type != ERPDataType.long_text && table.NumInPath(a) < 2 && a.IsSystemField)
                            .Select(a => new TableColumnWithMetaField(table, a, table.Fields, table.ElementCache, path));
                    } else {
                        if (table.Column.Type == ERPDataType.table_link) {
                            try {
                                var dyn = table.Column.ReferencedTable;
                                // A link with no referenced table has no children.
                                if (dyn == null)
                                    return null;

                                // Children of a link are named under the link; for example, a link
                                // named Customer gives the prefix "Customer.".
                                string path = table.Name + ".";
                                var fields = dyn.Fields.Where(a => a.Type != ERPDataType.long_text && table.NumInPath(a) < 2);
                                var systemFields = fields.Where(a => a.Type != ERPDataType.long_text && table.NumInPath(a) < 2 && a.IsSystemField);
                                // ToList materialises the ordinary fields so that the system group
                                // can be appended to the same list.
                                var lst = fields.Where(a => !a.IsSystemField).Select(a => new TableColumnWithMetaField(table, a, table.Fields, table.ElementCache, path)).ToList();

                                if (systemFields.Any()) {
                                    lst.Add(TableColumnWithMetaField.GetSystemGroup(table, table.ElementCache, dyn, table.Fields));
                                }

                                return lst;
                            } catch (Exception e) {
                                Logging.WriteException(e);
                            }
                        }
                    }
                }
            } catch (Exception x) {
                Logging.WriteException(x);
            }

            // Reached for other item types, for TableColumnWithMetaField columns that are not
            // links, and after a logged exception.
            return null;
        }
    }
}
