/*
 * Copies a ConfPermissionRule by assigning Permission, Deny and Condition to a new instance; none
 * of them is passed to the mapper.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfPermissionRule), typeof(ConfPermissionRule))]
    internal class ConfPermissionRuleCloneMapper : TypeMapperBase<ConfPermissionRule, ConfPermissionRule>
    {
        protected override ConfPermissionRule Map(ConfPermissionRule source, IMapper mapper)
        {
            // A null rule maps to null, so a Rules array with null entries keeps them in the same
            // positions.
            if (source == null) {
                return null;
            }
            var returnValue = new ConfPermissionRule();
            returnValue.Permission = source.Permission;
            returnValue.Deny = source.Deny;
            returnValue.Condition = source.Condition;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
