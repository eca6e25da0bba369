/*
 * Converts this library's ExportEntitiesSubSet into the ServerV2 type of the same name. Map copies
 * DisplayName, maps each entity through the shared IMapper into a new array, and then calls
 * AfterMapping to fill Properties. A null source gives null.
 */
using System.Linq;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(ExportEntitiesSubSet), typeof(MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet), IgnoredMembers = new string[] { "Properties" })]
internal class ExportEntitiesSubSetMapper
    : TypeMapperBase<ExportEntitiesSubSet, MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet>
{
    private void AfterMapping(ExportEntitiesSubSet source, MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet destination, IMapper mapper)
    {
        // Properties is listed under IgnoredMembers, so it is built here instead: the keys stay
        // the same and each value is mapped to the ServerV2 property type, while a null dictionary
        // stays null.
        destination.Properties = source.Properties?.ToDictionary(kvp => kvp.Key, kvp => mapper.Map<ERPExportEntityProperty, MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty>(kvp.Value));
    }

    protected override MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet? Map(ExportEntitiesSubSet? source, IMapper mapper)
    {
        if (source is null)
            return null;

        var destination = new MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet
        {
            DisplayName = source.DisplayName,
            Entities = source.Entities?.Select(a => mapper.Map<ERPExportEntity, MelnoTec.ERP.Connection.ServerV2.ERPExportEntity>(a)).ToArray(),
        };
        AfterMapping(source, destination, mapper);
        return destination;
    }
}
