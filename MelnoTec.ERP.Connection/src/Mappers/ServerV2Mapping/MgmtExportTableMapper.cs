/*
 * Maps export table definitions between the client model and ServerV2 in both directions. Each
 * table carries a field name, a display name and a list of fields. The field list is converted
 * element by element through the injected mapper using the export field mappings.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Maps V2 server table definitions to client configuration tables
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportTable), typeof(ServerV2.MgmtExportTable))]
    class MgmtExportTableMapper : TypeMapperBase<MgmtExportTable, ServerV2.MgmtExportTable>
    {
        protected override ServerV2.MgmtExportTable Map(MgmtExportTable source, IMapper mapper)
        {
            if (source is null)
                return null;
            // A null field list stays null and an empty one stays empty, so missing fields are not
            // turned into an empty table.
            return new ServerV2.MgmtExportTable
            {
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Fields = source.Fields?.Select(a => mapper.Map<MgmtExportField, ServerV2.MgmtExportField>(a)).ToArray()
            };
        }
    }

    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.MgmtExportTable), typeof(MgmtExportTable))]
    class MgmtExportTableMapper1 : TypeMapperBase<ServerV2.MgmtExportTable, MgmtExportTable>
    {
        /// <summary>
        /// Server-to-client direction: a null table maps to null, and its fields go back through
        /// the client field mapping.
        /// </summary>
        protected override MgmtExportTable Map(ServerV2.MgmtExportTable source, IMapper mapper)
        {
            if (source is null)
                return null;
            return new MgmtExportTable
            {
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Fields = source.Fields?.Select(a => mapper.Map<ERP.Connection.ServerV2.MgmtExportField, MgmtExportField>(a)).ToArray()

            };
        }
    }
}
