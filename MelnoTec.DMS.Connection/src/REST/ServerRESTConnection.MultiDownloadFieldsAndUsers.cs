/*
 * Implements part of the REST connection, mapping DMS operations such as file download, OCR, scan
 * import, metadata fields and user management onto HTTP requests against relative endpoints. Most
 * operations check authentication, fill a request object, send it with PerformRequest inside
 * Task.Run and block on Result, then unwrap the reply with ServerRESTConnectionExtensions.Throw.
 * The multi-file download is the involved path: one POST returns a single stream of header, file
 * data and footer records, which is split here and handed one file at a time to a callback through
 * a pipe that a thread-pool worker fills while checking an MD5 hash. The login probe sets the
 * shared ConnectionLogin flag, which decides which HttpClient later probes use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MelveVo;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using UserManagementGroup = MelnoTec.DMS.Connection.Types.UserManagementGroup;
using UserManagementUser = MelnoTec.DMS.Connection.Types.UserManagementUser;
using UserManagementPasswordPolicy = MelnoTec.DMS.Connection.Types.UserManagementPasswordPolicy;
using RequestResultType = MelnoTec.DMS.Connection.Types.RequestResultType;
using LoginResultType = MelnoTec.DMS.Connection.Types.LoginResultType;

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        #region MultiFileDownloadInternal

        /// <summary>
        /// Downloads several files in one request and passes each to fileDownload as a readable
        /// stream, in the order the server sends them. The response is a sequence of records, each
        /// a fixed-size header (magic Id, Name, Size), Size bytes of file data and a fixed-size
        /// footer. A clean end of stream where the next header would start ends the method
        /// normally. The callback runs on the calling thread while a worker copies the file bytes
        /// into the pipe, so both must finish before the footer can be read from the shared
        /// response stream.
        /// </summary>
        internal override void MultiFileDownloadInternal(IProgressStatus progress, MultiDownloadElement[] ids, MultiFileDownloadDelegate fileDownload,
            Func<bool> cancel) {
            IsAuthenticated(true);

            // Keys take the form FileId, or FileId@Version when a version is set, so FileId "a1"
            // with Version "3" becomes "a1@3". Two elements with the same key make ToDictionary
            // throw before any request is sent.
            Dictionary<string, MultiDownloadElement> reqIdElements = ids.ToDictionary(id => string.IsNullOrEmpty(id.Version) ? id.FileId : (id.FileId + "@" + id.Version));

            //Emtachter Result-Stream
            StreamingDownloadMultiResult res = null;

            //Parameter für den Aufruf
            StreamingDownloadMultiRequest req = new StreamingDownloadMultiRequest();
            // Must build exactly the same keys as the dictionary above, because each header Name
            // the server returns is looked up there.
            req.Ids = ids.Select(id => string.IsNullOrEmpty(id.Version) ? id.FileId : (id.FileId + "@" + id.Version)).ToArray();

            //Puffer der Headerdaten
            byte[] headerBuf = new byte[Marshal.SizeOf(typeof(Globals.MultiFileHeader))];
            // The struct sizes fix how many bytes make up one header or footer on the wire.
            byte[] footerBuf = new byte[Marshal.SizeOf(typeof(Globals.MultiFileFooter))];

            //Speicher zum deserialisieren
            IntPtr hMem = Marshal.AllocHGlobal(Math.Max(footerBuf.Length, headerBuf.Length));

            // One unmanaged block, sized to the larger of the two structs, serves both header and
            // footer deserialization and is freed in the finally block.
            try {
                res = ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                    await PerformRequest<StreamingDownloadMultiRequest, StreamingDownloadMultiResult>(
                        HttpMethod.Post,
                        "dms/File/Download",
                        req)
                ).Result);

                // RawSize is also the denominator of the progress percentage, so a response
                // without a positive size is rejected before any parsing.
                if (res.RawSize <= 0) {
                    throw new Exception(tr._("Keine Daten empfangen."));
                }

                // The buffer and blockSize are shared by every file in the response, so the block
                // size tuned on one file carries over to the next.
                byte[] buffer = new byte[WCFGlobals.MaxHttpBlockSize];
                // The first block is a thirty-second of the buffer, which leaves room to double it
                // until it reaches MaxHttpBlockSize.
                int blockSize = buffer.Length / 32;
                DateTime begin = DateTime.Now;
                long readTotal = 0;
                bool header = false;
                // One event is reused for all files; it is reset before each worker starts and set
                // when that worker ends.
                ManualResetEvent finished = new ManualResetEvent(false);

                //Lesen aller Header & Daten
                do {
                    //Lesen des Headers
                    for (int i = 0; i < headerBuf.Length; i++) {
                        // Reading byte by byte tells apart an end of stream before the first byte,
                        // which is the normal end of the list, from one in the middle of a header,
                        // which means truncated data.
                        int val = res.Data.ReadByte();
                        if (val < 0 && i == 0) {
                            header = true;
                            break;
                        }
                        else if (val < 0) {
                            throw new Exception(tr._("Ungültige Daten empfangen (Header unvollständig)."));
                        }
                        headerBuf[i] = Convert.ToByte(val);
                    }
                    // Leaves the outer loop when the stream ended cleanly between records.
                    if (header) {
                        break;
                    }

                    //Deserialisierung des Headers
                    Marshal.Copy(headerBuf, 0, hMem, headerBuf.Length);
                    // The raw bytes are copied to unmanaged memory and marshalled into the struct,
                    // so the byte layout must match the struct layout the server writes.
                    Globals.MultiFileHeader headerStr = (Globals.MultiFileHeader)Marshal.PtrToStructure(hMem, typeof(Globals.MultiFileHeader));

                    //Prüfung der Magic-Bytes
                    if (headerStr.Id != 0x44414548) {
                        throw new Exception(tr._("Ungültige Daten empfangen (Header ungültig)."));
                    }

                    //Prüfung der empfangenen Daten
                    if (!reqIdElements.ContainsKey(headerStr.Name)) {
                        throw new Exception(tr._("Ungültige Daten empfangen (Daten nicht angefordert)."));
                    }
                    MultiDownloadElement element = reqIdElements[headerStr.Name];

                    //Pipe Stream erzeugen
                    PipeStreamEx outStream = new PipeStreamEx(512 * 1024);
                    // Written only by the worker and read here after WaitOne, which orders the
                    // access.
                    byte[] savedHash = null;
                    Exception subex = null;
                    // Runs on a thread pool thread and captures this iteration's header, element
                    // and pipe. It reads exactly headerStr.Size bytes from the response, so the
                    // response stream is left at the footer, and passes them through an MD5
                    // transform into the pipe the callback reads from.
                    WaitCallback streamRead = (object o) => {
                        try {
                            //Vorbereitungen für das Lesen
                            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                            md5.Initialize();
                            CryptoStream cryptoStreamOut = new CryptoStream(outStream, md5, CryptoStreamMode.Write);

                            //Feste Variablen
                            string progresslabel = tr._("Lade Datei herunter...");
                            // A status message set on the element replaces the default progress
                            // label.
                            progresslabel = element.StatusMessage ?? progresslabel;

                            //Lesen der eigentlichen Daten
                            long fileLen = headerStr.Size;
                            bool ignoreRemaining = false;
                            while (fileLen > 0) {
                                //Daten lesen
                                int offset = 0;
                                int rRes;
                                // A block never reaches past the file's end, so the footer is not
                                // read here: with 1000 bytes left and a block size of 4096, only
                                // 1000 bytes are requested.
                                int curBlock = (int)Math.Min(blockSize, fileLen);
                                // Read may return fewer bytes than asked, so it is repeated until
                                // the block is full or the stream reports 0 at its end.
                                do {
                                    rRes = res.Data.Read(buffer, offset, curBlock - offset);
                                    offset += rRes;
                                } while (rRes > 0 && offset < curBlock);
                                // A zero-byte block means the stream ended before Size bytes
                                // arrived; a partly filled block is accepted and the shortfall
                                // shows up on the next pass.
                                if (offset == 0) {
                                    throw new Exception(tr._("Ungültige Daten empfangen (Vorzeitiges Dateiende)."));
                                }

                                //Daten weiterleiten
                                try {
                                    // Once the reader has closed the pipe, the remaining bytes are
                                    // still read but no longer written, so the response stays
                                    // positioned for the footer.
                                    if (!ignoreRemaining) {
                                        cryptoStreamOut.Write(buffer, 0, offset);
                                    }
                                }
                                catch (EndOfStreamException) {
                                    //Stream auf der anderen Seite geschlossen, wir analysieren jedoch noch die Daten
                                    ignoreRemaining = true;
                                }

                                //Cancel
                                if (cancel?.Invoke() == true) {
                                    // Returning here still runs the finally block, which sets the
                                    // event and closes the pipe so the waiting thread can go on
                                    // and see the cancel.
                                    return;
                                }

                                //Variablen aktualisieren
                                fileLen -= offset;
                                // readTotal counts bytes across all files, so speed and progress
                                // refer to the whole response and not to the current file.
                                readTotal += offset;

                                //Fortschritt beachten
                                TimeSpan duration = DateTime.Now - begin;
                                ulong speedPerSecond = 0;
                                ulong durationMS = (ulong)duration.TotalMilliseconds;
                                if (durationMS > 0) {
                                    // Bytes per second since the download began; multiplying by
                                    // 1000 first keeps the integer division exact to the byte.
                                    speedPerSecond = (ulong)(readTotal * 1000) / durationMS;
                                }
                                // The block size tracks throughput: at 200 KiB/s a 64 KiB block
                                // doubles to 128 KiB, while below 32 KiB/s it halves to 32 KiB,
                                // each time clamped to the Min and Max block sizes.
                                if ((long)speedPerSecond > blockSize && blockSize < WCFGlobals.MaxHttpBlockSize) {
                                    blockSize = Math.Min(WCFGlobals.MaxHttpBlockSize, blockSize * 2);
                                }
                                else if ((long)speedPerSecond < blockSize / 2 && blockSize > WCFGlobals.MinHttpBlockSize) {
                                    blockSize = Math.Max(WCFGlobals.MinHttpBlockSize, blockSize / 2);
                                }
                                // Percentage of the whole response: with 3 MB read of a 12 MB
                                // RawSize this reports 25.
                                progress.Status((readTotal * 100d) / res.RawSize, progresslabel,
                                    tr._("{0}/sec", UtilityFunctions.FormatSize(speedPerSecond)));
                            }

                            //Verarbeitung Abschließen
                            cryptoStreamOut.FlushFinalBlock();
                            savedHash = md5.Hash;
                            // The hash covers only the bytes written to the pipe and must equal
                            // the hash stored on the requested element, otherwise the file is
                            // reported as corrupted with code 105.
                            if (savedHash == null || !UtilityFunctions.HashsEqual(savedHash, element.Hash)) {
                                throw new DMSException(RequestResultType.DataCorrupted, 105, null, this, null);
                            }
                            cryptoStreamOut.Close();
                        }
                        catch (Exception err) {
                            // The error goes to the pipe through ThrowException and is also kept
                            // in subex, which the calling thread checks after WaitOne.
                            outStream.ThrowException(err);
                            subex = err;
                        }
                        finally {
                            // Set before the pipe is closed, and in every outcome, so WaitOne on
                            // the calling thread cannot block forever.
                            finished.Set();
                            outStream.Close();
                        }
                    };
                    // Resets the event left set by the previous file before the new worker is
                    // queued.
                    finished.Reset();
                    ThreadPool.QueueUserWorkItem(streamRead);
                    // The callback consumes the pipe on this thread while the worker fills it; the
                    // pipe's 512 KiB size bounds how far the worker can run ahead.
                    fileDownload(element, outStream);
                    // A consumer that returned without reading to the end no longer drains the
                    // pipe; closing it lets the worker skip the rest instead of blocking.
                    outStream.Close();
                    // Waits until the worker has finished, so subex is set and the shared stream
                    // is positioned at the footer before it is read here.
                    finished.WaitOne();

                    //Im Falle eines Abbruches der Funktion das Lesen abbrechen
                    if (cancel?.Invoke() == true) {
                        // After a cancel the footer is not read; the finally block still frees the
                        // unmanaged memory and closes the response.
                        return;
                    }

                    //Exception prüfen
                    if (subex != null) {
                        // Worker errors are rethrown here on the calling thread, either converted
                        // by ExceptionHandling or wrapped in a ContainerException.
                        if (ExceptionHandling.NeedsExceptionTransform(subex)) {
                            throw ExceptionHandling.TransformException(subex);
                        }
                        else {
                            throw new ContainerException(subex);
                        }
                    }

                    //Lesen des Footers
                    for (int i = 0; i < footerBuf.Length; i++) {
                        int val = res.Data.ReadByte();
                        if (val < 0) {
                            throw new Exception(tr._("Ungültige Daten empfangen (Footer unvollständig)."));
                        }
                        footerBuf[i] = Convert.ToByte(val);
                    }

                    //Deserialisierung des Footers
                    Marshal.Copy(footerBuf, 0, hMem, footerBuf.Length);
                    Globals.MultiFileFooter footerStr = (Globals.MultiFileFooter)Marshal.PtrToStructure(hMem, typeof(Globals.MultiFileFooter));
                    // A wrong footer magic means the stream lost its alignment, so parsing stops
                    // instead of reading a header from the wrong offset.
                    if (footerStr.Id != 0x544F4F46) {
                        throw new Exception(tr._("Ungültige Daten empfangen (Footer ungültig)."));
                    }
                } while (true);
            }
            catch (EndOfStreamException) { //Alles gut
            }
            catch (Exception) {
                throw;
            }
            finally {
                // Runs on success, error and cancel alike: it frees the unmanaged block and closes
                // the response stream.
                Marshal.FreeHGlobal(hMem);
                if (res != null) {
                    res.Data?.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Sends a GET to dms/File/Ocr for one file and blocks until it completes; the returned
        /// stream is ignored, so only an error has an effect.
        /// </summary>
        internal override void OcrFileInternal(string id) {
            IsAuthenticated(true);

            OcrFileRequest req = new OcrFileRequest();
            req.Id = id;

            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<OcrFileRequest, Stream>(
                    HttpMethod.Get,
                    "dms/File/Ocr",
                    req)
            ).Result);
        }

        /// <summary>
        /// Uploads a scan as PDF and returns a background task that converts the server's result
        /// into the DMS type. Calling PerformRequest starts the upload at once, before the task is
        /// returned, since an async method runs up to its first await.
        /// </summary>
        internal override BackgroundTask<Types.ScanImportResult> ScanImportInternal(Stream stream, string scanRef) {
            string reqAddr = "dms/scan/import";
            if (!string.IsNullOrEmpty(scanRef)) {
                // The optional scan reference is URL-encoded and sent as a query parameter; when
                // it is null or empty no query string is added.
                reqAddr += $"?scanRef={WebUtility.UrlEncode(scanRef)}";
            }

            MultipartFormDataContent req = new MultipartFormDataContent();
            var streamContent = new StreamContent(stream);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            // The stream goes as a multipart part named "file" with the file name "scan.pdf" and
            // content type application/pdf.
            req.Add(streamContent, "file", "scan.pdf");

            var bgTask = PerformBackgroundRequest<Types.ScanImportResult, ServerV2.ScanImportResult>(
                PerformRequest<HttpContent, ServerV2.ScanImportResult>(HttpMethod.Post, reqAddr, req),
                x => x.ToDMSType(this)
            );

            return bgTask;
        }

        //Prüft ob der Server ein Legacy DMS Server ist.
        public async Task<bool> IsLegacyDMSServer(string username, string password) {
            //HttpClient für den gewünschten Auth-Typ erstellen
            try {
                // When a login is required, a new client with the auth handler is built and
                // disposed for this single probe; an empty username passes null credentials to the
                // handler.
                if (ConnectionLogin) {
                    using (HttpClient httpClient = new HttpClient(new TimeoutHandler {
                        InnerHandler = ServerConnection.GetAuthHttpMessageHandler(string.IsNullOrEmpty(username) ? null : new System.Net.NetworkCredential(username, password))
                    })) {
                        //Request mit Auth versuchen
                        return await PerformDummyRequest(httpClient);
                    }
                }
                else {
                    //Ohne Login mit Standard-Client funktionieren
                    return await PerformDummyRequest(HttpClient);
                }
            }
            catch (HttpStatusException e) when (e.StatusCode == HttpStatusCode.Unauthorized) {
                // A 401 on a client that already carried a username means the credentials were
                // rejected.
                if (ConnectionLogin && !string.IsNullOrEmpty(username)) {
                    //Httpclient hatte bereits Auth, Login war ungültig
                    throw new DMSLoginException(LoginResultType.WrongUsernameOrPassword, e);
                }

                // Otherwise the server requires a login: the flag is set so the next call takes
                // the authenticated branch, and the caller is told to ask for credentials.
                ConnectionLogin = true;
                throw new DMSLoginException(LoginResultType.AuthentificationRequired, e);
            }
        }

        /// <summary>
        /// Always returns true when the request does not throw; the request is sent through the
        /// given httpClient.
        /// </summary>
        private async Task<bool> PerformDummyRequest(HttpClient httpClient) {
            // Only the absence of an exception matters; the options result is discarded.
            CallResult<GetAvailableOptionsResult> req = await PerformRequestInt<GetAvailableOptionsRequest, GetAvailableOptionsResult>(httpClient, HttpMethod.Get, "dms/availableoptions", null, null);

            return true;
        }

        //Erstellt ein neues Feld in einer Feldgruppe, gibt die ID des neuen Feldes zurück
        internal override string CreateFieldInternal(string parentId, Types.MetaField field) {
            IsAuthenticated(true);

            CreateFieldRequest req = new CreateFieldRequest();
            req.Parent = parentId;
            req.Field = field.ToRESTType();

            // Blocks the calling thread until the POST completes, then returns the Id from the
            // reply unwrapped by Throw.
            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
               await PerformRequest<CreateFieldRequest, CreateFieldResult>(
                   HttpMethod.Post,
                   "dms/Metadata/CreateField",
                   req)
            ).Result).Id;
        }

        //Gibt das Feld Array zurück, welche zu den angegebenen Feld IDs passt.
        internal override Types.MetaField[] GetFieldDataInternal(string[] ids) {
            IsAuthenticated(true);

            GetFieldDataRequest req = new GetFieldDataRequest();
            // Sends a copy of the caller's array; the reply entries are converted back to DMS
            // MetaField objects.
            req.Ids = ids.ToArray();

            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<GetFieldDataRequest, GetFieldDataResult>(
                    HttpMethod.Post,
                    "dms/Metadata/GetFieldData",
                    req)
            ).Result).Entries.ToDMSArray();
        }

        //Erstellt eine neue Feldgruppe, gibt die ID der neuen Feldgruppe aus.
        internal override string CreateFieldGroupInternal(string parentId, string name) {
            IsAuthenticated(true);

            CreateFieldGroupRequest req = new CreateFieldGroupRequest();
            req.Parent = parentId;
            req.Name = name;

            // Same blocking pattern as CreateFieldInternal; returns the Id of the new field group
            // from the reply.
            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<CreateFieldGroupRequest, CreateFieldGroupResult>(
                    HttpMethod.Post,
                    "dms/Metadata/CreateFieldGroup",
                    req)
            ).Result).Id;
        }

        //Löscht das Feld
        internal override void RemoveFieldInternal(string id) {
            IsAuthenticated(true);

            RemoveFieldRequest req = new RemoveFieldRequest();
            req.Id = id;

            // PerformRequest without a result type is used here, since removing a field returns no
            // data.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/Metadata/RemoveField",
                    req)
            ).Result);
        }

        //Löscht die Feldgruppe.
        internal override void RemoveFieldGroupInternal(string id) {
            IsAuthenticated(true);

            RemoveFieldGroupRequest req = new RemoveFieldGroupRequest();
            req.Id = id;

            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/Metadata/RemoveFieldGroup",
                    req)
            ).Result);
        }

        //Aktualisiert das Feld mit den übergebenen Daten.
        internal override void UpdateFieldDataInternal(Types.MetaField field) {
            IsAuthenticated(true);

            UpdateFieldDataRequest req = new UpdateFieldDataRequest();
            // The whole field, converted by ToRESTType, is sent, not only changed values.
            req.Data = field.ToRESTType();

            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/Metadata/UpdateFieldData",
                    req)
            ).Result);
        }

        //Gibt die Ordner zurück, welche mit dem übergebenen Feld in Verbindung stehen.
        internal override Types.FolderInfo[] GetFoldersWithFieldInternal(string fieldId) {
            IsAuthenticated(true);

            GetFoldersWithFieldRequest req = new GetFoldersWithFieldRequest();
            req.Field = fieldId;

            // Converts the returned folder info entries to the DMS type.
            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<GetFoldersWithFieldRequest, GetFoldersWithFieldResult>(
                    HttpMethod.Post,
                    "dms/Metadata/GetFoldersWithField",
                    req)
            ).Result).Info.ToDMSArray();
        }

        /// <summary>
        /// The request runs when enumeration starts, not at the call, since this is an iterator. No
        /// authentication check is made; a failed call throws when enumeration starts.
        /// </summary>
        internal override IEnumerable<SearchFileResult> PerformSearchInternal(string query, Dictionary<String, String> options) {
            // Only the presence of each option key is sent; its value is ignored, and a null
            // options dictionary turns both flags off.
            var res = Task.Run(async () => await PerformRequest<AdvancedSearchQueryRequest, AdvancedSearchQueryResult>(
                HttpMethod.Post, "dms/Search/AdvancedSearchQuery", new AdvancedSearchQueryRequest {
                    Query = query,
                    Fallthrough = options?.ContainsKey(SearchFallthroughOption) ?? false,
                    MetaSession = options?.ContainsKey(SearchMetaSessionOption) ?? false,
                }, default(CancellationToken))).Result.Throw();

            // Every hit is converted lazily, one per MoveNext, after the whole reply has already
            // been received.
            foreach (var version in res.Data.Hits) {
                yield return version.ToDMSType();
            }
        }

        internal override string CreateGroupInternal(UserManagementGroup group) {
            IsAuthenticated(true);

            CreateGroupRequest req = new CreateGroupRequest();
            req.Group = group.ToRESTType();

            // Returns the Id of the new group from the server's reply.
            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<CreateGroupRequest, CreateGroupResult>(
                    HttpMethod.Post,
                    "dms/UserManagement/CreateGroup",
                    req)
            ).Result).Id;
        }

        internal override string CreateUserInternal(UserManagementUser user) {
            IsAuthenticated(true);

            CreateUserRequest req = new CreateUserRequest();
            req.User = user.ToRESTType();

            // Returns the Id of the new user from the server's reply.
            return ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest<CreateUserRequest, CreateUserResult>(
                    HttpMethod.Post,
                    "dms/UserManagement/CreateUser",
                    req)
            ).Result).Id;
        }

        internal override void CreatePasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy) {
            IsAuthenticated(true);

            CreatePasswordPolicyRequest req = new CreatePasswordPolicyRequest();
            req.PwdPolicy = pwdPolicy.ToRESTType();

            // The policy is sent as a whole; only a failure has an effect here, since no data
            // comes back.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/CreatePasswordPolicy",
                    req)
            ).Result);
        }

        internal override void DeleteGroupInternal(string groupID) {
            IsAuthenticated(true);

            DeleteGroupRequest req = new DeleteGroupRequest();
            req.GroupID = groupID;

            // Only the group ID is sent; nothing is returned, so the call's sole effect here is an
            // exception if the server refuses.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/DeleteGroup",
                    req)
            ).Result);
        }

        internal override void DeleteUserInternal(string userID) {
            IsAuthenticated(true);

            DeleteUserRequest req = new DeleteUserRequest();
            req.UserID = userID;

            // Only the user ID is sent, with the same blocking pattern as the other delete calls.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/DeleteUser",
                    req)
            ).Result);
        }

        internal override void DeletePasswordPolicyInternal(string pwdPolicyName) {
            IsAuthenticated(true);

            DeletePasswordPolicyRequest req = new DeletePasswordPolicyRequest();
            req.PwdPolicyName = pwdPolicyName;

            // The policy is addressed by its name, not by an ID.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/DeletePasswordPolicy",
                    req)
            ).Result);
        }

        internal override void ModifyGroupInternal(UserManagementGroup group) {
            IsAuthenticated(true);

            ModifyGroupRequest req = new ModifyGroupRequest();
            req.Group = group.ToRESTType();

            // The full group object is converted and sent to replace the stored one.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/ModifyGroup",
                    req)
            ).Result);
        }

        internal override void ModifyUserInternal(UserManagementUser user) {
            IsAuthenticated(true);

            ModifyUserRequest req = new ModifyUserRequest();
            req.User = user.ToRESTType();

            // The full user object is converted and sent; no result data is read.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/ModifyUser",
                    req)
            ).Result);
        }

        internal override void ModifyPasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy) {
            IsAuthenticated(true);

            ModifyPasswordPolicyRequest req = new ModifyPasswordPolicyRequest();
            req.PwdPolicy = pwdPolicy.ToRESTType();

            // The full policy object is converted and sent with the same blocking pattern.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/ModifyPasswordPolicy",
                    req)
            ).Result);
        }

        internal override void UnlockUserInternal(string userID) {
            IsAuthenticated(true);

            UnlockUserRequest req = new UnlockUserRequest();
            req.UserID = userID;

            // Sends only the user ID to the unlock endpoint; the call blocks until the server
            // answers.
            ServerRESTConnectionExtensions.Throw(Task.Run(async () =>
                await PerformRequest(
                    HttpMethod.Post,
                    "dms/UserManagement/UnlockUser",
                    req)
            ).Result);
        }
    }

}
