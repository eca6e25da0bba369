/*
 * Copies an export table by assigning FieldName and DisplayName and by sending each of its fields
 * through the given mapper into a new array in the same order.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an export table. Each of its fields is mapped, so nested SubFields are copied as
    /// well.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtExportTable), typeof(global::MelnoTec.ERP.Connection.MgmtExportTable))]
    internal class MgmtExportTableMgmtExportTableMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtExportTable, global::MelnoTec.ERP.Connection.MgmtExportTable>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtExportTable Map(global::MelnoTec.ERP.Connection.MgmtExportTable source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null table returns null before Fields is read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtExportTable()
            {
                // A null Fields list stays null; three fields give a new three-entry array, filled
                // at once by ToArray.
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtExportField, global::MelnoTec.ERP.Connection.MgmtExportField>(a))?.ToArray()
            };
        }
    }
}
