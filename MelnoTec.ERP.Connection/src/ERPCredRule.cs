/*
 * Holds one credential rule: the object it targets, whether it is a management rule or disabled,
 * and four string sets of allowed and denied entries, split into the rule's own and those it
 * inherits. The sets are stored like other properties, so changing their contents in place
 * bypasses the setters; RaisePropertyChanged lets callers announce such changes by name.
 */
namespace MelnoTec.ERP.Connection {
    using System.Collections.Generic;
    using MelnoTec.Common.Base;

    public class ERPCredRule : BindableClass {
        public ERPCredObject Object {
            get {
                return GetProperty<ERPCredObject>(nameof(Object));
            }
            set {
                SetProperty(value, nameof(Object));
            }
        }

        public bool ManagementRule {
            get {
                return GetProperty<bool>(nameof(ManagementRule));
            }
            set {
                SetProperty(value, nameof(ManagementRule));
            }
        }

        public bool Disabled {
            get {
                return GetProperty<bool>(nameof(Disabled));
            }
            set {
                SetProperty(value, nameof(Disabled));
            }
        }

        /// <summary>
        /// Allowed and Denied may both hold the same string; no rule in this class decides which
        /// one wins.
        /// </summary>
        public HashSet<string> Allowed {
            get {
                return GetProperty<HashSet<string>>(nameof(Allowed));
            }
            set {
                SetProperty(value, nameof(Allowed));
            }
        }

        public HashSet<string> Denied {
            get {
                return GetProperty<HashSet<string>>(nameof(Denied));
            }
            set {
                SetProperty(value, nameof(Denied));
            }
        }

        public HashSet<string> InheritedAllowed {
            get {
                return GetProperty<HashSet<string>>(nameof(InheritedAllowed));
            }
            set {
                SetProperty(value, nameof(InheritedAllowed));
            }
        }

        public HashSet<string> InheritedDenied {
            get {
                return GetProperty<HashSet<string>>(nameof(InheritedDenied));
            }
            set {
                SetProperty(value, nameof(InheritedDenied));
            }
        }

        /// <summary>
        /// Public pass-through to RaisePropertiesChanged, taking the names of the properties to
        /// announce, for example after adding to Allowed in place.
        /// </summary>
        public void RaisePropertyChanged(params string[] props) {
            RaisePropertiesChanged(props);
        }

        /// <summary>
        /// Copies through the connection's MapTo, in the same way as ERPCredObject.Clone.
        /// </summary>
        public ERPCredRule Clone(ERPConnection conn) {
            return conn.MapTo<ERPCredRule, ERPCredRule>(this, false);
        }
    }
}
