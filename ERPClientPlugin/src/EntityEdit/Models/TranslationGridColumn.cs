/*
 * Describes one grid column by header, field, fixed position, width and read-only flag; the data
 * type defaults to ERPDataType.Dynamic.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    class TranslationGridColumn
    {
        public string Header { get; set; }
        public FixedStyle Fixed { get; set; }
        public string FieldName { get; set; }
        public ERPDataType DataType { get; set; } = ERPDataType.Dynamic;
        public GridColumnWidth Width { get; set; }
        public bool ReadOnly { get; set; }
    }
}
