using MelnoTec.Mapping.Abstractions;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Implements a the mapping between Server MgmtElementTypes and Incoming V2 MgmtElementtypes.
    /// </summary>
    class MgmtElementTypesMapper : FlagsEnumeTypeMapperBase<MgmtElementTypes, ServerV2.MgmtElementTypes>
    {
        /// <summary>
        /// The false argument is handed to the flags enum base unchanged; its meaning is defined by
        /// that base class.
        /// </summary>
        public MgmtElementTypesMapper() : base(false)
        {
        }
    }
}
