/*
 * Converts ERP view settings and their columns into a FormsViewConfiguration, either from stored
 * ERPViewColumn records or from live IColumnInfo grid columns, each mapped by a private ToForms
 * extension. Only the IColumnInfo path filters and reorders columns before mapping.
 * UpgradeViewConfiguration separately rewrites the stored format-condition JSON in place.
 */
using System.Collections.Generic;
using System.Linq;

using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class ViewConverter
    {
        /// <summary>
        /// Keeps the given column order and maps every column, including hidden ones.
        /// </summary>
        public static FormsViewConfiguration CreateViewConfiguration(ERPViewConfiguration viewConfig, IEnumerable<ERPViewColumn> columns)
        {
            return new FormsViewConfiguration()
            {
                Configuration = viewConfig,
                Columns = columns.Select(ci => ci.ToForms()).ToList(),
            };
        }

        /// <summary>
        /// Unavailable columns are dropped, then the rest are sorted by grid visible index.
        /// Example: A (index 2), B (index 0, unavailable), C (index 1) yields C then A; equal
        /// indexes keep their input order because OrderBy is stable.
        /// </summary>
        public static FormsViewConfiguration CreateViewConfiguration(ERPViewConfiguration viewConfig, IEnumerable<IColumnInfo> columns)
        {
            return new FormsViewConfiguration()
            {
                Configuration = viewConfig,
                Columns = columns.Where(a => a.IsAvailable).OrderBy(a => a.ColumnState.VisibleIndex).Select(a => a.ToForms()).ToList(),
            };
        }

        /// <summary>
        /// Hidden is true only for ColumnState.Hidden; every other state maps to a shown column.
        /// </summary>
        static FormsColumnConfiguration ToForms(this ERPViewColumn column)
        {
            return new FormsColumnConfiguration()
            {
                ColumnName = column.FieldName,
                DisplayName = column.DisplayName,           
                Width = column.Width,
                SortOrder = column.SortOrder,
                Hidden = column.State == ColumnState.Hidden,
                ShowMemo = column.ShowMemo
            };
        }

        static FormsColumnConfiguration ToForms(this IColumnInfo column)
        {
            var columnConfiguration = new FormsColumnConfiguration();
            columnConfiguration.ColumnName = column.ColumnName;
            columnConfiguration.DisplayName = column.DisplayName;
            // Width and sort order are converted with MapTo from the DevExpress grid types into
            // the stored types.
            columnConfiguration.Width = column.ColumnState.Width.MapTo<GridColumnWidth, double>();
            columnConfiguration.SortOrder = column.ColumnState.SortOrder.MapTo<DevExpress.Data.ColumnSortOrder, MelnoTec.ERP.Connection.SortOrder>();
            columnConfiguration.ShowMemo = column.ColumnState.ShowMemo;

            // Only ColumnInfoMgmtWrapper columns keep their stored Hidden flag and availability
            // expression; other columns take Hidden from VisibleColumn and get no expression.
            if (column is ColumnInfoMgmtWrapper)
            {
                columnConfiguration.Hidden = column.ColumnState.Hidden;
                columnConfiguration.AvailableExpression = (column as ColumnInfoMgmtWrapper)?.AvailableExpression;
            }
            else
            {
                // A column that is not visible in the grid is stored as hidden.
                columnConfiguration.Hidden = !column.VisibleColumn;
                columnConfiguration.AvailableExpression = null;
            }

            return columnConfiguration;
        }

        /// <summary>
        /// Round-trips the stored conditions through the wrapper types so they are rewritten in the
        /// current serialization form; on a parse error the original string is kept.
        /// </summary>
        public static void UpgradeViewConfiguration(this ERPViewConfiguration vc)
        {
            // Null or empty conditions are left as they are, and no parsing is attempted.
            if (!string.IsNullOrEmpty(vc.FormatConditions))
            {
                try
                {
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FormatConditionBaseWrapper>>(vc.FormatConditions, ConditionalWrapper.SerialisationSettings);
                    // A JSON null literal deserializes to null, so the stored string stays
                    // unchanged.
                    if (list != null)
                    {
                        vc.FormatConditions = Newtonsoft.Json.JsonConvert.SerializeObject(list, ConditionalWrapper.SerialisationSettings);
                    }
                }
                catch(System.Exception ex)
                {
                    // The exception is logged and swallowed, so callers never see a parse failure.
                    Common.Logging.WriteException(ex);
                }
            }
        }
    }
}
