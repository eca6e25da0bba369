/*
 * Holds the settings of one dashboard entry as public fields, plus a list of field-name and
 * expression pairs; no logic is attached.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DashboardConfiguration
    {
        public string TableName;
        public string Filter;
        public bool IsActive;
        public string DueDate;
        public string Title;
        public string Description;
        public string Action;
        public DashboardConfigurationField[] Fields;
    }

    internal class DashboardConfigurationField
    {
        public string FieldName;
        public string Expression;
    }
}
