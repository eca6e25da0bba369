/*
 * Defines one export: its internal and display names, type id, version, a MultiExport flag, the
 * tree of fields to write, extra settings kept as a string, and a HasPostOperation flag.
 * ERPViewAction carries one of these in its ExportConfig property.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPExportConfig : BindableClass {
        public string InternalName {
            get {
                return GetProperty<string>(nameof(InternalName));
            }

            set {
                SetProperty(value, nameof(InternalName));
            }
        }
        /// <summary>
        /// InternalName and DisplayName are separate values; nothing here fills one from the other.
        /// </summary>
        public string DisplayName {
            get {
                return GetProperty<string>(nameof(DisplayName));
            }

            set {
                SetProperty(value, nameof(DisplayName));
            }
        }
        public string ExportTypeId {
            get {
                return GetProperty<string>(nameof(ExportTypeId));
            }

            set {
                SetProperty(value, nameof(ExportTypeId));
            }
        }
        public int Version {
            get {
                return GetProperty<int>(nameof(Version));
            }

            set {
                SetProperty(value, nameof(Version));
            }
        }
        public bool MultiExport {
            get {
                return GetProperty<bool>(nameof(MultiExport));
            }

            set {
                SetProperty(value, nameof(MultiExport));
            }
        }

        /// <summary>
        /// Top level of the field tree; each ERPExportField can hold SubFields of its own.
        /// </summary>
        public ERPExportField[] Fields {
            get {
                return GetProperty<ERPExportField[]>(nameof(Fields));
            }

            set {
                SetProperty(value, nameof(Fields));
            }
        }

        /// <summary>
        /// Kept as one raw string under its name as spelled; nothing here parses or checks it.
        /// </summary>
        public string AdditioanlConfigJson {
            get {
                return GetProperty<string>(nameof(AdditioanlConfigJson));
            }

            set {
                SetProperty(value, nameof(AdditioanlConfigJson));
            }
        }

		public bool HasPostOperation {
			get {
				return GetProperty<bool>(nameof(HasPostOperation));
			}

			set {
				SetProperty(value, nameof(HasPostOperation));
			}
		}
	}
}
