/*
 * Converts a ServerV2 ExportEntitiesSubSet back into this library's type, the reverse of
 * ExportEntitiesSubSetMapper. DisplayName is copied, each entity is mapped through the shared
 * IMapper into a new array, and AfterMapping then rebuilds Properties. A null source gives null.
 */
using System.Linq;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet), typeof(ExportEntitiesSubSet), IgnoredMembers = new string[] { "Properties" })]
internal class ExportEntitiesSubSetMapper1
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet, ExportEntitiesSubSet>
{
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet source, ExportEntitiesSubSet destination, IMapper mapper)
    {
        // Properties is excluded by IgnoredMembers and filled here instead, keeping each key and
        // mapping each value to this library's property type; a null dictionary stays null.
        destination.Properties = source.Properties?.ToDictionary(kvp => kvp.Key, kvp => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty, ERPExportEntityProperty>(kvp.Value));
    }

    protected override ExportEntitiesSubSet? Map(MelnoTec.ERP.Connection.ServerV2.ExportEntitiesSubSet? source, IMapper mapper)
    {
        if (source is null)
            return null;

        var destination = new ExportEntitiesSubSet
        {
            DisplayName = source.DisplayName,
            Entities = source.Entities?.Select(a => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPExportEntity, ERPExportEntity>(a)).ToArray(),
        };
        AfterMapping(source, destination, mapper);
        return destination;
    }
}
