using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an export table. Each of its fields is mapped, so nested SubFields are copied as
    /// well.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtExportTable), typeof(global::MgmtExportTable))]
    internal class MgmtExportTableMgmtExportTableMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtExportTable, global::MgmtExportTable>
    {
        protected override global::MgmtExportTable Map(global::MgmtExportTable source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtExportTable()
            {
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Fields = source.Fields?.Select(a => mapper.Map<global::MgmtExportField, global::MgmtExportField>(a))?.ToArray()
            };
        }
    }
}
