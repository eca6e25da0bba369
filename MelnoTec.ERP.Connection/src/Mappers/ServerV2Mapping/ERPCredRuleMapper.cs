/*
 * Maps ERPCredRule in both directions between the Connection and ServerV2 types. Each Map copies
 * Object (through the ERPCredObject mappers via IMapper), ManagementRule and Disabled, then calls
 * AfterMapping for the four name collections Allowed, Denied, InheritedAllowed and
 * InheritedDenied. Those collections are listed as IgnoredMembers in both attributes because
 * AfterMapping handles them. The two directions treat a missing collection differently: toward
 * ServerV2 it stays null, toward Connection it becomes an empty set.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// The four collection members are excluded here and filled by AfterMapping instead.
    /// </summary>
    [GeneratedMapper(typeof(ERPCredRule), typeof(ServerV2.ERPCredRule), IgnoredMembers = new[] { nameof(ERPCredRule.Allowed), nameof(ERPCredRule.Denied), nameof(ERPCredRule.InheritedAllowed), nameof(ERPCredRule.InheritedDenied) })]
    internal class ERPCredRuleMapper : TypeMapperBase<ERPCredRule, ServerV2.ERPCredRule>
    {
        // Each collection is turned into a new array with ToArray; a null collection stays null
        // through the null-conditional operator.
        private void AfterMapping(ERPCredRule source, ServerV2.ERPCredRule destination, IMapper mapper)
        {
            destination.Allowed          = source.Allowed        ?.ToArray();
            destination.Denied           = source.Denied         ?.ToArray();
            destination.InheritedAllowed = source.InheritedAllowed?.ToArray();
            destination.InheritedDenied  = source.InheritedDenied ?.ToArray();
        }

        protected override ServerV2.ERPCredRule Map(ERPCredRule source, IMapper mapper)
        {
            if (source is null) return null;
            var result = new ServerV2.ERPCredRule()
            {
                Object         = mapper.Map<ERPCredObject, ServerV2.ERPCredObject>(source.Object),
                ManagementRule = source.ManagementRule,
                Disabled       = source.Disabled,
            };
            // Must run after result is built, since it writes the collections onto it.
            AfterMapping(source, result, mapper);
            return result;
        }
    }

    [GeneratedMapper(typeof(ServerV2.ERPCredRule), typeof(ERPCredRule), IgnoredMembers = new[] { nameof(ERPCredRule.Allowed), nameof(ERPCredRule.Denied), nameof(ERPCredRule.InheritedAllowed), nameof(ERPCredRule.InheritedDenied) })]
    internal class ERPCredRuleMapper1 : TypeMapperBase<ServerV2.ERPCredRule, ERPCredRule>
    {
        // Each collection becomes a new HashSet<string>, so the result never holds null and
        // duplicates collapse: a source Allowed of ["read", "read", "write"] gives a set of two
        // names, and a null Denied gives an empty set. A ServerV2 rule with Denied null mapped
        // here and back therefore comes out with an empty array, not null.
        private void AfterMapping(ServerV2.ERPCredRule source, ERPCredRule destination, IMapper mapper)
        {
            destination.Allowed          = source.Allowed         !=null ? new HashSet<string>(source.Allowed) : new HashSet<string>();
            destination.Denied           = source.Denied          !=null ? new HashSet<string>(source.Denied)  : new HashSet<string>();
            destination.InheritedAllowed = source.InheritedAllowed!=null ? new HashSet<string>(source.InheritedAllowed) : new HashSet<string>();
            destination.InheritedDenied  = source.InheritedDenied !=null ? new HashSet<string>(source.InheritedDenied)  : new HashSet<string>();
        }

        protected override ERPCredRule Map(ServerV2.ERPCredRule source, IMapper mapper)
        {
            if (source is null) return null;
            var result = new ERPCredRule()
            {
                Object         = mapper.Map<ServerV2.ERPCredObject, ERPCredObject>(source.Object),
                ManagementRule = source.ManagementRule,
                Disabled       = source.Disabled,
            };
            // Runs after the initializer so the sets are attached to the finished rule.
            AfterMapping(source, result, mapper);
            return result;
        }
    }
}
