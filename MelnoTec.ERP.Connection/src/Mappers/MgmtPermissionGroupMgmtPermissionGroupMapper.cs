/*
 * Copies a permission group. Each Rules entry and each Objects entry is sent through the given
 * mapper, while TableColumns only gets a new array holding the same elements. Id, names,
 * Description, TableId and State are assigned directly, and any null list stays null.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a permission group. Rules and Objects are mapped one entry at a time, while the
    /// TableColumns elements are copied as they are.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtPermissionGroup), typeof(global::MelnoTec.ERP.Connection.MgmtPermissionGroup))]
    internal class MgmtPermissionGroupMgmtPermissionGroupMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtPermissionGroup, global::MelnoTec.ERP.Connection.MgmtPermissionGroup>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtPermissionGroup Map(global::MelnoTec.ERP.Connection.MgmtPermissionGroup source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null group returns null before any list is read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtPermissionGroup()
            {
                // TableColumns?.ToArray gives the copy its own array, so adding or replacing a
                // column in the copy leaves the source array as it was, but the elements
                // themselves are shared. Rules and Objects are built at once by ToArray; for
                // example, three rules give a new array of three mapped rules.
                Id = source.Id,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Rules = source.Rules?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtPermissionRule, global::MelnoTec.ERP.Connection.MgmtPermissionRule>(a))?.ToArray(),
                TableId = source.TableId,
                TableColumns = source.TableColumns?.ToArray(),
                Objects = source.Objects?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ERPCredObject, global::MelnoTec.ERP.Connection.ERPCredObject>(a))?.ToArray(),
                State = source.State
            };
        }
    }
}
