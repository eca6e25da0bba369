using System;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// State of a connection as the application sees it; TypeConversions folds the connection
    /// layer's states into these.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
        NoConnection = 2,
        Closed = Disconnected,
    }

    /// <summary>
    /// Options of a login; each is passed on one by one (see TypeConversions.FromAppAPI).
    /// </summary>
    public enum LoginParameter
    {
        None = 0,
        KillOtherSessions = 1,
        ReadOnly = 2,
        PerformChallengeResponseLogin = 3,
        SaveChallengeResponseLogin = 4,
        DoRecovery = 5,
        IgnoreRecovery = 6,
        PerformUpgrade = 7,
        TrustDevice = 9,
    }

    /// <summary>
    /// Why a login failed. The numbers are those of the connection layer's login results.
    /// </summary>
    public enum LoginErrorType
    {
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
        AccountExpired = 20,
        PasswordChangeDenied = 21,
        AuthentificationRequired = 22,
        InvalidCredentials = 23,
        PermissionDenied = 24,
        ConnectFailed = 26,
        PerformingLogin = 27,
        InvalidFormat = 28,
        InvalidAPIKey = 29,
        InvalidAPIKeyChallenge = 30,
        UnknownClientId = 31,
        InvalidClientId = 32,
        UnknownClientIdPrefix = 33,
        CanCreateUser = 34,
        SecondFactorRequired = 35,
        InitSecondFactor = 36,
        InvalidSecondFactor = 37,
        UnsupportedServerVersion = 38,
    }

    /// <summary>
    /// Why an operation failed. The numbers up to 46 are those of the connection layer's request
    /// results; the others are the application interface's own.
    /// </summary>
    public enum ExceptionErrorType
    {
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
        NotCreateFolder = 19,
        NotCopyFile = 20,
        DataCorrupted = 21,
        AlreadyLocked = 22,
        NotOwnLock = 23,
        NotLocked = 24,
        LockError = 25,
        PermissionDenied = 26,
        InvalidHomeDir = 29,
        DiscQuotaExceeded = 30,
        MaxNumUsersExceeded = 31,
        MaxFileSizeExceeded = 32,
        SearchTimeout = 33,
        InvalidFile = 37,
        LinkExists = 38,
        NotSupported = 41,
        InvalidRequest = 42,
        InvalidToken = 43,
        MaxNumFieldsExceeded = 44,
        SecondFactorRequired = 45,
        InvalidData = 46,

        InvalidConnection = 100,
        UserCancel = 101,
        ApplicationIsOutOfDate = 102,
        ConnectionError = 103,
        ListenError = 104,

        Internal = InternalError,
        ItemLocked = AlreadyLocked,
    }

    /// <summary>
    /// Kinds of entries; flags, so that a listing can ask for several at once.
    /// </summary>
    [Flags]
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
        Subfile = 1 << 24,
        DeletedFile = 1 << 25,
        Directory = Folder,
    }

    [Flags]
    public enum LockFlags
    {
        None = 0,
        SessionLock = 1 << 0,
        PermanentLock = 1 << 1,
        OwnLock = 1 << 8,
        SameUser = 1 << 9,
    }

    [Flags]
    public enum SubfileFlags
    {
        None = 0,
        HeadVersion = 1 << 0,
        LastestVersion = 1 << 1,
        PermissionDenied = 1 << 8,
        Attachement = 1 << 16,
        SyncedToWorkingCopy = 1 << 17,
        PdfDocument = 1 << 24,
        EInvoicePreview = 1 << 25,
        EInvoiceValidation = 1 << 26,
        ZUGFeRD = 1 << 27,
        EInvoiceValidationData = 1 << 28,
    }

    /// <summary>
    /// Rights on an entry or on the connection; the values are those of the connection layer.
    /// </summary>
    [Flags]
    public enum Credential : long
    {
        All = -1,
        UserManagement = 1 << 0,
        ChangeServerCredentials = 1 << 1,
        CustomArchiveTimespan = 1 << 2,
        ModifyFields = 1 << 3,
        DropLocks = 1 << 4,
        Favorites = 1 << 5,
        Read = 1 << 6,
        Write = 1 << 7,
        Create = 1 << 8,
        Delete = 1 << 9,
        ChangePermissions = 1 << 10,
        Version = 1 << 11,
        Archive = 1 << 12,
        Login = 1 << 13,
        PACCheckout = 1 << 14,
        HostView = 1 << 15,
        HostModify = 1 << 16,
        ReadFolder = 1 << 17,
        ModifyFolder = 1 << 18,
        ImpersonateUser = 1 << 19,
        Destroy = 1 << 20,
        ChangeDMSParameters = 1 << 21,
        NewSubFolder = ModifyFolder,
        ModifyContent = Write,
        AddChildNode = Create,
    }

    /// <summary>
    /// Kinds of users, groups and other objects that rights are given to.
    /// </summary>
    public enum CredObjectType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        VirtualGroup = 3,
        Custom = 4,
        UsernamePasswordCredentials = 5,
        Certificate = 6,
        SpecialGroup = VirtualGroup,
        Task = Custom,
        // Names the ERP plug-in (026) uses
        Undefined = Unknown, UserGroup = Group, File = 7, Definition = 8, Authority = 9,
    }
}
