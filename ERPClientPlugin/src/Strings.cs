using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Names and log texts of the record dialog's tag fields and of the Office actions' field lists.
    /// </summary>
    internal static class Strings
    {
        // keys of a tag row and of a field's custom configuration
        public const string IdPropertyName = ERPViewInfo.cBasisTableFullColumnName;
        /// <summary>
        /// The values, not the constant names, are what the rows and configurations hold. Changing
        /// a value breaks the lookup of entries stored under the old one.
        /// </summary>
        public const string ServerSideName = "ServerSide";
        public const string NewItemTagId = "NewItemTagId";
        /// <summary>
        /// This is a text value, so it only matches where the stored value is compared as a string.
        /// </summary>
        public const string False = "false";
        public const string CustomConfig = "ExtConfig";
        public const string DMSPlugin = "DMSPlugin";
        public const string MailSelectExpression = "MailSelectExpression";
        public const string MailSelectDisplayName = "MailSelectDisplayName";

        // log and error texts of the tag field
        public const string ERR_EntityInit_Tag_TranslationFatalError = "The tag field could not be translated.";
        public const string ERR_EntityInit_Tag_ViewConfiguration = "The tag field's view has no tag column.";
        public const string ERR_EntityInit_TagAddFail = "The tags of the record could not be merged with the available tags.";
        public const string ERR_EntityInit_Tag_Add = "A tag could not be added to the record.";
        public const string ERR_EntityInit_NameEditableMissing = "The tag table has no editable name field.";
        public const string ERR_Data_Tag_InvalidConfiguration = "The tag field is not configured correctly.";
        public const string ERR_Data_Tag_NoReferenceDefault = "The tag field has no default create action.";
        public const string ERR_Data_EntityProperty_Tag_Available = "The available tags could not be loaded.";
        public const string ERR_EntityProperty_Tag_Available_AdapterMismatch = "The available tags do not match the tag field.";
        public const string ERR_EntityProperty_Tag_Available_UpdateFail = "The available tags could not be updated.";
        public const string ERR_EntityProperty_Tag_AddFail = "The tag could not be created.";
        /// <summary>
        /// This is the only text with a placeholder. Format it with one argument, the field.
        /// </summary>
        public const string ERR_EntityProperty_Tag_Add = "A tag could not be added to the field {0}.";
        public const string ERR_EntityProperty_Tag_RemoveFail = "The tag could not be removed.";
        public const string ERR_EntityProperty_Tag_Remove = "A tag could not be removed from the field.";
    }
}
