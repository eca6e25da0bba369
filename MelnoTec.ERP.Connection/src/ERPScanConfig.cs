/*
 * Configures one entry of a scan profile: its template file, an IsActive flag, SkipPage,
 * CreateEntry and DoOCR flags, the ERPDialogField it is tied to, a scan reference, barcode text
 * with a pattern, and extra settings. ERPScanProfile holds several of these in its Configs array,
 * and every value goes through BindableClass by property name.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPScanConfig : BindableClass {

        /// <summary>
        /// Id and ScanRef are separate ints; nothing here links them.
        /// </summary>
        public int Id {
            get {
                return GetProperty<int>(nameof(Id));
            }

            set {
                SetProperty(value, nameof(Id));
            }
        }

        public string TemplateFile {
            get {
                return GetProperty<string>(nameof(TemplateFile));
            }

            set {
                SetProperty(value, nameof(TemplateFile));
            }
        }

        public bool IsActive {
            get {
                return GetProperty<bool>(nameof(IsActive));
            }

            set {
                SetProperty(value, nameof(IsActive));
            }
        }

        /// <summary>
        /// These flags, like IsActive, are independent; nothing here rules out any combination of
        /// them.
        /// </summary>
        public bool SkipPage {
            get {
                return GetProperty<bool>(nameof(SkipPage));
            }

            set {
                SetProperty(value, nameof(SkipPage));
            }
        }

        public bool CreateEntry {
            get {
                return GetProperty<bool>(nameof(CreateEntry));
            }

            set {
                SetProperty(value, nameof(CreateEntry));
            }
        }

        /// <summary>
        /// DoOCR also appears on ERPScanProfile; nothing here decides which of the two applies.
        /// </summary>
        public bool DoOCR {
            get {
                return GetProperty<bool>(nameof(DoOCR));
            }

            set {
                SetProperty(value, nameof(DoOCR));
            }
        }

        public ERPDialogField Field {
            get {
                return GetProperty<ERPDialogField>(nameof(Field));
            }

            set {
                SetProperty(value, nameof(Field));
            }
        }

        public int ScanRef {
            get {
                return GetProperty<int>(nameof(ScanRef));
            }

            set {
                SetProperty(value, nameof(ScanRef));
            }
        }

        public string ExtendedConfiguration {
            get {
                return GetProperty<string>(nameof(ExtendedConfiguration));
            }

            set {
                SetProperty(value, nameof(ExtendedConfiguration));
            }
        }

        /// <summary>
        /// Held as a plain string; nothing here checks that the path exists or combines it with
        /// TemplateFile.
        /// </summary>
        public string ApplicationRootDir {
            get {
                return GetProperty<string>(nameof(ApplicationRootDir));
            }

            set {
                SetProperty(value, nameof(ApplicationRootDir));
            }
        }

        public string Barcode {
            get {
                return GetProperty<string>(nameof(Barcode));
            }

            set {
                SetProperty(value, nameof(Barcode));
            }
        }

        /// <summary>
        /// BarcodeRegex is a string; nothing here compiles it or tests Barcode against it, so a bad
        /// pattern only shows when other code uses it.
        /// </summary>
        public string BarcodeRegex {
            get {
                return GetProperty<string>(nameof(BarcodeRegex));
            }

            set {
                SetProperty(value, nameof(BarcodeRegex));
            }
        }
    }
}
