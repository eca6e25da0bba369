/*
 * Maps an ERPStorageType to a CLR Type through the given connection's MapTo.
 */
namespace MelnoTec.ERP.Connection {
    using System;

    public static class ERPTypeExtensions {
        public static Type ToType(this ERPStorageType st, ERPConnection conn) {
            return conn.MapTo<ERPStorageType, Type>(st, false);
        }
    }
}
