/*
 * Plain holder tying a resource and a CredObject to the credentials allowed and denied on it, as
 * passed to SaveCredRules and returned by GetConnectionRules. Inherited and Inheritable are only
 * stored flags here; no inheritance logic lives in this class.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    public class CredRule
    {
        private string resourceId;
        private CredObject credObject;
        /// <summary>
        /// Allowed and Denied are independent arrays: nothing here keeps a credential out of both,
        /// and either may be null.
        /// </summary>
        private Credential[] allowed;
        private Credential[] denied;
        private bool inherited;
        private bool inheritable;
        private string sourceName;
        private string sourceDisplayName;

        public string ResourceId
        {
            get { return this.resourceId; }
            set { this.resourceId = value; }
        }

        public CredObject Object
        {
            get { return this.credObject; }
            set { this.credObject = value; }
        }

        public Credential[] Allowed
        {
            get { return this.allowed; }
            set { this.allowed = value; }
        }

        public Credential[] Denied
        {
            get { return this.denied; }
            set { this.denied = value; }
        }

        public bool Inherited
        {
            get { return this.inherited; }
            set { this.inherited = value; }
        }

        public bool Inheritable
        {
            get { return this.inheritable; }
            set { this.inheritable = value; }
        }

        /// <summary>
        /// Only the two source properties carry DataMember, and the class itself has no
        /// DataContract attribute.
        /// </summary>
        [DataMember]
        public string SourceName
        {
            get { return this.sourceName; }
            set { this.sourceName = value; }
        }

        [DataMember]
        public string SourceDisplayName
        {
            get { return this.sourceDisplayName; }
            set { this.sourceDisplayName = value; }
        }
    }
}
