/*
 * One named prefilter of a view, with a display name, an ERPViewInfo of its own and a
 * string-to-string Config map.
 */
namespace MelnoTec.ERP.Connection {
    using System.Collections.Generic;
    using MelnoTec.Common.Base;

    public class ERPViewPrefilter : BindableClass {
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

        /// <summary>
        /// May point at the ERPViewInfo that lists this prefilter in its Prefilters, closing a
        /// reference cycle.
        /// </summary>
        public ERPViewInfo ViewInfo {
            get {
                return GetProperty<ERPViewInfo>(nameof(ViewInfo));
            }

            set {
                SetProperty(value, nameof(ViewInfo));
            }
        }

        /// <summary>
        /// Keys and values are plain strings; nothing here fixes which keys exist or checks them
        /// beyond what Dictionary itself refuses.
        /// </summary>
        public Dictionary<string,string> Config {
            get {
                return GetProperty<Dictionary<string, string>>(nameof(Config));
            }

            set {
                SetProperty(value, nameof(Config));
            }
        }
    }
}
