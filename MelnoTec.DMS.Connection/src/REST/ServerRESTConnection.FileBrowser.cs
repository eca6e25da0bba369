/*
 * Implements the file-browser operations of the REST connection: entry lookup, rename and move,
 * locks, folders, files, versions, archiving and links. Most methods check authentication, copy
 * their arguments into a request object (converting DMS types with ToRESTType), post it to a
 * "dms/FileBrowser/..." endpoint through PerformRequest, and convert the reply back with ToDMSType
 * or ToDMSArray. Synchronous variants block on Task.Run(...).Result or Wait() over the async path.
 * Session locks are reference-counted in the shared m_activeLocks dictionary, so the server is
 * contacted only on the first acquire and the last release of an id; AcquireLockInternal hands
 * ReleaseLockIntern to each EntryLock it creates.
 */
using MelnoTec.DMS.PAC;
using Serialize = System.Runtime.Serialization;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using FileSystemEntry = MelnoTec.DMS.Connection.Types.FileSystemEntry;
using FileSystemEntryType = MelnoTec.DMS.Connection.Types.FileSystemEntryType;
using FileSystemEditOptions = MelnoTec.DMS.Connection.Types.FileSystemEditOptions;
using FolderInfo = MelnoTec.DMS.Connection.Types.FolderInfo;
using FileDataInfo = MelnoTec.DMS.Connection.Types.FileDataInfo;
using GetFilesFlag = MelnoTec.DMS.Connection.Types.GetFilesFlag;
using VersionInfo = MelnoTec.DMS.Connection.Types.VersionInfo;
using PathResult = MelnoTec.DMS.Connection.Types.PathResult;
using LockFlags = MelnoTec.DMS.Connection.ServerV2.LockFlags;

namespace MelnoTec.DMS.Connection.REST {
	public partial class ServerRESTConnection : DMSConnection, IServerConnection {

        #region File-Browser (View Entries)

        #region Get Entries

        /// <summary>
        /// Blocking wrapper that runs the async version on a thread-pool thread and waits on
        /// Result, so any exception reaches the caller wrapped in an AggregateException.
        /// </summary>
        internal override FileSystemEntry [] GetLockedEntriesInternal(FileSystemEntryType types)
		{
			return Task.Run(async () => await GetLockedEntriesInternalAsync(types)).Result;
		}

		internal override async Task<FileSystemEntry[]> GetLockedEntriesInternalAsync(FileSystemEntryType types)
		{
			IsAuthenticated(true);
			var req = new GetLockedEntriesRequest
			{
				Types = types.ToRESTType(this)
			};
			// Unlike most calls in this file, the result is not passed through Throw(): a failed
			// request yields null instead of an exception. This is also the only ToRESTType call
			// here that is given the connection.
			var rs = await PerformRequest<GetLockedEntriesRequest, GetChildEntriesResult>(HttpMethod.Post, "dms/FileBrowser/GetLockedEntries", req).ConfigureAwait(false);
			return rs ? rs.Response.Entries.ToDMSArray() : null;
		}

		internal override FileSystemEntry [] GetEntriesInternal(string [] ids)
		{
			return Task.Run(async () => await GetEntriesInternalAsync(ids)).Result;
		}

		internal override async Task<FileSystemEntry[]> GetEntriesInternalAsync(string[] ids)
		{
			IsAuthenticated(true);
			var req = new GetEntriesRequest
			{
				Ids = ids
			};

			// Throw() on the pending request produces the typed response, whose Entries are then
			// converted; on a failed request the error surfaces here instead of returning data.
			var rs = await PerformRequest<GetEntriesRequest, GetEntriesResult>(HttpMethod.Post, "dms/FileBrowser/GetEntries", req).Throw();
			return rs.Entries.ToDMSArray();
		}
		#endregion

		#region Rename / Move

		internal override void RenameEntryInternal(string id, string newName)
		{
			IsAuthenticated(true);
			var req = new RenameEntryRequest
			{
				Id = id,
				NewName = newName
			};
			// Rename has no typed reply; the call blocks until the server answers, and Throw()
			// turns a failed response into an exception.
			Task.Run(async () => await PerformRequest<RenameEntryRequest>(HttpMethod.Post, "dms/FileBrowser/RenameEntry", req)).Result.Throw();
		}

		internal override void MoveEntryInternal(string id, string newName, string newParent, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new MoveEntryRequest
			{
				Id = id,
				NewName = newName,
				NewParent = newParent,
				Options = opt.ToRESTType()
			};
			// The new name and the new parent travel in one request, so a move can also rename the
			// entry.
			Task.Run(async () => await PerformRequest<MoveEntryRequest>(HttpMethod.Post, "dms/FileBrowser/MoveEntry", req)).Result.Throw();
		}

		#endregion

		#region Locks
		/// <summary>
		/// Session locks are counted per id: only ids not already held are sent to the server, but
		/// every id in items gets its count raised. Example: items {a,b} with a already at 1 sends
		/// only {b} and leaves a=2, b=1. Null or empty input returns null without any request.
		/// </summary>
		internal override EntryLock AcquireLockInternal(string[] items, bool noExceptions, bool customEntry)
		{
			IsAuthenticated(true);
			if (items == null || items.Length == 0) return null;

            // The check, the server request and the count update all run under this lock, so two
            // callers cannot both see an id as unheld and send it twice; the blocking server call
            // happens while the lock is held.
            lock (m_activeLocks)
            {
                var req = new AcquireLockRequest();
                req.CustomEntry = customEntry;
                req.Ids = items.Where(i => !m_activeLocks.ContainsKey(i)).ToArray();

                if (req.Ids.Length > 0)
                {
                    // Session locks carry no lock id or expiry, unlike the permanent locks further
                    // down.
                    req.Flags = LockFlags.SessionLock;
                    req.LockId = null;
                    req.Expires = null;

                    var result = Task.Run(async () => await PerformRequest<AcquireLockRequest>(HttpMethod.Post, "dms/FileBrowser/AcquireLock", req)).Result;
                    // With noExceptions set, a failed request returns null instead of throwing; in
                    // both cases no counts are changed on failure.
                    if (noExceptions == false) result.Throw();
                    if (!result) return null;
                }

                // Also runs when every id was already held and no request was sent. An id listed
                // twice in items is counted twice.
                foreach (var o in items)
                {
                    if (m_activeLocks.ContainsKey(o))
                        m_activeLocks[o]++;
                    else
                        m_activeLocks[o] = 1;
                }

                // The EntryLock receives ReleaseLockIntern together with the same items and
                // customEntry flag, so its release matches exactly this acquire.
                return new EntryLock(ReleaseLockIntern, items, customEntry);
            }
		}

        /// <summary>
        /// Reverse of the acquire: each held id is decremented, and only ids that reach zero are
        /// removed and sent to the server. Example: with a=2, b=1, releasing {a,b} leaves a=1 and
        /// sends only {b}. Ids that are not in the dictionary are skipped. Without authentication
        /// it returns quietly and leaves all counts untouched.
        /// </summary>
        private void ReleaseLockIntern(string[] items, bool customEntry)
        {
            if (!IsAuthenticated(false)) return;
            if (items == null || items.Length == 0) return;

            lock (m_activeLocks)
            {
                List<string> nids = new List<string>();
                foreach (var id in items)
                {
                    if (m_activeLocks.ContainsKey(id))
                    {
                        m_activeLocks[id]--;
                        if (m_activeLocks[id] <= 0)
                        {
                            m_activeLocks.Remove(id);
                            nids.Add(id);
                        }
                    }
                }

                if (nids.Count > 0)
                {
                    // Errors from the release request are swallowed. The local counts have already
                    // been lowered, so the ids count as released on this side whatever the server
                    // answered.
                    try
                    {
                        var req = new ReleaseLockRequest();
                        req.Flags = LockFlags.SessionLock;
                        req.CustomEntry = customEntry;
                        req.Ids = nids.ToArray();

                        // Wait() is used instead of Result because the reply is never inspected.
                        Task.Run(async () => await PerformRequest<ReleaseLockRequest>(HttpMethod.Post, "dms/FileBrowser/ReleaseLock", req)).Wait();
                    }
                    catch
                    {
                    }
                }
            }
        }

		/// <summary>
		/// Permanent locks bypass the session counter: the items go straight to the server with
		/// machineId as the lock id, an optional expiry and a lock group.
		/// </summary>
		internal override void AcquirePermanentLockInternal(string groupId, string[] items, string machineId, DateTime? expire)
        {
			IsAuthenticated(true);
			var req = new AcquireLockRequest();
			req.Flags = LockFlags.PermanentLock;
			req.Ids = items;
			req.LockId = machineId;
			req.Expires = expire;
			req.LockGroup = groupId;
			Task.Run(async () => await PerformRequest<AcquireLockRequest>(HttpMethod.Post, "dms/FileBrowser/AcquireLock", req)).Result.Throw();
		}

		/// <summary>
		/// Returns the request result converted to bool; with noExceptions a failure yields false
		/// instead of throwing.
		/// </summary>
		internal override bool ReleasePermanentLockInternal(string groupId, string[] items, bool noExceptions)
		{
			IsAuthenticated(true);
			var req = new ReleaseLockRequest();
			req.Flags = LockFlags.PermanentLock;
			req.Ids = items;
			req.LockGroup = groupId;
			var r = Task.Run(async () => await PerformRequest<ReleaseLockRequest, ReleaseLockResult>(HttpMethod.Post, "dms/FileBrowser/ReleaseLock", req)).Result;
			if (!noExceptions) r.Throw();
			return r;
		}

		/// <summary>
		/// Sends the session, permanent and drop flags together for the given ids and lock group.
		/// </summary>
		internal override void DropLockInternal(string groupId, string [] items)
		{
			IsAuthenticated(true);

            // Holding m_activeLocks serializes this request with session acquires and releases;
            // the local counts themselves are not modified here.
            lock (m_activeLocks)
            {
                var req = new ReleaseLockRequest();
                req.Flags = LockFlags.SessionLock | LockFlags.PermanentLock | LockFlags.DropLock;
                req.Ids = items;
                req.LockGroup = groupId;
                var r = Task.Run(async () => await PerformRequest<ReleaseLockRequest, ReleaseLockResult>(HttpMethod.Post, "dms/FileBrowser/ReleaseLock", req)).Result;
                r.Throw();
            }
        }
        #endregion

        #region Folders

        /// <summary>
        /// Authentication is checked here and again inside the async method.
        /// </summary>
        internal override string CreateFolderInternal(string parent, FolderInfo info, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			return Task.Run(async () => await CreateFolderInternalAsync(parent, info, opt)).Result;
		}

		internal override async Task<string> CreateFolderInternalAsync(string parent, FolderInfo info, FileSystemEditOptions opt)
        {
            IsAuthenticated(true);
            var req = new CreateFolderRequest();
            req.Parent = parent;
            req.Info = info.ToRESTType();
            req.Options = opt.ToRESTType();
            // The reply carries the id assigned to the new folder, which is returned to the
            // caller.
            var rs = await PerformRequest<CreateFolderRequest, CreateFolderResult>(HttpMethod.Post, "dms/FileBrowser/CreateFolder", req).Throw();
            return rs.Id;
        }

		internal override FolderInfo [] GetFoldersInternal(string [] ids)
		{
            IsAuthenticated(true);
            // Blocks on the async version; failures arrive wrapped in an AggregateException.
            var task = Task.Run(async () => await GetFoldersInternalAsync(ids));
            return task.Result;
		}

		internal override async Task<FolderInfo[]> GetFoldersInternalAsync(string[] ids)
		{
			IsAuthenticated(true);
			var req = new GetFoldersRequest();
			req.Ids = ids;
			// The awaited response is passed through Throw() before its Info array is converted.
			var rs = (await PerformRequest<GetFoldersRequest, GetFoldersResult>(HttpMethod.Post, "dms/FileBrowser/GetFolders", req)).Throw();
			return rs.Info.ToDMSArray();
		}

		internal override void ModifyFolderInternal(FolderInfo info, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new ModifyFolderRequest();
			req.Info = info.ToRESTType();
			req.Options = opt.ToRESTType();
			Task.Run(async () => await PerformRequest<ModifyFolderRequest>(HttpMethod.Post, "dms/FileBrowser/ModifyFolder", req)).Result.Throw();
		}

		#endregion

		#region Files

		internal override FileDataInfo [] GetFilesInternal(string [] ids, GetFilesFlag flag = GetFilesFlag.None)
		{
            IsAuthenticated(true);
            // Blocks on the async version, forwarding the flag unchanged.
            var task = Task.Run(async () => await GetFilesInternalAsync(ids, flag));
            return task.Result;
        }

		internal override async Task<FileDataInfo[]> GetFilesInternalAsync(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
		{
            IsAuthenticated(true);
            // LINQ ToArray copies the caller's id array into the request, and the flag is
            // converted to its REST form.
            var req = new GetFilesRequest()
            {
                Ids = ids.ToArray(),
                Flags = flag.ToRESTType()
            };
            var rs = await PerformRequest<GetFilesRequest, GetFilesResult>(HttpMethod.Post, "dms/FileBrowser/GetFiles", req).Throw();

			return rs.Info.ToDMSArray();
		}

		internal override void ModifyFileInternal(FileDataInfo info, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new ModifyFileRequest();
			req.Info = info.ToRESTType();
			req.Options = opt.ToRESTType();
			// Sends the converted file info and edit options; Throw() raises on a failed response.
			Task.Run(async () => await PerformRequest<ModifyFileRequest>(HttpMethod.Post, "dms/FileBrowser/ModifyFile", req)).Result.Throw();
		}

		#endregion

		#region Versions

		/// <summary>
		/// The synchronous version builds and sends its own request instead of calling the async
		/// method; both send only the id and the version string.
		/// </summary>
		internal override VersionInfo GetVersionInternal(string id, string version, bool withMetadata)
        {
			IsAuthenticated(true);
            var req = new GetVersionRequest();
            req.Id = id;
            req.Version = version;
            var rs = Task.Run(async () => await PerformRequest<GetVersionRequest, GetVersionResult>(HttpMethod.Post, "dms/FileBrowser/GetVersion", req)).Result.Throw();
			return rs.Version.ToDMSType();
        }

		internal override async Task<VersionInfo> GetVersionInternalAsync(string id, string version, bool withMetadata)
		{
			IsAuthenticated(true);
			var req = new GetVersionRequest();
			req.Id = id;
			req.Version = version;
			// Throw() is applied to the awaited response, and the returned Version is converted to
			// the DMS type.
			var rs = (await PerformRequest<GetVersionRequest, GetVersionResult>(HttpMethod.Post, "dms/FileBrowser/GetVersion", req)).Throw();
			return rs.Version.ToDMSType();
		}

		internal override VersionInfo[] GetVersionsInternal(string [] ids, bool withMetadata)
		{
            IsAuthenticated(true);
            // Blocks on the async version, forwarding ids and withMetadata.
            var task = Task.Run(async () => await GetVersionsInternalAsync(ids, withMetadata));
            return task.Result;
        }

		internal override async Task<VersionInfo[]> GetVersionsInternalAsync(string[] ids, bool withMetadata)
		{
			IsAuthenticated(true);
			// Only the copied id array goes into the request.
			var req = new GetVersionsRequest()
			{
				Ids = ids.ToArray()
			};
			var rs = await PerformRequest<GetVersionsRequest, GetVersionsResult>(HttpMethod.Post, "dms/FileBrowser/GetVersions", req).Throw();
			return rs.Versions.ToDMSArray();
		}

        #endregion

        #region Version Tasks

		internal override void RemoveFileInternal(string id, bool ignoreDeps)
		{
			IsAuthenticated(true);
			var req = new RemoveFileRequest();
			req.Id = id;
			req.IgnoreDeps = ignoreDeps;
			// ignoreDeps is forwarded to the server as IgnoreDeps along with the file id.
			Task.Run(async () => await PerformRequest<RemoveFileRequest>(HttpMethod.Post, "dms/FileBrowser/RemoveFile", req)).Result.Throw();
		}

		internal override void RemoveFolderInternal(string id)
		{
			IsAuthenticated(true);
			var req = new RemoveFolderRequest();
			req.Id = id;
			// Only the folder id is sent; a failed response is raised through Throw().
			Task.Run(async () => await PerformRequest<RemoveFolderRequest>(HttpMethod.Post, "dms/FileBrowser/RemoveFolder", req)).Result.Throw();
		}

		internal override void CreateVersionInternal(VersionInfo info, bool keepDate, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
            // Wait() is used because there is no return value; failures surface as an
            // AggregateException.
            Task.Run(async () => await CreateVersionInternalAsync(info, keepDate, opt)).Wait();
        }

		internal override async Task CreateVersionInternalAsync(VersionInfo info, bool keepDate, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new CreateVersionRequest();
			req.Info = info.ToRESTType();
			req.KeepDate = keepDate;
			req.Options = opt.ToRESTType();
			// The version info, the keepDate flag and the edit options all go into a single
			// request.
			await PerformRequest<CreateVersionRequest>(HttpMethod.Post, "dms/FileBrowser/CreateVersion", req).Throw();
		}

		internal override void RevertToVersionInternal(string id, string version, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new RevertToVersionRequest();
			req.Id = id;
			req.Version = version;
			req.Options = opt.ToRESTType();
			// The response is kept in r and then passed through Throw(), so a failed revert raises
			// here.
			var r = Task.Run(async () => await PerformRequest<RevertToVersionRequest>(HttpMethod.Post, "dms/FileBrowser/RevertToVersion", req)).Result;
			r.Throw();
		}

		#endregion

		#region Archive

		internal override void ArchiveFileInternal(string id, DateTime expirationDate, bool keepDate, FileSystemEditOptions opt)
		{
			IsAuthenticated(true);
			var req = new ArchiveFileRequest();
			req.Id = id;
			req.ExpirationDate = expirationDate;
			req.KeepDate = keepDate;
			req.Options = opt.ToRESTType();
			// The expiration date and keepDate are forwarded unchanged together with the converted
			// edit options.
			Task.Run(async () => await PerformRequest<ArchiveFileRequest>(HttpMethod.Post, "dms/FileBrowser/ArchiveFile", req)).Result.Throw();
		}
		#endregion

		#region Symbolic Links

		internal override string CreateLinkInternal(string parent, string source, string name)
        {
            IsAuthenticated(true);
            var req = new CreateLinkRequest();
            req.Parent = parent;
            req.Source = source;
            req.Name = name;
            // The reply supplies the id of the newly created link, which is returned to the
            // caller.
            var rs = Task.Run(async () => await PerformRequest<CreateLinkRequest, CreateLinkResult>(HttpMethod.Post, "dms/FileBrowser/CreateLink", req)).Result.Throw();
            return rs.Id;
        }

		internal override PathResult ResolvePathInternal(string path)
        {
            IsAuthenticated(true);
            var req = new ResolvePathRequest();
            req.Path = path;
            // The server resolves the path string, and its Result is converted to the DMS
            // PathResult.
            var rs = Task.Run(async () => await PerformRequest<ResolvePathRequest, ResolvePathResult>(HttpMethod.Post, "dms/FileBrowser/ResolvePath", req)).Result.Throw();
            return rs.Result.ToDMSType();
        }

        internal override void RemoveLinkInternal(string id)
        {
            IsAuthenticated(true);
            var req = new RemoveLinkRequest();
            req.Id = id;
            // The response is kept in r and then passed through Throw(), so a failed link removal
            // raises here.
            var r = Task.Run(async () => await PerformRequest<RemoveLinkRequest>(HttpMethod.Post, "dms/FileBrowser/RemoveLink", req)).Result;
            r.Throw();
        }

        #endregion

        #endregion
    }

}
