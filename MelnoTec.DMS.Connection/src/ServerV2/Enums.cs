using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    /// <summary>
    /// This internal enum adds bits 8 to 10 on top of the public FileSystemEntryType and includes
    /// ObjectDataParent in ContainerMask, so conversion by cast keeps bits the public type has no
    /// name for.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum FileSystemEntryType
    {
        Unknown = 0,
        Folder = 1 << 0,
        File = 1 << 1,
        FieldGroup = 1 << 2,
        Field = 1 << 3,
        DeletedField = 1 << 4,
        InternalField = 1 << 5,
        FileLink = 1 << 6,
        FolderLink = 1 << 7,
        LockItem = 1 << 8,

        ObjectDataParent = 1 << 9, // Marks metadata information used for some API calls (actually set in getchildren
        ObjectData = 1 << 10,

        Subfile = 1 << 24,
        DeletedFile = 1 << 25,
        /// <summary>
        /// FileContainerMask is ContainerMask with File added, for entries that may have children,
        /// including files that hold subfiles.
        /// </summary>
        ContainerMask = Folder | FieldGroup | ObjectDataParent,
        ChildMask = File | Field | FileLink | FolderLink,
        FileContainerMask = ContainerMask | File,
        MetadataMask = FieldGroup | Field | DeletedField | InternalField,
        FilesystemMask = Folder | File | FileLink | FolderLink,
        ObjectDataMask = ObjectDataParent | ObjectData,
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum FieldFlags
    {
        None = 0,
        Optional = 1, // Field is optional
        PerVersion = 1 << 1, // Field value is unique per version
        AlwaysCopy = 1 << 2, // Field value is copied into new entries, not kept from an existing one

        RefField = (1 << 8), // Field is a reference to another field's content
        RefFilename = (1 << 9) // Field is a reference to a files name
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum FieldDataFlags
    {
        None = 0,
        Internal = (1 << 0), // Field is only shown to admins and used internally
        FileField = (1 << 1), // Field is a reference to a file
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum FileSystemEditOptions
    {
        None = 0,
        AddToRecentEdits = 1 << 0, // Add to recent edits
    };

    /// <summary>
    /// Data is excluded from JSON by JsonIgnore, so the stream has to travel apart from the
    /// serialized request body.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal interface IStreamRequest
    {
        [JsonIgnore]
        Stream Data { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal interface IStreamResult
    {
        [JsonIgnore]
        Stream Data { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum LockFlags
    {
        None = 0,
        SessionLock = 1 << 0, //< Lock session wide
        PermanentLock = 1 << 1, //< Lock permanently

        OwnLock = 1 << 8, //< Option that can be added to a IsLocked call to detect own locks
        SameUser = 1 << 9, //< Option that can be added to a IsLocked call to detect locks of other sessions of the same user
        DropLock = 1 << 10, //< Option that can be added to a DropLock call to drop other (admin command)

        AllowPartial = 1 << 11, // Option if not all items should be locked / must be locked when using lock calls with multiple items

        LockTypeMask = SessionLock | PermanentLock
    };

    /// <summary>
    /// Numbers from 25 onward differ from the public LoginResultType, for example
    /// UnsupportedServerVersion is 33 here and 38 there; translate by name.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum LoginResultType
    {
        Ok = 0,
        InvalidClientVersion = 1,
        InternalError = 2,

        WrongUsernameOrPassword = 3,
        PasswordExpired = 4,
        AccountDisabled = 5,
        LockedTemporarily = 6,

        MustChangePassword = 7,
        ChangeTooSoon = 8,
        PasswordTooShort = 9,
        PasswordTooLong = 10,
        TooLessCharTypes = 11,
        ContainsUserData = 12,
        ContainsDictionaryWord = 13,
        RecentlyUsed = 14,

        MaxSessionsExceeded = 15,
        MaxSessionsExceededCanKill = 16,
        MaxSessionsPerUserExceeded = 17,
        MaxKnownUsersExceeded = 18,
        SessionMaxReachedKillPossible = 19,
        AccountExpired = 20,
        PasswordChangeDenied = 21,

        // API2 changes
        AuthentificationRequired = 22, // Another authentification is required to continue
        InvalidCredentials = 23, // Returned in another authentification phase
        PermissionDenied = 24, // The provided login information have not enough permissions
        InvalidChallenge = 25, // Challenge is not valid anymore
        InvalidChallengeResponseData = 26, // Security token calculated for the response does not match

        InvalidAPIKey = 27, // Used API key does not exist or is not active
        InvalidAPIKeyChallenge = 28, // Calculated challenge does not match expected challenge
        CanCreateUser = 29, // Return if the server can create external users (does not support 2FA, since user is unknown)
        SecondFactorRequired = 30, // Return if the server needs a 2FA response in order to login
        InitSecondFactor = 31, // Return if the server needs to create / update a 2FA data

        InvalidSecondFactor = 32, // Return if a 2FA request could not be authenticated

        UnsupportedServerVersion = 33, // Return when the server version is not compatible with the client version
    };

    /// <summary>
    /// Flags describing login methods the server offers; a value of 0 (Unknown) means none is set.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum ServerLoginFeatures
    {
        Unknown = 0,
        ExternAuth = 1 << 0,
        ChallengeResponseLogin = 1 << 1,
        DenyPasswordSave = 1 << 2,
        OIDCLogin = 1 << 3,
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum NotificationType
    {
        Unknown = 0,
        KillSession = 1,
        KillClient = 2,

        FSEntryAdded = 3, FSEntryRemoved = 4, FSEntryChanged = 5, FSEntryLockChanged = 6,

        FavoriteRemoved = 7, FavoriteAdded = 8,

        QueryRemoved = 9, QueryAdded = 10, QueryChanged = 11,

        JobStarted = 12,
        JobHalt = 13,
        JobFinished = 14,
        JobProgress = 15,
        JobError = 16,

        CredentialChange = 17,
        ServerCredentialChange = 18,
        DiskQuotaInformation = 19
        ,
        ServerInformation = 20,
        ServerConfigurationChanged = 21,
        FavoriteChanged = 22,
        MailConfigurationChanged = 23,
        Custom = 24,

        DashboardChanged = 25,

        RecentEditsChanged = 26
    };

    /// <summary>
    /// Numbering differs from the public RequestResultType from 1 onward; codes such as DBError and
    /// InvalidPath have no public name, so translation must have a fallback for unmatched values.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum RequestResultType
    {
        Ok = 0,
        Failed = 1,
        DBError = 2,
        IOError = 3,
        CAError = 4,
        AuthError = 5,
        // API2 changes
        FileExists = 6,
        FolderExists = 7,
        FieldExists = 8,
        FieldGroupExists = 9,
        VersionExists = 10,
        NotExists = 11,

        InvalidParent = 12,
        InvalidId = 13,
        InvalidVersion = 14,
        InvalidName = 15,
        FileIsArchived = 16,
        NotEmpty = 17,

        ReadOnly = 18,

        NotAuthenticated = 19,
        InvalidQuery = 20,

        LoginError = 21,
        AlreadyLocked = 22,
        NotLocked = 23,
        NotOwnLock = 24,
        LockError = 25,

        FavoriteExists = 26,
        BgJobStarted = 27,

        NotCreateFolder = 28,
        NotCopyFile = 29,
        DataCorrupted = 30, // Some data can not be decrypted or is compromised
        PermissionDenied = 31,
        FieldNotExists = 32,
        InvalidGroupData = 33,
        FileIsGrouped = 34,
        InvalidHomeDir = 35, // Invalid home directory

        DiscQuotaExceeded = 36,
        MaxNumUsersExceeded = 37,
        MaxFileSizeExceeded = 38,

        // Search
        SearchTimeout = 39,
        SearchEngineError = 40,

        // open PAC
        OpenPACError = 41,
        ExtractFileError = 42,
        InvalidFile = 43,

        // Filesystem handling
        LinkExists = 44,
        InvalidPath = 45,
        NotSupported = 46,
        InvalidRequest = 47,
        InvalidToken = 48,

        // Field handling
        MaxNumFieldsExceeded = 49,

        // Login
        SecondFactorRequired = 50,

        // Extended return codes
        InvalidData = 51,
        ErrorMessage = 52,

        // Signing
        MailSignInvalidCertificate = 53,
        MailSignError = 54,
        MailSignExpired = 55,
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum GetFilesFlag
    {
        None = 0,
        WithExportInfo = (1 << 0),
        NoSubFiles = (1 << 1),
    };

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum SavedLoginState
    {
        Known = 0,
        AutoLogin = 1 << 0,
        TrustDevice = 1 << 1,
    };

    /// <summary>
    /// SystemMask groups bits only the server may change, so client-supplied values should have
    /// these bits kept from the stored value; ManagedContent is FeatureMask without PdfDocument.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Flags]
    internal enum SubfileFlags
    {
        None = 0,
        HeadVersion = (1 << 0),
        LastestVersion = (1 << 1),

        PermissionDenied = (1 << 8),

        FileAttachment = 1 << 16,
        SyncedToWorkingCopy = 1 << 17,

        PdfDocument = 1 << 24, // The file content is a pdf document
        EInvoicePreview = 1 << 25, // The file content is a e invoice preview
        EInvoiceValidation = 1 << 26, // The file content is a xml document containing validation results
        ZUGFeRD = 1 << 27, // The file content is a ZUGFeRD PDF document
        EInvoiceValidationData = 1 << 28, // The file content is a XML document containing validation data

        // Working copy specific
        SystemMask = FileAttachment | SyncedToWorkingCopy, // Mask for settings that can only be changed by the server
        FeatureMask = PdfDocument | EInvoicePreview | EInvoiceValidation | EInvoiceValidationData, // Mask for all features flags
        ManagedContent = EInvoicePreview | EInvoiceValidation | EInvoiceValidationData
    };
}
