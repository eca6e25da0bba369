/*
 * Copies export dependency records between the client model and ServerV2 in both directions. Both
 * mappers move the same three values (package name, version and export ID) and need no nested
 * mapping.
 */
using MelnoTec.Mapping.Abstractions;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportDependency), typeof(ServerV2.MgmtExportDependency))]
    class MgmtExportDependencyMapper : TypeMapperBase<MgmtExportDependency, ServerV2.MgmtExportDependency>
    {
        protected override ServerV2.MgmtExportDependency Map(MgmtExportDependency source, IMapper mapper)
        {
            // A null dependency gives null rather than an empty object.
            if (source is null)
                return null;
            return new ServerV2.MgmtExportDependency
            {
                PackageName = source.PackageName,
                Version = source.Version,
                ExportID = source.ExportID
            };
        }
    }

    /// <summary>
    /// Reverse of the mapper above: turns a ServerV2 dependency into the client type with the same
    /// three values.
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.MgmtExportDependency), typeof(MgmtExportDependency))]
    class MgmtExportDependencyMapper1 : TypeMapperBase<ERP.Connection.ServerV2.MgmtExportDependency, MgmtExportDependency>
    {
        protected override MgmtExportDependency Map(ERP.Connection.ServerV2.MgmtExportDependency source, IMapper mapper)
        {
            if (source is null)
                return null;
            return new MgmtExportDependency
            {
                PackageName = source.PackageName,
                Version = source.Version,
                ExportID = source.ExportID
            };
        }
    }
}
