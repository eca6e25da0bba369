namespace MelnoTec.DMS.ClientPlugin.Base.Credentials
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using MelnoTec.DMS.ClientPlugin.API.Credentials;

    /// <summary>
    /// Holds one access rule for an object: privileges granted and refused directly, those taken
    /// over from a parent, and those overridden for children.
    /// </summary>
    public class CredentialRule : ICredentialRule
    {
        /// <summary>
        /// Whether the rule may be edited is only recorded here; nothing in this class stops
        /// changes to the collections.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// SourceDisplayName is kept apart from this so callers can show a translated name.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the source display name (the translated name if available).
        /// </summary>
        public string SourceDisplayName { get; set; }

        /// <summary>
        /// Gets the allowed privileges.
        /// </summary>
        /// <value>
        /// The allowed.
        /// </value>
        public ICollection<string> Allowed { get; private set; }

        /// <summary>
        /// Gets the denied privileges.
        /// </summary>
        /// <value>
        /// The denied.
        /// </value>
        public ICollection<string> Denied { get; private set; }

        /// <summary>
        /// Gets the inherited allowed.
        /// </summary>
        /// <value>
        /// The inherited allowed.
        /// </value>
        public ICollection<string> InheritedAllowed { get; private set; }

        /// <summary>
        /// Gets the inherited denied.
        /// </summary>
        /// <value>
        /// The inherited denied.
        /// </value>
        public ICollection<string> InheritedDenied { get; private set; }

        /// <summary>
        /// Gets or sets the object.
        /// </summary>
        /// <value>
        /// The object.
        /// </value>
        public ICredentialObject Object { get; set; }

        /// <summary>
        /// Gets the hand down allowed.
        /// Hand allow means, this is allowed in parent but not in child. (Override)
        /// </summary>
        /// <value>
        /// The hand done allowed.
        /// </value>
        public ICollection<string> HandDownAllowed { get; private set; }

        /// <summary>
        /// Gets the hand down denied.
        /// Hand deny means, this is denied in parent but not in child. (Override)
        /// </summary>
        /// <value>
        /// The hand done denied.
        /// </value>
        public ICollection<string> HandDownDenied { get; private set; }

        public CredentialRule()
        {
            // Each set starts empty, so code reading a rule never meets a null collection. The
            // setters are private, so callers can change what a set holds but cannot swap the set
            // itself.
            this.Allowed = new HashSet<string>();
            // Being a HashSet, each collection ignores a privilege name added twice and compares
            // names case-sensitively.
            this.Denied = new HashSet<string>();

            this.InheritedAllowed = new HashSet<string>();
            this.InheritedDenied = new HashSet<string>();

            this.HandDownAllowed = new HashSet<string>();
            this.HandDownDenied = new HashSet<string>();
        }
    }
}
