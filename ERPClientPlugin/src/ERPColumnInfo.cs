/*
 * Expression-editor column entry that wraps an ERPDataInfo, taking its category, name and
 * description from that data info.
 */
using DevExpress.Data;
using DevExpress.Data.Controls.ExpressionEditor;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class ERPColumnInfo : ColumnInfo
    {
        public ERPColumnInfo(ERPDataInfo dataInfo, bool useFieldName) : base(dataInfo?.Category)
        {
            DataInfo = dataInfo;
            // The flag picks which name appears in the column list, the field name or the display
            // name.
            Name = useFieldName ? DataInfo.InsertFieldName : DataInfo.InsertDisplayName;
            Description = DataInfo.Description;
        }

        ERPDataInfo type;
        public ERPDataInfo DataInfo
        {
            get { return type; }
            private set { type = value; }
        }
    }
}
