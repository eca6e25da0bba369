/*
 * Turns an ERPStorageType into the CLR type that holds such values, using nullable forms for the
 * value types so they can also hold null.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    internal class ERPStorageTypeTypeMapper : TypeMapperBase<ERPStorageType, Type>
    {
        protected override Type Map(ERPStorageType source, IMapper mapper)
        {
            // ERPStorageType.Integer gives typeof(int?), and ERPStorageType.String gives
            // typeof(string).
            switch (source) {
                case ERPStorageType.String: return typeof(string);
                case ERPStorageType.Integer: return typeof(int?);
                case ERPStorageType.DateTime: return typeof(DateTime?);
                case ERPStorageType.Decimal: return typeof(decimal?);
                case ERPStorageType.Boolean: return typeof(bool?);

            }

            // Any value without a case falls through to here and is treated as text.
            return typeof(string);
        }
    }
}
