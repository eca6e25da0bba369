/*
 * Copies a ConfVirtualGroupMember. Id, State and ExtendedConfiguration are assigned directly, and
 * Object is passed to mapper.Map as an ERPCredObject, the pairing ERPCredObjectERPCredObjectMapper
 * rebuilds field by field.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfVirtualGroupMember), typeof(ConfVirtualGroupMember))]
    internal class ConfVirtualGroupMemberCloneMapper : TypeMapperBase<ConfVirtualGroupMember, ConfVirtualGroupMember>
    {
        protected override ConfVirtualGroupMember Map(ConfVirtualGroupMember source, IMapper mapper)
        {
            // A null member maps to null, so ConfVirtualGroup copies keep null entries in Members.
            if (source == null) {
                return null;
            }
            var returnValue = new ConfVirtualGroupMember();
            returnValue.Id = source.Id;
            returnValue.State = source.State;
            returnValue.Object = mapper.Map<ERPCredObject, ERPCredObject>(source.Object);
            returnValue.ExtendedConfiguration = source.ExtendedConfiguration;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
