/*
 * Converts a ServerV2 MgmtDialogField into the client-side MgmtDialogField, the reverse of
 * MgmtDialogFieldMapper1 over the same ten members. Names, the read-only flag and the expression
 * strings are copied. The configuration array, table column, interface field, change state and
 * view are each converted through the supplied IMapper.
 */
#nullable disable
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Nullable context is disabled above, so this signature carries no ? annotations, unlike the
    /// generated mappers in this folder.
    /// </summary>
    internal class MgmtDialogFieldMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtDialogField, global::MelnoTec.ERP.Connection.MgmtDialogField>
    {
        /// <summary>
        /// There is no null test here: a null source that reaches this method throws on its first
        /// member access rather than returning null.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtDialogField Map(MelnoTec.ERP.Connection.ServerV2.MgmtDialogField source, IMapper mapper)
        {
            return new global::MelnoTec.ERP.Connection.MgmtDialogField
            {
                Configuration = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig[], global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig[]>(source.Configuration),
                DisplayName = source.DisplayName,
                Field = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn, global::MelnoTec.ERP.Connection.MgmtTableColumn>(source.Field),
                InterfaceField = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField, global::MelnoTec.ERP.Connection.MgmtInterfaceField>(source.InterfaceField),
                IsReadOnly = source.IsReadOnly,
                IsReadOnlyExpr = source.IsReadOnlyExpr,
                Name = source.Name,
                State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
                View = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtView, global::MelnoTec.ERP.Connection.MgmtView>(source.View),
                IsVisibleExpr = source.IsVisibleExpr
            };
        }                                 
    }        
}
#nullable restore
