/*
 * Lets a subclass implement the connection's operations synchronously. Each async internal
 * override calls the matching synchronous method on the caller's thread and wraps the result in an
 * already-completed task. No work runs in the background. An exception from the synchronous method
 * is thrown straight out of the async call, not stored in the returned task.
 */
using MelnoTec.DMS.Connection.Types;
using System.Threading.Tasks;

namespace MelnoTec.DMS.Connection
{
    public abstract class SyncDMSConnection : DMSConnection
    {
        /// <summary>
        /// apiKey may be left out; both values go unchanged to the base constructor.
        /// </summary>
        public SyncDMSConnection(string appId, string apiKey = null) : base(appId, apiKey)
        {
        }

        internal override Task<EntriesResult> GetChildEntriesInternalAsync(string parent, FileSystemEntryType types)
        {
            return Task.FromResult(GetChildEntriesInternal(parent, types));
        }

        internal override Task<FileDataInfo[]> GetFilesInternalAsync(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
        {
            return Task.FromResult(GetFilesInternal(ids, flag));
        }

        internal override Task<FileSystemEntry[]> GetLockedEntriesInternalAsync(FileSystemEntryType types)
        {
            return Task.FromResult(GetLockedEntriesInternal(types));
        }

        internal override Task<FileSystemEntry[]> GetEntriesInternalAsync(string[] ids)
        {
            return Task.FromResult(GetEntriesInternal(ids));
        }

        internal override Task<ServerInformations> GetServerInformationInternalAsync()
        {
            return Task.FromResult(GetServerInformationInternal());
        }

        internal override Task<FolderInfo[]> GetFoldersInternalAsync(string[] ids)
        {
            return Task.FromResult(GetFoldersInternal(ids));
        }

        internal override Task<VersionInfo[]> GetVersionsInternalAsync(string[] ids, bool withMetadata = false)
        {
            return Task.FromResult(GetVersionsInternal(ids, withMetadata));
        }

        internal override Task<FileSystemEntry[]> GetFavoritesInternalAsync(FileSystemEntryType types)
        {
            return Task.FromResult(GetFavoritesInternal(types));
        }

        internal override Task<string[]> GetUserNotificationFavoritesInternalAsync()
        {
            return Task.FromResult(GetUserNotificationFavoritesInternal());
        }

        internal override Task<FileSystemEntry[]> GetRecentEditsInternalAsync()
        {
            return Task.FromResult(GetRecentEditsInternal());
        }

        internal override Task<VersionInfo> GetVersionInternalAsync(string id, string version, bool withMetadata = false)
        {
            return Task.FromResult(GetVersionInternal(id, version, withMetadata));
        }

        /// <summary>
        /// There is no result to wrap, so the call runs first and then a completed task is
        /// returned; if CreateVersionInternal throws, no task is returned.
        /// </summary>
        internal override Task CreateVersionInternalAsync(VersionInfo info, bool keepDate, FileSystemEditOptions opt)
        {
            CreateVersionInternal(info, keepDate, opt);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Wraps the id string returned by CreateFolder in a completed task, the same way the query
        /// overrides wrap their results.
        /// </summary>
        internal override Task<string> CreateFolderInternalAsync(string parent, FolderInfo info, FileSystemEditOptions opt)
        {
            return Task.FromResult(CreateFolder(parent, info, opt));
        }
    }
}
