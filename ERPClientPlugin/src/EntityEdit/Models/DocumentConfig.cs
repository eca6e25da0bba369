using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Contains document configuration data for an EntityDialogPropertyModelBase
    /// </summary>
    internal class DocumentConfig
    {
        /// <summary>
        /// Saving creates the file and a version by default; a version on creation is opt-in.
        /// </summary>
        public DocumentConfig(EntityValueContainer container, ERPDialogField field)
        {
            CreateOnSave = field.Config.GetBoolValue(DocumentStrings.CreateOnSave, true);
            CreateVersionOnSave = field.Config.GetBoolValue(DocumentStrings.CreateVersionOnSave, true);
            CreateVersionOnCreate = field.Config.GetBoolValue(DocumentStrings.CreateVersionOnCreate, false);
            CanOcr = true;
            // Only the presence of a non-empty callback name matters.
            HasOcrCallback = !string.IsNullOrEmpty(
                field.Config.GetStringValue(DocumentStrings.DocumentTextExtractionFinished, null));

            TemplateFile = GetFileConfig(container, field, DocumentStrings.TemplateFile);
            TemplateFileExpr = field.Config.GetStringValue(DocumentStrings.TemplateFileExpression, null);
            // Only has effect when a template file or expression exists; a missing flag reads as
            // null before ToBool.
            IsReportTemplate = HasTemplate && field.Config.GetStringValue(DocumentStrings.IsReportTemplate, null).ToBool();
        }

        /// <summary>
        /// Empty config for fields without document settings; every feature is off.
        /// </summary>
        public DocumentConfig()
        {
            CreateOnSave = false;
            CreateVersionOnSave = false;
            CreateVersionOnCreate = false;
            CanOcr = false;
            HasOcrCallback = false;
            TemplateFile = null;
            IsReportTemplate = false;
            TemplateFileExpr = null;
        }

        /// <summary>
        /// Automatically creates/updates attached file on object creation and on each save of dialog (if document has been changed)
        /// </summary>
        public bool CreateOnSave { get; set; }

        /// <summary>
        /// Create new version of document after each save of dialog and change of document
        /// </summary>
        public bool CreateVersionOnSave { get; set; }

        /// <summary>
        /// Create new version of document after object creation (and each save)
        /// </summary>
        public bool CreateVersionOnCreate { get; set; }

        /// <summary>
        /// Whether OCR can be applied to the file
        /// </summary>
        public bool CanOcr { get; set; }

        /// <summary>
        /// Whether there is an attached callback function for text extraction
        /// </summary>
        public bool HasOcrCallback { get; set; }

        /// <summary>
        /// When attached file is created (not imported), this indicates whether the current entity should be used for auto-filling values
        /// </summary>
        public bool IsReportTemplate { get; set; }

        /// <summary>
        /// A file attached to the document field as template
        /// </summary>
        public FileDataInfo TemplateFile { get; set; }

        /// <summary>
        /// An expression returning the path of a template file
        /// </summary>
        public string TemplateFileExpr { get; set; }

        /// <summary>
        /// Contains <c>true</c> if template file was attached
        /// </summary>
        public bool HasTemplate { get { return TemplateFile != null || !string.IsNullOrEmpty(TemplateFileExpr); } }

        #region Private Members

        private FileDataInfo GetFileConfig(EntityValueContainer container, ERPDialogField field, string name)
        {
            if (field.Config.ContainsKey(name))
            {
                // A configured key is resolved through the container link; an absent key means no
                // template.
                return container.GetFileFromDMSLink(field.Config[name]);
            }

            return null;
        }

        #endregion
    }
}
