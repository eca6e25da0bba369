/*
 * Identifies a translation of a view: the culture code, the id of the translation and a hash
 * string, as carried by ERPViewInfo.TranslationInfo.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPTranslationInfo : BindableClass {
        public string CultureCode {
            get {
                return GetProperty<string>(nameof(CultureCode));
            }

            set {
                SetProperty(value, nameof(CultureCode));
            }
        }

        public string TranslationId {
            get {
                return GetProperty<string>(nameof(TranslationId));
            }

            set {
                SetProperty(value, nameof(TranslationId));
            }
        }

        /// <summary>
        /// Hash is stored as given; nothing here computes or compares it.
        /// </summary>
        public string Hash {
            get {
                return GetProperty<string>(nameof(Hash));
            }

            set {
                SetProperty(value, nameof(Hash));
            }
        }
    }
}
