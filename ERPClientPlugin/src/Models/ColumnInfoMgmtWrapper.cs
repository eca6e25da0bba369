/*
 * Wraps a management-view column so the grid sees it as a column description, and keeps the two in
 * step. The constructor copies the column's sort order, width, hidden and memo flags into
 * ColumnState, and takes the visible index from the position it is given. It then takes the group
 * index from the view configuration and builds one merged configuration map. After that, every
 * ColumnState change is written back onto the wrapped column. Server-typed columns take their data
 * and storage types from their table column. Other column types report Date, and their storage
 * type comes from an "ExpressionStorageType" configuration entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Extensions;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ColumnInfoMgmtWrapper : ColumnInfoBase
    {
        private Dictionary<string, string> configMap = new Dictionary<string, string>();
        private string columnPath;
        private MgmtViewColumn _column;

        public ColumnInfoMgmtWrapper(ConnectionAddon addon, ERPViewConfiguration vConf, MgmtViewColumn column, int position) : base(addon)
        {
            this.Column = column;
            // The path joins the table column names with dots, so ["Order","Customer","Name"]
            // gives "Order.Customer.Name". With no names, ColumnPath stays null.
            if (this.Column?.TableColumnNames?.Any() ?? false)
            {
                this.ColumnPath = string.Join(".", this.Column.TableColumnNames);
            }
            this.ColumnState.VisibleIndex = position;
            this.ColumnState.SortOrder = TypeMapping.MapTo<SortOrder, DevExpress.Data.ColumnSortOrder>(column.SortOrder);
            this.ColumnState.Width = TypeMapping.MapTo<double, DevExpress.Xpf.Grid.GridColumnWidth>(column.Width);
            this.ColumnState.Hidden = column.Hidden;
            this.ColumnState.ShowMemo = column.ShowMemo;
            this.AvailableExpression = column.AvailableExpression;
            // Subscribed only after the initial values are copied, so the constructor's own
            // ColumnState assignments do not run the write-back handler.
            ColumnState.PropertyChanged += ColumnState_PropertyChanged;
            if (vConf?.Groups != null)
            {
                // FindIndex gives -1 when the field is not among the groups, meaning ungrouped.
                // With Groups ["Region","Status"] and FieldName "Status" it gives 1. When Groups
                // is null, GroupIndex is left as it was.
                ColumnState.GroupIndex = Array.FindIndex(vConf.Groups, g => g == column.FieldName);
            }
            if (column.TableColumn != null)
            {
                // Table-column entries go in first, and entries with a null key are skipped
                // because a Dictionary rejects null keys.
                foreach (var tableColumnConfiguration in column.TableColumn.Configuration)
                {
                    if (tableColumnConfiguration.Key != null)
                    {
                        configMap[tableColumnConfiguration.Key] = tableColumnConfiguration.Value;
                    }
                }
            }
            if(column.Configuration != null)
            {
                // The column's own entries are applied second, so they override table-column
                // entries with the same key.
                foreach(var configItem in column.Configuration)
                {
                    configMap[configItem.Key] = configItem.Value;
                }
            }
        }

        public string ColumnPath 
        {
            get => columnPath; 
            set 
            {
                columnPath = value;
            }
        }

        /// <summary>
        /// The handler ignores which property changed and copies all four values back onto the
        /// column on every notification.
        /// </summary>
        private void ColumnState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Column.SortOrder = TypeMapping.MapTo<DevExpress.Data.ColumnSortOrder, SortOrder>(ColumnState.SortOrder);
            Column.Width = TypeMapping.MapTo<DevExpress.Xpf.Grid.GridColumnWidth, double>(ColumnState.Width);
            Column.Hidden = ColumnState.Hidden;
            Column.ShowMemo = ColumnState.ShowMemo;
        }

        public override bool IsInternal => false;
        public override bool HasAvailableExpression
        {
            get
            {
                return !string.IsNullOrEmpty(AvailableExpression);
            }
        }

        public MgmtViewColumn Column 
        {
            get => _column;
            private set 
            {
                _column = value;
            }
        }

        public override ERPExpressionDisplayType ExpressionDisplayType
        {
            get
            {
                // Only a date stored as an integer reads "DateTimeDisplayType" from the merged
                // map. Every other type and storage combination gives Default.
                if(!((this.DataType == ERPDataType.Date) && (this.StorageType == ERPStorageType.Integer)))
                {
                    return ERPExpressionDisplayType.Default;
                }

                var displayTypeString = configMap.GetStringValue("DateTimeDisplayType");
                return Helper.ConvertDisplayType(displayTypeString);
            }
        }

        public override ERPExpressionDateType ExpressionDateType
        {
            get
            {
                // Only a date stored as DateTime reads "ExpressionDateType". Every other
                // combination gives Date.
                if (!((this.DataType == ERPDataType.Date) && (this.StorageType == ERPStorageType.DateTime)))
                {
                    return ERPExpressionDateType.Date;
                }

                var displayTypeString = configMap.GetStringValue("ExpressionDateType");
                return Helper.ConvertDateType(displayTypeString);
            }
        }

        public override ERPDataType DataType 
        {
            get
            {
                // Any non-server column reports Date, whatever its configuration says.
                if (this.Column.Type == MgmtViewColumnType.Server)
                {
                    return this.Column.TableColumn?.Type ?? ERPDataType.Unknown;
                }
                else
                {
                    return ERPDataType.Date;
                }
            }
        }
        public override ERPStorageType StorageType
        {
            get
            {
                if(this.Column.Type == MgmtViewColumnType.Server)
                {
                    return this.Column.TableColumn?.StorageType ?? ERPStorageType.String;
                }
                else
                {
                    // The entry must exist and parse as an integer; for example "3" is cast to
                    // (ERPStorageType)3. A missing or non-numeric value falls back to String.
                    if((this.Column.Configuration?.ContainsKey("ExpressionStorageType") ?? false) && Int32.TryParse(this.Column.Configuration["ExpressionStorageType"], out var sType))
                    {
                        try
                        {
                            return (ERPStorageType)sType;
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }

                    return ERPStorageType.String;
                }
            }
        }

        public override string DisplayName 
        { 
            get => Column.DisplayName;
            set
            {
                // The change notification is raised only when the name actually differs.
                if(Column.DisplayName != value)
                { 
                    Column.DisplayName = value;
                    RaisePropertyChanged("DisplayName");
                }
            }
        }
        public override string FieldName => Column.FieldName;
        public override string Description 
        {
            get
            {
                // The table column takes precedence: if it exists with an empty description, the
                // result is null and the interface field is not consulted.
                if (this.Column.TableColumn != null)
                {
                    if (!String.IsNullOrEmpty(this.Column.TableColumn.Description))
                    {
                        return this.Column.TableColumn?.Description;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (this.Column.InterfaceField != null)
                {
                    if (!String.IsNullOrEmpty(this.Column.InterfaceField.Description))
                    {
                        return this.Column.InterfaceField?.Description;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            } 
        }

        public override Dictionary<string, string> Config => configMap;

        public override string ColumnName
        {
            get
            {
                // The path is recomputed from TableColumnNames on each read rather than taken from
                // ColumnPath, and it gives an empty string instead of null when there are no
                // names.
                if (this.Column?.TableColumnNames?.Any() ?? false)
                {
                    return string.Join(".", this.Column.TableColumnNames);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override string Mask
        {
            get
            {
                // Read from the merged map, so a column-level "Mask" overrides the table column's.
                // Null when absent.
                if (configMap.ContainsKey("Mask"))
                {
                    return configMap["Mask"];
                }

                return null;
            }
        }

        public string AvailableExpression 
        {
            get => Column.AvailableExpression;
            set 
            { 
                Column.AvailableExpression = value;
                RaisePropertyChanged("AvailableExpression");
            }
        }

        public override bool VisibleColumn
        {
            get => true;
            set
            {
                // Available columns have no visible value -> noop
            }
        }

        public override bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passes a null property name, which by the INotifyPropertyChanged convention tells
        /// listeners that all properties may have changed.
        /// </summary>
        public void RaiseChanged()
        {
            RaisePropertyChanged(null);
        }
    }
}
