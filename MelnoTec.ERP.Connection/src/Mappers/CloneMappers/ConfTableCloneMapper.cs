/*
 * Copies a ConfTable into a new instance. Its identifying and flag fields are assigned directly,
 * and each entry of TableColumns goes to mapper.Map as a ConfTableColumn, the pairing
 * ConfTableColumnCloneMapper is declared for.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfTable), typeof(ConfTable))]
    internal class ConfTableCloneMapper : TypeMapperBase<ConfTable, ConfTable>
    {
        protected override ConfTable Map(ConfTable source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new ConfTable();
            returnValue.Id = source.Id;
            returnValue.TableName = source.TableName;
            returnValue.DisplayName = source.DisplayName;
            returnValue.IsInterface = source.IsInterface;
            returnValue.StaticTable = source.StaticTable;
            // A null TableColumns stays null; an empty one becomes a new empty array.
            returnValue.TableColumns = source.TableColumns?.Select(a => mapper.Map<ConfTableColumn, ConfTableColumn>(a)).ToArray();
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
