// Stand-in for the ERP server (not the real server): the calls the ERP client makes, answered from
// the in-memory store in the client's wire format (camelCase JSON, outcome in the Result headers),
// grid rows as OData V4 JSON, and the session's notification socket with background-job messages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common.ResXImport;
using StandInServer;

namespace ErpServer
{
    public class Api
    {
        // Numbers of the client's NotificationType.
        private const int ViewDataChanged = 10, JobStarted = 12, JobFinished = 13, JobError = 14, JobProgress = 15;

        private readonly Store m_store;
        private readonly ConcurrentDictionary<WebSocketChannel, string> m_sockets = new ConcurrentDictionary<WebSocketChannel, string>();
        private int m_nextJobId = 1;

        public Api(Store store)
        {
            m_store = store;
        }

        public Reply Handle(Request req)
        {
            try
            {
                var segments = req.Segments;
                if (segments.Length < 3 || segments[0] != "sme")
                    return new Reply { Status = 404, ResultType = null };
                if (req.Header("SessionID") != m_store.SessionId || req.Header("Authorization") != "Bearer " + m_store.Token)
                    return Reply.Error("NotAuthenticated");
                if (segments[1] == "Data" && segments.Length >= 6 && segments[4] == "odata")
                    return ServeRows(req, segments);
                if (segments[1] + "/" + segments[2] == "Core/ImportEntities")
                    return ImportEntities(req.Body);

                var body = req.Body.Length > 0 ? JsonNode.Parse(req.Body) as JsonObject : null;
                body = body ?? new JsonObject();
                lock (m_store.Sync)
                {
                    switch (segments[1] + "/" + segments[2])
                    {
                        case "Core/Initialize": return Initialize(body);
                        case "Core/GetApplications": return Json(new JsonObject { ["applications"] = Array(m_store.Applications.Where(a => Selected(body, a.Id)).Select(ApplicationJson)) });
                        case "Core/GetViewGroups": return Json(new JsonObject { ["viewGroups"] = Array(m_store.ViewGroups.Where(g => Selected(body, g.Id)).Select(ViewGroupJson)) });
                        case "Core/GetChildViewGroups": return Json(new JsonObject { ["viewGroups"] = Array(m_store.ViewGroups.Where(g => g.ParentId == (int?)body["parentId"] || ((int?)body["parentId"] == 0 && g.ParentId == null)).Select(ViewGroupJson)) });
                        case "Core/GetViews": return Json(new JsonObject { ["views"] = Array(m_store.Views.Where(v => Selected(body, v.Id)).Select(ViewJson)) });
                        case "Core/GetViewStructure":
                            return Json(new JsonObject
                            {
                                ["applications"] = Array(m_store.Applications.Select(ApplicationJson)),
                                ["viewGroups"] = Array(m_store.ViewGroups.Select(ViewGroupJson)),
                                ["views"] = Array(m_store.Views.Select(ViewJson))
                            });
                        case "Core/GetViewGroupPath": return ViewGroupPath((int)body["viewId"]);
                        case "Core/GetRootProperties": return RootProperties();
                        case "Core/GetDialog": return Dialog(TableOf(body));
                        case "Core/GetNewEntity": return NewEntity(TableOf(body));
                        case "Core/GetEntities": return Entities(TableOf(body), body["ids"]?.AsArray().Select(i => (int)i));
                        case "Core/SaveEntities": return SaveEntities(TableOf(body), body["entities"]?.AsArray());
                        case "Core/AcquireNamedLock": return AcquireNamedLock((string)body["name"], (bool?)body["exclusive"] ?? false);
                        case "Core/ReleaseNamedLock": return ReleaseNamedLock((string)body["name"]);
                        case "Core/ImportData": return ImportData(body);
                        // Every notice goes to every session's socket, so a view's notices need no subscription here.
                        case "Core/RequestViewNotifications": case "Core/DismissViewNotifications": return Json(new JsonObject());
                    }
                }
                return Reply.Error("InvalidAction", segments[1] + "/" + segments[2]);
            }
            catch (Exception ex)
            {
                return Reply.Error("InternalError", ex.Message);
            }
        }

        #region session

        /// <summary>
        /// Accepts a client whose API range holds the server's version and whose ident is a GUID in
        /// hex followed by SHA-256 of it and one of the known API keys (lower case), in hex.
        /// </summary>
        private Reply Initialize(JsonObject body)
        {
            var ident = (string)body["Ident"] ?? "";
            var guidHex = ident.Length > 64 ? ident.Substring(0, ident.Length - 64) : "";
            var check = ident.Length > 64 ? ident.Substring(ident.Length - 64) : "";
            bool known = m_store.ApiKeys.Any(k => string.Equals(Sha256Hex(guidHex + k.ToLowerInvariant()), check, StringComparison.OrdinalIgnoreCase));
            int result = 0;
            if (!known)
                result = 5;   // InvalidAPIKey
            else if (m_store.ApiVersion < (uint?)body["minServerApi"] || m_store.ApiVersion > (uint?)body["maxServerApi"])
                result = 2;   // InvalidClientVersion
            var init = new JsonObject
            {
                ["result"] = result,
                ["serverApiVersion"] = m_store.ApiVersion,
                ["minExportApiVersion"] = 1,
                ["maxExportApiVersion"] = 3,
                ["configuration"] = new JsonObject { ["serverName"] = "ErpServer" }
            };
            var reply = Json(init);
            if (result != 0)
            {
                reply.Status = 400;
                reply.ResultType = "InitializeError";
            }
            return reply;
        }

        private static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>The session's socket: kept until the client closes it; messages go out through Send.</summary>
        public void ServeSocket(Request req, WebSocketChannel socket)
        {
            var segments = req.Segments;
            if (segments.Length < 5 || segments[3] != m_store.SessionId)
                return;
            m_sockets[socket] = segments[4];
            try
            {
                string text;
                while ((text = socket.ReceiveText()) != null)
                {
                    if ((string)JsonNode.Parse(text)?["type"] == "Ping")
                        socket.SendText("{\"type\":\"Pong\",\"data\":null}");
                }
            }
            finally
            {
                m_sockets.TryRemove(socket, out _);
            }
        }

        private void Send(string type, JsonNode data)
        {
            var text = new JsonObject { ["type"] = type, ["data"] = data }.ToJsonString();
            foreach (var socket in m_sockets.Keys.Where(k => m_sockets[k] == "notifications"))
                socket.SendText(text);
        }

        private static JsonObject Notification(int type, JsonObject values = null) =>
            new JsonObject { ["type"] = type, ["values"] = values ?? new JsonObject(), ["timestamp"] = DateTime.UtcNow };

        #endregion

        #region navigation

        private static bool Selected(JsonObject body, int id)
        {
            var ids = body["ids"] as JsonArray;
            return ids == null || ids.Count == 0 || ids.Any(i => (int)i == id);
        }

        private JsonObject ApplicationJson(Application a) => new JsonObject
        {
            ["id"] = a.Id,
            ["timestamp"] = DateTime.UtcNow,
            ["name"] = a.Name,
            ["displayName"] = a.DisplayName,
            ["extendedConfiguration"] = a.ExtendedConfiguration,
            ["rootViewGroup"] = ViewGroupJson(m_store.ViewGroups.First(g => g.Id == a.RootViewGroupId))
        };

        private JsonObject ViewGroupJson(ViewGroup g) => new JsonObject
        {
            ["id"] = g.Id,
            ["timestamp"] = DateTime.UtcNow,
            ["applicationId"] = g.ApplicationId,
            ["parentId"] = g.ParentId,
            ["displayName"] = g.DisplayName,
            ["viewId"] = g.ViewId,
            ["hasChildViewGroups"] = m_store.ViewGroups.Any(c => c.ParentId == g.Id)
        };

        private JsonObject ViewJson(View view)
        {
            var table = m_store.Table(view.TableReference);
            return new JsonObject
            {
                ["id"] = view.Id,
                ["timestamp"] = DateTime.UtcNow,
                ["applicationId"] = view.ApplicationId,
                ["name"] = view.Name,
                ["actions"] = new JsonObject { ["viewRef"] = table.Reference, ["sourceId"] = table.Reference, ["sourceName"] = table.Name },
                ["info"] = new JsonObject
                {
                    ["configuration"] = new JsonObject { ["allowSearch"] = true, ["allowFilter"] = true },
                    ["viewColumns"] = Array(table.Columns.Select(c => new JsonObject
                    {
                        ["fieldName"] = c.FieldName,
                        ["displayName"] = c.DisplayName,
                        ["storageType"] = (int)c.Type,
                        ["dataType"] = c.DataType,
                        ["width"] = 100
                    }))
                }
            };
        }

        private Reply ViewGroupPath(int viewId)
        {
            var group = m_store.ViewGroups.FirstOrDefault(g => g.ViewId == viewId);
            if (group == null)
                return Reply.Error("InvalidId", viewId.ToString(CultureInfo.InvariantCulture));
            var path = new List<ViewGroup>();
            for (var g = m_store.ViewGroups.FirstOrDefault(x => x.Id == group.ParentId); g != null; g = m_store.ViewGroups.FirstOrDefault(x => x.Id == g.ParentId))
                path.Insert(0, g);
            return Json(new JsonObject
            {
                ["application"] = ApplicationJson(m_store.Applications.First(a => a.Id == group.ApplicationId)),
                ["viewGroups"] = Array(path.Select(ViewGroupJson))
            });
        }

        /// <summary>
        /// The root actions and import configurations: per import configuration of a table an
        /// Import action (4) named after the table, with the configuration as its parameter and
        /// the table as the reference ImportData is called with; then the store's other root actions.
        /// </summary>
        private Reply RootProperties()
        {
            var tables = m_store.Tables.Where(t => t.ImportConfigs.Count > 0).ToList();
            var actions = tables.SelectMany(t => t.ImportConfigs.Select(c => new RootAction { ActionType = 4, ActionName = t.Name, ActionParameter = c.Name, DialogRef = t.Reference }))
                .Concat(m_store.RootActions);
            return Json(new JsonObject
            {
                ["rootProps"] = new JsonObject
                {
                    ["rootActions"] = Array(actions.Select(a => new JsonObject
                    {
                        ["actionType"] = a.ActionType,
                        ["actionName"] = a.ActionName,
                        ["actionParameter"] = a.ActionParameter,
                        ["dialogRef"] = a.DialogRef
                    })),
                    ["importConfiguration"] = Array(tables.Select(t => new JsonObject
                    {
                        ["table"] = t.Name,
                        ["importConfig"] = Array(t.ImportConfigs.Select(c => new JsonObject { ["type"] = c.Type, ["name"] = c.Name, ["config"] = c.Config }))
                    }))
                }
            });
        }

        #endregion

        #region dialogs and entities

        private Table TableOf(JsonObject body) =>
            m_store.Table((int)body["reference"]) ?? throw new ArgumentException("Unknown reference " + body["reference"]);

        private Reply Dialog(Table table) => Json(new JsonObject
        {
            ["dialog"] = new JsonObject
            {
                ["id"] = table.Reference,
                ["title"] = table.DisplayName,
                ["fields"] = Array(table.Columns.Select(c => new JsonObject { ["fieldName"] = c.FieldName, ["displayName"] = c.DisplayName, ["dataType"] = c.DataType })),
                ["actions"] = new JsonArray()
            }
        });

        private Reply NewEntity(Table table) =>
            Json(new JsonObject { ["entity"] = EntityJson(table, 0, table.Columns.ToDictionary(c => c.FieldName, c => c.Default), 1) });

        private Reply Entities(Table table, IEnumerable<int> ids) => Json(new JsonObject
        {
            ["entities"] = Array((ids ?? table.Records.Keys).Where(table.Records.ContainsKey).Select(id => EntityJson(table, id, table.Records[id], 0)))
        });

        /// <summary>
        /// An entity on the wire: text columns as their text, the others as JSON text, e.g.
        /// "1200.5" or "\"2019-04-01T00:00:00Z\"".
        /// </summary>
        private static JsonObject EntityJson(Table table, int id, IDictionary<string, object> values, int state) => new JsonObject
        {
            ["id"] = id,
            ["state"] = state,
            ["properties"] = Array(table.Columns.Select(c =>
            {
                values.TryGetValue(c.FieldName, out var v);
                string text = v == null ? null : c.Type == StorageType.String ? (string)v : JsonSerializer.Serialize(v);
                return new JsonObject { ["fieldName"] = c.FieldName, ["type"] = (int)c.Type, ["value"] = text };
            }))
        };

        /// <summary>Entities with id 0 are created, the others changed; a changed table is notified.</summary>
        private Reply SaveEntities(Table table, JsonArray entities)
        {
            var saved = new JsonArray();
            foreach (var e in entities ?? new JsonArray())
            {
                int id = (int)e["id"];
                if (id != 0 && !table.Records.ContainsKey(id))
                    return Reply.Error("InvalidId", id.ToString(CultureInfo.InvariantCulture));
                if (id == 0)
                    table.Records[id = table.NextId++] = new Dictionary<string, object>();
                var record = table.Records[id];
                foreach (var p in e["properties"]?.AsArray() ?? new JsonArray())
                {
                    var column = table.Column((string)p["fieldName"]);
                    if (column == null)
                        return Reply.Error("InvalidColumnName", (string)p["fieldName"]);
                    var text = (string)p["value"];
                    record[column.FieldName] = column.Type == StorageType.String || text == null || text == "null" ? text == "null" ? null : text : Table.Parse(column, text.Trim('"'));
                }
                saved.Add(EntityJson(table, id, record, 0));
            }
            Send("Notification", new JsonArray(Notification(ViewDataChanged, new JsonObject { ["viewRef"] = table.Reference.ToString(CultureInfo.InvariantCulture) })));
            return Json(new JsonObject { ["entities"] = saved });
        }

        #endregion

        #region locks

        private Reply AcquireNamedLock(string name, bool exclusive)
        {
            if (m_store.NamedLocks.TryGetValue(name, out var held) && (held.Item2 || exclusive))
                return Reply.Error("AlreadyLocked", name);
            m_store.NamedLocks[name] = Tuple.Create((held?.Item1 ?? 0) + 1, exclusive);
            return Json(new JsonObject());
        }

        private Reply ReleaseNamedLock(string name)
        {
            if (!m_store.NamedLocks.TryGetValue(name, out var held))
                return Reply.Error("NotLocked", name);
            if (held.Item1 <= 1)
                m_store.NamedLocks.Remove(name);
            else
                m_store.NamedLocks[name] = Tuple.Create(held.Item1 - 1, false);
            return Json(new JsonObject());
        }

        #endregion

        #region imports

        /// <summary>
        /// Imports rows into the table named by importRef as a background job: the reply only gives
        /// the job id; start, progress, the end or an error follow on the socket.
        /// </summary>
        private Reply ImportData(JsonObject body)
        {
            var table = m_store.Table((int)body["importRef"]);
            if (table == null || !table.ImportConfigs.Any(c => c.Name == (string)body["importName"]))
                return Reply.Error("NoImportConfig", (string)body["importName"]);
            var header = body["header"].AsArray().Select(h => (string)h).ToArray();
            var rows = body["data"].AsArray().Select(r => r.AsArray().Select(v => (string)v).ToArray()).ToArray();
            int jobId = Interlocked.Increment(ref m_nextJobId);
            RunJob(jobId, () =>
            {
                var columns = header.Select(h => table.Column(h) ?? throw new JobException(36, h)).ToArray();
                var records = rows.Select(r =>
                {
                    if (r.Length != columns.Length)
                        throw new JobException(36, string.Join(";", r));
                    return columns.Select((c, i) => new KeyValuePair<string, object>(c.FieldName, Table.Parse(c, r[i]))).ToDictionary(kv => kv.Key, kv => kv.Value);
                }).ToList();
                for (int i = 0; i < records.Count; i++)
                {
                    lock (m_store.Sync)
                        table.Records[table.NextId++] = records[i];
                    Progress(jobId, i + 1, records.Count, "import");
                }
                Send("Notification", new JsonArray(Notification(ViewDataChanged, new JsonObject { ["viewRef"] = table.Reference.ToString(CultureInfo.InvariantCulture) })));
                return null;
            });
            return new Reply { Headers = { ["ResultJobID"] = jobId.ToString(CultureInfo.InvariantCulture) } };
        }

        /// <summary>
        /// Imports a ResX package (the PAC archive that 013's ResXImportFile writes) as a background
        /// job. Each transaction in it is applied whole or not at all; the job's result gives the
        /// outcome of each.
        /// </summary>
        private Reply ImportEntities(byte[] package)
        {
            int jobId = Interlocked.Increment(ref m_nextJobId);
            RunJob(jobId, () =>
            {
                var results = new JsonArray();
                ResXImportFile file;
                List<KeyValuePair<string, ResXImportEntity[]>> transactions;
                try
                {
                    file = new ResXImportFile(new MemoryStream(package));
                    transactions = file.EnumerateEntities().ToList();
                }
                catch (Exception ex)
                {
                    throw new JobException(36, ex.Message);   // InvalidImportData
                }
                using (file)
                {
                    for (int i = 0; i < transactions.Count; i++)
                    {
                        results.Add(ImportTransaction(file, transactions[i].Key, transactions[i].Value));
                        Progress(jobId, i + 1, transactions.Count, "import");
                    }
                }
                return Tuple.Create("ImportEntitiesRequestResult", (JsonNode)new JsonObject { ["importResult"] = results });
            });
            return new Reply { Headers = { ["ResultJobID"] = jobId.ToString(CultureInfo.InvariantCulture) } };
        }

        /// <summary>
        /// Applies the entities of one transaction: values to their columns, documents read from
        /// the package (their hash checked). Actions that need the server's expressions or
        /// sub-dialogs are not served by the stand-in and fail the transaction.
        /// </summary>
        private JsonObject ImportTransaction(ResXImportFile file, string transactionId, ResXImportEntity[] entities)
        {
            var changes = new List<Tuple<Table, int, Dictionary<string, object>, List<Document>>>();
            try
            {
                foreach (var entity in entities)
                {
                    var table = m_store.Table(entity.RefId) ?? throw new JobException(21, entity.RefId.ToString(CultureInfo.InvariantCulture));   // InvalidDialogReference
                    Dictionary<string, object> record;
                    lock (m_store.Sync)
                    {
                        if (entity.CreateNewEntity)
                            record = table.Columns.ToDictionary(c => c.FieldName, c => c.Default);
                        else if (entity.EntityId != null && table.Records.TryGetValue(entity.EntityId.Value, out var existing))
                            record = new Dictionary<string, object>(existing);
                        else
                            throw new JobException(5, entity.EntityId?.ToString(CultureInfo.InvariantCulture));   // InvalidId
                    }
                    var documents = new List<Document>();
                    foreach (var action in entity.Actions)
                    {
                        if (action is ResXImportAssignValueAction value)
                        {
                            var column = table.Column(value.FieldName) ?? throw new JobException(25, value.FieldName);   // InvalidColumnName
                            try
                            {
                                var text = value.Value is DateTime d ? d.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                                record[column.FieldName] = column.Type == StorageType.String ? text : Table.Parse(column, text);
                            }
                            catch (FormatException ex)
                            {
                                throw new JobException(6, value.FieldName + ": " + ex.Message);   // InvalidData
                            }
                        }
                        else if (action is ResXImportAssignDocumentAction doc)
                        {
                            documents.RemoveAll(x => x.FieldName == doc.FieldName);
                            documents.Add(new Document { FieldName = doc.FieldName, FileName = doc.DefaultFileName + doc.DefaultFileNameExtension, Data = Read(file, doc.FileId) });
                        }
                        else if (action is ResXImportAddDocumentToDirectoryAction dirDoc)
                            documents.Add(new Document { FieldName = dirDoc.FieldName, FileName = dirDoc.DefaultFileName, Data = Read(file, dirDoc.FileId), InDirectory = true });
                        else
                            throw new JobException(49, action.GetType().Name + " is not served by the ERP server stand-in");   // InvalidAction
                    }
                    changes.Add(Tuple.Create(table, entity.CreateNewEntity ? 0 : entity.EntityId.Value, record, documents));
                }
            }
            catch (Exception ex)
            {
                return new JsonObject { ["transactionId"] = transactionId, ["type"] = (ex as JobException)?.Type ?? 36, ["code"] = 0, ["message"] = ex.Message };
            }

            lock (m_store.Sync)
            {
                foreach (var change in changes)
                {
                    int id = change.Item2 == 0 ? change.Item1.NextId++ : change.Item2;
                    change.Item1.Records[id] = change.Item3;
                    foreach (var doc in change.Item4)
                    {
                        doc.TableReference = change.Item1.Reference;
                        doc.EntityId = id;
                    }
                    // A document assigned to a field replaces the one it had; a directory gains one.
                    m_store.Documents.RemoveAll(x => x.TableReference == change.Item1.Reference && x.EntityId == id && change.Item4.Any(d => d.FieldName == x.FieldName && !d.InDirectory));
                    m_store.Documents.AddRange(change.Item4);
                }
            }
            foreach (var table in changes.Select(c => c.Item1).Distinct())
                Send("Notification", new JsonArray(Notification(ViewDataChanged, new JsonObject { ["viewRef"] = table.Reference.ToString(CultureInfo.InvariantCulture) })));
            return new JsonObject { ["transactionId"] = transactionId, ["type"] = 0, ["code"] = 0 };
        }

        private static byte[] Read(ResXImportFile file, string fileId)
        {
            using (var stream = file.ReadFileVerified(fileId))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private class JobException : Exception
        {
            public JobException(int type, string message) : base(message) { Type = type; }
            public int Type { get; }
        }

        /// <summary>
        /// Runs a job a moment after its reply went out, so the client has registered it. A job
        /// that returns a result sends it as a JobResult message before JobFinished.
        /// </summary>
        private void RunJob(int jobId, Func<Tuple<string, JsonNode>> work)
        {
            Task.Run(async () =>
            {
                await Task.Delay(300);
                JobMessage(jobId, Notification(JobStarted));
                try
                {
                    var result = work();
                    if (result != null)
                        Send("JobResult", new JsonObject { ["jobId"] = jobId, ["type"] = 0, ["code"] = 0, ["resultType"] = result.Item1, ["result"] = result.Item2 });
                    JobMessage(jobId, Notification(JobFinished));
                }
                catch (Exception ex)
                {
                    var type = (ex as JobException)?.Type ?? 7;   // InternalError
                    JobMessage(jobId, Notification(JobError, new JsonObject { ["type"] = type.ToString(CultureInfo.InvariantCulture), ["code"] = "0", ["message"] = ex.Message }));
                }
            });
        }

        private void Progress(int jobId, int done, int total, string action) =>
            JobMessage(jobId, Notification(JobProgress, new JsonObject
            {
                ["progress"] = done.ToString(CultureInfo.InvariantCulture),
                ["max_progress"] = total.ToString(CultureInfo.InvariantCulture),
                ["action"] = action
            }));

        private void JobMessage(int jobId, JsonObject notification) =>
            Send("JobNotification", new JsonObject { ["jobId"] = jobId, ["notification"] = notification });

        #endregion

        #region grid rows

        /// <summary>
        /// sme/Data/view/{ref}/odata/v4/Entities[/$count]: the table's records as OData V4 JSON,
        /// filtered, ordered and paged by the query options.
        /// </summary>
        private Reply ServeRows(Request req, string[] s)
        {
            Table table;
            lock (m_store.Sync)
            {
                table = s[2] == "view" ? m_store.Table(int.Parse(s[3], CultureInfo.InvariantCulture)) : null;
                if (table == null)
                    return new Reply { Status = 404, ResultType = null };
                var rows = table.Records.Select(kv => new Row { Id = kv.Key, Values = new Dictionary<string, object>(kv.Value) }).ToList();
                var options = new Dictionary<string, string>(req.Query);
                if (s.Length > 7 && s[7] == "$count")
                {
                    options.Remove("$top");
                    options.Remove("$skip");
                    return new Reply { ResultType = null, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(ODataQuery.Apply(rows, options).Count().ToString(CultureInfo.InvariantCulture)) };
                }
                var value = new JsonArray();
                foreach (var row in ODataQuery.Apply(rows, options))
                {
                    var rowJson = new JsonObject { ["__Id"] = row.Id, ["__PermissionDenied"] = false };
                    foreach (var c in table.Columns)
                        rowJson[c.FieldName] = JsonValue(row.Get(c.FieldName));
                    value.Add(rowJson);
                }
                return new Reply { ResultType = null, Body = Encoding.UTF8.GetBytes(new JsonObject { ["@odata.context"] = "$metadata#Entities", ["value"] = value }.ToJsonString()) };
            }
        }

        private static JsonNode JsonValue(object v) => v == null ? null : JsonSerializer.SerializeToNode(v);

        #endregion

        private static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());

        private static Reply Json(JsonNode node) => Reply.Json(node.ToJsonString());
    }
}
