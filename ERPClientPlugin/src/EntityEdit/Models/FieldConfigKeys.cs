namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    // Keys of a dialog field's configuration as the server resolves it (the designer's settings,
    // e.g. "template_file", arrive as "TemplateFile"), and the defaults the record dialog falls
    // back to where a key is missing.

    /// <summary>
    /// Keys of a document field's configuration.
    /// </summary>
    internal static class DocumentStrings
    {
        public const string CreateOnSave = "CreateOnSave";
        public const string CreateVersionOnSave = "CreateVersion";
        public const string CreateVersionOnCreate = "CreateVersionOnCreate";
        public const string DocumentTextExtractionFinished = "OcrCallback";
        public const string TemplateFile = EntityFieldConfiguration.Template + "File";
        public const string TemplateFileExpression = EntityFieldConfiguration.Template + "FileExpr";
        public const string IsReportTemplate = "IsReportTemplate";
    }

    /// <summary>
    /// Keys of a document field's template settings.
    /// </summary>
    internal static class EntityFieldConfiguration
    {
        public const string Template = "Template";
        public const string KeepTemplateExtension = "KeepTemplateExtension";
        public const string TemplateFileExtension = "TemplateFileExtension";
    }

    /// <summary>
    /// Keys of a document, directory or reference field's preview settings.
    /// </summary>
    internal static class FieldConfig
    {
        public const string k_allowPreviewFlag = "ShowPreview";
        public const string k_showModeFlag = "ShowMode";
    }

    /// <summary>
    /// How a field is shown (its "ShowMode"): editable, or only to read.
    /// </summary>
    internal enum FieldGridTabPageType
    {
        Modifiable = 0,
        Read = 1,
    }

    /// <summary>
    /// The preview setting a field has where its configuration names none: folders and documents are
    /// previewed (as the designer's default).
    /// </summary>
    internal static class DRMFlag
    {
        internal enum EnabledFlags
        {
            FolderPreview = 1,
            DocumentPreview = 1,
        }
    }
}
