/*
 * Converts a ServerV2 MgmtScriptAction into the unqualified type. MgmtScriptActionMapping1 does
 * the reverse direction.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction), typeof(MgmtScriptAction))]
    internal class MgmtScriptActionMapping : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction, MgmtScriptAction>
    {
        protected override MgmtScriptAction Map(MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction source, IMapper mapper)
        {
            if (source == null)
            {
                return null;
            }

            // Only ActionType goes through the IMapper. Name, Callback and Parameters are assigned
            // as they are, and this method neither converts nor copies them.
            return new MgmtScriptAction { Name = source.Name, Callback = source.Callback, ActionType = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtScriptActionType, MgmtScriptActionType>(source.ActionType), Parameters = source.Parameters };
        }
    }
}
