/*
 * Converts a ServerV2 MgmtTableColumnWithTable into the unqualified type, with its column
 * converted through the IMapper.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable), typeof(MgmtTableColumnWithTable))]
    internal class MgmtTableColumnWithTableMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable, MgmtTableColumnWithTable>
    {
        protected override MgmtTableColumnWithTable Map(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable source, IMapper mapper)
        {
            if (source == null)
            {
                // Null in gives null out.
                return null;
            }

            // Column goes through the IMapper for the type pair that MgmtTableColumnMapper1 is
            // declared for. TableName and TableId are copied directly.
            var target = new MgmtTableColumnWithTable
            {
                Column = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn, MgmtTableColumn>(source.Column),
                TableName = source.TableName,
                TableId = source.TableId,
            };

            return target;
        }
    }
}
