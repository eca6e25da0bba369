using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// A column of a list screen as the grids, filters, previews and exports see it.
    /// </summary>
    internal interface IColumnInfo
    {
        bool AllowAutoFilter { get; }
        Dictionary<string, string> Config { get; }
        /// <summary>
        /// ColumnFilterMode and FilterPopupMode are DevExpress grid types, so every implementer
        /// depends on that library.
        /// </summary>
        DevExpress.Xpf.Grid.ColumnFilterMode ColumnFilterMode { get; }
        bool AllowFindBySearchPanel { get; }
        bool IsInternal { get; }
        string ColumnName { get; }
        string Description { get; }
        ViewColumnState ColumnState { get; }
        ERPDataType DataType { get; }
        string DisplayName { get; }
        ERPExpressionDateType ExpressionDateType { get; }
        ERPExpressionDisplayType ExpressionDisplayType { get; }
        string FieldName { get; }
        DevExpress.Xpf.Grid.FilterPopupMode FilterPopupMode { get; }
        string Mask { get; }
        ERPStorageType StorageType { get; }
        /// <summary>
        /// VisibleColumn is the only member that can be changed through this interface.
        /// </summary>
        bool VisibleColumn { get; set; }
        bool IsAvailable { get; }
    }
}
