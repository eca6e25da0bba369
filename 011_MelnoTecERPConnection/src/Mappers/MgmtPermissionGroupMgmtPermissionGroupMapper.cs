using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a permission group. Rules and Objects are mapped one entry at a time, while the
    /// TableColumns elements are copied as they are.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtPermissionGroup), typeof(global::MgmtPermissionGroup))]
    internal class MgmtPermissionGroupMgmtPermissionGroupMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtPermissionGroup, global::MgmtPermissionGroup>
    {
        protected override global::MgmtPermissionGroup Map(global::MgmtPermissionGroup source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtPermissionGroup()
            {
                Id = source.Id,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Rules = source.Rules?.Select(a => mapper.Map<global::MgmtPermissionRule, global::MgmtPermissionRule>(a))?.ToArray(),
                TableId = source.TableId,
                TableColumns = source.TableColumns?.ToArray(),
                Objects = source.Objects?.Select(a => mapper.Map<global::ERPCredObject, global::ERPCredObject>(a))?.ToArray(),
                State = source.State
            };
        }
    }
}
