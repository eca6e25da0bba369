/*
 * Lets the user pick which column of a table acts as the tag for a table-typed field, and keeps
 * two hidden expression view columns, tag name and tag ID, pointing at that pick. The constructor
 * rejects any field that is not table-typed. It builds a column selector limited by FilterFields
 * and preselects the starting column. Setting ColumnName raises TagColumn. UpdateTagColumns then
 * reuses or appends the two tag columns in a column array and rewrites their expressions from
 * ColumnName. GetTagNameColumn and GetTagIdColumn run that update and pick out one column.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtEditDialogTagModel : ViewModelBase
    {
        /// <summary>
        /// The *ColumnName values become a tag column's FieldName; the *ConfigName values go into
        /// ExtendedConfiguration, and only the latter are used to recognise tag columns.
        /// </summary>
        public static readonly string TagNameColumnName = "@TagName";
        public static readonly string TagNameConfigName = "TagNameEx";
        public static readonly string TagIdColumnName = "@TagID";
        public static readonly string TagIdConfigName = "TagIdEx";

        /// <summary>
        /// Never null after construction; an empty string means there was no tag column at the
        /// start, which HasChanges relies on.
        /// </summary>
        private string m_startingTagColumn;
        private MgmtFieldWrapperBase m_taggedField;

        public MgmtEditDialogTagModel(MgmtTableWrapperBase table, MgmtFieldWrapperBase taggedField, string startingTagColumn = null)
        {
            Table = table;
            m_taggedField = taggedField;
            m_startingTagColumn = startingTagColumn ?? string.Empty;

            // Only table-typed fields can be tagged; any other type throws before a selector is
            // built.
            if (taggedField.Type != ERPDataType.Table)
                throw new InvalidOperationException();

            // The selector stays null when the table has no element cache, so the view then has
            // nothing to offer.
            Selector = Table.ElementCache == null
                ? null
                : new TableColumnChildSelector(Table.ElementCache) { WithSystemFields = false, FieldFilter = m_taggedField == null ? null : new Func<MgmtFieldWrapperBase, bool>(FilterFields) };

            // Nothing can have subscribed to TagColumn yet, so this preselection raises no rebuild
            // anywhere.
            if (!string.IsNullOrWhiteSpace(m_startingTagColumn))
                ColumnName = m_startingTagColumn;
        }

        #region Implementation

        /// <summary>
        /// Accepts only reference fields, file references and text fields whose expression type is
        /// Text, each with its own rule about which table the field may belong to.
        /// </summary>
        private bool FilterFields(MgmtFieldWrapperBase field)
        {
            switch (field?.Type)
            {
                case ERPDataType.Reference:
                    // A reference whose parent is set and differs from Table is rejected; a
                    // reference with no parent id passes this check.
                    if (!string.IsNullOrWhiteSpace(field?.Parent?.UniqueId) && !field.Parent.UniqueId.Equals(Table.UniqueId))
                        return false;
                    // A reference that points back to the tagged field's own parent table is
                    // rejected.
                    if (!string.IsNullOrWhiteSpace(field?.ReferencedTable?.UniqueId))
                        if (field.ReferencedTable.UniqueId.Equals(m_taggedField.Parent?.UniqueId))
                            return false;
                    return true;

                case ERPDataType.FileReference:
                    // Unlike references, a file reference is rejected when it does belong to Table
                    // or to the tagged field's parent, so only file references from other tables,
                    // or with no parent id, remain.
                    if (!string.IsNullOrWhiteSpace(field?.Parent?.UniqueId))
                        if (field.Parent.UniqueId.Equals(Table.UniqueId)
                                || field.Parent.UniqueId.Equals(m_taggedField.Parent?.UniqueId))
                            return false;
                    return true;

                case ERPDataType.Text:
                    // Text fields whose expression data type is not Text fall through the break
                    // and end up rejected.
                    if (ERPItemHelper.GetExpressionDataType(field) == ERPExpressionDataType.Text)
                    {
                        if (!string.IsNullOrWhiteSpace(field?.Parent?.UniqueId))
                            if (field.Parent.UniqueId.Equals(Table.UniqueId)
                                    || field.Parent.UniqueId.Equals(m_taggedField.Parent?.UniqueId))
                                return false;
                        return true;
                    }
                    break;
            }
            // Every other type, and a null field (its type is then null), is rejected.
            return false;
        }

        #endregion Implementation

        #region Bindings

        public bool HasChanges
        {
            get
            {
                // With no starting column, any non-blank choice counts as a change.
                if (string.IsNullOrWhiteSpace(m_startingTagColumn))
                    return !string.IsNullOrWhiteSpace(ColumnName);

                // Otherwise any difference counts, clearing included; for example, starting
                // "Customer" and ColumnName "Customer" gives false, and ColumnName null gives
                // true.
                return !m_startingTagColumn.Equals(ColumnName);
            }
        }

        /// <summary>
        /// Raised (property name "TagColumn") when the tag column changes; the reference dialog's configuration
        /// subscribes to it by this name and rebuilds its tag columns.
        /// </summary>
        public event EventHandler<System.ComponentModel.PropertyChangedEventArgs> TagColumn;

        /// <summary>
        /// The callback runs from SetValue only when the value really changes, so assigning the
        /// same column again raises no TagColumn event.
        /// </summary>
        public string ColumnName { get => GetValue<string>(); set => SetValue(value, () => TagColumn?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TagColumn)))); }

        public MgmtTableWrapperBase Table { get => GetValue<MgmtTableWrapperBase>(); set => SetValue(value); }

        public TableColumnChildSelector Selector { get => GetValue<TableColumnChildSelector>(); set => SetValue(value); }

        #endregion Bindings

        #region EditView Column State handling  

        /// <summary>
        /// Checks whether the specified column belongs to a Tag node (@TagID or @TagName column)
        /// </summary>
        /// <param name="col">The column to check</param>
        public bool IsTagViewColumn(MgmtViewColumn col)
        {
            // Tag columns are recognised only by Expression type plus the ExtendedConfiguration
            // marker, whatever their FieldName or DisplayName.
            if (col.Type == MgmtViewColumnType.Expression)
                if (col.ExtendedConfiguration == TagNameConfigName || col.ExtendedConfiguration == TagIdConfigName)
                    return true;
            return false;
        }

        /// <summary>
        /// Checks whether the specified column is the @TagName column of a Tag node
        /// </summary>
        /// <param name="col">The column to check</param>
        public bool IsTagNameViewColumn(MgmtViewColumn col)
        {
            if (col.Type == MgmtViewColumnType.Expression)
                if (col.ExtendedConfiguration == TagNameConfigName)
                    return true;
            return false;
        }

        /// <summary>
        /// Checks whether the specified column is the @TagID column of a Tag node
        /// </summary>
        /// <param name="col">The column to check</param>
        public bool IsTagIdViewColumn(MgmtViewColumn col)
        {
            if (col.Type == MgmtViewColumnType.Expression)
                if (col.ExtendedConfiguration == TagIdConfigName)
                    return true;
            return false;
        }

        /// <summary>
        /// UpdateTagColumns always returns a tag-name column, so First cannot throw here. It also
        /// changes the columns inside oldColumns, and a column it creates is not added to the
        /// caller's array.
        /// </summary>
        public MgmtViewColumn GetTagNameColumn(MgmtViewColumn[] oldColumns = null) =>
            UpdateTagColumns(oldColumns ?? new MgmtViewColumn[0]).Where(c => IsTagNameViewColumn(c)).First();

        public MgmtViewColumn GetTagIdColumn(MgmtViewColumn[] oldColumns = null) =>
            UpdateTagColumns(oldColumns ?? new MgmtViewColumn[0]).Where(c => IsTagIdViewColumn(c)).First();

        public MgmtViewColumn[] UpdateTagColumns(MgmtViewColumn[] oldColumns)
        {
            // Only the first matching column of each kind is reused and updated; further
            // duplicates are left as they are.
            var oldTagNameCol = oldColumns?.Where(c => IsTagNameViewColumn(c)).FirstOrDefault();
            var oldTagIdCol = oldColumns?.Where(c => IsTagIdViewColumn(c)).FirstOrDefault();

            // The tag-name expression is the full path in brackets; for example, "Order.Customer"
            // gives "#[Order.Customer]", and a blank name gives an empty expression.
            var tagRefColEx = string.IsNullOrWhiteSpace(ColumnName) ? string.Empty : $"#[{ColumnName}]";
            var tagTableColEx = string.Empty;
            // For the tag ID, "Order.Customer" gives "#[Order]" and a single segment "Order" gives
            // "#[Order]"; a null ColumnName leaves the expression empty.
            var tabSplit = ColumnName?.Split('.');
            if (tabSplit != null && tabSplit.Any())
            {
                if (tabSplit.Length == 1)
                {
                    tagTableColEx = $"#[{tabSplit[0]}]";
                }
                else
                {
                    // Get Parent Table's ColumnName
                    tagTableColEx = $"#[{tabSplit[tabSplit.Length - 2]}]";
                }
            }

            // A new list, but it holds the caller's column objects, so the changes below also show
            // up in oldColumns.
            System.Collections.Generic.List<MgmtViewColumn> ret = (oldColumns ?? new MgmtViewColumn[0]).ToList();
            if (oldTagNameCol == null)
            {
                // A new tag-name column is hidden, sorts ascending, and is marked Added so it is
                // saved as a new column.
                oldTagNameCol = new MgmtViewColumn()
                {
                    Type = MgmtViewColumnType.Expression,
                    DisplayName = "Tag-Name",
                    Width = 120,
                    SortOrder = SortOrder.Ascending,
                    State = MgmtChangeState.Added,
                    ExtendedConfiguration = TagNameConfigName,
                    FieldName = TagNameColumnName,
                    AvailableExpression = "1 = 1",
                    Hidden = true
                };
                ret.Add(oldTagNameCol);
            }
            else
                oldTagNameCol.State = MgmtChangeState.Modified;

            if (oldTagIdCol == null)
            {
                oldTagIdCol = new MgmtViewColumn()
                {
                    Type = MgmtViewColumnType.Expression,
                    DisplayName = "Tag-ID",
                    Width = 120,
                    SortOrder = SortOrder.None,
                    State = MgmtChangeState.Added,
                    ExtendedConfiguration = TagIdConfigName,
                    FieldName = TagIdColumnName,
                    AvailableExpression = "1 = 1",
                    Hidden = true
                };
                ret.Add(oldTagIdCol);
            }
            else
                oldTagIdCol.State = MgmtChangeState.Modified;

            // Configuration may be missing on older columns; it is created first, then both keys
            // are overwritten on each call.
            if (oldTagNameCol.Configuration == null)
            {
                oldTagNameCol.Configuration = new System.Collections.Generic.Dictionary<string, string>();
            }
            oldTagNameCol.Configuration[MgmtPropertyKeys.Expression] = tagRefColEx;
            // Format "d" stores the enum as its numeric value rather than its name.
            oldTagNameCol.Configuration[MgmtPropertyKeys.ExpressionDataType] = ERPExpressionDataType.Text.ToString("d");

            if (oldTagIdCol.Configuration == null)
            {
                oldTagIdCol.Configuration = new System.Collections.Generic.Dictionary<string, string>();
            }
            oldTagIdCol.Configuration[MgmtPropertyKeys.Expression] = tagTableColEx;
            oldTagIdCol.Configuration[MgmtPropertyKeys.ExpressionDataType] = ERPExpressionDataType.Number.ToString("d");

            return ret.ToArray();
        }

        #endregion
    }
}
