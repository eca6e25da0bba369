// Stand-in for the DMS server (not the real server): the file system calls of the DMS client
// (entries, folders, files and their contents and versions, move, rename, copy, delete, destroy,
// archive, links, locks, several files in one download, import of an archive), the metadata
// fields, the permissions and the search, each checked against the user's permissions and
// announced on the notification sockets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using StandInServer;

namespace DmsServer
{
    internal partial class Api
    {
        private static readonly char[] InvalidNameChars = @"\/:*?""<>|".ToCharArray();

        private Reply HandleFiles(Request req, JsonElement body, Session s)
        {
            if (req.Match("POST", "dms/FileBrowser/GetChildEntries") != null)
                return GetChildEntries(s, body);
            if (req.Match("POST", "dms/FileBrowser/GetEntries") != null)
                return Entries(body.Strs("ids"), e => Deny(s, e, ReadRight(e)), e => ToEntry(e), "entries");
            if (req.Match("POST", "dms/FileBrowser/CreateFolder") != null)
                return CreateFolder(s, body);
            if (req.Match("POST", "dms/FileBrowser/GetFolders") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.Folder ? Reply.Error(RequestResultType.InvalidId) : Deny(s, e, Credential.ReadFolder), e => ToFolder(s, e), "info");
            if (req.Match("POST", "dms/FileBrowser/GetFiles") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.File ? Reply.Error(RequestResultType.InvalidId) : Deny(s, e, Credential.Read), e => ToFile(s, e), "info");
            if (req.Match("POST", "dms/FileBrowser/ModifyFile") != null)
                return ModifyFile(s, body);
            if (req.Match("PUT", "dms/File") != null)
                return CreateFile(s, req);
            if (req.Match("POST", "dms/File") != null)
                return UpdateFile(s, req);
            if (req.Match("GET", "dms/File") != null)
                return Download(s, req);
            if (req.Match("POST", "dms/File/Download") != null)
                return DownloadMulti(s, body.Strs("ids"));
            if (req.Match("POST", "dms/File/Import") != null)
                return Import(s, req);
            if (req.Match("GET", "dms/File/Ocr") != null)
                return Reply.Error(RequestResultType.NotSupported, 0, "No text recognition on this server");
            if (req.Match("POST", "dms/FileBrowser/ModifyFolder") != null)
                return ModifyFolder(s, body);
            if (req.Match("POST", "dms/FileBrowser/RevertToVersion") != null)
                return RevertToVersion(s, body);
            if (req.Match("POST", "dms/FileBrowser/ArchiveFile") != null)
                return ArchiveFile(s, body);
            if (req.Match("POST", "dms/FileBrowser/DestroyEntries") != null)
                return Delete(s, body.Strs("ids"), EntryType.File | EntryType.Folder | EntryType.Link, false, Credential.Destroy);
            if (req.Match("POST", "dms/FileBrowser/CreateLink") != null)
                return CreateLink(s, body);
            if (req.Match("POST", "dms/FileBrowser/RemoveLink") != null)
                return Delete(s, new[] { body.Str("id") }, EntryType.Link, false);
            if (req.Match("POST", "dms/FileBrowser/GetLockedEntries") != null)
                return Reply.Ok(new { entries = m_store.Entries.Values.Where(e => (e.Type & (EntryType)body.Num("types")) != 0 && ActiveLock(e)?.LockedBy == s.User.Name).Select(ToEntry).ToArray() });
            if (req.Match("POST", "dms/FileBrowser/GetVersions") != null)
                return GetVersions(s, body);
            if (req.Match("POST", "dms/FileBrowser/GetVersion") != null)
                return GetVersion(s, body);
            if (req.Match("POST", "dms/FileBrowser/CreateVersion") != null)
                return CreateVersion(s, body);
            if (req.Match("POST", "dms/FileBrowser/MoveEntry") != null)
                return MoveEntry(s, body);
            if (req.Match("POST", "dms/FileBrowser/RenameEntry") != null)
                return RenameEntry(s, body);
            if (req.Match("POST", "dms/FileBrowser/CopyEntries") != null)
                return CopyEntries(s, body);
            if (req.Match("POST", "dms/FileBrowser/DeleteEntries") != null)
                return Delete(s, body.Strs("ids"), EntryType.File | EntryType.Folder, false);
            if (req.Match("POST", "dms/FileBrowser/RemoveFile") != null)
                return Delete(s, new[] { body.Str("id") }, EntryType.File, false);
            if (req.Match("POST", "dms/FileBrowser/RemoveFolder") != null)
                return Delete(s, new[] { body.Str("id") }, EntryType.Folder, true);
            if (req.Match("POST", "dms/FileBrowser/AcquireLock") != null)
                return AcquireLock(s, body);
            if (req.Match("POST", "dms/FileBrowser/ReleaseLock") != null)
                return ReleaseLock(s, body);
            if (req.Match("POST", "dms/Metadata/CreateFieldGroup") != null)
                return CreateField(s, body.Str("parent"), new MetaField { Name = body.Str("name") }, EntryType.FieldGroup);
            if (req.Match("POST", "dms/Metadata/CreateField") != null)
                return CreateField(s, body.Str("parent"), Json.Deserialize<MetaField>(body.Get("field")), EntryType.Field);
            if (req.Match("POST", "dms/Metadata/GetFieldData") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.Field ? Reply.Error(RequestResultType.FieldNotExists) : null, ToField, "entries", RequestResultType.FieldNotExists);
            if (req.Match("POST", "dms/Metadata/UpdateFieldData") != null)
                return UpdateField(s, Json.Deserialize<MetaField>(body.Get("data")));
            if (req.Match("POST", "dms/Metadata/RemoveField") != null)
                return RemoveField(s, body.Str("id"), EntryType.Field);
            if (req.Match("POST", "dms/Metadata/RemoveFieldGroup") != null)
                return RemoveField(s, body.Str("id"), EntryType.FieldGroup);
            if (req.Match("POST", "dms/Metadata/GetFoldersWithField") != null)
                return Reply.Ok(new { info = m_store.Entries.Values.Where(e => e.Type == EntryType.Folder && e.Fields.Any(f => f.FieldId == body.Str("field")) && Deny(s, e, Credential.ReadFolder) == null).Select(e => ToFolder(s, e)).ToArray() });
            if (req.Match("POST", "dms/Credentials/GetCredentials") != null)
                return Entries(new[] { body.Str("id") }, e => null, e => Store.Split(m_store.Effective(s.User, e)), "credentials", single: true);
            if (req.Match("POST", "dms/Credentials/GetRules") != null)
                return GetRules(s, body.Str("id"));
            if (req.Match("POST", "dms/Search/AdvancedSearchQuery") != null)
                return Search(s, body.Str("query"));
            return null;
        }

        #region Helpers

        private Reply Deny(Session s, Entry e, Credential needed) =>
            (m_store.Effective(s.User, e) & needed) == needed ? null : Reply.Error(RequestResultType.PermissionDenied);

        /// <summary>Links are read and changed as folders are.</summary>
        private static Credential ReadRight(Entry e) => (e.Type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ReadFolder : e.Type == EntryType.File ? Credential.Read : 0;

        /// <summary>What changing, moving away or deleting an entry needs.</summary>
        private static Credential ChangeRight(Entry e, bool delete = false) =>
            (e.Type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ModifyFolder : e.Type == EntryType.File ? (delete ? Credential.Delete : Credential.Write) : Credential.ModifyFields;

        /// <summary>An archived file is kept as it is.</summary>
        private static Reply Archived(Entry e) => e.Archived != null ? Reply.Error(RequestResultType.FileIsArchived) : null;

        /// <summary>What adding an entry of a type into a container needs.</summary>
        private static Credential CreateRight(EntryType type) =>
            (type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ModifyFolder : type == EntryType.File ? Credential.Create : Credential.ModifyFields;

        private static LockInfo ActiveLock(Entry e) => e.Lock != null && (e.Lock.Expires == null || e.Lock.Expires > DateTime.Now) ? e.Lock : null;

        /// <summary>A session lock belongs to its session, a permanent lock to its user.</summary>
        private static bool HeldByOther(Session s, Entry e)
        {
            var l = ActiveLock(e);
            return l != null && (l.Flags.HasFlag(LockFlags.SessionLock) ? l.SessionId != s.Id : l.LockedBy != s.User.Name);
        }

        /// <summary>A lock conflict names the holder in its message (the client shows it as who holds the lock).</summary>
        private static Reply Locked(Session s, Entry e) => HeldByOther(s, e) ? Reply.Error(RequestResultType.AlreadyLocked, 0, e.Lock.LockedBy) : null;

        /// <summary>A valid name that no other entry beside it carries (names compare without case).</summary>
        private Reply CheckName(string parentId, string name, Entry self, EntryType type)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(InvalidNameChars) >= 0)
                return Reply.Error(RequestResultType.InvalidName);
            if (m_store.Children(parentId).Any(c => c != self && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                return Reply.Error(type == EntryType.Folder ? RequestResultType.FolderExists : type == EntryType.File ? RequestResultType.FileExists
                    : (type & EntryType.Link) != 0 ? RequestResultType.LinkExists
                    : type == EntryType.FieldGroup ? RequestResultType.FieldGroupExists : RequestResultType.FieldExists);
            return null;
        }

        /// <summary>Which kinds of entries a container takes: folders hold folders, files and links, field groups groups and fields.</summary>
        private static bool Holds(Entry parent, EntryType type) =>
            parent != null && (parent.Type == EntryType.Folder ? (type == EntryType.Folder || type == EntryType.File || (type & EntryType.Link) != 0)
                : parent.Type == EntryType.FieldGroup && (type == EntryType.FieldGroup || type == EntryType.Field));

        /// <summary>Field values may only name fields that exist.</summary>
        private Reply CheckFields(IEnumerable<FieldData> fields) =>
            fields != null && fields.Any(f => m_store.Find(f.FieldId)?.Type != EntryType.Field) ? Reply.Error(RequestResultType.FieldNotExists) : null;

        private Entry NewEntry(Session s, Entry parent, string name, EntryType type)
        {
            var now = DateTime.Now;
            var e = new Entry { Id = Guid.NewGuid().ToString(), Parent = parent.Id, Name = name, Type = type, Created = now, CreatedBy = s.User.Name, Timestamp = now };
            m_store.Entries[e.Id] = e;
            return e;
        }

        private static void Touch(Session s, Entry e)
        {
            e.Modified = e.Timestamp = DateTime.Now;
            e.ModifiedBy = s.User.Name;
        }

        /// <summary>
        /// Looks up entries by id, checks each and answers with the converted list under the given
        /// name (or the single value), or the first refusal.
        /// </summary>
        private Reply Entries<T>(string[] ids, Func<Entry, Reply> check, Func<Entry, T> convert, string name,
            RequestResultType missing = RequestResultType.NotExists, bool single = false)
        {
            var result = new List<T>();
            foreach (var id in ids)
            {
                var e = m_store.Find(id);
                if (e == null)
                    return Reply.Error(missing);
                var refused = check(e);
                if (refused != null)
                    return refused;
                result.Add(convert(e));
            }
            return Reply.Ok(new Dictionary<string, object> { { name, single ? (object)result.Single() : result.ToArray() } });
        }

        /// <summary>
        /// Tells the sessions that may see the entry's parent that an entry was added, removed,
        /// changed or (un)locked there.
        /// </summary>
        private void Notify(NotificationType type, Entry e, string parentId = null)
        {
            parentId = parentId ?? e.Parent;
            var parent = m_store.Find(parentId);
            var text = Json.Serialize(new SocketMessage
            {
                Type = "Notification",
                Data = new Notification { Type = type, Values = new Dictionary<string, string> { { "parent", parentId }, { "item", e.Id } } },
            });
            foreach (var s in m_store.Sessions.Where(x => x.Notifications != null))
            {
                if (parent != null && parent.Type == EntryType.Folder && (m_store.Effective(s.User, parent) & Credential.ReadFolder) == 0)
                    continue;
                try
                {
                    s.Notifications.SendText(text);
                }
                catch (Exception)
                {
                    s.Notifications = null;   // the client went away
                }
            }
        }

        #endregion

        #region Conversions

        private FileSystemEntry ToEntry(Entry e)
        {
            var children = m_store.Children(e.Id).ToList();
            bool container = (e.Type & EntryType.Container) != 0;
            return new FileSystemEntry
            {
                Id = e.Id,
                Name = e.Name,
                Parent = e.Parent,
                LinkTo = e.LinkTo,
                Type = e.Type,
                Timestamp = e.Timestamp,
                Lock = ActiveLock(e),
                NumChildren = container ? (uint)children.Count(c => (c.Type & EntryType.Container) == 0) : (uint)e.Versions.Count,
                NumContainers = container ? (uint)children.Count(c => (c.Type & EntryType.Container) != 0) : 0,
            };
        }

        private FolderInfo ToFolder(Session s, Entry e)
        {
            m_store.Paths(e, out var path, out var guidPath);
            var children = m_store.Children(e.Id).ToList();
            return new FolderInfo
            {
                Name = e.Name, Id = e.Id, Created = e.Created, CreatedBy = e.CreatedBy, Modified = e.Modified, ModifiedBy = e.ModifiedBy,
                StopInheritance = e.StopInheritance, Path = path, GuidPath = guidPath,
                NumFiles = children.Count(c => c.Type == EntryType.File), NumFolders = children.Count(c => c.Type == EntryType.Folder),
                Lock = ActiveLock(e), Fields = e.Fields, Configuration = e.Configuration, Credentials = Store.Split(m_store.Effective(s.User, e)),
            };
        }

        private static FieldData[] ToFieldData(Entry e, string version, Dictionary<string, string> values) =>
            values.Select(kv => new FieldData { FileId = e.Id, Version = version, FieldId = kv.Key, Data = kv.Value }).ToArray();

        private FileDataInfo ToFile(Session s, Entry e)
        {
            m_store.Paths(e, out var path, out var guidPath);
            return new FileDataInfo
            {
                Name = e.Name, Id = e.Id, Created = e.Created, CreatedBy = e.CreatedBy, Modified = e.Modified, ModifiedBy = e.ModifiedBy,
                Size = e.Content.LongLength, MaxVersion = e.MaxVersion, Hash = e.Hash, Path = path, GuidPath = guidPath,
                FieldData = ToFieldData(e, Versions.Zero, e.FieldValues), Lock = ActiveLock(e), OnLastVersion = e.OnLastVersion,
                BinaryVersion = "", Credentials = Store.Split(m_store.Effective(s.User, e)), Archived = e.Archived, ExpirationDate = e.ExpirationDate,
            };
        }

        private static VersionInfo ToVersion(Entry e, FileVersion v) => new VersionInfo
        {
            Id = e.Id, Version = v.Version, Created = v.Created, CreatedBy = v.CreatedBy, Size = v.Content.LongLength, Hash = v.Hash,
            FieldData = ToFieldData(e, v.Version, v.FieldValues), BinaryVersion = v.Version,
        };

        private MetaField ToField(Entry e) => new MetaField
        {
            Id = e.Id, Name = e.Name, Type = e.FieldType, Config = e.Config, ReadOnly = e.ReadOnly,
            Num = m_store.Children(e.Parent).OrderBy(c => c.Created).ToList().IndexOf(e),
        };

        #endregion

        #region Folders and entries

        /// <summary>The entries of the types in a container; without a parent, those anywhere (e.g. all metadata fields) the user may read.</summary>
        private Reply GetChildEntries(Session s, JsonElement body)
        {
            var types = (EntryType)body.Num("types");
            if (body.Str("parent") == null)
                return Reply.Ok(new
                {
                    credentials = Store.Split(m_store.Effective(s.User, m_store.Find(Store.RootFolderId))),
                    entries = m_store.Entries.Values.Where(c => c.Parent != null && (c.Type & types) != 0 && Deny(s, c, ReadRight(c)) == null).OrderBy(c => c.Name).Select(ToEntry).ToArray(),
                });
            var parent = m_store.Find(body.Str("parent"));
            if (parent == null || (parent.Type & EntryType.Container) == 0)
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(s, parent, ReadRight(parent));
            if (refused != null)
                return refused;
            return Reply.Ok(new
            {
                credentials = Store.Split(m_store.Effective(s.User, parent)),
                entries = m_store.Children(parent.Id).Where(c => (c.Type & types) != 0).OrderBy(c => c.Name).Select(ToEntry).ToArray(),
            });
        }

        private Reply CreateFolder(Session s, JsonElement body)
        {
            var parent = m_store.Find(body.Str("parent") ?? Store.RootFolderId);
            if (!Holds(parent, EntryType.Folder))
                return Reply.Error(RequestResultType.InvalidParent);
            var name = Json.Deserialize<FolderInfo>(body.Get("info"))?.Name;
            var refused = Deny(s, parent, CreateRight(EntryType.Folder)) ?? CheckName(parent.Id, name, null, EntryType.Folder);
            if (refused != null)
                return refused;
            var e = NewEntry(s, parent, name, EntryType.Folder);
            Notify(NotificationType.FSEntryAdded, e);
            return Reply.Ok(new { id = e.Id });
        }

        private Reply MoveEntry(Session s, JsonElement body)
        {
            var e = m_store.Find(body.Str("id"));
            if (e == null || e.Parent == null)
                return Reply.Error(RequestResultType.NotExists);
            var target = m_store.Find(body.Str("newParent") ?? e.Parent);
            if (!Holds(target, e.Type) || m_store.IsBelow(target, e.Id))
                return Reply.Error(RequestResultType.InvalidParent);
            var name = body.Str("newName") ?? e.Name;
            var refused = Deny(s, e, ChangeRight(e, true)) ?? Deny(s, target, CreateRight(e.Type)) ?? Locked(s, e) ?? CheckName(target.Id, name, e, e.Type);
            if (refused != null)
                return refused;
            var old = e.Parent;
            e.Parent = target.Id;
            e.Name = name;
            e.Timestamp = DateTime.Now;
            Notify(NotificationType.FSEntryRemoved, e, old);
            Notify(NotificationType.FSEntryAdded, e);
            return Reply.Ok();
        }

        private Reply RenameEntry(Session s, JsonElement body)
        {
            var e = m_store.Find(body.Str("id"));
            if (e == null || e.Parent == null)
                return Reply.Error(RequestResultType.NotExists);
            var name = body.Str("newName");
            var refused = Deny(s, e, ChangeRight(e)) ?? Locked(s, e) ?? CheckName(e.Parent, name, e, e.Type);
            if (refused != null)
                return refused;
            e.Name = name;
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>Copies files and folders (with all they hold) into a folder under their names.</summary>
        private Reply CopyEntries(Session s, JsonElement body)
        {
            var target = m_store.Find(body.Str("destination"));
            if (target?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.InvalidParent);
            var sources = body.Strs("ids").Select(m_store.Find).ToList();
            foreach (var e in sources)
            {
                if (e == null || e.Parent == null || !Holds(target, e.Type))
                    return Reply.Error(RequestResultType.NotExists);
                if (m_store.IsBelow(target, e.Id))
                    return Reply.Error(RequestResultType.InvalidParent);
                var refused = Deny(s, e, ReadRight(e)) ?? Deny(s, target, CreateRight(e.Type)) ?? CheckName(target.Id, e.Name, null, e.Type);
                if (refused != null)
                    return refused;
            }
            foreach (var e in sources)
                Notify(NotificationType.FSEntryAdded, Copy(s, e, target));
            return Reply.Ok();
        }

        private Entry Copy(Session s, Entry e, Entry target)
        {
            var c = NewEntry(s, target, e.Name, e.Type);
            c.Content = e.Content;
            c.Hash = e.Hash;
            c.LinkTo = e.LinkTo;
            c.MaxVersion = e.MaxVersion;
            c.OnLastVersion = e.OnLastVersion;
            foreach (var kv in e.FieldValues)
                c.FieldValues[kv.Key] = kv.Value;
            c.Versions.AddRange(e.Versions.Select(v => new FileVersion { Version = v.Version, Content = v.Content, Hash = v.Hash, Created = v.Created, CreatedBy = v.CreatedBy, FieldValues = new Dictionary<string, string>(v.FieldValues) }));
            foreach (var child in m_store.Children(e.Id).ToList())
                Copy(s, child, c);
            return c;
        }

        /// <summary>
        /// Deletes entries with all they hold (and the links to them); an empty folder only, where
        /// asked. Destroying needs its own right instead of the one to delete.
        /// </summary>
        private Reply Delete(Session s, string[] ids, EntryType types, bool onlyEmpty, Credential? right = null)
        {
            var entries = ids.Select(m_store.Find).ToList();
            foreach (var e in entries)
            {
                if (e == null || e.Parent == null)
                    return Reply.Error(RequestResultType.NotExists);
                if ((e.Type & types) == 0)
                    return Reply.Error(RequestResultType.InvalidId);
                if (onlyEmpty && m_store.Children(e.Id).Any())
                    return Reply.Error(RequestResultType.NotEmpty);
                var refused = Deny(s, e, right ?? ChangeRight(e, true)) ?? m_store.Entries.Values.Where(x => m_store.IsBelow(x, e.Id)).Select(x => Locked(s, x)).FirstOrDefault(r => r != null);
                if (refused != null)
                    return refused;
            }
            foreach (var e in entries)
            {
                var removed = m_store.Entries.Values.Where(x => m_store.IsBelow(x, e.Id)).Select(x => x.Id).ToList();
                removed.ForEach(x => m_store.Entries.Remove(x));
                Notify(NotificationType.FSEntryRemoved, e);
                foreach (var link in m_store.Entries.Values.Where(x => removed.Contains(x.LinkTo)).ToList())
                {
                    m_store.Entries.Remove(link.Id);
                    Notify(NotificationType.FSEntryRemoved, link);
                }
            }
            return Reply.Ok();
        }

        /// <summary>A folder's fields, settings and inheritance; a new name must be free.</summary>
        private Reply ModifyFolder(Session s, JsonElement body)
        {
            var info = Json.Deserialize<FolderInfo>(body.Get("info"));
            var e = m_store.Find(info?.Id);
            if (e?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.ModifyFolder) ?? Locked(s, e) ?? CheckFields((info.Fields ?? new FolderField[0]).Select(f => new FieldData { FieldId = f.FieldId }))
                ?? (info.Name != null && e.Parent != null ? CheckName(e.Parent, info.Name, e, e.Type) : null);
            if (refused != null)
                return refused;
            if (info.StopInheritance != e.StopInheritance && Deny(s, e, Credential.ChangePermissions) != null)
                return Reply.Error(RequestResultType.PermissionDenied);
            e.Name = e.Parent != null ? info.Name ?? e.Name : e.Name;
            e.Fields = info.Fields ?? new FolderField[0];
            e.Configuration = info.Configuration ?? new Dictionary<string, string>();
            e.StopInheritance = info.StopInheritance;
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>A link in a folder to a file or folder; its type follows the target's.</summary>
        private Reply CreateLink(Session s, JsonElement body)
        {
            var parent = m_store.Find(body.Str("parent"));
            var target = m_store.Find(body.Str("source"));
            if (parent?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.InvalidParent);
            if (target == null || (target.Type != EntryType.File && target.Type != EntryType.Folder))
                return Reply.Error(RequestResultType.NotExists);
            var type = target.Type == EntryType.File ? EntryType.FileLink : EntryType.FolderLink;
            var name = body.Str("name") ?? target.Name;
            var refused = Deny(s, parent, CreateRight(type)) ?? Deny(s, target, ReadRight(target)) ?? CheckName(parent.Id, name, null, type);
            if (refused != null)
                return refused;
            var e = NewEntry(s, parent, name, type);
            e.LinkTo = target.Id;
            Notify(NotificationType.FSEntryAdded, e);
            return Reply.Ok(new { id = e.Id });
        }

        #endregion

        #region Files and versions

        private Entry FindFile(string id) => m_store.Find(id) is Entry e && e.Type == EntryType.File ? e : null;

        private Reply ModifyFile(Session s, JsonElement body)
        {
            var info = Json.Deserialize<FileDataInfo>(body.Get("info"));
            var e = FindFile(info?.Id);
            if (e == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.Write) ?? Locked(s, e) ?? Archived(e) ?? CheckFields(info.FieldData)
                ?? (info.Name != null ? CheckName(e.Parent, info.Name, e, e.Type) : null);
            if (refused != null)
                return refused;
            e.Name = info.Name ?? e.Name;
            if (info.FieldData != null)
            {
                e.FieldValues.Clear();
                foreach (var f in info.FieldData)
                    e.FieldValues[f.FieldId] = f.Data;
            }
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>
        /// The uploaded content: the request body, which ends with the MD5 of what precedes it
        /// when the client says withHash; null when that hash does not match.
        /// </summary>
        private static byte[] Upload(Request req)
        {
            if (!req.Query.TryGetValue("withHash", out var withHash) || withHash != "true")
                return req.Body;
            if (req.Body.Length < 16)
                return null;
            var data = req.Body.Take(req.Body.Length - 16).ToArray();
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data).SequenceEqual(req.Body.Skip(data.Length)) ? data : null;
        }

        private Reply CreateFile(Session s, Request req)
        {
            req.Query.TryGetValue("parent", out var parentId);
            req.Query.TryGetValue("name", out var name);
            var parent = m_store.Find(parentId);
            if (!Holds(parent, EntryType.File))
                return Reply.Error(RequestResultType.InvalidParent);
            var metadata = req.Header("metadata");
            var fields = metadata == null ? null : Json.Deserialize<FieldData[]>(Uri.UnescapeDataString(metadata));
            var refused = Deny(s, parent, CreateRight(EntryType.File)) ?? CheckName(parent.Id, name, null, EntryType.File) ?? CheckFields(fields);
            if (refused != null)
                return refused;
            var data = Upload(req);
            if (data == null)
                return Reply.Error(RequestResultType.DataCorrupted);
            var e = NewEntry(s, parent, name, EntryType.File);
            e.Content = data;
            e.Hash = Store.Md5Hex(data);
            foreach (var f in fields ?? new FieldData[0])
                e.FieldValues[f.FieldId] = f.Data;
            Notify(NotificationType.FSEntryAdded, e);
            return Reply.Ok(new { id = e.Id });
        }

        /// <summary>New content for a file; it is no longer on its last version until one is made.</summary>
        private Reply UpdateFile(Session s, Request req)
        {
            req.Query.TryGetValue("id", out var id);
            var e = FindFile(id);
            if (e == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.Write) ?? Locked(s, e) ?? Archived(e);
            if (refused != null)
                return refused;
            var data = Upload(req);
            if (data == null)
                return Reply.Error(RequestResultType.DataCorrupted);
            e.Content = data;
            e.Hash = Store.Md5Hex(data);
            e.OnLastVersion = false;
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>
        /// The content of a file (the working content for no version, "active" or the zero
        /// version), with its MD5 appended when the client asks withHash; its length in size.
        /// </summary>
        private Reply Download(Session s, Request req)
        {
            req.Query.TryGetValue("id", out var id);
            req.Query.TryGetValue("version", out var version);
            var e = FindFile(id);
            if (e == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.Read);
            if (refused != null)
                return refused;
            var data = version == null || version == "active" || Versions.IsZero(version) ? e.Content
                : FindVersion(e, version)?.Content;
            if (data == null)
                return Reply.Error(RequestResultType.NotExists);
            var reply = new Reply { RawBody = data, ContentType = "application/octet-stream" };
            if (req.Query.TryGetValue("withHash", out var withHash) && withHash == "true")
            {
                using (var md5 = MD5.Create())
                    reply.RawBody = data.Concat(md5.ComputeHash(data)).ToArray();
            }
            reply.Headers["size"] = data.Length.ToString();
            return reply;
        }

        /// <summary>A file's version (null without the file or the version).</summary>
        private static FileVersion FindVersion(Entry e, string version) => e?.Versions.FirstOrDefault(v => Versions.Compare(v.Version, version) == 0);

        /// <summary>The file of "id" or "id@version" if the user may read it, and the version named (null for none).</summary>
        private Reply ReadableFile(Session s, string id, out Entry e, out string version)
        {
            int at = id.IndexOf('@');
            version = at < 0 ? null : id.Substring(at + 1);
            e = FindFile(at < 0 ? id : id.Substring(0, at));
            return e == null ? Reply.Error(RequestResultType.NotExists) : Deny(s, e, Credential.Read);
        }

        /// <summary>Versions of files, by file id ("id") or of one version ("id@version").</summary>
        private Reply GetVersions(Session s, JsonElement body)
        {
            var result = new List<VersionInfo>();
            foreach (var id in body.Strs("ids"))
            {
                var refused = ReadableFile(s, id, out var e, out var version);
                if (refused != null)
                    return refused;
                result.AddRange(e.Versions.Where(v => version == null || Versions.Compare(v.Version, version) == 0).Select(v => ToVersion(e, v)));
            }
            return Reply.Ok(new { versions = result.ToArray() });
        }

        private Reply GetVersion(Session s, JsonElement body)
        {
            var e = FindFile(body.Str("id"));
            var v = FindVersion(e, body.Str("version"));
            if (v == null)
                return Reply.Error(RequestResultType.NotExists);
            return Deny(s, e, Credential.Read) ?? Reply.Ok(new { version = ToVersion(e, v) });
        }

        /// <summary>
        /// Keeps the file's current content as a new version, which must be higher than the last;
        /// the field values given become the file's.
        /// </summary>
        private Reply CreateVersion(Session s, JsonElement body)
        {
            var info = Json.Deserialize<VersionInfo>(body.Get("info"));
            var e = FindFile(info?.Id);
            if (e == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.Version) ?? Locked(s, e) ?? Archived(e) ?? CheckFields(info.FieldData);
            if (refused != null)
                return refused;
            if (Versions.IsZero(info.Version) || Versions.Compare(info.Version, e.MaxVersion) <= 0)
                return Reply.Error(RequestResultType.InvalidVersion);
            if (info.FieldData != null)
            {
                e.FieldValues.Clear();
                foreach (var f in info.FieldData)
                    e.FieldValues[f.FieldId] = f.Data;
            }
            var version = Versions.Format(info.Version);
            e.Versions.Add(new FileVersion { Version = version, Content = e.Content, Hash = e.Hash, Created = DateTime.Now, CreatedBy = s.User.Name, FieldValues = new Dictionary<string, string>(e.FieldValues) });
            e.MaxVersion = version;
            e.OnLastVersion = true;
            e.Timestamp = DateTime.Now;
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>The file's content and field values become those of one of its versions.</summary>
        private Reply RevertToVersion(Session s, JsonElement body)
        {
            var e = FindFile(body.Str("id"));
            var v = FindVersion(e, body.Str("version"));
            if (v == null)
                return Reply.Error(e == null ? RequestResultType.NotExists : RequestResultType.InvalidVersion);
            var refused = Deny(s, e, Credential.Write) ?? Locked(s, e) ?? Archived(e);
            if (refused != null)
                return refused;
            e.Content = v.Content;
            e.Hash = v.Hash;
            e.FieldValues.Clear();
            foreach (var kv in v.FieldValues)
                e.FieldValues[kv.Key] = kv.Value;
            e.OnLastVersion = Versions.Compare(v.Version, e.MaxVersion) == 0;
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        /// <summary>Archives a file until its expiration date; from then on it is not changed.</summary>
        private Reply ArchiveFile(Session s, JsonElement body)
        {
            var e = FindFile(body.Str("id"));
            if (e == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.Archive) ?? Locked(s, e) ?? Archived(e);
            if (refused != null)
                return refused;
            var expires = body.Get("expirationDate");
            e.Archived = DateTime.Now;
            e.ExpirationDate = expires.ValueKind == JsonValueKind.String ? expires.GetDateTime() : (DateTime?)null;
            if (!body.Bool("keepDate"))
                Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        [StructLayout(LayoutKind.Sequential, Size = 272)]
        private struct MultiFileHeader
        {
            [MarshalAs(UnmanagedType.I4)]
            public uint Id;
            [MarshalAs(UnmanagedType.I8)]
            public long Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Name;
        }

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        private struct MultiFileFooter
        {
            [MarshalAs(UnmanagedType.I4)]
            public uint Id;
        }

        private static byte[] Bytes<T>(T value)
        {
            var data = new byte[Marshal.SizeOf(typeof(T))];
            var mem = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.StructureToPtr(value, mem, false);
                Marshal.Copy(mem, data, 0, data.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
            return data;
        }

        /// <summary>
        /// Several contents in one answer ("id" the working content, "id@version" a version), each
        /// as a header (its magic, length and that name), the content and a footer; rawSize is the
        /// contents' length together.
        /// </summary>
        private Reply DownloadMulti(Session s, string[] ids)
        {
            var body = new MemoryStream();
            long raw = 0;
            foreach (var id in ids)
            {
                var refused = ReadableFile(s, id, out var e, out var version);
                if (refused != null)
                    return refused;
                var data = version == null ? e.Content : FindVersion(e, version)?.Content;
                if (data == null)
                    return Reply.Error(RequestResultType.InvalidVersion);
                var header = Bytes(new MultiFileHeader { Id = 0x44414548, Size = data.Length, Name = id });
                body.Write(header, 0, header.Length);
                body.Write(data, 0, data.Length);
                var footer = Bytes(new MultiFileFooter { Id = 0x544F4F46 });
                body.Write(footer, 0, footer.Length);
                raw += data.Length;
            }
            var reply = new Reply { RawBody = body.ToArray(), ContentType = "application/octet-stream" };
            reply.Headers["rawSize"] = raw.ToString();
            return reply;
        }

        #endregion

        #region Metadata fields and archive import

        /// <summary>Removes a field (its values go from the files and folders) or an empty field group.</summary>
        private Reply RemoveField(Session s, string id, EntryType type)
        {
            var e = m_store.Find(id);
            if (e?.Type != type || e.Parent == null)
                return Reply.Error(type == EntryType.Field ? RequestResultType.FieldNotExists : RequestResultType.NotExists);
            var refused = Deny(s, e, Credential.ModifyFields) ?? (m_store.Children(e.Id).Any() ? Reply.Error(RequestResultType.NotEmpty) : null);
            if (refused != null)
                return refused;
            m_store.Entries.Remove(e.Id);
            foreach (var x in m_store.Entries.Values)
            {
                x.FieldValues.Remove(e.Id);
                x.Fields = x.Fields.Where(f => f.FieldId != e.Id).ToArray();
            }
            Notify(NotificationType.FSEntryRemoved, e);
            return Reply.Ok();
        }

        /// <summary>
        /// Imports an archive (a PAC file, opened with its password) into a folder: its fields join
        /// those of the same name in groups of the same name (or are made), its folders those of the
        /// same name, its files come with their versions and field values, its links to what it
        /// holds. A file whose name is taken refuses the whole import.
        /// </summary>
        private Reply Import(Session s, Request req)
        {
            var parent = m_store.Find(Uri.UnescapeDataString(req.Header("parentId") ?? Store.RootFolderId));
            if (parent?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(s, parent, Credential.ModifyFolder | Credential.Create) ?? Deny(s, m_store.Find(Store.RootFieldGroupId), Credential.ModifyFields);
            if (refused != null)
                return refused;
            PACFile pac;
            try
            {
                pac = new PACFile(DummyProgressStatus.Instance, new MemoryStream(req.Body, false), Uri.UnescapeDataString(req.Header("password") ?? ""), PACFile.OpenType.ReadOnly);
            }
            catch (PacException ex)
            {
                return Reply.Error(RequestResultType.OpenPACError, 0, ex.Message);
            }
            using (pac)
            {
                var ids = new Dictionary<string, string> { { PacRoot, parent.Id }, { Store.RootFieldGroupId, Store.RootFieldGroupId } };
                var conflict = ImportFolder(s, pac, PacRoot, parent, ids, false);
                if (conflict != null)
                    return conflict;
                ImportFields(s, pac, Store.RootFieldGroupId, ids);
                ImportFolder(s, pac, PacRoot, parent, ids, true);
                foreach (var link in pac.GetEntries(null, PacFSEntryType.FileLink | PacFSEntryType.FolderLink).Where(l => ids.ContainsKey(l.Parent) && ids.ContainsKey(l.LinkTo ?? "")))
                {
                    var e = NewEntry(s, m_store.Find(ids[link.Parent]), link.Name, (link.Type & PacFSEntryType.FileLink) != 0 ? EntryType.FileLink : EntryType.FolderLink);
                    e.LinkTo = ids[link.LinkTo];
                    Notify(NotificationType.FSEntryAdded, e);
                }
            }
            return Reply.Ok();
        }

        private const string PacRoot = "00000000-0000-4000-a000-000000000000";

        private void ImportFields(Session s, PACFile pac, string group, Dictionary<string, string> ids)
        {
            foreach (var f in pac.GetEntries(null, PacFSEntryType.FieldGroup | PacFSEntryType.Field).Where(f => f.Parent == group))
            {
                var type = (f.Type & PacFSEntryType.FieldGroup) != 0 ? EntryType.FieldGroup : EntryType.Field;
                var field = pac.GetField(f.Id);
                var e = m_store.Children(ids[group]).FirstOrDefault(c => c.Type == type && string.Equals(c.Name, f.Name, StringComparison.OrdinalIgnoreCase));
                if (e == null)
                {
                    e = NewEntry(s, m_store.Find(ids[group]), f.Name, type);
                    e.FieldType = field?.Type;
                    e.Config = field?.Config;
                    Notify(NotificationType.FSEntryAdded, e);
                }
                ids[f.Id] = e.Id;
                if (type == EntryType.FieldGroup)
                    ImportFields(s, pac, f.Id, ids);
            }
        }

        private Dictionary<string, string> FieldValues(PacFieldData[] data, Dictionary<string, string> ids) =>
            (data ?? new PacFieldData[0]).Where(d => ids.ContainsKey(d.FieldId)).GroupBy(d => ids[d.FieldId]).ToDictionary(g => g.Key, g => g.Last().Data);

        /// <summary>Checks (apply false: a file name taken, null if none) or copies a folder's content.</summary>
        private Reply ImportFolder(Session s, PACFile pac, string pacFolder, Entry target, Dictionary<string, string> ids, bool apply)
        {
            foreach (var child in pac.GetEntries(pacFolder, PacFSEntryType.Folder | PacFSEntryType.File))
            {
                var existing = target == null ? null : m_store.Children(target.Id).FirstOrDefault(c => string.Equals(c.Name, child.Name, StringComparison.OrdinalIgnoreCase));
                if ((child.Type & PacFSEntryType.Folder) != 0)
                {
                    if (existing != null && existing.Type != EntryType.Folder)
                        return Reply.Error(RequestResultType.FileExists, 0, child.Name);
                    if (apply && existing == null)
                    {
                        existing = NewEntry(s, target, child.Name, EntryType.Folder);
                        Notify(NotificationType.FSEntryAdded, existing);
                    }
                    if (apply)
                        ids[child.Id] = existing.Id;
                    var refused = ImportFolder(s, pac, child.Id, existing, ids, apply);
                    if (refused != null)
                        return refused;
                    continue;
                }
                if (existing != null)
                    return Reply.Error(RequestResultType.FileExists, 0, child.Name);
                if (!apply)
                    continue;
                var info = pac.GetFile(child.Id);
                var e = NewEntry(s, target, child.Name, EntryType.File);
                foreach (var v in info.Versions ?? new PacVersionInfo[0])
                {
                    var data = Extract(pac, child.Id, v.Version);
                    e.Versions.Add(new FileVersion { Version = Versions.Format(v.Version), Content = data, Hash = Store.Md5Hex(data), Created = v.Created, CreatedBy = v.CreatedBy, FieldValues = FieldValues(v.FieldData, ids) });
                }
                e.Content = Extract(pac, child.Id, null);
                e.Hash = Store.Md5Hex(e.Content);
                foreach (var kv in FieldValues(info.FieldData, ids))
                    e.FieldValues[kv.Key] = kv.Value;
                e.MaxVersion = e.Versions.LastOrDefault()?.Version ?? "";
                e.OnLastVersion = e.Versions.Count > 0 && e.Versions.Last().Hash == e.Hash;
                ids[child.Id] = e.Id;
                Notify(NotificationType.FSEntryAdded, e);
            }
            return null;
        }

        private static byte[] Extract(PACFile pac, string id, string version)
        {
            var ms = new MemoryStream();
            pac.ExtractToStream(DummyProgressStatus.Instance, id, version, ms, out _);
            return ms.ToArray();
        }

        #endregion

        #region Locks

        private Reply AcquireLock(Session s, JsonElement body)
        {
            var flags = (LockFlags)body.Num("flags");
            if (body.Bool("customEntry"))
                return AcquireNames(s, body.Strs("ids"), flags);
            var entries = body.Strs("ids").Select(m_store.Find).ToList();
            if (entries.Any(e => e == null))
                return Reply.Error(RequestResultType.NotExists);
            var refused = entries.Select(e => Deny(s, e, ChangeRight(e))).FirstOrDefault(r => r != null);
            if (refused != null)
                return refused;
            var failed = entries.Where(e => HeldByOther(s, e)).ToList();
            var failedEntries = failed.Select(ToEntry).ToArray();
            if (failed.Count > 0 && !flags.HasFlag(LockFlags.AllowPartial))
                return Reply.Error(RequestResultType.AlreadyLocked, 0, failed[0].Lock.LockedBy, new { successed = new object[0], failed = failedEntries });
            var expires = body.Get("expires");
            foreach (var e in entries.Except(failed))
            {
                e.Lock = new LockInfo
                {
                    LockedBy = s.User.Name, LockId = body.Str("lockId") ?? s.Id, Flags = flags & (LockFlags.SessionLock | LockFlags.PermanentLock),
                    Expires = expires.ValueKind == JsonValueKind.String ? expires.GetDateTime() : (DateTime?)null,
                    LockTimestamp = DateTime.Now, LockGroup = body.Str("lockGroup"), SessionId = s.Id,
                };
                Notify(NotificationType.FSEntryLockChanged, e);
            }
            return Reply.Ok(new { successed = entries.Except(failed).Select(ToEntry).ToArray(), failed = failedEntries });
        }

        /// <summary>Locks on names that are no entries (e.g. "UserManagement"): all of them, or with AllowPartial those free.</summary>
        private Reply AcquireNames(Session s, string[] names, LockFlags flags)
        {
            var held = names.Where(n => m_store.CustomLocks.TryGetValue(n, out var l) && l.SessionId != s.Id).ToList();
            if (held.Count > 0 && !flags.HasFlag(LockFlags.AllowPartial))
                return Reply.Error(RequestResultType.AlreadyLocked, 0, m_store.CustomLocks[held[0]].LockedBy);
            foreach (var n in names.Except(held))
                AcquireName(s, m_store.CustomLocks, n);
            return Reply.Ok();
        }

        /// <summary>
        /// Releases this session's session locks, this user's permanent locks of the lock group,
        /// or - with DropLock and the right to - anyone's lock.
        /// </summary>
        private Reply ReleaseLock(Session s, JsonElement body)
        {
            var flags = (LockFlags)body.Num("flags");
            if (body.Bool("customEntry"))
                return body.Strs("ids").Select(n => ReleaseName(s, m_store.CustomLocks, n, flags.HasFlag(LockFlags.DropLock) && m_store.ServerRight(s.User, Credential.DropLocks)))
                    .FirstOrDefault(r => r.Type != RequestResultType.Ok) ?? Reply.Ok();
            var group = body.Str("lockGroup");
            var entries = body.Strs("ids").Select(m_store.Find).ToList();
            if (entries.Any(e => e == null))
                return Reply.Error(RequestResultType.NotExists);
            if (flags.HasFlag(LockFlags.DropLock))
            {
                var refused = entries.Select(e => Deny(s, e, Credential.DropLocks)).FirstOrDefault(r => r != null);
                if (refused != null)
                    return refused;
            }
            var released = entries.Where(e => ActiveLock(e) is LockInfo l && (flags.HasFlag(LockFlags.DropLock)
                || (l.Flags.HasFlag(LockFlags.SessionLock) ? flags.HasFlag(LockFlags.SessionLock) && l.SessionId == s.Id
                    : flags.HasFlag(LockFlags.PermanentLock) && l.LockedBy == s.User.Name && l.LockGroup == group))).ToList();
            foreach (var e in released)
            {
                e.Lock = null;
                Notify(NotificationType.FSEntryLockChanged, e);
            }
            var failed = entries.Except(released).ToList();
            var result = new { successed = released.Select(ToEntry).ToArray(), failed = failed.Select(ToEntry).ToArray() };
            if (failed.Count == 0)
                return Reply.Ok(result);
            return Reply.Error(ActiveLock(failed[0]) == null ? RequestResultType.NotLocked : RequestResultType.NotOwnLock, 0, ActiveLock(failed[0])?.LockedBy, result);
        }

        #endregion

        #region Metadata fields

        private Reply CreateField(Session s, string parentId, MetaField field, EntryType type)
        {
            var parent = m_store.Find(parentId ?? Store.RootFieldGroupId);
            if (!Holds(parent, type))
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(s, parent, Credential.ModifyFields) ?? CheckName(parent.Id, field?.Name, null, type);
            if (refused != null)
                return refused;
            var e = NewEntry(s, parent, field.Name, type);
            e.FieldType = field.Type;
            e.Config = field.Config;
            Notify(NotificationType.FSEntryAdded, e);
            return Reply.Ok(new { id = e.Id });
        }

        private Reply UpdateField(Session s, MetaField field)
        {
            var e = m_store.Find(field?.Id);
            if (e?.Type != EntryType.Field)
                return Reply.Error(RequestResultType.FieldNotExists);
            var refused = Deny(s, e, Credential.ModifyFields) ?? (field.Name != null ? CheckName(e.Parent, field.Name, e, e.Type) : null);
            if (refused != null)
                return refused;
            e.Name = field.Name ?? e.Name;
            e.FieldType = field.Type ?? e.FieldType;
            e.Config = field.Config;
            Touch(s, e);
            Notify(NotificationType.FSEntryChanged, e);
            return Reply.Ok();
        }

        #endregion

        #region Permissions and search

        /// <summary>
        /// The rules on an entry and, marked inherited, the inheritable rules of its parents up to
        /// one that stops inheritance.
        /// </summary>
        private Reply GetRules(Session s, string id)
        {
            var entry = m_store.Find(id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(s, entry, ReadRight(entry));
            if (refused != null)
                return refused;
            var rules = new List<CredRule>();
            for (var e = entry; e != null; e = e.StopInheritance ? null : m_store.Find(e.Parent))
            {
                rules.AddRange(e.Rules.Where(r => e == entry || r.Inheritable).Select(r => ToCredRule(r, e.Id, e != entry)));
            }
            return Reply.Ok(new { stopInheritance = entry.StopInheritance, hideInaccessible = false, rules = rules.ToArray() });
        }

        /// <summary>
        /// Files the user may read whose name or field values hold every word of the query (a
        /// quoted phrase counts as one word), case ignored.
        /// </summary>
        private Reply Search(Session s, string query)
        {
            var terms = Regex.Matches(query ?? "", "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Where(t => t.Length > 0).ToList();
            if (terms.Count == 0)
                return Reply.Error(RequestResultType.InvalidQuery);
            var hits = m_store.Entries.Values
                .Where(e => e.Type == EntryType.File && (m_store.Effective(s.User, e) & Credential.Read) != 0)
                .Where(e => terms.All(t => new[] { e.Name }.Concat(e.FieldValues.Values).Any(v => v != null && v.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)))
                .OrderBy(e => e.Name)
                .Select(e => new FileQueryResult
                {
                    File = ToFile(s, e),
                    Versions = new[] { new FileVersionQueryResult { Version = e.OnLastVersion ? ToVersion(e, e.Versions.Last()) : null, Highlight = new Dictionary<string, string>() } },
                }).ToArray();
            return Reply.Ok(new { data = new { hits } });
        }

        #endregion
    }

    /// <summary>Version numbers as major.minor.patch.build, written 000.000.000.000.</summary>
    internal static class Versions
    {
        public const string Zero = "000.000.000.000";

        private static uint[] Parts(string version)
        {
            var parts = new uint[4];
            var text = (version ?? "").Split('.');
            for (int i = 0; i < 4 && i < text.Length; i++)
                uint.TryParse(text[i], out parts[i]);
            return parts;
        }

        public static int Compare(string a, string b)
        {
            var x = Parts(a);
            var y = Parts(b);
            for (int i = 0; i < 4; i++)
                if (x[i] != y[i])
                    return x[i].CompareTo(y[i]);
            return 0;
        }

        public static bool IsZero(string version) => Parts(version).All(p => p == 0);

        public static string Format(string version) => string.Join(".", Parts(version).Select(p => p.ToString("000")));
    }
}
