/*
 * Holds the layout of what can be shown as three flat arrays: applications, view groups and views.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPViewStructure : BindableClass {
        /// <summary>
        /// This class keeps no links between the three arrays and does not check that their entries
        /// match up.
        /// </summary>
        public ERPApplication[] Applications {
            get {
                return GetProperty<ERPApplication[]>(nameof(Applications));
            }

            set {
                SetProperty(value, nameof(Applications));
            }
        }

        public ERPViewGroup[] ViewGroups {
            get {
                return GetProperty<ERPViewGroup[]>(nameof(ViewGroups));
            }

            set {
                SetProperty(value, nameof(ViewGroups));
            }
        }

        public ERPView[] Views {
            get {
                return GetProperty<ERPView[]>(nameof(Views));
            }

            set {
                SetProperty(value, nameof(Views));
            }
        }
    }
}
