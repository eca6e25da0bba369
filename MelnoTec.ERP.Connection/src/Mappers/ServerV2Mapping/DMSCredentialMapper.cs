/*
 * Converts DMSCredential values both ways between the ServerV2 enum and the Connection enum, one
 * flags enum mapper per direction, each passing true to the base constructor.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class ServerV2DMSCredentialMapper : FlagsEnumeTypeMapperBase<ServerV2.DMSCredential, DMSCredential>
    {
        public ServerV2DMSCredentialMapper() : base(true)
        {

        }
    }

    internal class DMSCredentialMapper : FlagsEnumeTypeMapperBase<DMSCredential, ServerV2.DMSCredential>
    {
        public DMSCredentialMapper() : base(true)
        {

        }
    }
}
