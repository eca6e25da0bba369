/*
 * One field assignment in a scan profile, naming the target field and giving a value.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPScanProfileFieldAssignment : BindableClass {
        public string FieldName {
            get {
                return GetProperty<string>(nameof(FieldName));
            }

            set {
                SetProperty(value, nameof(FieldName));
            }
        }

        /// <summary>
        /// Value and Expression can both be set; this class does not say which takes precedence,
        /// nor does it evaluate the expression.
        /// </summary>
        public string Value {
            get {
                return GetProperty<string>(nameof(Value));
            }

            set {
                SetProperty(value, nameof(Value));
            }
        }

        public string Expression {
            get {
                return GetProperty<string>(nameof(Expression));
            }

            set {
                SetProperty(value, nameof(Expression));
            }
        }
    }
}
