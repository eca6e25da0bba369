/*
 * Describes one field in an export: its name, the table column it reads, an expression, and
 * optional child fields.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPExportField : BindableClass {
        public string Name {
            get {
                return GetProperty<string>(nameof(Name));
            }

            set {
                SetProperty(value, nameof(Name));
            }
        }

        public string TableColumnName {
            get {
                return GetProperty<string>(nameof(TableColumnName));
            }

            set {
                SetProperty(value, nameof(TableColumnName));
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

        /// <summary>
        /// Makes the type recursive; nothing here sets a default, so code walking the tree should
        /// allow for a missing SubFields array as well as an empty one.
        /// </summary>
        public ERPExportField[] SubFields {
            get {
                return GetProperty<ERPExportField[]>(nameof(SubFields));
            }

            set {
                SetProperty(value, nameof(SubFields));
            }
        }
    }
}
