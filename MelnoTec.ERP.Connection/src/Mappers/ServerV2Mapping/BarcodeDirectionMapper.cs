/*
 * Converts BarcodeDirection values both ways between the ServerV2 enum and the same-named
 * Connection enum, through two plain enum mappers that each pass true to the shared base
 * constructor.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class ServerV2BarcodeDirectionMapper : EnumTypeMapperBase<ServerV2.BarcodeDirection, BarcodeDirection>
    {
        public ServerV2BarcodeDirectionMapper() : base(true)
        {

        }
    }

    internal class BarcodeDirectionMapper : EnumTypeMapperBase<BarcodeDirection, ServerV2.BarcodeDirection>
    {
        public BarcodeDirectionMapper() : base(true)
        {

        }
    }
}
