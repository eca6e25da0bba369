/*
 * One named value of an exported entity, with FieldName as its key.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPExportProperty : BindableClass {
        public string FieldName {
            get {
                return this.GetProperty<string>(nameof(FieldName));
            }

            set {
                this.SetProperty(value, nameof(FieldName));
            }
        }

        /// <summary>
        /// A property carries a string Value and may also carry nested Entities, which lets
        /// ERPExportEntity and ERPExportProperty form a tree of any depth; nothing here makes the
        /// two exclusive.
        /// </summary>
        public string Value {
            get {
                return this.GetProperty<string>(nameof(Value));
            }

            set {
                this.SetProperty(value, nameof(Value));
            }
        }

        public ERPExportEntity[] Entities {
            get {
                return this.GetProperty<ERPExportEntity[]>(nameof(Entities));
            }

            set {
                this.SetProperty(value, nameof(Entities));
            }
        }
    }
}
