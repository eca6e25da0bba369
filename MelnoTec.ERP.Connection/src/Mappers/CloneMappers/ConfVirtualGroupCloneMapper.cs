/*
 * Copies a ConfVirtualGroup. Its id, state, names, description and ExtendedConfiguration are
 * assigned directly, and each member goes to mapper.Map as a ConfVirtualGroupMember, the pairing
 * ConfVirtualGroupMemberCloneMapper is declared for.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfVirtualGroup), typeof(ConfVirtualGroup))]
    internal class ConfVirtualGroupCloneMapper : TypeMapperBase<ConfVirtualGroup, ConfVirtualGroup>
    {
        protected override ConfVirtualGroup Map(ConfVirtualGroup source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new ConfVirtualGroup();
            returnValue.Id = source.Id;
            returnValue.State = source.State;
            returnValue.Name = source.Name;
            returnValue.DisplayName = source.DisplayName;
            returnValue.Description = source.Description;
            // ExtendedConfiguration is assigned, not mapped, so the copy holds the same value as
            // the source.
            returnValue.ExtendedConfiguration = source.ExtendedConfiguration;
            returnValue.Members = source.Members?.Select(a => mapper.Map<ConfVirtualGroupMember, ConfVirtualGroupMember>(a)).ToArray();
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
