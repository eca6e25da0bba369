/*
 * One exported entity as a list of ERPExportProperty; since properties can hold entities again,
 * the two nest into a tree.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPExportEntity : BindableClass {
        public ERPExportProperty[] Properties {
            get {
                return GetProperty<ERPExportProperty[]>(nameof(Properties));
            }

            set {
                SetProperty(value, nameof(Properties));
            }
        }
    }
}
