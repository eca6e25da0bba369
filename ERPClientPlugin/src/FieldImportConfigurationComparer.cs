/*
 * Compares field import configurations by value. Two configurations are equal when Expression,
 * FieldName and TableField all match. The hash adds the three members' hash codes, so equal
 * configurations get equal hashes.
 */
using System.Collections.Generic;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class FieldImportConfigurationComparer : IEqualityComparer<FieldImportConfiguration>
    {
        public bool Equals(FieldImportConfiguration x, FieldImportConfiguration y)
        {
            // Also makes two nulls equal.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }
            // Each member is compared with the != operator of its own type.
            if (x.Expression != y.Expression ||
                x.FieldName != y.FieldName ||
                x.TableField != y.TableField)
            {
                return false;
            }
            return true;
        }

        public int GetHashCode(FieldImportConfiguration obj)
        {
            // A null member adds 0. The sum is order-blind, so swapping two members' values gives
            // the same hash. Overflow wraps in the default unchecked context.
            return (obj.Expression?.GetHashCode() ?? 0) + (obj.FieldName?.GetHashCode() ?? 0) + (obj.TableField?.GetHashCode() ?? 0);
        }
    }
}
