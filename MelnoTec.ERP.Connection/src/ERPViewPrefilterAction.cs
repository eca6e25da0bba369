/*
 * Ties a prefilter name to an entity and a set of ERPViewActions.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPViewPrefilterAction : BindableClass {
        public string Name {
            get {
                return GetProperty<string>(nameof(Name));
            }

            set {
                SetProperty(value, nameof(Name));
            }
        }

        public ERPEntity Entity {
            get {
                return GetProperty<ERPEntity>(nameof(Entity));
            }

            set {
                SetProperty(value, nameof(Entity));
            }
        }

        /// <summary>
        /// Typed as ERPViewActions, not as an array of ERPViewAction; nothing here links Name to an
        /// ERPViewPrefilter.
        /// </summary>
        public ERPViewActions FilterActions {
            get {
                return GetProperty<ERPViewActions>(nameof(FilterActions));
            }

            set {
                SetProperty(value, nameof(FilterActions));
            }
        }

    }
}
