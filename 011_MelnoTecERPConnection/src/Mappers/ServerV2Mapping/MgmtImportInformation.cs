using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtImportInformation), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation))]
    internal partial class MgmtImportInformationMapper : TypeMapperBase<MgmtImportInformation, MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation>
    {
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation), typeof(MgmtImportInformation), IgnoredMembers = new[] { "IsReadonly" })]
    internal partial class MgmtImportInformationMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation, MgmtImportInformation>
    {
        // IsReadonly is excluded from the generated copy because the names differ in case
        // (IsReadOnly vs IsReadonly), so it is set by hand here.
        private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation source, MgmtImportInformation destination, IMapper mapper)
        {
            // The reverse mapper has no such hook, so this flag does not travel back to the server
            // type.
            destination.IsReadonly = source.IsReadOnly;
        }
    }
}
