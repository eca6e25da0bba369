using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

using MelnoTec.DMS.Connection.ServerV2;

namespace MelnoTec.DMS.Connection.Types
{
    #region Common types

    /// <summary>
    /// Values are numeric wire codes shared by client and server, so members must keep their
    /// numbers; a new state needs a new number rather than a reused one.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
        NoConnectionLevel1 = 2,
        NoConnectionLevel2 = 3,
        NoConnection = 4,
        NotInitialized = 5,
        DisconnectedInactivity = 6,
        /// <summary>The desktop client's names, and its states while it logs in, reconnects or reloads its plug-ins.</summary>
        CONNECTED = Connected, HasConnection = Connected, NOT_CONNECTED = Disconnected,
        CONNECTING = 7, RECONNECTING = 8, REINITIALIZING = 9,
    };

    /// <summary>
    /// Each member is a separate numbered request code and the enum has no Flags attribute, so
    /// values cannot be combined with bitwise OR.
    /// </summary>
    public enum LoginParameter
    {
        None = 0,
        KillOtherSessions = 1,
        ReadOnly = 2,
        PerformChallengeResponseLogin = 3,
        SaveChallengeResponseLogin = 4,
        DoRecovery = 5, // Requested when the session must be recovered
        IgnoreRecovery = 6, // Requested if a session must be closed, even if it is not closed regurarly
        PerformUpgrade = 7, // Requested if login with higher dms version then server dms version
        CreateUser = 8, // Requested when user should be created during login
        TrustDevice = 9, // Can be send when device is known and should be the only active device for a user
        CheckForDatasources = 10, // the desktop client's package login before a datasource import (017 FileSystemActions.DataImport)
    };

    /// <summary>
    /// The numbering here differs from the internal LoginResultType in the ServerV2 namespace from
    /// value 25 upward (for example InvalidAPIKey is 29 here and 27 there), so converting between
    /// the two must map by name, not by casting the integer.
    /// </summary>
    public enum LoginResultType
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
        AutoconnectFailed = 25, // Authentication token are invalid, reconnect with username / password
        ConnectFailed = 26, // Still old version. API 1 clients can never connect.
        PerformingLogin = 27, // Still old version implicity used to request an API 1 login.

        InvalidFormat = 28, // Wrong value in request
        InvalidAPIKey = 29, // Used API key does not exist or is not active
        InvalidAPIKeyChallenge = 30, // Calculated challenge does not match expected challenge
        UnknownClientId = 31, // Client id in the request was unknown
        InvalidClientId = 32, // Client id contained invalid characters
        UnknownClientIdPrefix = 33, // Client id in the request contained unknown prefix
        CanCreateUser = 34, // Return if the server can create external users (does not support 2FA, since user is unknown)
        SecondFactorRequired = 35, // Return if the server needs a 2FA response in order to login
        InitSecondFactor = 36, // Return if the server needs to create / update a 2FA data

        InvalidSecondFactor = 37, // Return if a 2FA request could not be authenticated

        UnsupportedServerVersion = 38, // Return when the server version is not compatible with the client version

        NotClosedRecoverable = 39, // Return if the login failed because the previous session was not closed but can be recovered using the recovery login parameter
        NotClosedNotRecoverable = 40, // Return if the login failed because the previous session was not closed and this login does not have the right to recover the client, use the ignorerecovery login parameter to login

        NeedsUpgrade = 41, // Return if the login failed because the installered client version is higher then server version. Server needs upgrade.

        // Internal handling, never send to clients
        AlreadyOpen = 42, // Return if client session is used multiple times
        Failed = 43, // Return if some generic or unknown error occured

        /// <summary>
        /// New members go after the highest value; inserting in the middle would shift nothing here
        /// because values are explicit, but a duplicate number would make two names decode to the
        /// same code.
        /// </summary>
        NotClosedWrongVersion = 44, // Return if the login failed because the previous session was not closed and can be recovered using the recovery login parameter;
                                   // but the client is of a different version and may not be able to recover because of that
        InvalidUser = WrongUsernameOrPassword, PackageIsClosed = PermissionDenied, // names 017 uses for a PAC login
    };

    /// <summary>
    /// The internal NotificationType carries the same numbers for 0 to 20 and adds 21 to 26, so a
    /// cast from the internal type can give values with no name in this enum.
    /// </summary>
    public enum NotificationType
    {
        Unknown = 0,
        KillSession = 1,
        KillClient = 2,

        FSEntryAdded = 3,
        FSEntryRemoved = 4,
        FSEntryChanged = 5,
        FSEntryLockChanged = 6,

        FavoriteRemoved = 7,
        FavoriteAdded = 8,

        QueryRemoved = 9,
        QueryAdded = 10,
        QueryChanged = 11,

        JobStarted = 12,
        JobHalt = 13,
        JobFinished = 14,
        JobProgress = 15,
        JobError = 16,

        CredentialChange = 17,
        ServerCredentialChange = 18,
        DiskQuotaInformation = 19,

        ServerInformation = 20,

        // Names the callers use for the job notifications above
        Info = JobStarted,
        UserInteraction = JobHalt,
        Progress = JobProgress,
        Error = JobError,
    };

    /// <summary>
    /// Numbers here do not match the internal RequestResultType (for example PermissionDenied is 26
    /// here and 31 there), so translation between the two must go by name.
    /// </summary>
    public enum RequestResultType
    {
        Ok = 0,
        InternalError = 1,
        InvalidParent = 2,
        InvalidName = 3,
        InvalidId = 4,
        InvalidVersion = 5,
        FileExists = 6,
        FolderExists = 7,
        FieldExists = 8,
        FieldNotExists = 9,
        FieldGroupExists = 10,
        VersionExists = 11,
        NotExists = 12,
        FileIsArchived = 13,
        NotEmpty = 14,
        ReadOnly = 15,
        InvalidQuery = 16,
        FavoriteExists = 17,
        BgJobStarted = 18,
        NotCreateFolder = 19,
        NotCopyFile = 20,
        DataCorrupted = 21,
        AlreadyLocked = 22,
        NotOwnLock = 23,
        NotLocked = 24,
        LockError = 25,
        PermissionDenied = 26,
        InvalidGroupData = 27,
        FileIsGrouped = 28,
        InvalidHomeDir = 29,
        DiscQuotaExceeded = 30,
        MaxNumUsersExceeded = 31,
        MaxFileSizeExceeded = 32,
        SearchTimeout = 33,
        SearchEngineError = 34,
        OpenPACError = 35,
        ExtractFileError = 36,
        InvalidFile = 37,
        LinkExists = 38,
        InvalidClientId = 39,
        UnknownClientIdPrefix = 40,
        NotSupported = 41, // Return if the specific client does not support a server feature (e.g. direct download)
        InvalidRequest = 42,
        InvalidToken = 43, // Return if a provided token is not valid
        MaxNumFieldsExceeded = 44, // The number of metadata field exceeds the count for the file-context
        SecondFactorRequired = 45,
        InvalidData = 46,
        ErrorMessage = 47,
        MailSignInvalidCertificate = 48,
        MailSignError = 49,
        MailSignExpired = 50,
        RequestCouldNotBeSend = 51,

        // The desktop client's names for the results above
        NamedLockExists = AlreadyLocked, LockAlreadyExists = AlreadyLocked, LOCK_MISSING = NotLocked,
        FILE_NOT_FOUND = NotExists, FileNotFound = NotExists, AlreadyExists = FileExists, EntryAlreadyExists = FileExists,
        Error = ErrorMessage, GENERAL_ERROR_LOCALIZED = ErrorMessage, DMS_E_FUNCTION_FAILED = ErrorMessage, Unknown = InternalError, OperationFailed = InternalError,
        DMS_E_FUNCTION_NOT_ALLOWED = PermissionDenied, NotPermitted = PermissionDenied, AccessDenied = PermissionDenied,
        DMS_E_LOGIN_2FA_INVALID = InvalidToken, IllegalArguments = InvalidData, QueryException = InvalidQuery,
        // and results the list above lacks
        CHANGED_SINCE_LAST_VIEW = 52, Image2PdfException = 53, AlreadyOpen = 54, UserManagementNoMailAddressSet = 55, passwordPolicy = 56, passwordRejected = 57
    };

    /// <summary>
    /// The internal GetFilesFlag also has NoSubFiles at bit 1, which has no name here, so a cast
    /// from it can leave an unnamed bit set.
    /// </summary>
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum GetFilesFlag
    {
        None = 0,
        WithExportInfo = 1,
        Export = WithExportInfo,
    };

    #endregion

    #region Flags
    //
    // Access flag for user credentials
    //
    #region CredObjectType

    [Serializable]
    public enum CredObjectType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        VirtualGroup = 3,
        Custom = 4,
        CloudUser = Custom,
        Entity = User, Role = Group, // names 017 uses
    };
    #endregion

    #region Credential
    /// <summary>
    /// The underlying type is long so that flag bits above 31 stay available; All is -1, which sets
    /// every bit, so a test such as (value &amp; Credential.Read) != 0 is true for All.
    /// </summary>
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum Credential : long
    {
        /// <summary>
        /// Because All has every bit set, it also includes the deprecated bits 14 to 16 and any bit
        /// added later.
        /// </summary>
        All = -1,                       // All access rights
        UserManagement = 1 << 0,        // Rights to manage users, groups, quotas, and allows the login as users
        ChangeServerCredentials = 1 << 1,// The server credentials are changed
        CustomArchiveTimespan = 1 << 2, // The archive timespan is set via query
        ModifyFields = 1 << 3,          //Is allowed to modify fields
        DropLocks = 1 << 4,             //Is allowed to release foreign locks
        Favorites = 1 << 5,             //Is allowed to modify favorites of anyone
        Read = 1 << 6,                  //Is allowed to read a file
        Write = 1 << 7,                 //Is allowed to modify a file
        Create = 1 << 8,                //Is allowed to create file
        Delete = 1 << 9,                //Is allowed to delete allowed  to delete a file
        ChangePermissions = 1 << 10,    //Is allowed to change permissions,
        Version = 1 << 11,              //Is allowed to create version
        Archive = 1 << 12,              //Is allowed to archive
        Login = 1 << 13,                // Is allowed to start a session

        /// <summary>
        /// These bits stay reserved so that stored permission values keep their meaning; reusing
        /// them for a new right would grant it to existing holders.
        /// </summary>
        PACCheckout = 1 << 14,    // Deprecated
        HostView = 1 << 15,       // Deprecated
        HostModify = 1 << 16,     // Deprecated

        ReadFolder = 1 << 17,    // Is allowed to read a folder (dir and favorites)
        ModifyFolder = 1 << 18,  // Is allowed to create / delete / rename folder
        ImpersonateUser = 1 << 19 // Is allowed to impersonate the user, when not using native login
        ,

        Destroy = 1 << 20, // Rights to delete versions

        ChangeDMSParameters = 1 << 21, // Rights to change DMS Parameters, e.g. Global features

        // Names the callers use for the rights above
        READ = Read,
        ManageFiles = Write,
        ImportFiles = Create,
        VersionCreate = Version,
        PromoteFiles = Archive,
        CanCreateFolder = ModifyFolder,

        // The desktop client's names for the rights above
        ADD_FILE = Create, AddFile = Create, AddFileoptions = Create, CreateEntry = Create, CreateFileSystemEntry = Create, EditInfoCreate = Create, CreateSublink = Create,
        EDIT = Write, File_Edit = Write, Modify = Write, Update = Write, WriteAccess = Write, EditInfoEdit = Write, SetDataSource = Write, CheckinExisting = Write, CHANGE_NAME = Write,
        OPEN_FILE = Read, READ_INFO = Read, CanView = Read, CanReadProperties = Read, GetDataSource = Read, Copy = Read,
        CREATE_VERSION = Version, CreateVersion = Version, Checkout = Version,
        CanChangeCredential = ChangePermissions, ChangeCredentials = ChangePermissions, ManageAccess = ChangePermissions, SECURITY = ChangePermissions,
        DELETE = Delete, DeleteFolder = Delete, RemoveChild = Delete,
        DESTROY = Destroy, DeleteVersions = Destroy,
        ARCHIVE = Archive, Expire = Archive,
        CreateSubfolder = ModifyFolder, Rename = ModifyFolder, RestoreFolder = ModifyFolder,
        ListView = ReadFolder,
        WriteMetaData = ModifyFields, WriteFolderMetaData = ModifyFields,
        // Rights the client's rights editor names that the rights above do not cover: the server grants none of them
        Download = 1L << 22, MetaView = 1L << 23, Share = 1L << 24, LinkMetaFromClipboard = 1L << 25, LinkMetaFromFiles = 1L << 26, Templates = 1L << 27, Sign = 1L << 28,
    };
    #endregion

    #region FileSystemEntryType
    /// <summary>
    /// ContainerMask here leaves out ObjectDataParent, and the internal FileSystemEntryType has
    /// LockItem, ObjectDataParent and ObjectData at bits 8 to 10, so a cast from the internal type
    /// can carry bits with no name here.
    /// </summary>
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum FileSystemEntryType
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
        /// <summary>
        /// Subfile and DeletedFile use bits 24 and 25, leaving bits 8 to 23 for other kinds without
        /// a clash.
        /// </summary>
        Subfile = 1 << 24,
        DeletedFile = 1 << 25,
        /// <summary>
        /// Masks are for tests such as (type &amp; ChildMask) != 0; a mask's value is the OR of its
        /// parts, for example ChildMask is 2 | 8 | 64 | 128 = 202.
        /// </summary>
        ContainerMask = Folder | FieldGroup,
        ChildMask = File | Field | FileLink | FolderLink,
        MetadataMask = FieldGroup | Field | DeletedField | InternalField,
        FilesystemMask = Folder | File | FileLink | FolderLink,

        SavedSearch = Field, // Name callers use when listing the metadata fields
        eFtFile = File, eLinkFile = FileLink, eLinkFolder = FolderLink, // names 017 uses
    };
    #endregion

    #region FileSystemEditOptions
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum FileSystemEditOptions
    {
        None = 0,
        AddToRecentEdits = 1 << 0, // Add to recent edits
        DocSetData = AddToRecentEdits, Overwrite = AddToRecentEdits, Operation = None, // 017: a user's edit of a document / a copy or move
    };
    #endregion

    #region FieldFlags
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum FieldFlags
    {
        None = 0,

        Optional = 1, // Field is optional
        PerVersion = 2, // Field value is unique per version
        AlwaysCopy = 1 << 2, // Field value is copied into new entries, not kept from an existing one
        ReadOnly = Optional, // Name callers use: a field that need not be filled

        /// <summary>
        /// RefField and RefFilename start at bit 8, keeping bits 2 to 7 apart from them.
        /// </summary>
        RefField = (1 << 8), // Field is a reference to another field's content
        RefFilename = (1 << 9), // Field is a reference to a files name
        // 017: a field's value is not carried over to the next document; a field only the system writes (the server has no such bits)
        Default = None, NoContinue = 1 << 3, DontContinue = NoContinue, SystemReadOnly = 1 << 16,
    };
    #endregion

    #region FieldDataFlags
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum FieldDataFlags
    {
        None = 0,
        Internal = 1, // Field is only shown to admins and used internally
        FileField = 2, // Field is a reference to a file
    };
    #endregion

    #region LockFlags
    /// <summary>
    /// Bits 0 and 1 are the lock type kept with a lock; bits 8 and up are call options, and
    /// LockTypeMask (value 3) removes them, for example (OwnLock | SessionLock) &amp; LockTypeMask
    /// is SessionLock.
    /// </summary>
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum LockFlags
    {
        None = 0,
        SessionLock = (1 << 0), //< Lock session wide
        PermanentLock = (1 << 1), //< Lock permanently

        OwnLock = (1 << 8), //< Option that can be added to a IsLocked call to detect own locks
        SameUser = (1 << 9), //< Option that can be added to a IsLocked call to detect locks of other sessions of the same user
        DropLock = (1 << 10), //< Option that can be added to a DropLock call to drop other (admin command)
        AllowPartial = (1 << 11), // Option if not all items should be locked / must be locked when using lock calls with multiple items

        LockTypeMask = SessionLock | PermanentLock,

        // The desktop client's names
        OWNER = OwnLock, Other = SameUser, AccessModeExclusive = PermanentLock, TypeLatestVersion = PermanentLock, HasLock = LockTypeMask,
        CanRelease = OwnLock, write = OwnLock, LCK_CheckedOutFile = PermanentLock,
    };
    #endregion

    #region SubfileFlags
    [Serializable]
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum SubfileFlags
    {
        None = 0,
        HeadVersion = 1 << 0, // Subfile is the last version of the parent file
        LastestVersion = 1 << 1, // Subfile is the most recent subfile, indepent of the branch / version in the parent file

        PermissionDenied = 1 << 8, // User does not have the full right to modify the subfile, but can see it.

        // File modes
        FileAttachment = 1 << 16, // For mail or similar; is attached to the main file
        SyncedToWorkingCopy = 1 << 17, // FileAttachment but only used for working copy
        /// <summary>
        /// ManagedContent names members declared further down, which C# allows inside an enum; its
        /// value is (1 &lt;&lt; 25) | (1 &lt;&lt; 26) | (1 &lt;&lt; 28).
        /// </summary>
        ManagedContent = EInvoicePreview | EInvoiceValidation | EInvoiceValidationData, // Use to exlude files from sending to client (can be alternative file types)

        PdfDocument = 1 << 24, // The file content is a pdf document
        EInvoicePreview = 1 << 25, // The file content is a e invoice in HTML or PDF format
        EInvoiceValidation = 1 << 26, // The file content is a xml document containing validation results
        ZUGFeRD = 1 << 27, // The file content is a ZUGFeRD PDF document
        EInvoiceValidationData = 1 << 28, // The file content is a XML document containing validation data

        /// <summary>
        /// FeatureMask here holds only PdfDocument, while the internal SubfileFlags FeatureMask
        /// also has the three e-invoice bits, so the two masks give different results for the same
        /// value.
        /// </summary>
        FeatureMask = PdfDocument, // Mask for all features flags

        // The desktop client's names: aliases where they name a flag above, else flags of their own
        UseMaxVersion = HeadVersion, UseLatestVersion = LastestVersion, pdfa = PdfDocument,
        einvoice_preview = EInvoicePreview, einvoice_validationreport = EInvoiceValidation,
        PrevFormat = 1 << 2, UseMajorVersion = 1 << 3, Meta = 1 << 4, AddGroup = 1 << 5, SPECIAL = 1 << 6, Rendered = 1 << 7,
        Parent = 1 << 9, NotVersioned = 1 << 10, CheckedOut = 1 << 11, BinaryNotVersioned = 1 << 12, AttachLatest = 1 << 13,
        AllowDownwardUpdate = 1 << 14, ShowIcon = 1 << 15, RenderOutdated = 1 << 18, PdfAttachmentMixed = 1 << 19,
        PdfAttachmentMissing = 1 << 20, PdfAttachmentInvalid = 1 << 21, PdfAttachmentIncluded = 1 << 22, HasPdfAttachment = 1 << 23,
        Group = 1 << 29,
    };
    #endregion

    #region SavedLoginState
    [Serializable]
    [Flags]
    public enum SavedLoginState
    {
        /// <summary>
        /// Known is 0, so a test with HasFlag(Known) is always true; check for it by comparing the
        /// value with 0.
        /// </summary>
        Known = 0,
        AutoLogin = 1 << 0, // Connect automatically during client startup
        TrustDevice = 1 << 1,
        None = Known, AllowAutoLogin = AutoLogin, IsTrustedDevice = TrustDevice, // names 017 uses
    };
    #endregion

    #endregion

    #region Common interfaces and structures

    #region EntityFramework

    /// <summary>
    /// Has one member with value 0, which is also the default of an uninitialised field of this
    /// type.
    /// </summary>
    public enum QueryableType
    {
        ODataV4Ex = 0,
        ODataV3 = 1
    }

    #endregion

    #region IDashboardEntry

    /// <summary>
    /// A read-only view of a dashboard entry; the SortOrder and SortString pairs give a numeric and
    /// a text sort key for the application and the title.
    /// </summary>
    public interface IDashboardEntry
    {
        long Id { get; }

        string Language { get; }

        string Key { get; }

        string Application { get; }

        int ApplicationSortOrder { get; }

        string ApplicationSortString { get; }

        string Title { get; }

        int TitleSortOrder { get; }

        string TitleSortString { get; }

        string Description { get; }

        DateTime ShowFrom { get; }

        /// <summary>
        /// DisplayDate and NotifyFrom may be null, while ShowFrom always has a value because
        /// DateTime is a value type.
        /// </summary>
        DateTime? DisplayDate { get; }

        DateTime? NotifyFrom { get; }

        string NotificationId { get; }

        IDashboardEntryData Data { get; }
    }
    #endregion

    #region IDashboardEntryData

    public interface IDashboardEntryData
    {
        IDashboardEntryAction MainAction { get; }

        IEnumerable<IDashboardEntryAction> AdditionalActions { get; }
    }
    #endregion

    #region IDashboardEntryAction

    public interface IDashboardEntryAction
    {
        string Name { get; }

        string Link { get; }

        string Icon { get; }
    }
    #endregion

    #endregion // Common interfaces and structures
}
