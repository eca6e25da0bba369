/*
 * Copies a ConfPermissionGroup into a new instance. Id, names, description, ManagementGroup,
 * Disabled and State are assigned directly. Rules, Table, TableColumns and Objects each go through
 * mapper.Map, so the mappers for their types rebuild them.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfPermissionGroup), typeof(ConfPermissionGroup))]
    internal class ConfPermissionGroupCloneMapper : TypeMapperBase<ConfPermissionGroup, ConfPermissionGroup>
    {
        protected override ConfPermissionGroup Map(ConfPermissionGroup source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new ConfPermissionGroup();
            returnValue.Id = source.Id;
            returnValue.Name = source.Name;
            returnValue.DisplayName = source.DisplayName;
            returnValue.Description = source.Description;
            returnValue.Rules = source.Rules?.Select(a => mapper.Map<ConfPermissionRule, ConfPermissionRule>(a)).ToArray();
            // Table is a single object, so it is passed to mapper.Map as it is, even when null;
            // ConfTableCloneMapper returns null for a null source.
            returnValue.Table = mapper.Map<ConfTable, ConfTable>(source.Table);
            // Each column here is mapped on its own, apart from Table.TableColumns, so a column
            // present in both is mapped twice.
            returnValue.TableColumns = source.TableColumns?.Select(a => mapper.Map<ConfTableColumn, ConfTableColumn>(a)).ToArray();
            returnValue.Objects = source.Objects?.Select(a => mapper.Map<ERPCredObject, ERPCredObject>(a)).ToArray();
            returnValue.ManagementGroup = source.ManagementGroup;
            returnValue.Disabled = source.Disabled;
            returnValue.State = source.State;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
