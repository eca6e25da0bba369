/*
 * Bundles what is known about one view: its configuration, columns, whether direct editing is on,
 * translation info, a user configuration string and prefilters.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    /// <summary>
    /// Besides its stored properties, the class fixes by nameof over ERPViewEntity the key names of
    /// a row's id and denied flag, so renaming those ERPViewEntity properties changes the constants
    /// with them.
    /// </summary>
    public class ERPViewInfo : BindableClass {
        /// <summary>
        /// The keys under which a view row (ERPViewEntity) carries its record id and its denied flag.
        /// </summary>
        public const string cBasisTableFullColumnName = nameof(ERPViewEntity.__Id), cPermissionDenied = nameof(ERPViewEntity.__PermissionDenied);

        public ERPViewConfiguration Configuration {
            get {
                return GetProperty<ERPViewConfiguration>(nameof(Configuration));
            }

            set {
                SetProperty(value, nameof(Configuration));
            }
        }

        public ERPViewColumn[] ViewColumns {
            get {
                return GetProperty<ERPViewColumn[]>(nameof(ViewColumns));
            }

            set {
                SetProperty(value, nameof(ViewColumns));
            }
        }

        /// <summary>
        /// Plain flag; this class does not check it against ViewColumns or any other setting.
        /// </summary>
        public bool DirectEdit {
            get {
                return GetProperty<bool>(nameof(DirectEdit));
            }

            set {
                SetProperty(value, nameof(DirectEdit));
            }
        }

        public ERPTranslationInfo TranslationInfo {
            get {
                return GetProperty<ERPTranslationInfo>(nameof(TranslationInfo));
            }

            set {
                SetProperty(value, nameof(TranslationInfo));
            }
        }

        public string UserConfiguration {
            get {
                return GetProperty<string>(nameof(UserConfiguration));
            }

            set {
                SetProperty(value, nameof(UserConfiguration));
            }
        }

        /// <summary>
        /// Each ERPViewPrefilter points back to an ERPViewInfo through its ViewInfo property, so
        /// the two can form a cycle that code walking or serialising them must allow for.
        /// </summary>
        public ERPViewPrefilter[] Prefilters {
            get {
                return GetProperty<ERPViewPrefilter[]>(nameof(Prefilters));
            }

            set {
                SetProperty(value, nameof(Prefilters));
            }
        }
    }
}
