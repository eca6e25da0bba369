// Stand-in for the DMS server (not the real server): its in-memory state - users, groups, password
// policies, sessions, the entry tree of folders, files (with versions, field values and locks),
// links, field groups and fields, permission rules on entries and on the server, named locks, the
// server's settings, configuration parts and mail configuration - which the requests read and change. Tests and Program fill it the
// way an administrator sets up a server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using StandInServer;

namespace DmsServer
{
    public class Store
    {
        public const string RootFolderId = "00000000-0000-4000-a000-000000000000";
        public const string RootFieldGroupId = "00000000-0000-4000-a000-000000000001";

        public object SyncRoot { get; } = new object();

        public string ServerId { get; set; } = Guid.NewGuid().ToString();
        public string ServerName { get; set; } = "DMS";
        public string Version { get; set; } = "4.5.0.0";

        /// <summary>The API versions this server speaks (the client offers 41 to 45).</summary>
        public uint MinApi { get; set; } = 41;
        public uint MaxApi { get; set; } = 45;

        /// <summary>Whether the server offers login by challenge and response.</summary>
        public bool ChallengeResponseLogin { get; set; } = true;

        public int DisplayedVersionFields { get; set; } = 4;
        public string DefaultVersionIncrement { get; set; } = "0.0.1.0";
        public List<ArchiveTimespan> ArchiveTimespans { get; } = new List<ArchiveTimespan>();

        /// <summary>Permission flags the server hands to every session (e.g. create_file_in_root).</summary>
        public List<string> Permissions { get; } = new List<string> { "change_password", "field_mgr", "drop_locks" };

        /// <summary>
        /// Settings of the server's plug-ins, handed to every session at login - e.g. "session_id" and
        /// "bearer_token", the session id and token under which the ERP and BAF services at this
        /// address (Server.HandOn) know the client.
        /// </summary>
        public List<PluginSetting> PluginConfiguration { get; } = new List<PluginSetting>();

        /// <summary>The server's own settings by key (sessions get them in their server configuration).</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>Stored configuration parts (e.g. the pushed client settings) by group id.</summary>
        public Dictionary<string, ConfigurationPart> ConfigurationParts { get; } = new Dictionary<string, ConfigurationPart>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Rules on the server itself (user management, changing server rights, ...).</summary>
        public List<Rule> ServerRules { get; } = new List<Rule>();

        public MailConfiguration MailConfiguration { get; set; } = new MailConfiguration();

        /// <summary>Password policies; users name theirs, the first is the one of users who name none.</summary>
        public List<PasswordPolicy> PasswordPolicies { get; } = new List<PasswordPolicy> { new PasswordPolicy { Name = "DEFAULT", MinLength = 4, MaxLength = 256 } };

        /// <summary>Named locks (dms/Core/AcquireNamedLock) and locks on names that are no entries (customEntry), by name.</summary>
        internal Dictionary<string, LockInfo> NamedLocks { get; } = new Dictionary<string, LockInfo>();
        internal Dictionary<string, LockInfo> CustomLocks { get; } = new Dictionary<string, LockInfo>();

        public List<User> Users { get; } = new List<User>();
        public List<Group> Groups { get; } = new List<Group>();
        public List<Session> Sessions { get; } = new List<Session>();
        public Dictionary<string, Entry> Entries { get; } = new Dictionary<string, Entry>();

        /// <summary>Challenges handed out with the server information and not yet answered.</summary>
        internal HashSet<string> OpenChallenges { get; } = new HashSet<string>();

        /// <summary>Public keys registered for challenge-response logins, by key id.</summary>
        internal Dictionary<string, SavedKey> Keys { get; } = new Dictionary<string, SavedKey>();

        public Store()
        {
            var now = DateTime.Now;
            Entries[RootFolderId] = new Entry { Id = RootFolderId, Name = "", Type = EntryType.Folder, Created = now, Timestamp = now };
            Entries[RootFieldGroupId] = new Entry { Id = RootFieldGroupId, Name = "", Type = EntryType.FieldGroup, Created = now, Timestamp = now };
        }

        public User AddUser(string name, string password, string displayName = null, bool admin = false)
        {
            var user = new User { Id = Guid.NewGuid().ToString(), Name = name, Password = password, DisplayName = displayName ?? name, Admin = admin };
            lock (SyncRoot)
                Users.Add(user);
            return user;
        }

        public Group AddGroup(string name, params User[] members)
        {
            var group = new Group { Id = Guid.NewGuid().ToString(), Name = name };
            group.Members.AddRange(members.Select(m => m.Id));
            lock (SyncRoot)
                Groups.Add(group);
            return group;
        }

        /// <summary>Adds a rule on an entry for a user or group, e.g. read and write on a folder.</summary>
        public void Grant(string entryId, string objectId, Credential allowed, Credential denied = 0, bool inheritable = true)
        {
            lock (SyncRoot)
                Entries[entryId].Rules.Add(new Rule { ObjectId = objectId, Allowed = allowed, Denied = denied, Inheritable = inheritable });
        }

        public User FindUser(string name) => Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        internal PasswordPolicy Policy(User user) => PasswordPolicies.FirstOrDefault(p => p.Name == user.PasswordPolicyName) ?? PasswordPolicies[0];

        /// <summary>The user's id and those of the groups it is in, also through groups in groups.</summary>
        internal HashSet<string> Ids(User user)
        {
            var ids = new HashSet<string> { user.Id };
            List<Group> more;
            while ((more = Groups.Where(g => !ids.Contains(g.Id) && g.Members.Any(ids.Contains)).ToList()).Count > 0)
                ids.UnionWith(more.Select(g => g.Id));
            return ids;
        }

        /// <summary>Whether the server's rules give the user a right (administrators have all).</summary>
        internal bool ServerRight(User user, Credential right)
        {
            if (user.Admin)
                return true;
            var ids = Ids(user);
            var rules = ServerRules.Where(r => ids.Contains(r.ObjectId)).ToList();
            return rules.Any(r => (r.Allowed & right) == right) && !rules.Any(r => (r.Denied & right) != 0);
        }

        internal Entry Find(string id) => id != null && Entries.TryGetValue(id, out var e) ? e : null;

        internal IEnumerable<Entry> Children(string id) => Entries.Values.Where(e => e.Parent == id);

        internal bool IsBelow(Entry entry, string ancestorId)
        {
            for (var e = entry; e != null; e = Find(e.Parent))
                if (e.Id == ancestorId)
                    return true;
            return false;
        }

        /// <summary>
        /// What a user may do on an entry: the rules on the entry itself, then the inheritable rules
        /// of its parents up to one that stops inheritance, for the user and the groups it is in;
        /// denied flags win. Administrators may do everything.
        /// </summary>
        internal Credential Effective(User user, Entry entry)
        {
            if (user.Admin)
                return Credential.All;
            var ids = Ids(user);
            Credential allowed = 0, denied = 0;
            for (var e = entry; e != null; e = e.StopInheritance ? null : Find(e.Parent))
            {
                foreach (var r in e.Rules.Where(r => ids.Contains(r.ObjectId) && (e == entry || r.Inheritable)))
                {
                    allowed |= r.Allowed;
                    denied |= r.Denied;
                }
            }
            return allowed & ~denied;
        }

        /// <summary>The single flags of a credential value, as the client lists them.</summary>
        internal static Credential[] Split(Credential value) =>
            Enum.GetValues(typeof(Credential)).Cast<Credential>().Where(c => c != Credential.All && (value & c) == c).ToArray();

        /// <summary>The parents' names from the root down, e.g. \Projects\2024 (the entry's own name is not part).</summary>
        internal void Paths(Entry entry, out string path, out string guidPath)
        {
            path = "";
            guidPath = "";
            for (var e = Find(entry.Parent); e != null && e.Id != RootFolderId && e.Id != RootFieldGroupId; e = Find(e.Parent))
            {
                path = @"\" + e.Name + path;
                guidPath = @"\" + e.Id + guidPath;
            }
            if (path.Length == 0)
                path = guidPath = @"\";
        }

        internal static string Md5Hex(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }

    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public bool Admin { get; set; }
        public bool Disabled { get; set; }
        /// <summary>Locked users may not log in until an administrator unlocks them.</summary>
        public bool Locked { get; set; }
        /// <summary>The password policy by name (its minimal length holds for password changes).</summary>
        public string PasswordPolicyName { get; set; } = "DEFAULT";
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string Description { get; set; }
        public bool PasswordChangeForced { get; set; }
        public bool PasswordChangeDenied { get; set; }
        public DateTime Expires { get; set; }
        public Dictionary<string, string> EntityAttributes { get; set; }
        public UserManagementCustomId[] CustomIds { get; set; }
        /// <summary>When set, a login also needs a time-based code (RFC 6238) for this Base32 key.</summary>
        public bool SecondFactorRequired { get; set; }
        public string SecondFactorKey { get; set; }
        /// <summary>A key handed out at the first login with the second factor, until a code confirms it.</summary>
        internal string PendingSecondFactorKey { get; set; }
        /// <summary>Devices the user trusted after passing the second factor.</summary>
        public HashSet<string> TrustedDevices { get; } = new HashSet<string>();
    }

    public class PluginSetting
    {
        public string PlugIn { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>Ids of the users and groups in the group.</summary>
        public List<string> Members { get; } = new List<string>();
        public Dictionary<string, string> EntityAttributes { get; set; }
        public UserManagementCustomId[] CustomIds { get; set; }
    }

    public class Session
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public User User { get; set; }
        internal WebSocketChannel Notifications { get; set; }
    }

    internal class SavedKey
    {
        public User User { get; set; }
        public RSAParameters Key { get; set; }
    }

    public class Rule
    {
        public string ObjectId { get; set; }
        public Credential Allowed { get; set; }
        public Credential Denied { get; set; }
        public bool Inheritable { get; set; } = true;
    }

    /// <summary>
    /// A folder, file, field group or field. Files carry their working content and their versions,
    /// fields their type and configuration.
    /// </summary>
    public class Entry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
        public EntryType Type { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? Modified { get; set; }
        public string ModifiedBy { get; set; }
        public LockInfo Lock { get; set; }
        public bool StopInheritance { get; set; }
        public List<Rule> Rules { get; } = new List<Rule>();
        /// <summary>A link's target.</summary>
        public string LinkTo { get; set; }

        // Folders
        public FolderField[] Fields { get; set; } = new FolderField[0];
        public Dictionary<string, string> Configuration { get; set; } = new Dictionary<string, string>();

        // Files
        public byte[] Content { get; set; }
        public string Hash { get; set; }
        public string MaxVersion { get; set; } = "";
        public bool OnLastVersion { get; set; }
        public Dictionary<string, string> FieldValues { get; } = new Dictionary<string, string>();
        public List<FileVersion> Versions { get; } = new List<FileVersion>();
        public DateTime? Archived { get; set; }
        public DateTime? ExpirationDate { get; set; }

        // Fields
        public string FieldType { get; set; }
        public string Config { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class FileVersion
    {
        public string Version { get; set; }
        public byte[] Content { get; set; }
        public string Hash { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public Dictionary<string, string> FieldValues { get; set; }
    }
}
