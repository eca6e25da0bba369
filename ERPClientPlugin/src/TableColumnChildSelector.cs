/*
 * Feeds a DevExpress tree of table columns and holds the view model that links a column path to a
 * DMS metafield. The selector expands a system group node into the table's system fields, and a
 * subview column into the regular fields of its referenced table. Regular field lists get a
 * trailing system group node and then pass through the type and field filters.
 * TableColumnWithMetaField nodes share one list of ColumnWithMetaField entries. Each node finds,
 * creates or updates its entry by its path name.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Xpf.Grid;

    internal class TableColumnChildSelector : IChildNodesSelector
    {
        private readonly MgmtCache cache;
        private HashSet<MelnoTec.ERP.Connection.ERPDataType> allowedTypes;
        private HashSet<MelnoTec.ERP.Connection.ERPDataType> invalidTypes;
        private Func<MgmtFieldWrapperBase, bool> fieldFilter;

        public TableColumnChildSelector(MgmtCache cache)
        {
            this.cache = cache;
        }

        public bool WithSystemFields { get; set; } = true;

        public HashSet<MelnoTec.ERP.Connection.ERPDataType> AllowedTypes
        {
            get => this.allowedTypes;
            set => this.allowedTypes = value;
        }

        public HashSet<MelnoTec.ERP.Connection.ERPDataType> InvalidTypes
        {
            get => this.invalidTypes;
            set => this.invalidTypes = value;
        }

        public Func<MgmtFieldWrapperBase, bool> FieldFilter
        {
            get => this.fieldFilter;
            set => this.fieldFilter = value;
        }

        /// <summary>
        /// Returns null, meaning no children, for anything other than a system group with a table
        /// or a non-system Subview column with a referenced table.
        /// </summary>
        public IEnumerable SelectChildren(object item)
        {
            if (item is ERPTableColumnTreeItem)
            {
                var tableTreeItem = item as ERPTableColumnTreeItem;
                if (this.WithSystemFields && tableTreeItem.IsSystemGroup)
                {
                    if (null != tableTreeItem.Table)
                    {
                        return this.GetChildren(tableTreeItem.Table, tableTreeItem, true);
                    }
                }
                else if (!tableTreeItem.IsSystemGroup && tableTreeItem.Type == MelnoTec.ERP.Connection.ERPDataType.Subview)
                {
                    var referencedTable = tableTreeItem.Column.ReferencedTable;
                    if (null != referencedTable)
                    {
                        return this.GetChildren(referencedTable, tableTreeItem);
                    }
                }
            }

            return null;
        }

        public IEnumerable<ERPTableColumnTreeItem> GetChildren(MgmtTableWrapperBase table, ERPTableColumnTreeItem colItem = null, bool getSystemFields = false)
        {
            // Returns null when system fields are requested but switched off, or when there is no
            // table.
            if (getSystemFields && !this.WithSystemFields)
            {
                return null;
            }

            if (table != null)
            {
                // Fields are sorted by DisplayName before the system group node is appended, so
                // that node always comes last.
                var colItems = new List<ERPTableColumnTreeItem>(table.Fields.Where(a => a.IsSystemField == getSystemFields).OrderBy(a => a.DisplayName).Select(a => new ERPTableColumnTreeItem(a, this.cache, false, colItem)));

                // The synthetic system group is added only to regular field lists of tables that
                // have at least one system field.
                if (this.WithSystemFields && !getSystemFields && table.Fields.Any(a => a.IsSystemField))
                {
                    colItems.Add(ERPTableColumnTreeItem.GetSystemGroupItem(this.cache, table, colItem));
                }

                // Nodes with no Column, such as the system group, pass every filter below. Empty
                // type sets count as no filter. For example, with regular fields B and A, a system
                // field, and InvalidTypes {Subview}, the list is A, B, then the system group; if A
                // is a Subview it drops to B and the system group.
                if (this.InvalidTypes != null && this.InvalidTypes.Any())
                {
                    colItems = colItems.Where(a => a.Column == null || !this.InvalidTypes.Contains(a.Type)).ToList();
                }

                if (this.AllowedTypes != null && this.AllowedTypes.Any())
                {
                    colItems = colItems.Where(a => a.Column == null || this.AllowedTypes.Contains(a.Type)).ToList();
                }

                if (this.FieldFilter != null)
                {
                    colItems = colItems.Where(a => a.Column == null || this.FieldFilter(a.Column)).ToList();
                }

                return colItems;
            }

            return null;
        }
    }

    internal class TableColumnWithMetaField : DevExpress.Mvvm.ViewModelBase
    {
        private ObservableBindingList<MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField> fields;

        private MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField colWithField = null;

        /// <summary>
        /// Name is the parent prefix plus the column name, and it is the key into the shared fields
        /// list. An existing entry under that key seeds Field with its stored id.
        /// </summary>
        public TableColumnWithMetaField(TableColumnWithMetaField parent, MgmtFieldWrapperBase column, ObservableBindingList<MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField> fields, MgmtCache cache, string parentName = "")
        {
            this.Parent = parent;
            this.Column = column;
            this.fields = fields;
            this.Name = parentName + this.Column.ColumnName;
            this.ElementCache = cache;

            this.colWithField = this.fields.FirstOrDefault(f => f.ColumnName == this.Name);
            if (this.colWithField != null)
            {
                this.Field = new FieldIdWithName(this.ElementCache.DMSConnection) { Id = this.colWithField.Field };
            }
        }

        /// <summary>
        /// Used only for the system group node. It has no Column and no Name.
        /// </summary>
        private TableColumnWithMetaField(TableColumnWithMetaField parent, MgmtCache cache)
        {
            this.Parent = parent;
            this.ElementCache = cache;
        }

        public static TableColumnWithMetaField GetSystemGroup(TableColumnWithMetaField parent, MgmtCache cache, MgmtTableWrapperBase table, ObservableBindingList<MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField> fields)
        {
            return new TableColumnWithMetaField(parent, cache) { IsSystemGroup = true, Table = table, fields = fields };
        }

        public TableColumnWithMetaField Parent { get; private set; }

        public bool IsSystemGroup { get; private set; } = false;

        public MgmtTableWrapperBase Table { get; private set; }

        /// <summary>
        /// Counts the nodes from this one up through its parents whose column has the same Id.
        /// Counting stops at the first node without a Column. For example, for a chain with column
        /// 5, then 7, then 5, calling it on the last node with column 5 gives 1 + (0 + 1) = 2.
        /// </summary>
        public int NumInPath(MgmtFieldWrapperBase column)
        {
            if (this.Column == null)
            {
                return 0;
            }

            return (column.Id == this.Column.Id) ? 1 + (this.Parent?.NumInPath(column) ?? 0) : this.Parent?.NumInPath(column) ?? 0;
        }

        public string DisplayName
        {
            get
            {
                if (this.IsSystemGroup)
                {
                    return Properties.Resources.SystemFields;
                }

                // Column is null only for the system group, which returned above.
                return this.Column.DisplayName;
            }
        }

        /// <summary>
        /// Subview, SubviewSet, Filearchive and FilearchiveSet columns and column-less nodes cannot
        /// take a metafield. MemoText can unless the DMS configuration Infos contain
        /// NO_TABLE_METAFIELD. Every other type can.
        /// </summary>
        public bool AllowMetafield
        {
            get
            {
                if (this.Column == null)
                {
                    return false;
                }

                switch (this.Column.Type)
                {
                    case MelnoTec.ERP.Connection.ERPDataType.Subview:
                    case MelnoTec.ERP.Connection.ERPDataType.SubviewSet:
                        return false;
                    case MelnoTec.ERP.Connection.ERPDataType.MemoText:
                        return !this.ElementCache.DMSConnection.Configuration.Infos.Contains(MelnoTec.DMS.Connection.DMSConnection.NO_TABLE_METAFIELD);
                    case MelnoTec.ERP.Connection.ERPDataType.Filearchive:
                    case MelnoTec.ERP.Connection.ERPDataType.FilearchiveSet:
                        return false;
                    default:
                        break;
                }

                return true;
            }
        }

        /// <summary>
        /// True only for MemoText columns that also pass AllowMetafield.
        /// </summary>
        public bool AllowEditField
        {
            get
            {
                if (!this.AllowMetafield)
                {
                    return false;
                }

                switch (this.Column.Type)
                {
                    case MelnoTec.ERP.Connection.ERPDataType.MemoText:
                        return true;
                    default:
                        break;
                }

                return false;
            }
        }

        public MgmtCache ElementCache { get; private set; }

        public string Name { get; private set; }

        public FieldIdWithName Field
        {
            // Null until the constructor found an entry or the setter ran.
            get => this.GetValue<FieldIdWithName>(nameof(this.Field));

            set
            {
                // The first assignment, even of null, adds a new entry to the shared list. Later
                // assignments only change that entry's Field id.
                if (this.colWithField == null)
                {
                    this.colWithField = new MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField { ColumnName = this.Name, Field = value?.Id };
                    this.fields.Add(this.colWithField);
                }
                else
                {
                    this.colWithField.Field = value?.Id;
                }

                this.SetValue(value, nameof(this.Field));
            }
        }

        public string Config
        {
            get => this.colWithField?.Config;
            // Without an entry the value is dropped, so Config only sticks after Field has been
            // set or loaded.
            set
            {
                if (this.colWithField != null)
                {
                    this.colWithField.Config = value;
                }
            }
        }

        public ObservableBindingList<MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnWithMetaField> Fields => this.fields;

        public MgmtFieldWrapperBase Column { get; private set; }
    }
}
