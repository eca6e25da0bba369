/*
 * Converts ColumnState values both ways between the ServerV2 enum and the Connection enum, using
 * the flags enum mapper base rather than the plain enum base; both constructors pass true.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class ServerV2ColumnStateMapper : FlagsEnumeTypeMapperBase<ServerV2.ColumnState, ColumnState>
    {
        public ServerV2ColumnStateMapper() : base(true)
        {

        }
    }

    internal class ColumnStateMapper : FlagsEnumeTypeMapperBase<ColumnState, ServerV2.ColumnState>
    {
        public ColumnStateMapper() : base(true)
        {

        }
    }
}
