/*
 * Copies a MgmtPermissionRule by assigning Permission, Deny and Condition from the source to a new
 * instance of the same type, returning null for a null source.
 */
namespace MelnoTec.ERP.Connection.Mappers
{
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtPermissionRule), typeof(global::MelnoTec.ERP.Connection.MgmtPermissionRule))]
    internal class MgmtPermissionRuleMgmtPermissionRuleMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtPermissionRule, global::MelnoTec.ERP.Connection.MgmtPermissionRule>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtPermissionRule Map(global::MelnoTec.ERP.Connection.MgmtPermissionRule source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtPermissionRule()
            {
                // Condition is assigned as it stands and is not evaluated during mapping.
                Permission = source.Permission,
                Deny = source.Deny,
                Condition = source.Condition
            };
        }
    }
}
