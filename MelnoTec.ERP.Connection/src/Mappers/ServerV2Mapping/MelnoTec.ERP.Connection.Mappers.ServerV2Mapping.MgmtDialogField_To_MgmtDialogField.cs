/*
 * Converts a client-side MgmtDialogField into its ServerV2 counterpart in one object initializer,
 * copying the names, read-only flag and expression strings and handing each nested type
 * (configuration array, table column, interface field, change state and view) to the supplied
 * IMapper.
 */
#nullable disable
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class MgmtDialogFieldMapper1 : TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialogField, MelnoTec.ERP.Connection.ServerV2.MgmtDialogField>
    {
        /// <summary>
        /// There is no null test here: a null source that reaches this method throws on its first
        /// member access rather than returning null.
        /// </summary>
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtDialogField Map(global::MelnoTec.ERP.Connection.MgmtDialogField source, IMapper mapper)
        {
            // Configuration goes to the mapper as one array-typed call, not element by element
            // with Select, so how its items are converted depends on how IMapper resolves array
            // pairs.
            return new MelnoTec.ERP.Connection.ServerV2.MgmtDialogField
            {
                Configuration = mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig[], MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig[]>(source.Configuration),
                DisplayName = source.DisplayName,
                Field = mapper.Map<global::MelnoTec.ERP.Connection.MgmtTableColumn, MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn>(source.Field),
                InterfaceField = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceField, MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField>(source.InterfaceField),
                IsReadOnly = source.IsReadOnly,
                IsReadOnlyExpr = source.IsReadOnlyExpr,
                Name = source.Name,
                State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
                View = mapper.Map<global::MelnoTec.ERP.Connection.MgmtView, MelnoTec.ERP.Connection.ServerV2.MgmtView>(source.View),
                IsVisibleExpr = source.IsVisibleExpr
            };
        }
    }
}
#nullable restore
