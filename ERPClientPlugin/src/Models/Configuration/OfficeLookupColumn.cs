/*
 * Holds one lookup column as a field name paired with a display name, both set by the constructor
 * and writable afterwards.
 */
using DevExpress.Mvvm;
using System.Linq.Expressions;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OfficeLookupColumn
    {
        public OfficeLookupColumn(string fieldName, string displayName)
        {
            FieldName = fieldName;
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }
        public string FieldName { get; set; }
    }
}
