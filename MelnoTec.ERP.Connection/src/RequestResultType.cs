namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Basic result type for all kinds of management requests
    /// </summary>
    public enum RequestResultType
    {
        /// <summary>
        /// The current item is locked by the current session
        /// </summary>
        ItemOwnLocked = -1,
        /// <summary>
        /// The complete operation on all items suceeeded
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Name the import robot uses for Ok
        /// </summary>
        Success = Ok,
        /// <summary>
        /// A generic error occured
        /// </summary>
        Failed,
        /// <summary>
        /// A low-level database error occured
        /// </summary>
        DBError,
        /// <summary>
        /// The initialization of the server session failed.
        /// </summary>
        InitializeError,
        /// <summary>
        /// The server was not initialized while the operation request arrived.
        /// The client needs to initialize the server session before-hand.
        /// </summary>
        NotInitialized,
        /// <summary>
        /// A element or given data block identifier was invalid.
        /// </summary>
        InvalidId,
        /// <summary>
        /// The provided configuration was invalid
        /// </summary>
        InvalidData,
        /// <summary>
        /// An internal server error occured
        /// </summary>
        InternalError,

        /// <summary>
        /// The provided dialog configuration is invalid
        /// </summary>
        InvalidDialogConfiguration,

        /// <summary>
        /// The provided default value for a column is invalid
        /// </summary>
        InvalidDefaultValue,

        /// <summary>
        /// Document generation by the DMS failed
        /// </summary>
        DocumentGenerationFailed,

        /// <summary>
        /// Incrementation of current DMS document version failed
        /// </summary>
        DMSVersionFailed,

        /// <summary>
        /// Requesting a lock resource failed,
		/// because it was already requested by the same session
        /// </summary>
        AlreadyLocked,

        /// <summary>
        /// Requesting a lock resource failed because the operation timed out
        /// </summary>
        LockTimeout,

        /// <summary>
        /// Change or drop request failed because the resource is locked by another user
        /// </summary>
        ItemLocked,

        /// <summary>
        /// Drop request failed because the lock was not requested beforehand
        /// </summary>
        NotLocked,

        /// <summary>
        /// Connection credentials denied access to a management operation
        /// </summary>
        PermissionDenied,

        /// <summary>
        /// A provided resource (Icon, config file) was invalid or not found
        /// </summary>
        InvalidResource,

        /// <summary>
        /// Export of a non-exported item was requested
        /// </summary>
        NotExported,

        /// <summary>
        /// An invalid field reference or field ID was provided
        /// </summary>
        InvalidFieldReference,

        /// <summary>
        /// An invalid table reference or table ID was provided
        /// </summary>
        InvalidTableReference,

        /// <summary>
        /// An invalid dialog reference or dialog ID was provided
        /// </summary>
        InvalidDialogReference,

        /// <summary>
        /// One of the referenced entry state was invalid (a new-entry on export, or non-exported entry on import)
        /// </summary>
        InvalidState,
        /// <summary>
        /// Import of a non-imported item was requested
        /// </summary>
        NotImported,

        /// <summary>
        /// An invalid name was provided. Mostly this occurs when a call detects entries with the same name and different table Ids.
        /// </summary>
        InvalidName,

        /// <summary>
        /// A given column name is invalid
        /// </summary>
        InvalidColumnName,

        /// <summary>
        /// A given column reference is invalid
        /// </summary>
        InvalidColumn,

        /// <summary>
        /// A given table reference is invalid
        /// </summary>
        InvalidTable,

        /// <summary>
        /// A given application reference does not exist (or does not exist yet if it is a new application)
        /// </summary>
        InvalidApplication,

        /// <summary>
        /// A given foreign key reference is invalid
        /// </summary>
        InvalidReferenceValue,

        /// <summary>
        /// The counter value was changed by another user while edit time is running.
        /// </summary>
        CounterChanged,

        /// <summary>
        /// The installed package is already installed
        /// </summary>
        AlreadyInstalled,

        /// <summary>
        /// The package is not a valid PKG format
        /// </summary>
        InvalidPackage,

        /// <summary>
        /// The package name is set but the file is not found in the package directory
        /// </summary>
        PackageMissing,

        /// <summary>
        /// Management element was not changed because the element limit was reached
        /// </summary>
        TableLimitExceeded,

        /// <summary>
        /// Import was requested, but the entry was either never exported before (matching ExportID)
        /// nor is the entry on the Management Server modified.
        /// </summary>
        NoImportConfig,
        /// <summary>
        /// The import data container was valid,
        /// but the content of an entry list or the field mapping was invalid.
        /// </summary>
        InvalidImportData,
        /// <summary>
        /// Duplicate file entries were detected during entry file analysis.
        /// </summary>
        DuplicateFileKey,
        /// <summary>
        /// Duplicate entries were detected during entry DB analyis
        /// </summary>
        DuplicateDBKey,
        /// <summary>
        /// Multiple matches were detected for a file entry during entry DB analyis
        /// </summary>
        MultipleDBMatches,

        /// <summary>
        /// The client is not authenticated with the management server for the DMS
        /// </summary>
        NotAuthenticated,

        /// <summary>
        /// An unspecific DMS error occurred
        /// </summary>
        DMSError,

        /// <summary>
        /// A custom script for a storage operation was found invalid by the DMS server
        /// </summary>
        InvalidScript,

        /// <summary>
        /// A custom script for a storage operation has encountered an error
        /// </summary>
        ScriptError,

        /// <summary>
        /// One or more server templates could not be found on the server
        /// </summary>
        TemplateNotFound,

        /// <summary>
        /// A DMS change metadata operation has failed and the server was
        /// unable to apply all the changes to all attributes
        /// </summary>
        DMSChangeMetadataFailed,

        /// <summary>
        /// A given table field or view column represents the archived flag,
        /// which was not enabled
        /// </summary>
        EntryArchived,

        /// <summary>
        /// Destroy operation was rejected because at least one entry was already
        /// archived and needs to be destroyed in an archive diretly
        /// </summary>
        ContainsArchivedData,

        /// <summary>
        /// A mandatory field was detected as empty during import
        /// </summary>
        MandatoryFieldMissing,

        /// <summary>
        /// The provided value for a custom action was invalid
        /// </summary>
        InvalidAction,

        /// <summary>
        /// A entity reference is set, but the entry for this ID does not exist
        /// </summary>
        InvalidMapping,

        /// <summary>
        /// A directory configuration reference a directory outside of the application root directory
        /// </summary>
        DirNotInRootDir,

        /// <summary>
        /// The server has no or an invalid license, preventing this call
        /// </summary>
        PackageNotLicensed,

        /// <summary>
        /// Returned when a package is tried to be exported without protection key,
        /// when a package is modified with using multiple keys or when an installation
        /// is tried with a key that does not match the one used at package export.
        /// </summary>
        InvalidProtectionKey,

        /// <summary>
        /// The number of entities in a table reached its limit
        /// </summary>
        TableEntityCountExceeded
        , 
        /// <summary>
        /// The root dir could not be created, because the container name is empty or
        /// because it already exists.
        /// </summary>
        NotCreateRootDir,
        /// <summary>
        /// The mapping between entry data and interface data is not complete
        /// </summary>
        NotFulfillInterfaceMapping,
        /// <summary>
        /// A document is not linked via a file link document configuration.
        /// </summary>
        InvalidFileLink,

        /// <summary>
        /// The requested file reference could not be found on the server
        /// </summary>
        FileRefNotFound,

        /// <summary>
        /// The provided merge format is invalid
        /// </summary>
        InvalidMergeFormat,

        /// <summary>
        /// The directory could not be evaluated during a DMS operation
        /// </summary>
        DirectoryEvaluationFailed,

        /// <summary>
        /// The root dir cannot be deleted because it contains data.
        /// </summary>
        RootDirNotEmpty,
        
        /// <summary>
        /// Root dir cannot be deleted because folder credentials are missing
        /// </summary>
        RootDirCredentialsMissing,

        /// <summary>
        /// The DMS server reported an error during a DMS operation.
        /// </summary>
        ScriptReturnedErrorCode,

        /// <summary>
        /// Requested deletion of a DMS document failed
        /// </summary>
        DMSDestroyFailed,

        /// <summary>
        /// The export configuration is invalid, e.g. references to objects on the
        /// server that were deleted since the configuration was last changed
        /// </summary>
        InvalidExportConfiguration,

        /// <summary>
        /// An expression could not be evaluated
        /// </summary>
        InvalidExpression,

        /// <summary>
        /// The barcode value of an entity was not unique
        /// </summary>
        DuplicateBarcode,
        /// <summary>
        /// A provided value header (key) is not valid anymore because the server 
        /// responded with a new hash value.
        /// Server connection needs to be re-established or terminated/disposed
        /// </summary>
        InvalidExtendedServiceKey,
        /// <summary>
        /// Mail delivery failed
        /// </summary>
        MailDeliveryFailed,
        /// <summary>
        /// This User Account needs a second Factor
        /// </summary>
        SecondFactorRequired,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        LockFailed = AlreadyLocked, ENTRY_LOCKED = ItemLocked, EntityId = 71, LockExceeded = 72,
        TransactionExists = 73, OpenDialogLockFailed = 74, ViewNotLockable = 75, Unknown = 76, ValidationError = 77,
    }
}
