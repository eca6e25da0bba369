/*
 * Converts a ServerV2 MgmtTableColumn back into the unqualified type. It mirrors
 * MgmtTableColumnMapper with the same set of fields. Enum-like and nested members go through the
 * IMapper. The Configuration and DMSPermissions collections are rebuilt element by element into
 * new arrays, and all other fields are assigned unchanged. MgmtTableColumnWithTableMapper1 uses
 * this conversion for its Column.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn), typeof(MgmtTableColumn))]
    internal class MgmtTableColumnMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn, MgmtTableColumn>
    {
        protected override MgmtTableColumn Map(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn source, IMapper mapper)
        {
            // A null column is returned as null, and no target is built for it.
            if (source == null)
            {
                return null;
            }

            // Fields are listed in a different order than in MgmtTableColumnMapper. The same set
            // is still assigned, and each is a plain property set. The collection mapping runs
            // inside this call because ToArray enumerates the Select at once. For example, three
            // DMS permission entries give a three-element array in the same order, while a null
            // source collection stays null.
            var target = new MgmtTableColumn
            {
                State = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                Id = source.Id,
                ReferencedTableId = source.ReferencedTableId,
                ReferencedInterfaceId = source.ReferencedInterfaceId,
                ReferencedTableName = source.ReferencedTableName,
                ReferencedTableDisplayName = source.ReferencedTableDisplayName,
                ReferencedColumnName = source.ReferencedColumnName,
                Description = source.Description,
                ReferencedColumnDisplayName = source.ReferencedColumnDisplayName,
                ColumnName = source.ColumnName,
                IsSystemField = source.IsSystemField,
                DisplayName = source.DisplayName,
                Type = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPDataType, ERPDataType>(source.Type),
                StorageType = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPStorageType, ERPStorageType>(source.StorageType),
                ReferenceName = source.ReferenceName,
                Configuration = source.Configuration?.Select(a => mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration, MgmtTableColumnConfiguration>(a)).ToArray<MgmtTableColumnConfiguration>(),
                IsReadOnly = source.IsReadOnly,
                ExpressionError = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtColumnExpressionError, MgmtColumnExpressionError>(source.ExpressionError),
                Archivable = source.Archivable,
                IsTranslateable = source.IsTranslateable,
                DMSPermissions = source.DMSPermissions?.Select(a => mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig, MgmtDMSPermissionConfig>(a)).ToArray<MgmtDMSPermissionConfig>(),
            };

            return target;
        }
    }
}
