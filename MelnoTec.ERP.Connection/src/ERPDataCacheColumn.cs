/*
 * Describes one column of a data cache: the field it holds and its ERPStorageType, which
 * ERPTypeExtensions.ToType can turn into a CLR Type through a connection.
 */
using MelnoTec.Common.Base;

namespace MelnoTec.ERP.Connection {
    public class ERPDataCacheColumn : BindableClass {
        public string FieldName {
            get {
                return this.GetProperty<string>(nameof(FieldName));
            }

            set {
                this.SetProperty(value, nameof(FieldName));
            }
        }

        public ERPStorageType StorageType {
            get {
                return this.GetProperty<ERPStorageType>(nameof(StorageType));
            }

            set {
                this.SetProperty(value, nameof(StorageType));
            }
        }
    }
}
