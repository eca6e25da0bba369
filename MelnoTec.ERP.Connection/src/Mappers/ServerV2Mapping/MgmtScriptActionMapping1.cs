/*
 * Converts an unqualified MgmtScriptAction into the ServerV2 type. MgmtTableMapper uses this
 * conversion for its PostOperations entries.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtScriptAction), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction))]
    internal class MgmtScriptActionMapping1 : TypeMapperBase<MgmtScriptAction, MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction Map(MgmtScriptAction source, IMapper mapper)
        {
            if (source == null)
            {
                return null;
            }

            // ActionType is converted through the IMapper. Parameters and the two strings are
            // assigned unchanged, with no copying done here.
            return new MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction { Name = source.Name, Callback = source.Callback, ActionType = mapper.Map<MgmtScriptActionType, MelnoTec.ERP.Connection.ServerV2.MgmtScriptActionType>(source.ActionType), Parameters = source.Parameters };
        }
    }
}
