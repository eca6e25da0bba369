/*
 * One named server value with its current and allowed values, both as strings.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ServerInformationValue : BindableClass {
        public string Name {
            get {
                return GetProperty<string>(nameof(Name));
            }

            set {
                SetProperty(value, nameof(Name));
            }
        }

        public string CurrentValue {
            get {
                return GetProperty<string>(nameof(CurrentValue));
            }

            set {
                SetProperty(value, nameof(CurrentValue));
            }
        }

        /// <summary>
        /// Only stored; nothing here compares CurrentValue with it.
        /// </summary>
        public string AllowedValue {
            get {
                return GetProperty<string>(nameof(AllowedValue));
            }

            set {
                SetProperty(value, nameof(AllowedValue));
            }
        }
    }
}
