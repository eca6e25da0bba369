using MelnoTec.DMS.PAC.LegacyVer1;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.DMS.PAC
{
  /// <summary>
  /// Error types of PAC api interface
  /// </summary>
  public enum PacErrorType
  {
    InvalidFileName,
    FileNotExists,
    InvalidPassword,
    InvalidFile,
    FileVersionTooNew,
    FileVersionTooOld,
    InvalidParent,
    InvalidName,
    InvalidId,
    InvalidVersion,
    FileExists,
    FolderExists,
    FieldExists,
    FieldNotExists,
    FieldGroupExists,
    VersionExists,
    NotExists,
    FileIsArchived,
    NotEmpty,
    ReadOnly,
    InvalidQuery,
    FavoriteExists,
    BgJobStarted,
    NotCreateFolder,
    NotCopyFile,
    DataCorrupted,
    InternalError,
    AlreadyLocked,
    NotOwnLock,
    NotLocked,
    LockError,
    FileIsLinked,
    InvalidSubfileLink,
    LinkExists,
    NotClosedRecoverable,
    NotClosedNotRecoverable,
    NotClosedDataCorrupted,
    AlreadyOpen,
    WriteError,
    SaveError,
    NotOpen,
    NoJournal,
    DiscQuotaExceeded,
    NeedsUpgrade,
    NotClosedWrongVersion,
    FailedBackup,
    UnauthorizedAccess,
    FileIsVersioned,
    ExpieredFile,

    // the names the connection layer uses for the same errors
    Already_Open = AlreadyOpen,
    Requires_Upgrade = NeedsUpgrade,
    Not_Closed_Recoverable = NotClosedRecoverable,
    Not_Closed_NoRecover = NotClosedNotRecoverable,
    Not_Closed_Wrong_version = NotClosedWrongVersion,
    Wrong_Password = InvalidPassword,
    User_Lacks_Permission = UnauthorizedAccess,
    Already_Locked = AlreadyLocked,
    Already_Permanent_Locked = AlreadyLocked,
    Unknown_MetaField = FieldNotExists,
    Empty_String = InvalidName,
  };
  /// <summary> PAC file system entry flags </summary>
  [Flags]
  [Serializable]
  public enum PacFSEntryType : ulong
  {
    Unknown = 0x00,

    // main types have bit 0-3 set
    Folder = 0x01,
    File = 0x02,
    FieldGroup = 0x04,
    Field = 0x08,

    // extended types have bit 4-7 set
    DeletedField = 0x10,
    InternalField = 0x20,
    FileLink = 0x40,
    FolderLink = 0x80,

    // filesystem only types have bit 8-10 set
    Hidden = 0x100,
    DeletedFile = 0x400,

    // subfile has bit 24 set
    Subfile = 0x1000000,

    // bit and flags masks
    ContainerMask = 0x05,
    /// <summary>
    /// 0xCA is File|Field|FileLink|FolderLink.
    /// </summary>
    ChildMask = 0xCA,
    /// <summary>
    /// 0x3C is FieldGroup|Field|DeletedField|InternalField.
    /// </summary>
    MetadataMask = 0x3C,
    /// <summary>
    /// 0xC3 is Folder|File|FileLink|FolderLink.
    /// </summary>
    FilesystemMask = 0xC3,
    /// <summary>
    /// Low 16 bits. Subfile (bit 24) falls outside it and inside FlagMask (bits 16-30).
    /// </summary>
    TypeMask = 0xFFFF,
    FlagMask = 0x7FFF0000,
    /// <summary>
    /// Every type and flag bit.
    /// </summary>
    Any = TypeMask | FlagMask,
    /// <summary>
    /// The directories of the file system part.
    /// </summary>
    Space = Folder,
  }
  /// <summary> PAC field data flags </summary>
  [Flags]
  public enum PacFieldDataFlags : ulong
  {
    None = 0x00,
    FileField = 0x01,
    Internal = 0x02,
  }
  [Flags]
  public enum PacSubfileFlags : ulong
  {
    None = 0x00,
    HeadVersion = 0x01,
    LastestVersion = 0x02,

    FileAttachment = 0x10000,
    SyncedToWorkingCopy = 0x20000,
    /// <summary>
    /// The synchronisation state of a link; SyncedToWorkingCopy is its only flag.
    /// </summary>
    SyncedMask = SyncedToWorkingCopy,

    PdfDocument = 0x1000000,
    EInvoicePreview = 0x2000000,
    EInvoiceValidation = 0x4000000,
    ZUGFeRD = 0x8000000,
    EInvoiceValidationData = 0x10000000,

    /// <summary>
    /// Only PdfDocument counts as a feature bit.
    /// </summary>
    FeatureMask = PdfDocument,
    /// <summary>
    /// All extended-content bits together, 0x1F000000.
    /// </summary>
    ExtendedContent = PdfDocument | EInvoicePreview | EInvoiceValidation | ZUGFeRD | EInvoiceValidationData,
  }
  [Flags]
  public enum PacFieldFlags : ulong
  {
    None = 0x00,
    Optional = 0x01,
    PerVersion = 0x02,
    RefField = 0x100,
    RefFilename = 0x200,
    SystemReadOnly = 0x10000, // a field only the system writes (019's repository export)
    Modifyable = Optional, // name 021 uses
  }
  [Serializable]
  internal enum PacFileOp
  {
    Add,
    Copy,
    Delete,
    Rename,
    /// <summary>
    /// Found by a look-up: file data that is not in the zip content yet but in a temporary file.
    /// </summary>
    Create,
  }
  [Flags]
  public enum PacGetFilesFlag : ulong
  {
    [EnumMember]
    None = 0x00,
    [EnumMember]
    WithExportInfo = 0x01,
  }
  /// <summary>
  /// Values are implicit by position, so new actions go at the end to keep existing numbers.
  /// </summary>
  internal enum PacJournalAction
  {
    Unknown,
    LogIn,
    Create,
    Open,
    Modify,
    Version,
    Move,
    Copy,
    Rename,
    Archive,
    Delete,
    RevertToVersion,
    ChangeMetadata,
    ChangeFolderRules,
    ChangeServerRules,
    ServerStart,
    ServerShutown,
    AddField,
    RemoveField,
    ModifyField,
    CreateUser,
    ModifyUser,
    DeleteUser,
    CreateGroup,
    ModifyGroup,
    DeleteGroup,
    CreatePasswordPolicy,
    ModifyPasswordPolicy,
    DeletePasswordPolicy,
    UnlockUser,
    OpenMulti,
    Import,
    Convert,
  }
  /// <summary>
  /// Values are implicit by position, and Unknown is not the zero value here.
  /// </summary>
  /// <summary>
  /// Kind of item a journal entry is about.
  /// </summary>
  internal enum PacJournalItemType
  {
    FSEntry,
  }
  internal enum PacJournalParameterName
  {
    OldPath,
    OldName,
    LoginResult,
    Created,
    Archived,
    ExpirationDate,
    Version,
    State,
    Unknown,
  }
}
namespace MelnoTec.DMS.PAC.LegacyVer1
{
  /// <summary> PAC journal operations from Ver1</summary>
  [Serializable]
  enum PacJournalOpV1
  {
    Import,
    Create,
    CreateVersion,
    Archive,
    Delete,
  }
  /// <summary> PAC file system entry flags from Ver1</summary>
  [Flags]
  [Serializable]
  public enum PacFSEntryTypeV1 : int
  {
    Unknown = 0x00,

    // main types have bit 0-3 set
    Folder = 0x01,
    File = 0x02,
    FieldGroup = 0x04,
    Field = 0x08,

    // extended types have bit 4-7 set
    DeletedField = 0x10,
    InternalField = 0x20,

    // bit and flags masks
    ContainerMask = 0x05,
    /// <summary>
    /// Unlike the current enum, ChildMask here is only File|Field (0x0A), and FilesystemMask is
    /// only Folder|File (0x03).
    /// </summary>
    ChildMask = 0x0A,
    MetadataMask = 0x3C,
    FilesystemMask = 0x03,
  }
}
