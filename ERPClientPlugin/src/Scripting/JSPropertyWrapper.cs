using Microsoft.ClearScript;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
    /// <summary>
    /// Die Klasse <see cref="JSPropertyWrapper"/> ist eine Hilfeklasse für JSObject Wrapper.
    /// Kapselt einen Eigenschaft des Objects.
    /// </summary>
    [NoDefaultScriptAccess]
    public abstract class JSPropertyWrapper {
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        protected JSPropertyWrapper() {

        }

        /// <summary>
        /// These overrides only forward to object and keep reference equality and the default hash
        /// and string.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            return base.ToString();
        }
    }
}
