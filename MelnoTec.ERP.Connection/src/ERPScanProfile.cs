/*
 * Describes a named scan profile: its id, names and description, four behaviour flags, its
 * ERPScanConfig entries, its field assignments and an extra settings string. All values go through
 * BindableClass under their property names.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPScanProfile : BindableClass {
        public int Id {
            get {
                return GetProperty<int>(nameof(Id));
            }

            set {
                SetProperty(value, nameof(Id));
            }
        }

        /// <summary>
        /// Name and DisplayName are stored separately; nothing here derives one from the other.
        /// </summary>
        public string Name {
            get {
                return GetProperty<string>(nameof(Name));
            }

            set {
                SetProperty(value, nameof(Name));
            }
        }

        public string DisplayName {
            get {
                return GetProperty<string>(nameof(DisplayName));
            }

            set {
                SetProperty(value, nameof(DisplayName));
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

        /// <summary>
        /// AddToExistingEntry and DoOCR sit on the profile, while ERPScanConfig has its own DoOCR
        /// and CreateEntry; nothing in these classes resolves the overlap.
        /// </summary>
        public bool AddToExistingEntry {
            get {
                return GetProperty<bool>(nameof(AddToExistingEntry));
            }

            set {
                SetProperty(value, nameof(AddToExistingEntry));
            }
        }

        public bool DoOCR {
            get {
                return GetProperty<bool>(nameof(DoOCR));
            }

            set {
                SetProperty(value, nameof(DoOCR));
            }
        }

        /// <summary>
        /// IsBarcodeProfile and IsDirectProfile are independent bools; nothing here prevents both
        /// being true.
        /// </summary>
        public bool IsBarcodeProfile {
            get {
                return GetProperty<bool>(nameof(IsBarcodeProfile));
            }

            set {
                SetProperty(value, nameof(IsBarcodeProfile));
            }
        }

        public bool IsDirectProfile {
            get {
                return GetProperty<bool>(nameof(IsDirectProfile));
            }

            set {
                SetProperty(value, nameof(IsDirectProfile));
            }
        }

        /// <summary>
        /// The array is kept in the order given; this class neither sorts it nor filters out
        /// configs whose IsActive is false.
        /// </summary>
        public ERPScanConfig[] Configs {
            get {
                return GetProperty<ERPScanConfig[]>(nameof(Configs));
            }

            set {
                SetProperty(value, nameof(Configs));
            }
        }

        /// <summary>
        /// Each entry names a field and gives a Value or an Expression; see
        /// ERPScanProfileFieldAssignment.
        /// </summary>
        public ERPScanProfileFieldAssignment[] FieldAssignment {
            get {
                return GetProperty<ERPScanProfileFieldAssignment[]>(nameof(FieldAssignment));
            }

            set {
                SetProperty(value, nameof(FieldAssignment));
            }
        }

        /// <summary>
        /// Plain string, not parsed here.
        /// </summary>
        public string ExtendedConfiguration {
            get {
                return GetProperty<string>(nameof(ExtendedConfiguration));
            }

            set {
                SetProperty(value, nameof(ExtendedConfiguration));
            }
        }
    }
}
