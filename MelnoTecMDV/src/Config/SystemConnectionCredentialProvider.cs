using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.Base.Credentials;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using Credential = MelnoTec.DMS.Connection.Types.Credential;

namespace TorroNix.Config
{
    /// <summary>A DMS user or group as the rights editor sees it.</summary>
    internal class CredObjectWrapper : CredentialObject
    {
        public CredObjectWrapper(CredObject o) => Source = o;

        public CredObject Source { get; }
        public override string Id => Source.Id;
        /// <summary>
        /// The cast maps by number, so both enums must keep the same numeric values.
        /// </summary>
        public override CredentialObjectType Type => (CredentialObjectType)(int)Source.Type;
        /// <summary>
        /// A name set here overrides the source's info name without changing the source.
        /// </summary>
        public override string Name { get => m_name ?? Source.GetInfoName(); set => m_name = value; }
        private string m_name;
        public override string DescriptionString => Source.GetDescription();
        public override string Login => Source.Login;
        public override string SourceName => Source.SourceName;
        public override string SourceDisplayName => Source.SourceDisplayName;
        /// <summary>The DMS's objects carry no mark for "all users" that the client could read.</summary>
        public override bool IsEverybody => false;
    }

    /// <summary>DMS rules (CredRule: per user/group, own or inherited) turned into the editor's rules and back.</summary>
    internal abstract class CredRulesProviderBase : ICredentialProvider
    {
        protected CredRulesProviderBase(SystemConnection connection) => Connection = connection;

        protected SystemConnection Connection { get; }

        private CredObjectWrapper[] m_objects;

        public abstract bool AcquireLock();
        public abstract void ReleaseLock();
        public abstract IEnumerable<ICredentialInfo> GetCredentialInfos();
        public abstract bool UseInheritance();
        public abstract string GetName();
        protected abstract CredRule[] ReadRules();
        protected abstract void WriteRules(CredRule[] rules);

        /// <summary>
        /// Fetched once per provider and cached. A null result is cached as an empty list.
        /// </summary>
        public IEnumerable<ICredentialObject> GetCredentialObjects()
            => m_objects ??= (Connection.GetCredObjects(null, CredObjectType.User, CredObjectType.Group, CredObjectType.VirtualGroup) ?? new CredObject[0]).Select(a => new CredObjectWrapper(a)).ToArray();

        public IEnumerable<ICredentialRule> GetCredentialRules()
        {
            var result = new List<CredentialRule>();
            // Rules without an object are skipped. All DMS rules for one object id, own and
            // inherited, merge into one editor rule.
            foreach (var group in (ReadRules() ?? new CredRule[0]).Where(a => a.Object != null).GroupBy(a => a.Object.Id))
            {
                // Source names and the read-only mark come from the group's first rule.
                var rule = new CredentialRule { Object = new CredObjectWrapper(group.First().Object), SourceName = group.First().SourceName, SourceDisplayName = group.First().SourceDisplayName, IsReadOnly = group.First().Object.ReadOnly };
                foreach (var r in group)
                {
                    // Inherited rights fill the inherited lists, and own rights fill the editable
                    // ones.
                    foreach (var a in Names(r.Allowed)) (r.Inherited ? rule.InheritedAllowed : rule.Allowed).Add(a);
                    foreach (var d in Names(r.Denied)) (r.Inherited ? rule.InheritedDenied : rule.Denied).Add(d);
                }
                result.Add(rule);
            }
            return result;
        }

        public void SetCredentialRules(IEnumerable<ICredentialRule> rules) => WriteRules(ToCredRules(rules));

        /// <summary>
        /// Only own rights are written, and a rule with nothing allowed or denied is dropped. So an
        /// object with only inherited rights produces no CredRule. An object not taken from the DMS
        /// list gets a new CredObject carrying only id, name and type.
        /// </summary>
        internal static CredRule[] ToCredRules(IEnumerable<ICredentialRule> rules)
            => rules.Where(a => a.Allowed.Count > 0 || a.Denied.Count > 0).Select(a => new CredRule
            {
                Object = (a.Object as CredObjectWrapper)?.Source ?? new CredObject { Id = a.Object.Id, Name = a.Object.Name, Type = (CredObjectType)(int)a.Object.Type },
                Allowed = Rights(a.Allowed),
                Denied = Rights(a.Denied),
                Inheritable = true,
                SourceName = a.SourceName,
                SourceDisplayName = a.SourceDisplayName,
            }).ToArray();

        /// <summary>The names of the single rights in these (a right given as several bits counts as each of them).</summary>
        private static IEnumerable<string> Names(Credential[] rights)
            => (rights ?? new Credential[0]).SelectMany(r => Enum.GetValues(typeof(Credential)).Cast<Credential>().Where(c => c != Credential.All && IsSingleBit(c) && (r & c) == c)).Distinct().Select(a => a.ToString());

        /// <summary>
        /// Names that are not Credential members are dropped without error.
        /// </summary>
        private static Credential[] Rights(IEnumerable<string> names)
            => names.Select(n => Enum.TryParse(n, out Credential c) ? c : (Credential?)null).Where(a => a != null).Select(a => a.Value).ToArray();

        /// <summary>A DMS right as a column of the rights editor: its enum name, a caption.</summary>
        protected static ICredentialInfo Info(Credential right, string displayName) => new CredentialInfo { Name = right.ToString(), DisplayName = displayName };

        /// <summary>
        /// A power of two: c &amp; (c - 1) clears the lowest set bit. Example: 8 &amp; 7 = 0
        /// counts, 12 &amp; 11 = 8 does not, and 0 fails c &gt; 0.
        /// </summary>
        private static bool IsSingleBit(Credential c) => c > 0 && ((long)c & ((long)c - 1)) == 0;
    }

    /// <summary>
    /// The server's own rules (who may log in, manage users, change rights, ...): the "Credentials" page of the
    /// server's configuration, under the server's named lock.
    /// </summary>
    internal class SystemConnectionCredentialProvider : CredRulesProviderBase
    {
        private EntryLock m_lock;

        public SystemConnectionCredentialProvider(SystemConnection connection) : base(connection) { }

        public override bool AcquireLock()
        {
            // The lock is requested once and then reused. A null result reports failure, and the
            // next call asks again.
            m_lock ??= Connection.AcquireNamedLock("credentials");
            return m_lock != null;
        }

        public override void ReleaseLock()
        {
            // Does nothing if no lock is held. Afterwards AcquireLock asks the server anew.
            m_lock?.Release(false);
            m_lock = null;
        }

        /// <summary>
        /// The captions are German source texts, translated through tr._.
        /// </summary>
        public override IEnumerable<ICredentialInfo> GetCredentialInfos() => new[]
        {
            Info(Credential.Login, tr._("Anmelden")),
            Info(Credential.UserManagement, tr._("Benutzerverwaltung")),
            Info(Credential.ChangeServerCredentials, tr._("Serverrechte ändern")),
            Info(Credential.ChangeDMSParameters, tr._("DMS-Parameter ändern")),
            Info(Credential.ModifyFields, tr._("Felder verwalten")),
            Info(Credential.CustomArchiveTimespan, tr._("Archivfrist wählen")),
            Info(Credential.DropLocks, tr._("Sperren aufheben")),
            Info(Credential.Favorites, tr._("Favoriten verwalten")),
            Info(Credential.ImpersonateUser, tr._("Als Benutzer handeln")),
        };

        /// <summary>
        /// Server rules have no parent to inherit from.
        /// </summary>
        public override bool UseInheritance() => false;

        public override string GetName() => Connection.Name;

        protected override CredRule[] ReadRules() => Connection.ContentConnection.GetConnectionRules();

        protected override void WriteRules(CredRule[] rules) => Connection.ContentConnection.SaveConnectionRules(rules);
    }

    /// <summary>
    /// The rules of the entries of the properties dialog (files or folders): read from the first entry, written to
    /// every entry's object model (which saves them with the dialog).
    /// </summary>
    internal class ItemsCredentialProvider : CredRulesProviderBase
    {
        private readonly ICredentialPropertiesObjectModel[] m_items;
        private readonly bool m_folder;
        private readonly bool m_inheritance;

        public ItemsCredentialProvider(SystemConnection connection, ICredentialPropertiesObjectModel[] items, bool folder, bool inheritance) : base(connection)
        {
            m_items = items;
            m_folder = folder;
            m_inheritance = inheritance;
        }

        /// <summary>
        /// There is nothing to lock, because the rules are saved with the properties dialog.
        /// </summary>
        public override bool AcquireLock() => true;

        public override void ReleaseLock() { }

        public override IEnumerable<ICredentialInfo> GetCredentialInfos()
        {
            var list = new List<ICredentialInfo>();
            // The folder rights are offered only for folders.
            if (m_folder)
            {
                list.Add(Info(Credential.ReadFolder, tr._("Ordner lesen")));
                list.Add(Info(Credential.ModifyFolder, tr._("Ordner ändern")));
                list.Add(Info(Credential.Create, tr._("Dateien anlegen")));
            }
            list.Add(Info(Credential.Read, tr._("Lesen")));
            list.Add(Info(Credential.Write, tr._("Ändern")));
            list.Add(Info(Credential.Version, tr._("Version")));
            list.Add(Info(Credential.Archive, tr._("Archivieren")));
            list.Add(Info(Credential.Delete, tr._("Löschen")));
            list.Add(Info(Credential.Destroy, tr._("Versionen löschen")));
            list.Add(Info(Credential.ChangePermissions, tr._("Rechte ändern")));
            return list;
        }

        public override bool UseInheritance() => m_inheritance;

        public override string GetName() => tr._("Berechtigungen");

        /// <summary>
        /// Only the first entry is read, so with several entries the editor shows the first entry's
        /// rules.
        /// </summary>
        protected override CredRule[] ReadRules() => m_items.FirstOrDefault()?.CredRules ?? new CredRule[0];

        protected override void WriteRules(CredRule[] rules)
        {
            // Each entry keeps its own inherited rules, and only its own rules are replaced by the
            // edited set.
            foreach (var item in m_items)
                item.CredRules = rules.Concat((item.CredRules ?? new CredRule[0]).Where(a => a.Inherited)).ToArray();
        }
    }
}
