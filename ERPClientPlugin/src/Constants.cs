namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class Constants
    {
        /// <summary>
        /// Inclusive range of import API versions, from 1 to 40.
        /// </summary>
        public const int MinImportApiVersion = 1;
        public const int MaxImportApiVersion = 40;

        /// <summary>
        /// The key of a row's record id in the rows a reference grid holds (ERPViewEntity.__Id).
        /// </summary>
        public const string Id = "__Id";

        /// <summary>
        /// The document field's event (EntityDocumentPropertymodel.ValidationNeeded) on which its
        /// editor pushes the typed file name to the model.
        /// </summary>
        public const string SEND_TO_CLIENT_FILENAME = "ValidationNeeded";

        /// <summary>
        /// Icon names of the copy actions of a reference grid (as the list screen names its own).
        /// </summary>
        public const string CopyCellActionPrefix = "this.cell";
        public const string CopyLocalCommandPrefix = "this.row";
        public const string CopyRowsCommandPrefix = "this.row";

        /// <summary>
        /// The list separator of the German (system) culture, used for rows copied in system culture.
        /// </summary>
        public const string GermanCsvSeperator = ";";

        /// <summary>
        /// Keys of a dialog field's configuration (as the server resolves it).
        /// </summary>
        public const string FilterCriteriaOperatorConfigName = "FilterCriteria";
        public const string DisplayTextFormatString = "DisplayTextFormatString";

        /// <summary>
        /// Column names along a reference path are joined by a dot ("Customer.Name").
        /// </summary>
        public const string CrossCharSeparator = ".";

        /// <summary>
        /// The built-in DMS administrator (shown as "Administrator").
        /// </summary>
        public const string DefaultDMSUserName = "ROOT";

        /// <summary>
        /// The permission a new reference action (edit a referenced record, link one) requires.
        /// </summary>
        public const string ActionRefEditPermission = MelnoTec.ERP.ERPGlobals.ViewEditPermission;
        public const string ActionRefLinkPermission = MelnoTec.ERP.ERPGlobals.ViewEditPermission;

        /// <summary>
        /// Sections of the extended configuration (JSON) of an application, the root properties and a table.
        /// </summary>
        public const string ActionMenuConfigProperty = "actionMenu";
        public const string MenuConfigDefaultDossierProperty = "dossierMenu";
        public const string MenuConfigDefaultDocumentProperty = "documentMenu";
        public const string ExtendedConfigurationTableImport = "tableImport";

        /// <summary>
        /// Mail import: the document field's file name template and sub-folder format keys, the
        /// extension a saved mail gets, and the folder a mail goes to when the field names none.
        /// </summary>
        public const string MD_PROP_TEMPLATE = "UploadFilenameTemplate";
        public const string MD_PROP_SUBDIRFOMAT = "UploadSubDirFormat";
        public const string MG_DOT = ".";
        public const string MG_DEFAULT_TEMPLATE = ".eml";
        public const string MR_DEFAULT_ROOT = MelnoTec.DMS.App.Connect.Internal.CRED_CONSTANTS.RootFolderId;

        /// <summary>
        /// The id of the one chart diagram a pivot state keeps.
        /// </summary>
        public static class Limits
        {
            public static class Essentials
            {
                public const string TableName = "PivotChart";
            }
        }
    }
}
