/*
 * Converts export field definitions between the client model and ServerV2 in both directions. Each
 * mapper copies names and flags directly and converts the optional data type through the injected
 * mapper. SubFields is mapped by asking the mapper for the same field type pair again, so nested
 * field trees are converted one level at a time.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportField), typeof(ServerV2.MgmtExportField))]
    class MgmtExportFieldMapper : TypeMapperBase<MgmtExportField, ServerV2.MgmtExportField>
    {
        protected override ServerV2.MgmtExportField Map(MgmtExportField source, IMapper mapper)
        {
            if (source is null)
                return null;
            // DataType is nullable: a present value is converted with the ERPDataType mapping, and
            // a missing value stays null instead of becoming a default enum member.
            return new ServerV2.MgmtExportField
            {
                Name = source.Name,
                TableColumnName = source.TableColumnName,
                Expression = source.Expression,
                DMSField = source.DMSField,
                DMSSubField = source.DMSSubField,
                DataType = source.DataType.HasValue ? mapper.Map<ERPDataType, ServerV2.ERPDataType>(source.DataType.Value) : (ServerV2.ERPDataType?)null,
                Optional = source.Optional,
                CanBeExpression = source.CanBeExpression,
                CanBeRef = source.CanBeRef,
                IsDynamicField = source.IsDynamicField,
                CanBeSystemField = source.CanBeSystemField,
                SubFields = source.SubFields?.Select(a => mapper.Map<MgmtExportField, ServerV2.MgmtExportField>(a)).ToArray(),
                ShowInDialog = source.ShowInDialog,
                IsGroup = source.IsGroup
            };
        }
    }

    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.MgmtExportField), typeof(MgmtExportField), IgnoredMembers = new[] { nameof(MgmtExportField.DisplayName) })]
    class MgmtExportFieldMapper1 : TypeMapperBase<ServerV2.MgmtExportField, MgmtExportField>
    {
        // Builds a client field from a ServerV2 field. The attribute lists DisplayName as ignored
        // and this method never sets it, so it keeps whatever default the client type gives it.
        protected override MgmtExportField Map(ERP.Connection.ServerV2.MgmtExportField source, IMapper mapper)
        {
            if (source is null)
                return null;
            // SubFields stays null when the server sends none, and an empty array stays empty.
            // Otherwise each child is mapped in order, so a field with three sub-fields yields
            // three mapped children.
            return new MgmtExportField
            {
                Name = source.Name,
                TableColumnName = source.TableColumnName,
                Expression = source.Expression,
                DMSField = source.DMSField,
                DMSSubField = source.DMSSubField,
                CanBeExpression = source.CanBeExpression,
                CanBeRef = source.CanBeRef,
                IsDynamicField = source.IsDynamicField,
                CanBeSystemField = source.CanBeSystemField,
                DataType = source.DataType.HasValue ? mapper.Map<ServerV2.ERPDataType, ERPDataType>(source.DataType.Value) : (ERPDataType?)null,
                Optional = source.Optional,
                ShowInDialog = source.ShowInDialog,
                IsGroup = source.IsGroup,
                SubFields = source.SubFields?.Select(a => mapper.Map<ERP.Connection.ServerV2.MgmtExportField, MgmtExportField>(a)).ToArray()
            };
        }
    }
}
