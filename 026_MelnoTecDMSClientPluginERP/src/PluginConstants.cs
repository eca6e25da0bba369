namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Names of the standard record dialog actions.
    /// </summary>
    internal static class ActionNames
    {
        public const string GetPrev = "GetPrev";
        public const string GetNext = "GetNext";
        public const string New = "New";
        public const string Save = "Save";
        public const string SaveNew = "SaveNew";
        public const string SaveClose = "SaveClose";
        public const string Scan = "Scan";
    }

    /// <summary>
    /// Sections of a view's extended configuration (JSON) that the designer edits apart.
    /// </summary>
    internal static class ConfigurationKeys
    {
        public const string CONFIG_SCHEDULER = "SchedulerInformation";
        public const string CONFIG_PHONE_INFOS = "phoneConfig";
        public const string CONFIG_OUTLOOK = "outlookLinks";
        public const string CONFIG_OFFICE = "officeLinks";
        public const string CONFIG_PIVOT_VIEWS = "pivot";
        public const string CONFIG_EXTENDED_OPTIONS = "extViewConfig";
    }

    /// <summary>
    /// The sections of ConfigurationKeys under the names the view part editor uses.
    /// </summary>
    internal static class Consts
    {
        public const string Ext_Configuration_Scheduler = ConfigurationKeys.CONFIG_SCHEDULER;
        public const string Ext_Configuration_Tel = ConfigurationKeys.CONFIG_PHONE_INFOS;
        public const string Ext_Configuration_Outlook = ConfigurationKeys.CONFIG_OUTLOOK;
        public const string Ext_Configuration_Office = ConfigurationKeys.CONFIG_OFFICE;
    }

    /// <summary>
    /// Value keys of the server's notifications.
    /// </summary>
    internal static class GridDataSource
    {
        public const string KEY_VIEW_REF = "ViewRef";
        public const string KEY_VIEW_ID = "ViewId";
    }

    internal static class ERPNotificationAttribute
    {
        public const string ID = "ViewGroupId";
        public const string IDUpdate = "ViewGroupId";
    }

    /// <summary>
    /// The texts that stand for true and false in a boolean expression.
    /// </summary>
    internal static class ErpSession
    {
        public const string DbTrue = "true";
        public const string DbFalse = "false";
    }

    /// <summary>
    /// Marks a filter value that names a custom function (e.g. "$CurrentUserName()") rather than a
    /// literal value.
    /// </summary>
    internal static class CustomFunctionHelper
    {
        public const string FunctionSuffix = "()";
    }

    /// <summary>
    /// The record id column of a list screen's rows.
    /// </summary>
    internal static class IdColumn
    {
        public const string ColName = "Id";
    }
}
