/*
 * Converts an unqualified MgmtTableColumn into the ServerV2 type. MgmtTableMapper calls this
 * conversion for each entry of a table's TableColumns, and MgmtTableColumnWithTableMapper calls it
 * for its Column. Reference names, display texts and flags are copied directly. State, data type,
 * storage type and expression error are passed to the IMapper. The Configuration and
 * DMSPermissions collections are mapped element by element into new arrays.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtTableColumn), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn))]
    internal class MgmtTableColumnMapper : TypeMapperBase<MgmtTableColumn, MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn Map(MgmtTableColumn source, IMapper mapper)
        {
            // A null column gives null, so a null entry in a table's column list can come back as
            // null.
            if (source == null)
            {
                return null;
            }

            // Select is lazy, but ToArray forces it straight away, so every element is mapped
            // during this call and keeps its position. For example, two configuration entries
            // become a two-element ServerV2 array, and the IMapper converts each one for the pair
            // declared by MgmtTableColumnConfigurationMapper. A null Configuration or
            // DMSPermissions stays null.
            var target = new MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn
            {
                State = mapper.Map<MgmtChangeState,MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
                Id = source.Id,
                ReferencedTableId = source.ReferencedTableId,
                ReferencedInterfaceId = source.ReferencedInterfaceId,
                ReferencedTableName = source.ReferencedTableName,
                ReferencedTableDisplayName = source.ReferencedTableDisplayName,
                ReferencedColumnName = source.ReferencedColumnName,
                ReferencedColumnDisplayName = source.ReferencedColumnDisplayName,
                ColumnName = source.ColumnName,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Type = mapper.Map<ERPDataType,MelnoTec.ERP.Connection.ServerV2.ERPDataType>(source.Type),
                StorageType = mapper.Map<ERPStorageType,MelnoTec.ERP.Connection.ServerV2.ERPStorageType>(source.StorageType),
                ReferenceName = source.ReferenceName,
                Configuration = source.Configuration?.Select(a => mapper.Map<MgmtTableColumnConfiguration,MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration>(),
                IsReadOnly = source.IsReadOnly,
                IsSystemField = source.IsSystemField,
                ExpressionError = mapper.Map<MgmtColumnExpressionError,MelnoTec.ERP.Connection.ServerV2.MgmtColumnExpressionError>(source.ExpressionError),
                Archivable = source.Archivable,
                IsTranslateable = source.IsTranslateable,
                DMSPermissions = source.DMSPermissions?.Select(a => mapper.Map<MgmtDMSPermissionConfig,MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig>(),
            };

            return target;
        }
    }
}
