/*
 * Wraps a server-defined view column for the grid, taking data type, names, configuration and mask
 * straight from that column. Visibility, the internal flag and availability are read from bits in
 * the column's State flags. The display name cannot be changed. The column's position in the
 * view's group list is kept separately, and it is applied to ColumnState only while the column is
 * visible, so hiding a column ungroups it and showing it again restores the grouping.
 */
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Extensions;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ColumnInfoServerWrapper : ColumnInfoBase
    {
        private ERPViewColumn column;
        /// <summary>
        /// -1 means not grouped. The value is held here so it can be restored when a hidden column
        /// becomes visible again.
        /// </summary>
        private int groupIndex = -1;

        public ColumnInfoServerWrapper(ConnectionAddon addon, ERPViewConfiguration vConf, ERPViewColumn column, int viewIndex) : base(addon)
        {
            this.column = column;

            this.ColumnState.VisibleIndex = viewIndex;
            this.ColumnState.SortOrder = TypeMapping.MapTo<SortOrder, DevExpress.Data.ColumnSortOrder>(column.SortOrder);
            this.ColumnState.Width = TypeMapping.MapTo<double, DevExpress.Xpf.Grid.GridColumnWidth>(column.Width);
            this.ColumnState.ShowMemo = column.ShowMemo;
            if (vConf.Groups != null)
            {
                this.groupIndex = Array.FindIndex(vConf.Groups, g => g == column.FieldName);
            }
            // Run after the group index is found, so a column that starts hidden starts ungrouped.
            UpdateGroupIndex();
        }

        public override ERPDataType DataType => this.column.DataType;
        public override ERPExpressionDisplayType ExpressionDisplayType
        {
            get
            {
                if (!((this.DataType == ERPDataType.Date) && (this.StorageType == ERPStorageType.Integer)))
                {
                    return ERPExpressionDisplayType.Default;
                }

                var displayTypeString = this.column.Configuration.GetStringValue("DateTimeDisplayType");
                return Helper.ConvertDisplayType(displayTypeString);
            }
        }

        /// <summary>
        /// A bit test: the column is internal whenever the Internal flag is set, alongside any
        /// other flags.
        /// </summary>
        public override bool IsInternal => ((this.column.State & MelnoTec.ERP.Connection.ColumnState.Internal) != 0);

        public override ERPExpressionDateType ExpressionDateType
        {
            get
            {
                if (!((this.DataType == ERPDataType.Date) && (this.StorageType == ERPStorageType.DateTime)))
                {
                    return ERPExpressionDateType.Date;
                }

                var displayTypeString = this.column.Configuration.GetStringValue("ExpressionDateType");
                return Helper.ConvertDateType(displayTypeString);
            }
        }

        public override ERPStorageType StorageType => this.column.StorageType;
        public override string DisplayName
        {
            get => this.column.DisplayName;
            // The setter discards the value, so the name always comes from the server column.
            set
            {
            }
        }
        public override string Description
        {
            get
            {
                if (!String.IsNullOrEmpty(this.column.Description))
                {
                    return this.column.Description;
                }
                else
                {
                    return null;
                }
            }
        }
        public override string FieldName => this.column.FieldName;
        public override string ColumnName => this.column.FieldName;
        public override Dictionary<string, string> Config => this.column.Configuration;
        public override string Mask => this.column.Configuration.GetStringValue("Mask");
        public override bool VisibleColumn
        {
            // Uses equality, not a bit test, so the column reads as visible only when State is
            // exactly Visible. The setter, however, changes only the Hidden bit.
            get => (this.column.State == MelnoTec.ERP.Connection.ColumnState.Visible);
            set
            {
                if (value)
                {
                    this.column.State &= ~MelnoTec.ERP.Connection.ColumnState.Hidden;
                }
                else
                {
                    this.column.State |= MelnoTec.ERP.Connection.ColumnState.Hidden;
                }
                // The grouping is updated before the notification so listeners see a group index
                // that matches the new visibility.
                UpdateGroupIndex();
                RaisePropertyChanged("VisibleColumn");
            }
        }

        public override bool IsAvailable
        {
            get
            {
                // Available only when neither the Unavailable bit nor the Internal bit is set.
                return ((this.column.State & (MelnoTec.ERP.Connection.ColumnState.Unavailable | MelnoTec.ERP.Connection.ColumnState.Internal)) == 0);
            }
        }

        public override bool HasAvailableExpression
        {
            get
            {
                return false;
            }
        }

        private void UpdateGroupIndex()
        {
            // For example, a stored index of 2 gives -1 while the column is hidden and 2 again
            // once it is visible.
            this.ColumnState.GroupIndex = (this.VisibleColumn) ? this.groupIndex : -1;
        }
    }
}
