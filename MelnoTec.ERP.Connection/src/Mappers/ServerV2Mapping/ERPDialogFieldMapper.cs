/*
 * Maps a dialog field in both directions between the ServerV2 and Connection types. Names and the
 * extended configuration are copied directly, while DataType, Config and ViewInfo are each passed
 * through IMapper for their own type pair. The ERPDialogConfig mappers call these mappers for each
 * entry of Fields.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System.Collections.Generic;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// IsReadOnly is excluded from mapping; Map below never sets it, so the result keeps
    /// ERPDialogField's own initial value.
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.ERPDialogField), typeof(ERPDialogField), IgnoredMembers = new []{ nameof(ERPDialogField.IsReadOnly)})]
    internal class ERPDialogFieldMapper : TypeMapperBase<ServerV2.ERPDialogField, ERPDialogField>
    {
        protected override ERPDialogField Map(ServerV2.ERPDialogField source, IMapper mapper)
        {
            if (source is null) return null;
            // Config goes through IMapper with the same dictionary type on both sides; DataType
            // and ViewInfo need ServerV2-to-Connection mappings for ERPDataType and ERPViewInfo.
            return new ERPDialogField()
            {
                FieldName             = source.FieldName,
                DisplayName           = source.DisplayName,
                DataType              = mapper.Map<ServerV2.ERPDataType, ERPDataType>(source.DataType),
                Config                = mapper.Map<Dictionary<string, string>,Dictionary<string,string>>(source.Config),
                ViewInfo              = mapper.Map<ServerV2.ERPViewInfo, ERPViewInfo>(source.ViewInfo),
                ExtendedConfiguration = source.ExtendedConfiguration,
            };
        }
    }

    [GeneratedMapper(typeof(ERPDialogField), typeof(ServerV2.ERPDialogField))]
    internal class ERPDialogFieldMapper1 : TypeMapperBase<ERPDialogField, ServerV2.ERPDialogField>
    {
        protected override ServerV2.ERPDialogField Map(ERPDialogField source, IMapper mapper)
        {
            if (source is null) return null;
            // Mirror of the mapper above; DataType and ViewInfo need the Connection-to-ServerV2
            // mappings of their types.
            return new ServerV2.ERPDialogField()
            {
                FieldName             = source.FieldName,
                DisplayName           = source.DisplayName,
                DataType              = mapper.Map<ERPDataType, ServerV2.ERPDataType>(source.DataType),
                Config                = mapper.Map<Dictionary<string, string>, Dictionary<string, string>>(source.Config),
                ViewInfo              = mapper.Map<ERPViewInfo, ServerV2.ERPViewInfo>(source.ViewInfo),
                ExtendedConfiguration = source.ExtendedConfiguration,
            };
        }
    }
}
