using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a dialog field and sends its nested column, interface field and view through the
    /// mapper, so they come back as copies and not as shared references.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtDialogField), typeof(global::MgmtDialogField))]
    internal class MgmtDialogFieldMgmtDialogFieldMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtDialogField, global::MgmtDialogField>
    {
        protected override global::MgmtDialogField Map(global::MgmtDialogField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtDialogField()
            {
                State = source.State,
                Field = mapper.Map<global::MgmtTableColumn, global::MgmtTableColumn>(source.Field),
                InterfaceField = mapper.Map<global::MgmtInterfaceField, global::MgmtInterfaceField>(source.InterfaceField),
                Name = source.Name,
                DisplayName = source.DisplayName,
                IsReadOnlyExpr = source.IsReadOnlyExpr,
                IsVisibleExpr = source.IsVisibleExpr,
                View = mapper.Map<global::MgmtView, global::MgmtView>(source.View),
                IsReadOnly = source.IsReadOnly,
                Configuration = source.Configuration?.Select(a => mapper.Map<global::MgmtDialogFieldConfig, global::MgmtDialogFieldConfig>(a))?.ToArray()
            };
        }
    }
}
