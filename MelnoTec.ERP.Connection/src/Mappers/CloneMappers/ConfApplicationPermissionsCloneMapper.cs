/*
 * Produces a copy of a ConfApplicationPermissions. ApplicationId and ConfigurationId are assigned
 * directly. The permission groups, virtual groups and root item each go to mapper.Map with the
 * same source and target type. Those are the pairings ConfPermissionGroupCloneMapper,
 * ConfVirtualGroupCloneMapper and CredDescriptionObjectCloneMapper are declared for.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfApplicationPermissions), typeof(ConfApplicationPermissions))]
    internal class ConfApplicationPermissionsCloneMapper : TypeMapperBase<ConfApplicationPermissions, ConfApplicationPermissions>
    {
        protected override ConfApplicationPermissions Map(ConfApplicationPermissions source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new ConfApplicationPermissions();
            returnValue.ApplicationId = source.ApplicationId;
            returnValue.ConfigurationId = source.ConfigurationId;
            // The null-conditional keeps a null collection null rather than turning it into an
            // empty array; three source groups give a new array of three mapped groups.
            returnValue.PermissionGroups = source.PermissionGroups?.Select(a => mapper.Map<ConfPermissionGroup, ConfPermissionGroup>(a)).ToArray();
            returnValue.VirtualGroups = source.VirtualGroups?.Select(a => mapper.Map<ConfVirtualGroup, ConfVirtualGroup>(a)).ToArray();
            returnValue.RootItem = mapper.Map<CredDescriptionObject, CredDescriptionObject>(source.RootItem);
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
