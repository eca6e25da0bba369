/*
 * Describes one object that credential rules can target: its id, type, names, login and the source
 * it comes from, each stored through BindableClass by property name. ERPCredRule points at one of
 * these through its Object property, and copies are made through a connection rather than by the
 * class itself.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPCredObject : BindableClass {
        public string Id {
            get {
                return GetProperty<string>(nameof(Id));
            }
            set {
                SetProperty(value, nameof(Id));
            }
        }

        public CredObjectType Type {
            get {
                return GetProperty<CredObjectType>(nameof(Type));
            }
            set {
                SetProperty(value, nameof(Type));
            }
        }

        public string Name {
            get {
                return GetProperty<string>(nameof(Name));
            }
            set {
                SetProperty(value, nameof(Name));
            }
        }

        public string Description {
            get {
                return GetProperty<string>(nameof(Description));
            }
            set {
                SetProperty(value, nameof(Description));
            }
        }

        public string Login {
            get {
                return GetProperty<string>(nameof(Login));
            }
            set {
                SetProperty(value, nameof(Login));
            }
        }

        /// <summary>
        /// SourceName and SourceDisplayName are two separate values; nothing here derives one from
        /// the other.
        /// </summary>
        public string SourceName {
            get {
                return GetProperty<string>(nameof(SourceName));
            }
            set {
                SetProperty(value, nameof(SourceName));
            }
        }

        public string SourceDisplayName {
            get {
                return GetProperty<string>(nameof(SourceDisplayName));
            }
            set {
                SetProperty(value, nameof(SourceDisplayName));
            }
        }

        /// <summary>
        /// Produces the copy with the connection's MapTo from ERPCredObject to ERPCredObject, so
        /// how deep the copy goes is set by that mapping, and a connection must be at hand to
        /// clone.
        /// </summary>
        public ERPCredObject Clone(ERPConnection conn) {
            return conn.MapTo<ERPCredObject, ERPCredObject>(this, false);
        }
    }
}
