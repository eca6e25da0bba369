/*
 * Converts an unqualified MgmtTableColumnWithTable, a column together with the name and id of its
 * table, into the ServerV2 type. The column itself goes through the IMapper.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtTableColumnWithTable), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable))]
    internal class MgmtTableColumnWithTableMapper : TypeMapperBase<MgmtTableColumnWithTable, MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable Map(MgmtTableColumnWithTable source, IMapper mapper)
        {
            if (source == null)
            {
                // A null wrapper gives null. No column conversion is attempted for it.
                return null;
            }

            // Column is converted through the IMapper for the type pair that MgmtTableColumnMapper
            // is declared for. TableName and TableId are copied directly.
            var target = new MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable
            {
                Column = mapper.Map<MgmtTableColumn,MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn>(source.Column),
                TableName = source.TableName,
                TableId = source.TableId,
            };

            return target;
        }
    }
}
