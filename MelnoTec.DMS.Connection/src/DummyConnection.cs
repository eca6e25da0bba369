/*
 * Supplies a connection that does no work: each override returns a fixed value (null, an empty
 * string, 0, false, -1, an empty array or DateTime.MinValue) or has an empty body, so no call
 * reaches a server and no state is kept between calls. The one member that uses its input is
 * ParseDMSXImportResultInternal, which hands back the message it is given. Because nothing is
 * stored, the order of calls makes no difference: Status, UserName and the other properties read
 * the same before and after LoginInternal or DisconnectInternal.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using Microsoft.OData.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Overrides the SyncDMSConnection members with fixed results, so any code that takes a
    /// SyncDMSConnection can be given this type without further setup.
    /// </summary>
    public class DummyConnection : SyncDMSConnection
    {
        /// <summary>
        /// The constructor only forwards a fixed string to the SyncDMSConnection constructor; no
        /// fields are set up here because no member of this class reads any.
        /// </summary>
        public DummyConnection() : base("XXXXXXXX")
        {
        }

        /// <summary>
        /// The getter returns "Dummy" every time and the setter discards its value, so after Name =
        /// "x" a read still gives "Dummy".
        /// </summary>
        public override string Name { get => "Dummy"; set { } }

        /// <summary>
        /// ServerUserId, ConnectionId and Uri return empty strings rather than null, so reading
        /// Length gives 0 instead of throwing a NullReferenceException.
        /// </summary>
        public override string ServerUserId => "";

        public override string ConnectionId => "";

        /// <summary>
        /// Stays Disconnected even after LoginInternal, because login stores nothing that this
        /// getter could read.
        /// </summary>
        public override Types.ConnectionStatus Status => Types.ConnectionStatus.Disconnected;

        public override string Uri => "";

        /// <summary>
        /// Returns null instead of an EntryLock, so there is nothing to Release; a using statement
        /// over the result still works, because C# skips Dispose when the resource is null.
        /// </summary>
        internal override EntryLock AcquireLockInternal(string[] item, bool noExceptions = false, bool customEntry = false) => null;
        internal override void AcquirePermanentLockInternal(string groupId, string[] items, string machineId, DateTime? expire) { }
        internal override void AddFavoriteInternal(string id) { }
        internal override void EnableFavoriteChangeNotificationsInternal(string id) { }
        internal override string AddQueryInternal(QueryEntry query) => null;
        internal override void ArchiveFileInternal(string id, DateTime expirationDate, bool keepDate, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        internal override void CancelBackgroundJobInternal(int jobId) { }
        /// <summary>
        /// Returns 0 whatever ids holds and never calls progress, so no progress updates are
        /// reported.
        /// </summary>
        internal override int CopyEntriesInternal(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt = FileSystemEditOptions.None) => 0;
        internal override string CreateFieldInternal(string parentId, MetaField field) => null;
        internal override string CreateFieldGroupInternal(string parentId, string name) => null;
        /// <summary>
        /// The stream is neither read nor disposed, so the caller keeps ownership and its position
        /// is unchanged; null comes back instead of a new entry id.
        /// </summary>
        internal override string CreateFileInternal(IProgressStatus progress, string parentId, string name, Stream stream, FieldData[] metadata, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null) => null;
        internal override string CreateLinkInternal(string parent, string source, string name) => null;
        internal override void RemoveLinkInternal(string id) { }
        /// <summary>
        /// Returns -1, unlike the other int-returning members here, which return 0; the stream and
        /// password are ignored.
        /// </summary>
        internal override int DMSXImportInternal(string parent, Stream stream, string password) => -1;
        /// <summary>
        /// Passes the message through unchanged and ignores type and code, e.g. (1, 2, "failed")
        /// gives "failed".
        /// </summary>
        internal override string ParseDMSXImportResultInternal(int type, int code, string message) => message;
        internal override string CreateFolderInternal(string parent, FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None) => null;
        internal override void CreateVersionInternal(VersionInfo info, bool keepDate, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        /// <summary>
        /// DeleteEntriesInternal and DestroyEntriesInternal return 0 and never dereference ids, so
        /// an empty array and a null array give the same result.
        /// </summary>
        internal override int DeleteEntriesInternal(string[] ids) => 0;
        internal override int DestroyEntriesInternal(string[] ids, bool ignoreDependencies = false, string comment = null) => 0;
        internal override void DisconnectInternal(bool dropSavedCredentials = false) { }
        /// <summary>
        /// Writes nothing to stream, so the caller gets it back as passed, and hash is not compared
        /// or filled even when reloadHash is true.
        /// </summary>
        internal override void DownloadToStreamInternal(IProgressStatus progress, string fileId, string version, Stream stream, byte[] hash = null, bool reloadHash = false) { }
        internal override EntriesResult GetChildEntriesInternal(string parent, FileSystemEntryType types) => null;
        internal override CredRule[] GetConnectionRulesInternal() => null;
        internal override Credential[] GetCredentialsInternal(string obj) => null;
        internal override CredObject[] GetCredObjectsInternal(string parent, CredObjectType[] types) => null;
        /// <summary>
        /// C# requires both out parameters to be assigned before the method returns, so they get
        /// fixed values here: no inheritance stop, and null for the hide setting.
        /// </summary>
        internal override CredRule[] GetCredRulesInternal(string obj, out bool stopInheritance, out bool? hideInaccesible)
        {
            stopInheritance = false;
            hideInaccesible = null;
            return null;
        }
        internal override FileSystemEntry[] GetEntriesInternal(string[] ids) => null;
        internal override FileSystemEntry[] GetFavoritesInternal(FileSystemEntryType types) => null;
        internal override string[] GetUserNotificationFavoritesInternal() => null;
        internal override FileSystemEntry[] GetRecentEditsInternal() => null;
        internal override MetaField[] GetFieldDataInternal(string[] ids) => null;
        internal override FileDataInfo[] GetFilesInternal(string[] ids, GetFilesFlag flag = GetFilesFlag.None) => null;
        internal override FolderInfo[] GetFoldersInternal(string[] ids) => null;
        internal override FolderInfo[] GetFoldersWithFieldInternal(string fieldId) => null;
        internal override Notification[] GetJobNotificationsInternal(int jobId) => null;
        internal override FileSystemEntry[] GetLockedEntriesInternal(FileSystemEntryType types) => null;
        internal override QueryEntry[] GetQueriesInternal(string id = null) => null;
        internal override VersionInfo GetVersionInternal(string id, string version, bool withMetadata = false) => null;
        internal override VersionInfo[] GetVersionsInternal(string[] ids, bool withMetadata = false) => null;
        internal override void ModifyFileInternal(FileDataInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        internal override void ModifyFolderInternal(FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        internal override void MoveEntryInternal(string id, string newName, string newParent, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        /// <summary>
        /// Returns false for any input and throws nothing, so noExceptions has no effect.
        /// </summary>
        internal override bool ReleasePermanentLockInternal(string groupId, string[] items, bool noExceptions = false) => false;
        internal override void DropLockInternal(string groupId, string[] items) { }
        internal override void RemoveFavoriteInternal(string id) { }
        internal override void DisableFavoriteChangeNotificationsInternal(string id) { }
        internal override void RemoveFieldInternal(string id) { }
        internal override void RemoveFieldGroupInternal(string id) { }
        internal override void RemoveFileInternal(string id, bool ignoreDeps) { }
        internal override void RemoveFolderInternal(string id) { }
        internal override void RemoveQueryInternal(string id) { }
        internal override void RenameEntryInternal(string id, string newName) { }
        internal override void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> arguments) { }
        internal override void RevertToVersionInternal(string id, string version, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        internal override void SaveConnectionRulesInternal(CredRule[] rules) { }
        internal override void SaveCredRulesInternal(string obj, CredRule[] rules, bool stopInheritance = false, bool? hideInaccessible = null, string sourceName = null, string sourceDisplayName = null) { }
        internal override void SaveCredRulesInternal(SaveRulesInfo[] saveRulesInfo) { }
        internal override void UpdateFieldDataInternal(MetaField field) { }
        internal override void UpdateFileInternal(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None) { }
        internal override string CreateGroupInternal(UserManagementGroup group) => null;
        internal override string CreateUserInternal(UserManagementUser user) => null;
        internal override void CreatePasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy) { }
        internal override void DeleteGroupInternal(string groupID) { }
        internal override void DeleteUserInternal(string userID) { }
        internal override void DeletePasswordPolicyInternal(string pwdPolicyName) { }
        internal override void ModifyGroupInternal(UserManagementGroup group) { }
        internal override void ModifyUserInternal(UserManagementUser user) { }
        internal override void ModifyPasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy) { }
        internal override void UnlockUserInternal(string userID) { }
        internal override UserManagementGroup[] GetAllGroupsInternal() => null;
        internal override UserManagementPasswordPolicy[] GetAllPasswordPoliciesInternal() => null;
        internal override UserManagementUser[] GetAllUserInternal() => null;
        internal override ServerInformations GetServerInformationInternal() => null;
        internal override IEnumerable<Credential> GetConnectionCredentialsInternal() => null;
        /// <summary>
        /// Returns null as the token, so no token exists that DropImpersonalisationTokensInternal
        /// or ImpersonateInternal could later act on.
        /// </summary>
        internal override string CreateImpersonalisationTokenInternal(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime) => null;
        internal override void DropImpersonalisationTokensInternal(string[] tokens) { }
        internal override void DropApplicationImpersonalisationTokensInternal(string applicationName) { }
        internal override void ImpersonateInternal(string token, string applicationName) { }
        /// <summary>
        /// Unlike the empty-string properties above, this public property returns null.
        /// </summary>
        public override string WarnTextDiskQuota => null;
        /// <summary>
        /// Returns an empty array rather than null, so a foreach over the result runs zero times;
        /// GetConnectionCredentialsInternal and GetSavedLoginsInternal return null instead, and
        /// enumerating those would throw.
        /// </summary>
        internal override IEnumerable<SearchFileResult> PerformSearchInternal(string query, Dictionary<string, string> options) =>new SearchFileResult[0];
        /// <summary>
        /// Neither fileDownload nor cancel is ever invoked, and progress is never updated.
        /// </summary>
        internal override void MultiFileDownloadInternal(IProgressStatus progress, MultiDownloadElement[] ids, MultiFileDownloadDelegate fileDownload, Func<bool> cancel) { }
        /// <summary>
        /// Accepts any username, password and second factor without throwing, and keeps none of
        /// them, so UserName still reads null afterwards.
        /// </summary>
        internal override void LoginInternal(IProgressStatus progress, string username, string password, string secondFactor = null, params LoginParameter[] param) { }
        internal override void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor = null, params LoginParameter[] param) { }
        internal override void OcrFileInternal(string id) { }
        /// <summary>
        /// Returns null rather than a BackgroundTask, so there is no task to wait on or read a
        /// ScanImportResult from.
        /// </summary>
        internal override BackgroundTask<ScanImportResult> ScanImportInternal(Stream stream, string scanRef) => null;
        internal override PathResult ResolvePathInternal(string path) => null;

        /// <summary>
        /// UserName and UserDisplayName return null, whereas ServerUserId returns an empty string.
        /// </summary>
        public override string  UserName => null;

        public override string UserDisplayName => null;

        internal override ConfigurationPart[] GetConfigurationPartsInternal(string[] groupIds) => null;
        internal override void SetConfigurationPartsInternal(ConfigurationPart[] parts) { }
        internal override IDictionary<string, string> GetConfigurationStringsInternal() => null;
        internal override void SetConfigurationStringsInternal(IDictionary<string, string> configurations) { }
        /// <summary>
        /// Like AcquireLockInternal, this returns null, so no named lock exists to release.
        /// </summary>
        internal override EntryLock AcquireNamedLockInternal(string name) => null;
        internal override MailConnectionConfiguration GetMailConfigurationInternal() => null;
        internal override void SetMailConfigurationInternal(MailConnectionConfiguration mcc) { }
        internal override void GenerateNewMailCertificateInternal(string profileName) { }
        internal override void ModifyDmsParametersInternal(DmsParameters dmsParams) { }
        internal override void UpdateLanguagesInternal(LanguageSettings languageSettings) { }
        internal override void UpdateCurrentClientLanguageInternal(string language) { }
        internal override void SendSystemMailInternal(string To, string[] cc, string[] bcc, string subject, string profile, string language) { }
        internal override IEnumerable<SavedLogin> GetSavedLoginsInternal() => null;
        internal override void DropSavedLoginsInternal(SavedLogin[] logins) { }
        internal override SecondFactorInfo InitTwoFactorInternal() => null;
        internal override void ConfirmTwoFactorInternal(string code) { }
        internal override void ResetTwoFactorInternal(string userId) { }
        internal override QueryableResult<IDashboardEntry> GetDashboardInternal() => null;
        /// <summary>
        /// DateTime.MinValue is the earliest representable date, so any real timestamp compares as
        /// later than this value.
        /// </summary>
        internal override DateTime GetDashboardLastChangedInternal() => DateTime.MinValue;
        /// <summary>
        /// Task.FromResult gives an already completed task, so awaiting it returns at once with the
        /// same DateTime.MinValue as the synchronous version.
        /// </summary>
        internal override Task<DateTime> GetDashboardLastChangedInternalAsync() => Task.FromResult(DateTime.MinValue);
    }
}
