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

        private Reply HandleFiles(Request req, JsonElement body, Session session)
        {
            if (req.Match("POST", "dms/FileBrowser/GetChildEntries") != null)
                return GetChildEntries(session, body);
            if (req.Match("POST", "dms/FileBrowser/GetEntries") != null)
                return Entries(body.Strs("ids"), e => Deny(session, e, ReadRight(e)), e => ToEntry(e), "entries");
            if (req.Match("POST", "dms/FileBrowser/CreateFolder") != null)
                return CreateFolder(session, body);
            if (req.Match("POST", "dms/FileBrowser/GetFolders") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.Folder ? Reply.Error(RequestResultType.InvalidId) : Deny(session, e, Credential.ReadFolder), e => ToFolder(session, e), "info");
            if (req.Match("POST", "dms/FileBrowser/GetFiles") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.File ? Reply.Error(RequestResultType.InvalidId) : Deny(session, e, Credential.Read), e => ToFile(session, e), "info");
            if (req.Match("POST", "dms/FileBrowser/ModifyFile") != null)
                return ModifyFile(session, body);
            if (req.Match("PUT", "dms/File") != null)
                return CreateFile(session, req);
            if (req.Match("POST", "dms/File") != null)
                return UpdateFile(session, req);
            if (req.Match("GET", "dms/File") != null)
                return Download(session, req);
            if (req.Match("POST", "dms/File/Download") != null)
                return DownloadMulti(session, body.Strs("ids"));
            if (req.Match("POST", "dms/File/Import") != null)
                return Import(session, req);
            if (req.Match("GET", "dms/File/Ocr") != null)
                return Reply.Error(RequestResultType.NotSupported, 0, "No text recognition on this server");
            if (req.Match("POST", "dms/FileBrowser/ModifyFolder") != null)
                return ModifyFolder(session, body);
            if (req.Match("POST", "dms/FileBrowser/RevertToVersion") != null)
                return RevertToVersion(session, body);
            if (req.Match("POST", "dms/FileBrowser/ArchiveFile") != null)
                return ArchiveFile(session, body);
            if (req.Match("POST", "dms/FileBrowser/DestroyEntries") != null)
                return Delete(session, body.Strs("ids"), EntryType.File | EntryType.Folder | EntryType.Link, false, Credential.Destroy);
            if (req.Match("POST", "dms/FileBrowser/CreateLink") != null)
                return CreateLink(session, body);
            if (req.Match("POST", "dms/FileBrowser/RemoveLink") != null)
                return Delete(session, new[] { body.Str("id") }, EntryType.Link, false);
            if (req.Match("POST", "dms/FileBrowser/GetLockedEntries") != null)
                return Reply.Ok(new { entries = m_store.Entries.Values.Where(e => (e.Type & (EntryType)body.Num("types")) != 0 && ActiveLock(e)?.LockedBy == session.User.Name).Select(ToEntry).ToArray() });
            if (req.Match("POST", "dms/FileBrowser/GetVersions") != null)
                return GetVersions(session, body);
            if (req.Match("POST", "dms/FileBrowser/GetVersion") != null)
                return GetVersion(session, body);
            if (req.Match("POST", "dms/FileBrowser/CreateVersion") != null)
                return CreateVersion(session, body);
            if (req.Match("POST", "dms/FileBrowser/MoveEntry") != null)
                return MoveEntry(session, body);
            if (req.Match("POST", "dms/FileBrowser/RenameEntry") != null)
                return RenameEntry(session, body);
            if (req.Match("POST", "dms/FileBrowser/CopyEntries") != null)
                return CopyEntries(session, body);
            if (req.Match("POST", "dms/FileBrowser/DeleteEntries") != null)
                return Delete(session, body.Strs("ids"), EntryType.File | EntryType.Folder, false);
            if (req.Match("POST", "dms/FileBrowser/RemoveFile") != null)
                return Delete(session, new[] { body.Str("id") }, EntryType.File, false);
            if (req.Match("POST", "dms/FileBrowser/RemoveFolder") != null)
                return Delete(session, new[] { body.Str("id") }, EntryType.Folder, true);
            if (req.Match("POST", "dms/FileBrowser/AcquireLock") != null)
                return AcquireLock(session, body);
            if (req.Match("POST", "dms/FileBrowser/ReleaseLock") != null)
                return ReleaseLock(session, body);
            if (req.Match("POST", "dms/Metadata/CreateFieldGroup") != null)
                return CreateField(session, body.Str("parent"), new MetaField { Name = body.Str("name") }, EntryType.FieldGroup);
            if (req.Match("POST", "dms/Metadata/CreateField") != null)
                return CreateField(session, body.Str("parent"), Json.Deserialize<MetaField>(body.Get("field")), EntryType.Field);
            if (req.Match("POST", "dms/Metadata/GetFieldData") != null)
                return Entries(body.Strs("ids"), e => e.Type != EntryType.Field ? Reply.Error(RequestResultType.FieldNotExists) : null, ToField, "entries", RequestResultType.FieldNotExists);
            if (req.Match("POST", "dms/Metadata/UpdateFieldData") != null)
                return UpdateField(session, Json.Deserialize<MetaField>(body.Get("data")));
            if (req.Match("POST", "dms/Metadata/RemoveField") != null)
                return RemoveField(session, body.Str("id"), EntryType.Field);
            if (req.Match("POST", "dms/Metadata/RemoveFieldGroup") != null)
                return RemoveField(session, body.Str("id"), EntryType.FieldGroup);
            if (req.Match("POST", "dms/Metadata/GetFoldersWithField") != null)
                return Reply.Ok(new { info = m_store.Entries.Values.Where(e => e.Type == EntryType.Folder && e.Fields.Any(f => f.FieldId == body.Str("field")) && Deny(session, e, Credential.ReadFolder) == null).Select(e => ToFolder(session, e)).ToArray() });
            if (req.Match("POST", "dms/Credentials/GetCredentials") != null)
                return Entries(new[] { body.Str("id") }, e => null, e => Store.Split(m_store.Effective(session.User, e)), "credentials", single: true);
            if (req.Match("POST", "dms/Credentials/GetRules") != null)
                return GetRules(session, body.Str("id"));
            if (req.Match("POST", "dms/Search/AdvancedSearchQuery") != null)
                return Search(session, body.Str("query"));
            return null;
        }

        #region Helpers

        private Reply Deny(Session session, Entry entry, Credential needed) =>
            (m_store.Effective(session.User, entry) & needed) == needed ? null : Reply.Error(RequestResultType.PermissionDenied);

        /// <summary>Links are read and changed as folders are.</summary>
        private static Credential ReadRight(Entry entry) => (entry.Type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ReadFolder : entry.Type == EntryType.File ? Credential.Read : 0;

        /// <summary>What changing, moving away or deleting an entry needs.</summary>
        private static Credential ChangeRight(Entry entry, bool delete = false) =>
            (entry.Type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ModifyFolder : entry.Type == EntryType.File ? (delete ? Credential.Delete : Credential.Write) : Credential.ModifyFields;

        /// <summary>An archived file is kept as it is.</summary>
        private static Reply Archived(Entry entry) => entry.Archived != null ? Reply.Error(RequestResultType.FileIsArchived) : null;

        /// <summary>What adding an entry of a type into a container needs.</summary>
        private static Credential CreateRight(EntryType type) =>
            (type & (EntryType.Folder | EntryType.Link)) != 0 ? Credential.ModifyFolder : type == EntryType.File ? Credential.Create : Credential.ModifyFields;

        private static LockInfo ActiveLock(Entry entry) => entry.Lock != null && (entry.Lock.Expires == null || entry.Lock.Expires > DateTime.Now) ? entry.Lock : null;

        /// <summary>A session lock belongs to its session, a permanent lock to its user.</summary>
        private static bool HeldByOther(Session session, Entry entry)
        {
            var activeLock = ActiveLock(entry);
            return activeLock != null && (activeLock.Flags.HasFlag(LockFlags.SessionLock) ? activeLock.SessionId != session.Id : activeLock.LockedBy != session.User.Name);
        }

        /// <summary>A lock conflict names the holder in its message (the client shows it as who holds the lock).</summary>
        private static Reply Locked(Session session, Entry entry) => HeldByOther(session, entry) ? Reply.Error(RequestResultType.AlreadyLocked, 0, entry.Lock.LockedBy) : null;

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

        private Entry NewEntry(Session session, Entry parent, string name, EntryType type)
        {
            var now = DateTime.Now;
            var entry = new Entry { Id = Guid.NewGuid().ToString(), Parent = parent.Id, Name = name, Type = type, Created = now, CreatedBy = session.User.Name, Timestamp = now };
            m_store.Entries[entry.Id] = entry;
            return entry;
        }

        private static void Touch(Session session, Entry entry)
        {
            entry.Modified = entry.Timestamp = DateTime.Now;
            entry.ModifiedBy = session.User.Name;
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
                var entry = m_store.Find(id);
                if (entry == null)
                    return Reply.Error(missing);
                var refused = check(entry);
                if (refused != null)
                    return refused;
                result.Add(convert(entry));
            }
            return Reply.Ok(new Dictionary<string, object> { { name, single ? (object)result.Single() : result.ToArray() } });
        }

        /// <summary>
        /// Tells the sessions that may see the entry's parent that an entry was added, removed,
        /// changed or (un)locked there.
        /// </summary>
        private void Notify(NotificationType type, Entry entry, string parentId = null)
        {
            parentId = parentId ?? entry.Parent;
            var parent = m_store.Find(parentId);
            var text = Json.Serialize(new SocketMessage
            {
                Type = "Notification",
                Data = new Notification { Type = type, Values = new Dictionary<string, string> { { "parent", parentId }, { "item", entry.Id } } },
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

        private FileSystemEntry ToEntry(Entry entry)
        {
            var children = m_store.Children(entry.Id).ToList();
            bool container = (entry.Type & EntryType.Container) != 0;
            return new FileSystemEntry
            {
                Id = entry.Id,
                Name = entry.Name,
                Parent = entry.Parent,
                LinkTo = entry.LinkTo,
                Type = entry.Type,
                Timestamp = entry.Timestamp,
                Lock = ActiveLock(entry),
                NumChildren = container ? (uint)children.Count(c => (c.Type & EntryType.Container) == 0) : (uint)entry.Versions.Count,
                NumContainers = container ? (uint)children.Count(c => (c.Type & EntryType.Container) != 0) : 0,
            };
        }

        private FolderInfo ToFolder(Session session, Entry entry)
        {
            m_store.Paths(entry, out var path, out var guidPath);
            var children = m_store.Children(entry.Id).ToList();
            return new FolderInfo
            {
                Name = entry.Name, Id = entry.Id, Created = entry.Created, CreatedBy = entry.CreatedBy, Modified = entry.Modified, ModifiedBy = entry.ModifiedBy,
                StopInheritance = entry.StopInheritance, Path = path, GuidPath = guidPath,
                NumFiles = children.Count(c => c.Type == EntryType.File), NumFolders = children.Count(c => c.Type == EntryType.Folder),
                Lock = ActiveLock(entry), Fields = entry.Fields, Configuration = entry.Configuration, Credentials = Store.Split(m_store.Effective(session.User, entry)),
            };
        }

        private static FieldData[] ToFieldData(Entry entry, string version, Dictionary<string, string> values) =>
            values.Select(kv => new FieldData { FileId = entry.Id, Version = version, FieldId = kv.Key, Data = kv.Value }).ToArray();

        private FileDataInfo ToFile(Session session, Entry entry)
        {
            m_store.Paths(entry, out var path, out var guidPath);
            return new FileDataInfo
            {
                Name = entry.Name, Id = entry.Id, Created = entry.Created, CreatedBy = entry.CreatedBy, Modified = entry.Modified, ModifiedBy = entry.ModifiedBy,
                Size = entry.Content.LongLength, MaxVersion = entry.MaxVersion, Hash = entry.Hash, Path = path, GuidPath = guidPath,
                FieldData = ToFieldData(entry, Versions.Zero, entry.FieldValues), Lock = ActiveLock(entry), OnLastVersion = entry.OnLastVersion,
                BinaryVersion = "", Credentials = Store.Split(m_store.Effective(session.User, entry)), Archived = entry.Archived, ExpirationDate = entry.ExpirationDate,
            };
        }

        private static VersionInfo ToVersion(Entry entry, FileVersion v) => new VersionInfo
        {
            Id = entry.Id, Version = v.Version, Created = v.Created, CreatedBy = v.CreatedBy, Size = v.Content.LongLength, Hash = v.Hash,
            FieldData = ToFieldData(entry, v.Version, v.FieldValues), BinaryVersion = v.Version,
        };

        private MetaField ToField(Entry entry) => new MetaField
        {
            Id = entry.Id, Name = entry.Name, Type = entry.FieldType, Config = entry.Config, ReadOnly = entry.ReadOnly,
            Num = m_store.Children(entry.Parent).OrderBy(c => c.Created).ToList().IndexOf(entry),
        };

        #endregion

        #region Folders and entries

        /// <summary>The entries of the types in a container; without a parent, those anywhere (e.g. all metadata fields) the user may read.</summary>
        private Reply GetChildEntries(Session session, JsonElement body)
        {
            var types = (EntryType)body.Num("types");
            if (body.Str("parent") == null)
                return Reply.Ok(new
                {
                    credentials = Store.Split(m_store.Effective(session.User, m_store.Find(Store.RootFolderId))),
                    entries = m_store.Entries.Values.Where(c => c.Parent != null && (c.Type & types) != 0 && Deny(session, c, ReadRight(c)) == null).OrderBy(c => c.Name).Select(ToEntry).ToArray(),
                });
            var parent = m_store.Find(body.Str("parent"));
            if (parent == null || (parent.Type & EntryType.Container) == 0)
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(session, parent, ReadRight(parent));
            if (refused != null)
                return refused;
            return Reply.Ok(new
            {
                credentials = Store.Split(m_store.Effective(session.User, parent)),
                entries = m_store.Children(parent.Id).Where(c => (c.Type & types) != 0).OrderBy(c => c.Name).Select(ToEntry).ToArray(),
            });
        }

        private Reply CreateFolder(Session session, JsonElement body)
        {
            var parent = m_store.Find(body.Str("parent") ?? Store.RootFolderId);
            if (!Holds(parent, EntryType.Folder))
                return Reply.Error(RequestResultType.InvalidParent);
            var name = Json.Deserialize<FolderInfo>(body.Get("info"))?.Name;
            var refused = Deny(session, parent, CreateRight(EntryType.Folder)) ?? CheckName(parent.Id, name, null, EntryType.Folder);
            if (refused != null)
                return refused;
            var entry = NewEntry(session, parent, name, EntryType.Folder);
            Notify(NotificationType.FSEntryAdded, entry);
            return Reply.Ok(new { id = entry.Id });
        }

        private Reply MoveEntry(Session session, JsonElement body)
        {
            var entry = m_store.Find(body.Str("id"));
            if (entry == null || entry.Parent == null)
                return Reply.Error(RequestResultType.NotExists);
            var target = m_store.Find(body.Str("newParent") ?? entry.Parent);
            if (!Holds(target, entry.Type) || m_store.IsBelow(target, entry.Id))
                return Reply.Error(RequestResultType.InvalidParent);
            var name = body.Str("newName") ?? entry.Name;
            var refused = Deny(session, entry, ChangeRight(entry, true)) ?? Deny(session, target, CreateRight(entry.Type)) ?? Locked(session, entry) ?? CheckName(target.Id, name, entry, entry.Type);
            if (refused != null)
                return refused;
            var old = entry.Parent;
            entry.Parent = target.Id;
            entry.Name = name;
            entry.Timestamp = DateTime.Now;
            Notify(NotificationType.FSEntryRemoved, entry, old);
            Notify(NotificationType.FSEntryAdded, entry);
            return Reply.Ok();
        }

        private Reply RenameEntry(Session session, JsonElement body)
        {
            var entry = m_store.Find(body.Str("id"));
            if (entry == null || entry.Parent == null)
                return Reply.Error(RequestResultType.NotExists);
            var name = body.Str("newName");
            var refused = Deny(session, entry, ChangeRight(entry)) ?? Locked(session, entry) ?? CheckName(entry.Parent, name, entry, entry.Type);
            if (refused != null)
                return refused;
            entry.Name = name;
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        /// <summary>Copies files and folders (with all they hold) into a folder under their names.</summary>
        private Reply CopyEntries(Session session, JsonElement body)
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
                var refused = Deny(session, e, ReadRight(e)) ?? Deny(session, target, CreateRight(e.Type)) ?? CheckName(target.Id, e.Name, null, e.Type);
                if (refused != null)
                    return refused;
            }
            foreach (var e in sources)
                Notify(NotificationType.FSEntryAdded, Copy(session, e, target));
            return Reply.Ok();
        }

        private Entry Copy(Session session, Entry entry, Entry target)
        {
            var copy = NewEntry(session, target, entry.Name, entry.Type);
            copy.Content = entry.Content;
            copy.Hash = entry.Hash;
            copy.LinkTo = entry.LinkTo;
            copy.MaxVersion = entry.MaxVersion;
            copy.OnLastVersion = entry.OnLastVersion;
            foreach (var kv in entry.FieldValues)
                copy.FieldValues[kv.Key] = kv.Value;
            copy.Versions.AddRange(entry.Versions.Select(v => new FileVersion { Version = v.Version, Content = v.Content, Hash = v.Hash, Created = v.Created, CreatedBy = v.CreatedBy, FieldValues = new Dictionary<string, string>(v.FieldValues) }));
            foreach (var child in m_store.Children(entry.Id).ToList())
                Copy(session, child, copy);
            return copy;
        }

        /// <summary>
        /// Deletes entries with all they hold (and the links to them); an empty folder only, where
        /// asked. Destroying needs its own right instead of the one to delete.
        /// </summary>
        private Reply Delete(Session session, string[] ids, EntryType types, bool onlyEmpty, Credential? right = null)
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
                var refused = Deny(session, e, right ?? ChangeRight(e, true)) ?? m_store.Entries.Values.Where(x => m_store.IsBelow(x, e.Id)).Select(x => Locked(session, x)).FirstOrDefault(r => r != null);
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
        private Reply ModifyFolder(Session session, JsonElement body)
        {
            var info = Json.Deserialize<FolderInfo>(body.Get("info"));
            var entry = m_store.Find(info?.Id);
            if (entry?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.ModifyFolder) ?? Locked(session, entry) ?? CheckFields((info.Fields ?? new FolderField[0]).Select(f => new FieldData { FieldId = f.FieldId }))
                ?? (info.Name != null && entry.Parent != null ? CheckName(entry.Parent, info.Name, entry, entry.Type) : null);
            if (refused != null)
                return refused;
            if (info.StopInheritance != entry.StopInheritance && Deny(session, entry, Credential.ChangePermissions) != null)
                return Reply.Error(RequestResultType.PermissionDenied);
            entry.Name = entry.Parent != null ? info.Name ?? entry.Name : entry.Name;
            entry.Fields = info.Fields ?? new FolderField[0];
            entry.Configuration = info.Configuration ?? new Dictionary<string, string>();
            entry.StopInheritance = info.StopInheritance;
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        /// <summary>A link in a folder to a file or folder; its type follows the target's.</summary>
        private Reply CreateLink(Session session, JsonElement body)
        {
            var parent = m_store.Find(body.Str("parent"));
            var target = m_store.Find(body.Str("source"));
            if (parent?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.InvalidParent);
            if (target == null || (target.Type != EntryType.File && target.Type != EntryType.Folder))
                return Reply.Error(RequestResultType.NotExists);
            var type = target.Type == EntryType.File ? EntryType.FileLink : EntryType.FolderLink;
            var name = body.Str("name") ?? target.Name;
            var refused = Deny(session, parent, CreateRight(type)) ?? Deny(session, target, ReadRight(target)) ?? CheckName(parent.Id, name, null, type);
            if (refused != null)
                return refused;
            var entry = NewEntry(session, parent, name, type);
            entry.LinkTo = target.Id;
            Notify(NotificationType.FSEntryAdded, entry);
            return Reply.Ok(new { id = entry.Id });
        }

        #endregion

        #region Files and versions

        private Entry FindFile(string id) => m_store.Find(id) is Entry entry && entry.Type == EntryType.File ? entry : null;

        private Reply ModifyFile(Session session, JsonElement body)
        {
            var info = Json.Deserialize<FileDataInfo>(body.Get("info"));
            var entry = FindFile(info?.Id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.Write) ?? Locked(session, entry) ?? Archived(entry) ?? CheckFields(info.FieldData)
                ?? (info.Name != null ? CheckName(entry.Parent, info.Name, entry, entry.Type) : null);
            if (refused != null)
                return refused;
            entry.Name = info.Name ?? entry.Name;
            if (info.FieldData != null)
            {
                entry.FieldValues.Clear();
                foreach (var f in info.FieldData)
                    entry.FieldValues[f.FieldId] = f.Data;
            }
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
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

        private Reply CreateFile(Session session, Request req)
        {
            req.Query.TryGetValue("parent", out var parentId);
            req.Query.TryGetValue("name", out var name);
            var parent = m_store.Find(parentId);
            if (!Holds(parent, EntryType.File))
                return Reply.Error(RequestResultType.InvalidParent);
            var metadata = req.Header("metadata");
            var fields = metadata == null ? null : Json.Deserialize<FieldData[]>(Uri.UnescapeDataString(metadata));
            var refused = Deny(session, parent, CreateRight(EntryType.File)) ?? CheckName(parent.Id, name, null, EntryType.File) ?? CheckFields(fields);
            if (refused != null)
                return refused;
            var data = Upload(req);
            if (data == null)
                return Reply.Error(RequestResultType.DataCorrupted);
            var entry = NewEntry(session, parent, name, EntryType.File);
            entry.Content = data;
            entry.Hash = Store.Md5Hex(data);
            foreach (var f in fields ?? new FieldData[0])
                entry.FieldValues[f.FieldId] = f.Data;
            Notify(NotificationType.FSEntryAdded, entry);
            return Reply.Ok(new { id = entry.Id });
        }

        /// <summary>New content for a file; it is no longer on its last version until one is made.</summary>
        private Reply UpdateFile(Session session, Request req)
        {
            req.Query.TryGetValue("id", out var id);
            var entry = FindFile(id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.Write) ?? Locked(session, entry) ?? Archived(entry);
            if (refused != null)
                return refused;
            var data = Upload(req);
            if (data == null)
                return Reply.Error(RequestResultType.DataCorrupted);
            entry.Content = data;
            entry.Hash = Store.Md5Hex(data);
            entry.OnLastVersion = false;
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        /// <summary>
        /// The content of a file (the working content for no version, "active" or the zero
        /// version), with its MD5 appended when the client asks withHash; its length in size.
        /// </summary>
        private Reply Download(Session session, Request req)
        {
            req.Query.TryGetValue("id", out var id);
            req.Query.TryGetValue("version", out var version);
            var entry = FindFile(id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.Read);
            if (refused != null)
                return refused;
            var data = version == null || version == "active" || Versions.IsZero(version) ? entry.Content
                : FindVersion(entry, version)?.Content;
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
        private static FileVersion FindVersion(Entry entry, string version) => entry?.Versions.FirstOrDefault(v => Versions.Compare(v.Version, version) == 0);

        /// <summary>The file of "id" or "id@version" if the user may read it, and the version named (null for none).</summary>
        private Reply ReadableFile(Session session, string id, out Entry entry, out string version)
        {
            int at = id.IndexOf('@');
            version = at < 0 ? null : id.Substring(at + 1);
            entry = FindFile(at < 0 ? id : id.Substring(0, at));
            return entry == null ? Reply.Error(RequestResultType.NotExists) : Deny(session, entry, Credential.Read);
        }

        /// <summary>Versions of files, by file id ("id") or of one version ("id@version").</summary>
        private Reply GetVersions(Session session, JsonElement body)
        {
            var result = new List<VersionInfo>();
            foreach (var id in body.Strs("ids"))
            {
                var refused = ReadableFile(session, id, out var entry, out var version);
                if (refused != null)
                    return refused;
                result.AddRange(entry.Versions.Where(v => version == null || Versions.Compare(v.Version, version) == 0).Select(v => ToVersion(entry, v)));
            }
            return Reply.Ok(new { versions = result.ToArray() });
        }

        private Reply GetVersion(Session session, JsonElement body)
        {
            var entry = FindFile(body.Str("id"));
            var version = FindVersion(entry, body.Str("version"));
            if (version == null)
                return Reply.Error(RequestResultType.NotExists);
            return Deny(session, entry, Credential.Read) ?? Reply.Ok(new { version = ToVersion(entry, version) });
        }

        /// <summary>
        /// Keeps the file's current content as a new version, which must be higher than the last;
        /// the field values given become the file's.
        /// </summary>
        private Reply CreateVersion(Session session, JsonElement body)
        {
            var info = Json.Deserialize<VersionInfo>(body.Get("info"));
            var entry = FindFile(info?.Id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.Version) ?? Locked(session, entry) ?? Archived(entry) ?? CheckFields(info.FieldData);
            if (refused != null)
                return refused;
            if (Versions.IsZero(info.Version) || Versions.Compare(info.Version, entry.MaxVersion) <= 0)
                return Reply.Error(RequestResultType.InvalidVersion);
            if (info.FieldData != null)
            {
                entry.FieldValues.Clear();
                foreach (var f in info.FieldData)
                    entry.FieldValues[f.FieldId] = f.Data;
            }
            var version = Versions.Format(info.Version);
            entry.Versions.Add(new FileVersion { Version = version, Content = entry.Content, Hash = entry.Hash, Created = DateTime.Now, CreatedBy = session.User.Name, FieldValues = new Dictionary<string, string>(entry.FieldValues) });
            entry.MaxVersion = version;
            entry.OnLastVersion = true;
            entry.Timestamp = DateTime.Now;
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        /// <summary>The file's content and field values become those of one of its versions.</summary>
        private Reply RevertToVersion(Session session, JsonElement body)
        {
            var entry = FindFile(body.Str("id"));
            var version = FindVersion(entry, body.Str("version"));
            if (version == null)
                return Reply.Error(entry == null ? RequestResultType.NotExists : RequestResultType.InvalidVersion);
            var refused = Deny(session, entry, Credential.Write) ?? Locked(session, entry) ?? Archived(entry);
            if (refused != null)
                return refused;
            entry.Content = version.Content;
            entry.Hash = version.Hash;
            entry.FieldValues.Clear();
            foreach (var kv in version.FieldValues)
                entry.FieldValues[kv.Key] = kv.Value;
            entry.OnLastVersion = Versions.Compare(version.Version, entry.MaxVersion) == 0;
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        /// <summary>Archives a file until its expiration date; from then on it is not changed.</summary>
        private Reply ArchiveFile(Session session, JsonElement body)
        {
            var entry = FindFile(body.Str("id"));
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.Archive) ?? Locked(session, entry) ?? Archived(entry);
            if (refused != null)
                return refused;
            var expires = body.Get("expirationDate");
            entry.Archived = DateTime.Now;
            entry.ExpirationDate = expires.ValueKind == JsonValueKind.String ? expires.GetDateTime() : (DateTime?)null;
            if (!body.Bool("keepDate"))
                Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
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
        private Reply DownloadMulti(Session session, string[] ids)
        {
            var body = new MemoryStream();
            long raw = 0;
            foreach (var id in ids)
            {
                var refused = ReadableFile(session, id, out var entry, out var version);
                if (refused != null)
                    return refused;
                var data = version == null ? entry.Content : FindVersion(entry, version)?.Content;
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
        private Reply RemoveField(Session session, string id, EntryType type)
        {
            var entry = m_store.Find(id);
            if (entry?.Type != type || entry.Parent == null)
                return Reply.Error(type == EntryType.Field ? RequestResultType.FieldNotExists : RequestResultType.NotExists);
            var refused = Deny(session, entry, Credential.ModifyFields) ?? (m_store.Children(entry.Id).Any() ? Reply.Error(RequestResultType.NotEmpty) : null);
            if (refused != null)
                return refused;
            m_store.Entries.Remove(entry.Id);
            foreach (var x in m_store.Entries.Values)
            {
                x.FieldValues.Remove(entry.Id);
                x.Fields = x.Fields.Where(f => f.FieldId != entry.Id).ToArray();
            }
            Notify(NotificationType.FSEntryRemoved, entry);
            return Reply.Ok();
        }

        /// <summary>
        /// Imports an archive (a PAC file, opened with its password) into a folder: its fields join
        /// those of the same name in groups of the same name (or are made), its folders those of the
        /// same name, its files come with their versions and field values, its links to what it
        /// holds. A file whose name is taken refuses the whole import.
        /// </summary>
        private Reply Import(Session session, Request req)
        {
            var parent = m_store.Find(Uri.UnescapeDataString(req.Header("parentId") ?? Store.RootFolderId));
            if (parent?.Type != EntryType.Folder)
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(session, parent, Credential.ModifyFolder | Credential.Create) ?? Deny(session, m_store.Find(Store.RootFieldGroupId), Credential.ModifyFields);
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
                var conflict = ImportFolder(session, pac, PacRoot, parent, ids, false);
                if (conflict != null)
                    return conflict;
                ImportFields(session, pac, Store.RootFieldGroupId, ids);
                ImportFolder(session, pac, PacRoot, parent, ids, true);
                foreach (var link in pac.GetEntries(null, PacFSEntryType.FileLink | PacFSEntryType.FolderLink).Where(l => ids.ContainsKey(l.Parent) && ids.ContainsKey(l.LinkTo ?? "")))
                {
                    var entry = NewEntry(session, m_store.Find(ids[link.Parent]), link.Name, (link.Type & PacFSEntryType.FileLink) != 0 ? EntryType.FileLink : EntryType.FolderLink);
                    entry.LinkTo = ids[link.LinkTo];
                    Notify(NotificationType.FSEntryAdded, entry);
                }
            }
            return Reply.Ok();
        }

        private const string PacRoot = "00000000-0000-4000-a000-000000000000";

        private void ImportFields(Session session, PACFile pac, string group, Dictionary<string, string> ids)
        {
            foreach (var f in pac.GetEntries(null, PacFSEntryType.FieldGroup | PacFSEntryType.Field).Where(f => f.Parent == group))
            {
                var type = (f.Type & PacFSEntryType.FieldGroup) != 0 ? EntryType.FieldGroup : EntryType.Field;
                var field = pac.GetField(f.Id);
                var entry = m_store.Children(ids[group]).FirstOrDefault(c => c.Type == type && string.Equals(c.Name, f.Name, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    entry = NewEntry(session, m_store.Find(ids[group]), f.Name, type);
                    entry.FieldType = field?.Type;
                    entry.Config = field?.Config;
                    Notify(NotificationType.FSEntryAdded, entry);
                }
                ids[f.Id] = entry.Id;
                if (type == EntryType.FieldGroup)
                    ImportFields(session, pac, f.Id, ids);
            }
        }

        private Dictionary<string, string> FieldValues(PacFieldData[] data, Dictionary<string, string> ids) =>
            (data ?? new PacFieldData[0]).Where(d => ids.ContainsKey(d.FieldId)).GroupBy(d => ids[d.FieldId]).ToDictionary(g => g.Key, g => g.Last().Data);

        /// <summary>Checks (apply false: a file name taken, null if none) or copies a folder's content.</summary>
        private Reply ImportFolder(Session session, PACFile pac, string pacFolder, Entry target, Dictionary<string, string> ids, bool apply)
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
                        existing = NewEntry(session, target, child.Name, EntryType.Folder);
                        Notify(NotificationType.FSEntryAdded, existing);
                    }
                    if (apply)
                        ids[child.Id] = existing.Id;
                    var refused = ImportFolder(session, pac, child.Id, existing, ids, apply);
                    if (refused != null)
                        return refused;
                    continue;
                }
                if (existing != null)
                    return Reply.Error(RequestResultType.FileExists, 0, child.Name);
                if (!apply)
                    continue;
                var info = pac.GetFile(child.Id);
                var entry = NewEntry(session, target, child.Name, EntryType.File);
                foreach (var v in info.Versions ?? new PacVersionInfo[0])
                {
                    var data = Extract(pac, child.Id, v.Version);
                    entry.Versions.Add(new FileVersion { Version = Versions.Format(v.Version), Content = data, Hash = Store.Md5Hex(data), Created = v.Created, CreatedBy = v.CreatedBy, FieldValues = FieldValues(v.FieldData, ids) });
                }
                entry.Content = Extract(pac, child.Id, null);
                entry.Hash = Store.Md5Hex(entry.Content);
                foreach (var kv in FieldValues(info.FieldData, ids))
                    entry.FieldValues[kv.Key] = kv.Value;
                entry.MaxVersion = entry.Versions.LastOrDefault()?.Version ?? "";
                entry.OnLastVersion = entry.Versions.Count > 0 && entry.Versions.Last().Hash == entry.Hash;
                ids[child.Id] = entry.Id;
                Notify(NotificationType.FSEntryAdded, entry);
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

        private Reply AcquireLock(Session session, JsonElement body)
        {
            var flags = (LockFlags)body.Num("flags");
            if (body.Bool("customEntry"))
                return AcquireNames(session, body.Strs("ids"), flags);
            var entries = body.Strs("ids").Select(m_store.Find).ToList();
            if (entries.Any(e => e == null))
                return Reply.Error(RequestResultType.NotExists);
            var refused = entries.Select(e => Deny(session, e, ChangeRight(e))).FirstOrDefault(r => r != null);
            if (refused != null)
                return refused;
            var failed = entries.Where(e => HeldByOther(session, e)).ToList();
            var failedEntries = failed.Select(ToEntry).ToArray();
            if (failed.Count > 0 && !flags.HasFlag(LockFlags.AllowPartial))
                return Reply.Error(RequestResultType.AlreadyLocked, 0, failed[0].Lock.LockedBy, new { successed = new object[0], failed = failedEntries });
            var expires = body.Get("expires");
            foreach (var e in entries.Except(failed))
            {
                e.Lock = new LockInfo
                {
                    LockedBy = session.User.Name, LockId = body.Str("lockId") ?? session.Id, Flags = flags & (LockFlags.SessionLock | LockFlags.PermanentLock),
                    Expires = expires.ValueKind == JsonValueKind.String ? expires.GetDateTime() : (DateTime?)null,
                    LockTimestamp = DateTime.Now, LockGroup = body.Str("lockGroup"), SessionId = session.Id,
                };
                Notify(NotificationType.FSEntryLockChanged, e);
            }
            return Reply.Ok(new { successed = entries.Except(failed).Select(ToEntry).ToArray(), failed = failedEntries });
        }

        /// <summary>Locks on names that are no entries (e.g. "UserManagement"): all of them, or with AllowPartial those free.</summary>
        private Reply AcquireNames(Session session, string[] names, LockFlags flags)
        {
            var held = names.Where(n => m_store.CustomLocks.TryGetValue(n, out var l) && l.SessionId != session.Id).ToList();
            if (held.Count > 0 && !flags.HasFlag(LockFlags.AllowPartial))
                return Reply.Error(RequestResultType.AlreadyLocked, 0, m_store.CustomLocks[held[0]].LockedBy);
            foreach (var n in names.Except(held))
                AcquireName(session, m_store.CustomLocks, n);
            return Reply.Ok();
        }

        /// <summary>
        /// Releases this session's session locks, this user's permanent locks of the lock group,
        /// or - with DropLock and the right to - anyone's lock.
        /// </summary>
        private Reply ReleaseLock(Session session, JsonElement body)
        {
            var flags = (LockFlags)body.Num("flags");
            if (body.Bool("customEntry"))
                return body.Strs("ids").Select(n => ReleaseName(session, m_store.CustomLocks, n, flags.HasFlag(LockFlags.DropLock) && m_store.ServerRight(session.User, Credential.DropLocks)))
                    .FirstOrDefault(r => r.Type != RequestResultType.Ok) ?? Reply.Ok();
            var group = body.Str("lockGroup");
            var entries = body.Strs("ids").Select(m_store.Find).ToList();
            if (entries.Any(e => e == null))
                return Reply.Error(RequestResultType.NotExists);
            if (flags.HasFlag(LockFlags.DropLock))
            {
                var refused = entries.Select(e => Deny(session, e, Credential.DropLocks)).FirstOrDefault(r => r != null);
                if (refused != null)
                    return refused;
            }
            var released = entries.Where(e => ActiveLock(e) is LockInfo l && (flags.HasFlag(LockFlags.DropLock)
                || (l.Flags.HasFlag(LockFlags.SessionLock) ? flags.HasFlag(LockFlags.SessionLock) && l.SessionId == session.Id
                    : flags.HasFlag(LockFlags.PermanentLock) && l.LockedBy == session.User.Name && l.LockGroup == group))).ToList();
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

        private Reply CreateField(Session session, string parentId, MetaField field, EntryType type)
        {
            var parent = m_store.Find(parentId ?? Store.RootFieldGroupId);
            if (!Holds(parent, type))
                return Reply.Error(RequestResultType.InvalidParent);
            var refused = Deny(session, parent, Credential.ModifyFields) ?? CheckName(parent.Id, field?.Name, null, type);
            if (refused != null)
                return refused;
            var entry = NewEntry(session, parent, field.Name, type);
            entry.FieldType = field.Type;
            entry.Config = field.Config;
            Notify(NotificationType.FSEntryAdded, entry);
            return Reply.Ok(new { id = entry.Id });
        }

        private Reply UpdateField(Session session, MetaField field)
        {
            var entry = m_store.Find(field?.Id);
            if (entry?.Type != EntryType.Field)
                return Reply.Error(RequestResultType.FieldNotExists);
            var refused = Deny(session, entry, Credential.ModifyFields) ?? (field.Name != null ? CheckName(entry.Parent, field.Name, entry, entry.Type) : null);
            if (refused != null)
                return refused;
            entry.Name = field.Name ?? entry.Name;
            entry.FieldType = field.Type ?? entry.FieldType;
            entry.Config = field.Config;
            Touch(session, entry);
            Notify(NotificationType.FSEntryChanged, entry);
            return Reply.Ok();
        }

        #endregion

        #region Permissions and search

        /// <summary>
        /// The rules on an entry and, marked inherited, the inheritable rules of its parents up to
        /// one that stops inheritance.
        /// </summary>
        private Reply GetRules(Session session, string id)
        {
            var entry = m_store.Find(id);
            if (entry == null)
                return Reply.Error(RequestResultType.NotExists);
            var refused = Deny(session, entry, ReadRight(entry));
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
        private Reply Search(Session session, string query)
        {
            var terms = Regex.Matches(query ?? "", "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Where(t => t.Length > 0).ToList();
            if (terms.Count == 0)
                return Reply.Error(RequestResultType.InvalidQuery);
            var hits = m_store.Entries.Values
                .Where(e => e.Type == EntryType.File && (m_store.Effective(session.User, e) & Credential.Read) != 0)
                .Where(e => terms.All(t => new[] { e.Name }.Concat(e.FieldValues.Values).Any(v => v != null && v.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)))
                .OrderBy(e => e.Name)
                .Select(e => new FileQueryResult
                {
                    File = ToFile(session, e),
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
