/*
 * Maps view columns both ways between server and client. ERPViewColumnMapper builds client columns
 * from server columns, and ERPViewColumnMapper1 builds server columns from client ones. Each
 * direction copies the texts, width, memo flag and extended configuration directly. The four enums
 * (storage type, data type, sort order and state) go through the shared mapper with the type pair
 * for that direction. The Configuration dictionary also goes through the mapper with the same
 * dictionary type on both sides, so whether the result is a new dictionary or the same instance
 * depends on that registered mapping.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewColumn), typeof(Connection.ERPViewColumn))]
internal partial class ERPViewColumnMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPViewColumn, global::MelnoTec.ERP.Connection.ERPViewColumn>
{
    protected override global::MelnoTec.ERP.Connection.ERPViewColumn Map(global::MelnoTec.ERP.Connection.ServerV2.ERPViewColumn source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null server column yields null before any enum or dictionary mapping is attempted.
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPViewColumn
        {
            // Only the four enums and Configuration call into the mapper, and every other member
            // is copied by assignment.
            FieldName = source.FieldName,
            DisplayName = source.DisplayName,
            Description = source.Description,
            StorageType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPStorageType, global::MelnoTec.ERP.Connection.ERPStorageType>(source.StorageType),
            DataType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPDataType, global::MelnoTec.ERP.Connection.ERPDataType>(source.DataType),
            Width = source.Width,
            SortOrder = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.SortOrder, global::MelnoTec.ERP.Connection.SortOrder>(source.SortOrder),
            State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ColumnState, global::MelnoTec.ERP.Connection.ColumnState>(source.State),
            ShowMemo = source.ShowMemo,
            Configuration = mapper.Map<global::System.Collections.Generic.Dictionary<string, string>, global::System.Collections.Generic.Dictionary<string, string>>(source.Configuration),
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
    }
}

[GeneratedMapper(typeof(Connection.ERPViewColumn), typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewColumn))]
internal partial class ERPViewColumnMapper1 : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ERPViewColumn, global::MelnoTec.ERP.Connection.ServerV2.ERPViewColumn>
{
    protected override global::MelnoTec.ERP.Connection.ServerV2.ERPViewColumn Map(global::MelnoTec.ERP.Connection.ERPViewColumn source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null client column maps to a null server column.
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ServerV2.ERPViewColumn
        {
            // Mirror of the forward mapping: the same eleven members, with each enum pair's types
            // swapped to run client-to-server. A member added to the column types needs an entry
            // in both classes.
            FieldName = source.FieldName,
            DisplayName = source.DisplayName,
            StorageType = mapper.Map<global::MelnoTec.ERP.Connection.ERPStorageType, global::MelnoTec.ERP.Connection.ServerV2.ERPStorageType>(source.StorageType),
            DataType = mapper.Map<global::MelnoTec.ERP.Connection.ERPDataType, global::MelnoTec.ERP.Connection.ServerV2.ERPDataType>(source.DataType),
            Description = source.Description,
            Width = source.Width,
            SortOrder = mapper.Map<global::MelnoTec.ERP.Connection.SortOrder, global::MelnoTec.ERP.Connection.ServerV2.SortOrder>(source.SortOrder),
            State = mapper.Map<global::MelnoTec.ERP.Connection.ColumnState, global::MelnoTec.ERP.Connection.ServerV2.ColumnState>(source.State),
            ShowMemo = source.ShowMemo,
            Configuration = mapper.Map<global::System.Collections.Generic.Dictionary<string, string>, global::System.Collections.Generic.Dictionary<string, string>>(source.Configuration),
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
    }
}
