/*
 * Holds the status and option enums exchanged with the server: initialization outcomes, request
 * outcomes, sort order, the change state of management elements and the kind of a view column.
 * Each enum starts at 0. Several end with a block of extra names in which aliases reuse an earlier
 * value and the rest extend the numbering. One number can therefore have several names, and names
 * that differ only in case, such as NONE and None, are separate members with the same value.
 */
using System;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum InitializeResultType
    {
        /// <summary>
        /// Ok is 0, so an InitializeResultType that was never assigned reads as success.
        /// </summary>
        Ok = 0,
        AlreadyInitialized = 1,
        InvalidClientVersion = 2,
        InternalError = 3,
        PermissionDenied = 4,
        InvalidAPIKey = 5,
        InvalidAPIKeyChallenge = 6,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum RequestResultType
    {
        /// <summary>
        /// Here too Ok is 0, so a default RequestResultType means success rather than failure.
        /// </summary>
        Ok = 0,
        Failed = 1,
        DBError = 2,
        InitializeError = 3,
        NotInitialized = 4,
        InvalidId = 5,
        InvalidData = 6,
        InternalError = 7,
        InvalidDialogConfiguration = 8,
        InvalidDefaultValue = 9,
        DocumentGenerationFailed = 10,
        DMSVersionFailed = 11,
        /// <summary>
        /// AlreadyLocked (12) and ItemLocked (14) get the aliases LockFailed and ENTRY_LOCKED
        /// further down. LockTimeout and NotLocked have no alias.
        /// </summary>
        AlreadyLocked = 12,
        LockTimeout = 13,
        ItemLocked = 14,
        NotLocked = 15,
        PermissionDenied = 16,
        InvalidResource = 17,
        NotExported = 18,
        InvalidFieldReference = 19,
        InvalidTableReference = 20,
        InvalidDialogReference = 21,
        InvalidState = 22,
        NotImported = 23,
        InvalidName = 24,
        InvalidColumnName = 25,
        InvalidColumn = 26,
        InvalidTable = 27,
        InvalidApplication = 28,
        InvalidReferenceValue = 29,
        CounterChanged = 30,
        AlreadyInstalled = 31,
        InvalidPackage = 32,
        PackageMissing = 33,
        TableLimitExceeded = 34,
        NoImportConfig = 35,
        InvalidImportData = 36,
        DuplicateFileKey = 37,
        DuplicateDBKey = 38,
        MultipleDBMatches = 39,
        NotAuthenticated = 40,
        DMSError = 41,
        InvalidScript = 42,
        ScriptError = 43,
        TemplateNotFound = 44,
        DMSChangeMetadataFailed = 45,
        EntryArchived = 46,
        ContainsArchivedData = 47,
        MandatoryFieldMissing = 48,
        InvalidAction = 49,
        InvalidMapping = 50,
        DirNotInRootDir = 51,
        PackageNotLicensed = 52,
        InvalidProtectionKey = 53,
        TableEntityCountExceeded = 54,
        NotCreateRootDir = 55,
        NotFulfillInterfaceMapping = 56,
        InvalidFileLink = 57,
        FileRefNotFound = 58,
        InvalidMergeFormat = 59,
        DirectoryEvaluationFailed = 60,
        RootDirNotEmpty = 61,
        RootDirCredentialsMissing = 62,
        ScriptReturnedErrorCode = 63,
        DMSDestroyFailed = 64,
        InvalidExportConfiguration = 65,
        InvalidExpression = 66,
        DuplicateBarcode = 67,
        InvalidExtendedServiceKey = 68,
        MailDeliveryFailed = 69,
        /// <summary>
        /// 70 ends the primary members. The extra names that follow continue from 71 to 77 without
        /// gaps, and Unknown there is 76, not 0, so a zero result still means Ok.
        /// </summary>
        SecondFactorRequired = 70,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        LockFailed = AlreadyLocked, ENTRY_LOCKED = ItemLocked, EntityId = 71, LockExceeded = 72,
        TransactionExists = 73, OpenDialogLockFailed = 74, ViewNotLockable = 75, Unknown = 76, ValidationError = 77,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum SortOrder
    {
        /// <summary>
        /// None, NONE, Undefined and Unspecified all equal 0, and ASC and Asc both equal Ascending.
        /// Descending has no alias.
        /// </summary>
        None = 0,
        Ascending = 1,
        Descending = 2,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        NONE = None, Undefined = None, Unspecified = None, ASC = Ascending, Asc = Ascending,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtChangeState
    {
        /// <summary>
        /// Every extra name below is an alias of one of these four states, except DeleteA,
        /// ModifiedOrVerifiedStatus and NewTable, which add the values 4 to 6.
        /// </summary>
        Unchanged = 0,
        Create = 1,
        Edit = 2,
        Delete = 3,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Neutral = Unchanged, NoChanges = Unchanged, NONE = Unchanged, None = Unchanged, Original = Unchanged,
        Synchron = Unchanged, UNCHANGED = Unchanged, Unmodified = Unchanged, Add = Create, Added = Create,
        CREATED = Create, Created = Create, Insert = Create, MGMT_ADDED = Create, New = Create, Changed = Edit,
        EDITED = Edit, Edited = Edit, Modified = Edit, Update = Edit, UPDATED = Edit, Updated = Edit,
        Deleted = Delete, DELETED = Delete, DeleteA = 4, ModifiedOrVerifiedStatus = 5, NewTable = 6,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    internal enum MgmtViewColumnType
    {
        /// <summary>
        /// Server adds the value 2 after Regular and Expression; this enum has no aliases.
        /// </summary>
        Regular = 0,
        Expression = 1,
        // Names the ERP plug-in uses
        Server = 2,
    }
}
