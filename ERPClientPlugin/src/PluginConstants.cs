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
    /// A row of a reference grid that its changes mark as deleted carries true under this key.
    /// </summary>
    internal static class ERPField
    {
        public const string Name_IsDeleted = "__IsDeleted";
    }

    /// <summary>
    /// The Tag of the adorner decorator around a detail editor (an embedded dialog is placed over
    /// the outermost one).
    /// </summary>
    internal static class ERPControlExtension
    {
        public const string DetailEditorControlTag = "DetailEditor";
    }

    /// <summary>
    /// Keys of an entity property's options (as the server sends them with a record): whether a
    /// read-only reference may still be edited (the field's "allow_read_only_ref_edit"), and whether
    /// a tag field offers tags beyond the record's.
    /// </summary>
    internal static class ERPConstants
    {
        internal static class Common
        {
            internal static class AttributeValues
            {
                public const string AllowEditOnReadOnly = "AllowReadOnlyRefEdit";
                public const string AdditionalTags = "AdditionalTags";
            }
        }
    }

    /// <summary>
    /// The handle name of the plug-in's own links (ERPLinkHandler takes "erp").
    /// </summary>
    internal static class PluginAddon
    {
        public const string LinkNameInternal = "erp";
    }

    /// <summary>
    /// Parameters of root actions: a button action with TriggerImport runs for each record an XML
    /// import creates.
    /// </summary>
    internal static class ActionParameter
    {
        public const string TriggerImport = "TriggerImport";
    }

    /// <summary>
    /// The record id column of a list screen's rows.
    /// </summary>
    internal static class IdColumn
    {
        public const string ColName = "Id";
    }

    /// <summary>
    /// Keys of a dialog field's configuration (as the server resolves it) that the record dialog
    /// copies into the field's FieldConfig under the same names.
    /// </summary>
    internal static class PropertyConstants
    {
        public const string cMin = "MinValue";
        public const string cMax = "MaxValue";
        public const string cMaskType = "MaskType";
        public const string cInputValidation = "RegEx";
        public const string cMaskShowPlaceHolders = "MaskShowPlaceHolders";
        public const string cNumLines = "NumLines";
        public const string cMultiEnumItemList = "MultiEnumItemList";
    }

    /// <summary>
    /// Keys of a view column's configuration (as the server resolves it).
    /// </summary>
    internal static class ERPConfigKeys
    {
        public const string DateType = "ExpressionDateType";
        public const string DecimalFormat = "DecimalFormat";
    }

    /// <summary>
    /// Placeholders in a document field's file name template (resolved by the server) that stand
    /// for the name and the extension of the file being stored.
    /// </summary>
    internal static class ERPDataHelperBase
    {
        public const string ATTACHMENT_NAME_PLACEHOLDER = "{FILENAME}";
        public const string ATTACHMENT_EXT_PLACEHOLDER = "{EXTENSION}";
    }

    /// <summary>
    /// Keys a record's script wrapper reads: the row id of a referenced record and the reference
    /// field's configuration keys that map view columns to entity fields.
    /// </summary>
    internal static class CKJSModelContext
    {
        public const string pEntityId = Constants.Id;
        public const string pEntityField = "EntityField";
        public const string pPropertyCanBeExtendable = "PropertyCanBeExtendable";
    }

    /// <summary>
    /// Names of the plug-in's icons (looked up in the icon registry; the images themselves are not
    /// part of the plug-in's sources).
    /// </summary>
    internal static class ApplicationImageNames
    {
        public const string Folder_16x16 = "Folder_16x16";
        public const string ChooseFolder_16x16 = "ChooseFolder_16x16";
        public const string Check_16x16 = "Check_16x16";
        public const string IntValue_16x16 = "IntValue_16x16";
        public const string FloatValue_16x16 = "FloatValue_16x16";
        public const string CalendarNoborders_16x16 = "CalendarNoborders_16x16";
        public const string Timespan_16x16 = "Timespan_16x16";
        public const string Calendar_16x16 = "Calendar_16x16";
        public const string POP3_16x16 = "POP3_16x16";
    }

    internal static class MelnoTecIcons
    {
        public const string TableView_16x16 = "TableView_16x16";
        public const string TableGroup_16x16 = "TableGroup_16x16";
    }

    internal static class IconNames
    {
        public const string Suffix_ReadOnly = "_readonly";
        public const string TablePackage = "TablePackage";
        public const string TablePackageReadOnly = TablePackage + Suffix_ReadOnly;
        public const string TablePackages = "TablePackages";
        public const string AddPackage = "AddPackage";
        public const string CopyPackage = "CopyPackage";
    }

    internal static class FileImageName
    {
        public const string Images_ImportFile_16x16_png = "Images/ImportFile_16x16.png";
        public const string Images_Chart_16x16_png = "Images/Chart_16x16.png";
        public const string Images_AlignTextLeftJustified_16x16_png = "Images/AlignTextLeftJustified_16x16.png";
    }

    internal static class KnownIconNames
    {
        public const string Folder = "Folder";
    }
}
