/*
 * Builds a new ERPCredRule with the same allow, deny, inherited, disabled, management and Object
 * values as the source; none of them goes through the mapper.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    internal class ERPCredRuleERPCredRuleMapper : TypeMapperBase<ERPCredRule, ERPCredRule>
    {
        protected override ERPCredRule Map(ERPCredRule source, IMapper mapper)
        {
            // Source must be non-null, because no guard comes before the property reads.
            return new ERPCredRule
            {
                Allowed = source.Allowed,
                Denied = source.Denied,
                Disabled = source.Disabled,
                InheritedAllowed = source.InheritedAllowed,
                InheritedDenied = source.InheritedDenied,
                ManagementRule = source.ManagementRule,
                Object = source.Object,
            };
        }
    }
}
