/*
 * Provides shared behaviour for credential objects whose identity values come from subclasses.
 * When a subclass reports IsEverybody, DisplayName and Description switch to fixed texts passed
 * through tr._. Ordering and equality share one comparison, and hashing uses Name alone, so
 * objects that compare equal also hash equally.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.Base.Credentials
{
    public abstract class CredentialObject : ICredentialObject
    {
        public abstract string Id { get; }
        public abstract CredentialObjectType Type { get; }

        public abstract string Name { get; set; }

        /// <summary>
        /// Setting DisplayName writes Name, so on an everybody object the set succeeds but the
        /// getter still returns the fixed text.
        /// </summary>
        public string DisplayName { get { return IsEverybody ? tr._("JEDER") : Name; } set { Name = value; } }

        public string Description { get { return IsEverybody ? tr._("Jeder Benutzer") : DescriptionString; } }

        public abstract string DescriptionString { get; }
        public abstract string Login { get; }
        public abstract string SourceName { get; }
        public abstract string SourceDisplayName { get; }
        public abstract bool IsEverybody { get; }

        /// <summary>
        /// Sorts by SourceName (null counts as empty), then Type, then Name, then Id. A null other
        /// sorts before this object. Example: with equal SourceName and Type, Names "a" and "b"
        /// give a negative result for "a".
        /// </summary>
        public int CompareTo(ICredentialObject other)
        {
            if (other == null)
                return 1;
            int res = (this.SourceName ?? "").CompareTo(other.SourceName ?? "");
            if (res == 0)
            {
                res = this.Type.CompareTo(other.Type);
            }
            if (res == 0)
            {
                res = this.Name.CompareTo(other.Name);
            }
            if (res == 0)
            {
                res = this.Id.CompareTo(other.Id);
            }
            return res;
        }
        public override bool Equals(object obj)
        {
            // Null, or anything that is not an ICredentialObject, makes CompareTo return 1, so
            // such an object is never equal.
            return CompareTo(obj as ICredentialObject) == 0;
        }
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as ICredentialObject);
        }
    }
}
