/*
 * Builds a new ERPCredObject holding the same seven field values as the source; nothing is passed
 * to the mapper.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    internal class ERPCredObjectERPCredObjectMapper : TypeMapperBase<ERPCredObject, ERPCredObject>
    {
        protected override ERPCredObject Map(ERPCredObject source, IMapper mapper)
        {
            // There is no null check, so source must be non-null; a null source throws
            // NullReferenceException at the first property read.
            return new ERPCredObject
            {
                Description = source.Description,
                Id = source.Id,
                Login = source.Login,
                Name = source.Name,
                SourceDisplayName = source.SourceDisplayName,
                SourceName = source.SourceName,
                Type = source.Type,
            };
        }
    }
}
