/*
 * Implements the favorites, saved-query, recent-edit, bulk copy/delete/destroy, file transfer and
 * repository import operations of the REST connection. Every method that contacts the server first
 * calls IsAuthenticated(true), fills a ServerV2 request object, sends it through PerformRequest to
 * a dms/FileBrowser or dms/File endpoint, and turns the result into a return value, null or an
 * exception. Synchronous methods block on Task.Run(...).Result, and several of them just wrap an
 * Async variant that awaits with ConfigureAwait(false). Bulk and import calls can hand back a
 * background job code. Downloads copy the data in adaptively sized blocks and check MD5 hashes
 * according to DownloadHashMode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection.REST
{
    /// <summary>
    /// Una conexión con un repositorio que utiliza el servicio REST del DMS
    /// </summary>
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        internal override void AddFavoriteInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.AddFavoriteRequest();
            req.Id = id;
            // Task.Run moves the async request onto the thread pool so that blocking on Result
            // here does not wait on a captured synchronization context; Throw() is used only to
            // raise a failed result, since nothing is read from the response.
            var rs = Task.Run(async () => await PerformRequest<ServerV2.AddFavoriteRequest>(HttpMethod.Post, "dms/FileBrowser/AddFavorite", req)).Result;
            rs.Throw();
        }

        internal override void RemoveFavoriteInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.RemoveFavoriteRequest();
            req.Id = id;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.RemoveFavoriteRequest>(HttpMethod.Post, "dms/FileBrowser/RemoveFavorite", req)).Result;
            rs.Throw();
        }

        internal override void EnableFavoriteChangeNotificationsInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.EnableFavoriteChangeNotificationsRequest();
            req.Id = id;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.EnableFavoriteChangeNotificationsRequest>(HttpMethod.Post, "dms/FileBrowser/EnableFavoriteChangeNotifications", req)).Result;
            rs.Throw();
        }

        internal override void DisableFavoriteChangeNotificationsInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.DisableFavoriteChangeNotificationsRequest();
            req.Id = id;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.DisableFavoriteChangeNotificationsRequest>(HttpMethod.Post, "dms/FileBrowser/DisableFavoriteChangeNotifications", req)).Result;
            rs.Throw();
        }

        internal override string AddQueryInternal(QueryEntry query)
        {
            IsAuthenticated(true);
            var req = new ServerV2.AddQueryRequest();
            req.Query = query.ToRESTType();
            var rs = Task.Run(async () => await PerformRequest<ServerV2.AddQueryRequest, ServerV2.AddQueryResult>(HttpMethod.Post, "dms/FileBrowser/AddQuery", req)).Result;
            // The two-type overload yields the AddQueryResult, whose Id is the identifier the
            // server assigned to the stored query and is what callers get back.
            return rs.Throw().Id;
        }

        internal override void RemoveQueryInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.RemoveQueryRequest();
            req.Id = id;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.RemoveQueryRequest>(HttpMethod.Post, "dms/FileBrowser/RemoveQuery", req)).Result;
            rs.Throw();
        }

        internal override QueryEntry[] GetQueriesInternal(string id)
        {
            IsAuthenticated(true);
            var req = new ServerV2.GetQueryRequest();
            req.Id = id;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.GetQueryRequest, ServerV2.GetQuerysResult>(HttpMethod.Post, "dms/FileBrowser/GetQueries", req)).Result;
            // The server entries are converted to DMS QueryEntry objects by ToDMSArray after
            // Throw() has surfaced any error.
            return rs.Throw().Entries.ToDMSArray();
        }

        internal override FileSystemEntry[] GetFavoritesInternal(FileSystemEntryType types)
        {
            IsAuthenticated(true);
            // IsAuthenticated is checked here and again inside the async variant, so both entry
            // points enforce it independently.
            return Task.Run(async () => await GetFavoritesInternalAsync(types)).Result;
        }

        internal async override Task<FileSystemEntry[]> GetFavoritesInternalAsync(FileSystemEntryType types)
        {
            IsAuthenticated(true);
            var req = new ServerV2.GetFavoritesRequest();
            req.Types = types.ToRESTType(this);
            var rs = await PerformRequest<ServerV2.GetFavoritesRequest, ServerV2.GetFavoritesResult>(HttpMethod.Post, "dms/FileBrowser/GetFavorites", req).ConfigureAwait(false);
            // Unlike the write operations, a failed result yields null rather than an exception,
            // so callers of both the sync and async form must handle null.
            if (!rs)
                return null;
            return rs.Response.Entries.ToDMSArray();
        }

        internal override string[] GetUserNotificationFavoritesInternal()
        {
            IsAuthenticated(true);
            return Task.Run(async () => await GetUserNotificationFavoritesInternalAsync()).Result;
        }

        internal async override Task<string[]> GetUserNotificationFavoritesInternalAsync()
        {
            IsAuthenticated(true);
            // This is a GET with no request body; the result only carries the ids of favorites
            // that have change notifications enabled.
            var rs = await PerformRequest<ServerV2.GetChangeNotificationFavoritesResult>(HttpMethod.Get, "dms/FileBrowser/GetChangeNotificationFavorites").ConfigureAwait(false);
            if (!rs)
                return null;
            return rs.Response.Ids;
        }

        internal override FileSystemEntry[] GetRecentEditsInternal()
        {
            IsAuthenticated(true);
            return Task.Run(async () => await GetRecentEditsInternalAsync()).Result;
        }

        internal async override Task<FileSystemEntry[]> GetRecentEditsInternalAsync()
        {
            IsAuthenticated(true);
            var rs = await PerformRequest<ServerV2.GetRecentEditsResult>(HttpMethod.Get, "dms/FileBrowser/GetRecentEdits").ConfigureAwait(false);
            // Same null-on-failure rule as the favorites query.
            if (!rs)
                return null;
            return rs.Response.Entries.ToDMSArray();
        }

        internal override int CopyEntriesInternal(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt)
        {
            IsAuthenticated(true);
            var req = new ServerV2.CopyEntriesRequest();
            req.Ids = ids;
            req.Destination = destination;
            req.Options = opt.ToRESTType();
            var rs = Task.Run(async () => await PerformRequest<ServerV2.CopyEntriesRequest>(HttpMethod.Post, "dms/FileBrowser/CopyEntries", req)).Result;
            // When the server answers BgJobStarted the work continues as a background job and
            // rs.Code is returned so the caller can follow it; otherwise any error is raised and
            // -1 signals the operation finished without a job.
            if (rs.Type == ServerV2.RequestResultType.BgJobStarted)
                return rs.Code;
            rs.Throw();
            return -1;
        }

        internal override int DeleteEntriesInternal(string[] ids)
        {
            IsAuthenticated(true);
            var req = new ServerV2.DeleteEntriesRequest();
            req.Ids = ids;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.DeleteEntriesRequest>(HttpMethod.Post, "dms/FileBrowser/DeleteEntries", req)).Result;
            // Same job-or-minus-one contract as CopyEntriesInternal.
            if (rs.Type == ServerV2.RequestResultType.BgJobStarted)
                return rs.Code;
            rs.Throw();
            return -1;
        }

        internal override int DestroyEntriesInternal(string[] ids, bool ignoreDependencies, string comment)
        {
            IsAuthenticated(true);
            var req = new ServerV2.DestroyEntriesRequest();
            req.Ids = ids;
            // The dependency override and comment travel with the request unchanged; the result
            // follows the same job-or-minus-one contract.
            req.IgnoreDeps = ignoreDependencies;
            req.Comment = comment;
            var rs = Task.Run(async () => await PerformRequest<ServerV2.DestroyEntriesRequest>(HttpMethod.Post, "dms/FileBrowser/DestroyEntries", req)).Result;
            if (rs.Type == ServerV2.RequestResultType.BgJobStarted)
                return rs.Code;
            rs.Throw();
            return -1;
        }

        internal override void DownloadToStreamInternal(IProgressStatus progress, string fileId, string version, Stream stream, byte[] hash, bool reloadHash = false)
        {
            IsAuthenticated(true);
            ServerV2.StreamingDownloadFileResult rs = null;
            try
            {
                var req = new ServerV2.StreamingDownloadFileRequest();
                req.FileId = fileId;
                req.Version = version;
                // Mode 1 hashes only locally, so no server-appended hash is requested; modes 2 and
                // any other value ask for one and read it from the end of the data.
                req.WithHash = !(DownloadHashMode == 1);
                // rs is assigned before any copying so the finally block can close its Data stream
                // even if later steps throw.
                rs = Task.Run(async () => await PerformRequest<ServerV2.StreamingDownloadFileRequest, ServerV2.StreamingDownloadFileResult>(HttpMethod.Get, "dms/File", req)).Result.Throw();
                var len = rs.Size;
                string msg = tr._("Lade Datei herunter...");
                progress.Status(0.0, msg);
                DateTime tStart = DateTime.Now;
                var md5 = new MD5CryptoServiceProvider();
                md5.Initialize();
                CryptoStream corr = null;
                HashAppendStream ha = null;
                Stream srcs = rs.Data;
                Stream dsts = stream;

                Stopwatch timer = new Stopwatch();

                // Mode 1 computes MD5 over the bytes written to the destination through a
                // CryptoStream; mode 2 wraps the source in a HashAppendStream in ReadHash mode
                // whose Hash is used later; every other mode does both so the two hashes can be
                // compared.
                if (DownloadHashMode == 1)
                    dsts = corr = new CryptoStream(stream, md5, CryptoStreamMode.Write);
                else if (DownloadHashMode == 2)
                    srcs = ha = new HashAppendStream(HashAppendStreamMode.ReadHash, rs.Data);
                else
                {
                    dsts = corr = new CryptoStream(stream, md5, CryptoStreamMode.Write);
                    srcs = ha = new HashAppendStream(HashAppendStreamMode.ReadHash, rs.Data);
                }

                long tp = 0;
                // The buffer is allocated once at the largest block size, while rdl, the amount
                // read per pass, starts at the smallest and is adjusted below.
                byte[] buf = new byte[WCFGlobals.MaxHttpBlockSize];
                int rdl = WCFGlobals.MinHttpBlockSize;
                timer.Start();
                while (true)
                {
                    int rd = 0;
                    int srd;
                    // Read may return fewer bytes than asked, so this loop keeps filling until rdl
                    // bytes are gathered or the source returns 0; a pass that gathers nothing
                    // means the data is exhausted.
                    do
                    {
                        srd = srcs.Read(buf, rd, rdl - rd);
                        rd += srd;
                    } while (srd > 0 && rd < rdl);
                    if (rd == 0)
                        break;
                    tp += rd;
                    var t = DateTime.Now - tStart;
                    ulong bytesPerSec = 0;
                    var msec = (ulong)(t.TotalMilliseconds);
                    // Throughput is bytes so far times 1000 over elapsed milliseconds, e.g.
                    // 3,000,000 bytes after 1,500 ms gives 2,000,000 bytes/sec; zero elapsed time
                    // leaves it at 0.
                    if (msec > 0)
                        bytesPerSec = ((ulong)tp * 1000) / msec;
                    // The block doubles while a second's worth of data exceeds it and halves when
                    // it falls below half, clamped to the Min/Max range; e.g. rdl 65,536 at
                    // 2,000,000 bytes/sec becomes 131,072 unless that passes the maximum.
                    if ((long)bytesPerSec > rdl && rdl < WCFGlobals.MaxHttpBlockSize)
                        rdl = Math.Min(WCFGlobals.MaxHttpBlockSize, rdl * 2);
                    else if ((long)bytesPerSec < rdl / 2 && rdl > WCFGlobals.MinHttpBlockSize)
                        rdl = Math.Max(WCFGlobals.MinHttpBlockSize, rdl / 2);
                    // Progress is a percentage of the size the server reported, e.g. 524,288 of
                    // 2,097,152 bytes gives 25.
                    progress.Status((double)(tp * 100) / len, tr._("{0}{1}/sec", msg, bytesPerSec.FormatSize()));
                    if (rd > 0)
                        dsts.Write(buf, 0, rd);                    
                }
                timer.Stop();
                // The logged rate uses the Stopwatch, and the guard keeps it from dividing by zero
                // for empty or instant downloads.
                if(tp > 0 && timer.ElapsedMilliseconds > 0)
                {
                    Logging.WriteInfo("Download of " + fileId + "/" + version + " with " + ((ulong)(tp * 1000 / timer.ElapsedMilliseconds)).FormatSize() + "/sec");
                }
                // Closing the CryptoStream flushes its final block, which md5.Hash needs; the
                // caller's stream is also closed below, so it cannot be used after this method
                // returns.
                if (corr != null) corr.Close();
                if (ha != null) ha.Close();
                    
                
                if (stream != null) stream.Close();
                if (srcs != null) srcs.Close();

                byte[] hr = null;

                // hr becomes the hash of the received data; in the combined mode the local MD5
                // must equal the hash appended by the server, otherwise DataCorrupted with code
                // 102 is thrown.
                if (DownloadHashMode == 1)
                    hr = md5.Hash;
                else if (DownloadHashMode == 2)
                    hr = ha.Hash;
                else
                {
                    hr = md5.Hash;
                    if (!UtilityFunctions.HashsEqual(ha.Hash, hr))
                        throw new DMSException(RequestResultType.DataCorrupted, 102, null, this, null);
                }
                // The received hash must match the one the caller expected; with reloadHash a
                // mismatch triggers one retry against the hash currently stored for the file,
                // parsed from hex, before DataCorrupted 103 is thrown.
                if (!UtilityFunctions.HashsEqual(hr, hash))
                {
                    if (reloadHash)
                    {
                        hash = MelnoTec.Common.UtilityFunctions.FromHexString(GetFile(fileId).Hash);
                        if (!UtilityFunctions.HashsEqual(hr, hash))
                            throw new DMSException(RequestResultType.DataCorrupted, 103, null, this, null);
                    }
                    else throw new DMSException(RequestResultType.DataCorrupted, 103, null, this, null);
                }
            }
            finally
            {
                // Runs on success and failure alike so the response data stream is always released
                // once the request succeeded.
                if (rs != null && rs.Data != null) rs.Data.Close();
            }
        }

        internal override string CreateFileInternal(IProgressStatus progress, string parentId, string name, Stream stream, FieldData[] metadata, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null)
        {
            IsAuthenticated(true);
            // Creating under this fixed parent id needs the create_file_in_root permission;
            // without it the call fails with InvalidId before anything is sent.
            if (parentId == "00000000-0000-4000-a000-000000000000" && !Configuration.HasPermission("create_file_in_root"))
                throw new ServerRESTException(ServerV2.RequestResultType.InvalidId, 0, tr._("Sie können keine Dateien im Stammverzeichnis anlegen."), 0u, this);
            ServerV2.FieldData[] metaServer = metadata.ToServerArray();
            // The HashAppendStream in AddHash mode wraps the caller's data, and WithHash is set to
            // match so the upload carries its own hash.
            HashAppendStream ha = new HashAppendStream(HashAppendStreamMode.AddHash, stream);
            ServerV2.StreamingCreateFileRequest req = new ServerV2.StreamingCreateFileRequest();
            req.Parent = parentId;
            req.Name = name;
            req.Data = ha;
            req.WithHash = true;
            req.Metadata = metaServer;
            req.EditOptionFlags = opt.ToValue();
            // Import dates are optional; when null the request keeps its default creation and
            // modification fields.
            if(importDates != null)
            {
                req.Created = importDates.Created;
                req.CreatedBy = importDates.CreatedBy;
                req.Modified = importDates.Modified;
                req.ModifiedBy = importDates.ModifiedBy;
            }
            // PUT on dms/File creates a file, while POST on the same path updates one and GET
            // downloads one.
            var rs = Task.Run(async () => await PerformRequest<ServerV2.StreamingCreateFileRequest, ServerV2.CreateFileResult>(HttpMethod.Put, "dms/File", req)).Result;
            return rs.Throw().Id;
        }

        internal override void UpdateFileInternal(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            IsAuthenticated(true);
            var req = new ServerV2.StreamingUpdateFileRequest();
            HashAppendStream ha = new HashAppendStream(HashAppendStreamMode.AddHash, stream);
            req.Id = fileId;
            req.EditOptionFlags = opt.ToValue();
            req.Data = ha;
            req.WithHash = true;
            // object is used as the response type because nothing is read from the reply beyond
            // its success.
            var rs = Task.Run(async () => await PerformRequest<ServerV2.StreamingUpdateFileRequest, object>(HttpMethod.Post, "dms/File", req)).Result.Throw();
        }

        internal override int DMSXImportInternal(string parent, Stream stream, string password)
        {
            IsAuthenticated(true);
            var req = new ServerV2.StreamingImportRepositoryRequest();
            req.ParentId = parent;
            req.Password = password;
            req.Data = stream;
            // The import archive and its password go in one request; the result follows the same
            // job-or-minus-one contract as the bulk operations.
            var rs = Task.Run(async () => await PerformRequest<ServerV2.StreamingImportRepositoryRequest, object>(HttpMethod.Post, "dms/File/Import", req)).Result;
            if (rs.Type == ServerV2.RequestResultType.BgJobStarted)
                return rs.Code;
            rs.Throw();
            return -1;
        }

        /// <summary>
        /// Needs no server call or authentication: type 0 returns the message as is, any other type
        /// is turned into a ServerRESTException only to borrow its Message, and a nonzero code is
        /// appended, e.g. code 17 gives "&lt;text&gt; / 17".
        /// </summary>
        internal override string ParseDMSXImportResultInternal(int type, int code, string message)
        {
            if (type == 0)
                return message;
            var ex = new ServerRESTException((ServerV2.RequestResultType)type, code, message, 0u, this);
            var res = ex.Message;
            if (code != 0)
                res += " / " + code.ToString();
            return res;
        }
    }
}
