namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a single permission rule. Deny is taken over as it stands, so a deny rule stays a
    /// deny rule in the copy.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtPermissionRule), typeof(global::MgmtPermissionRule))]
    internal class MgmtPermissionRuleMgmtPermissionRuleMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtPermissionRule, global::MgmtPermissionRule>
    {
        protected override global::MgmtPermissionRule Map(global::MgmtPermissionRule source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtPermissionRule()
            {
                Permission = source.Permission,
                Deny = source.Deny,
                Condition = source.Condition
            };
        }
    }
}
