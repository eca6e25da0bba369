/*
 * Base view row for data services: DataServiceKey makes __Id its key; __PermissionDenied flags
 * single rows.
 */
namespace MelnoTec.ERP.Connection {
    using System.Data.Services.Common;

    [DataServiceKey("__Id")]
    public class ERPViewEntity {
        public int __Id {
            get;
            set;
        }

        public bool __PermissionDenied {
            get;
            set;
        }
    }
}
