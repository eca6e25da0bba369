/*
 * Describes one field that an action exposes for mapping: its names, its data type and, for
 * reference fields, the columns a lookup can show.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OfficeFieldInfo
    {
        public OfficeFieldInfo()
        {
        }

        public OfficeFieldInfo(MgmtDialogField field, ERPDataType dataType)
        {
            DisplayName = field.DisplayName;
            InternalName = field.Name;
            FieldType = dataType;
        }

        public string DisplayName { get; set; }

        public string InternalName { get; set; }

        public ERPDataType FieldType { get; set; }

        public OfficeLookupColumn[] LookupColumns { get; set; }
    }
}
