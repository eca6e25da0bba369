/*
 * Builds a new MgmtTableColumn from an existing one by assigning each listed property from the
 * source. Scalar and text values are assigned directly. The Configuration and DMSPermissions
 * collections are rebuilt element by element through the supplied mapper, so each element is
 * handled by whichever mapper is registered for its type.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// The attribute names MgmtTableColumn as both source and target type, so this class handles
    /// copies of the same type.
    /// </summary>
    [GeneratedMapper(typeof(MgmtTableColumn), typeof(MgmtTableColumn))]
    internal class MgmtTableColumnMgmtTableColumnMapper : TypeMapperBase<MgmtTableColumn, MgmtTableColumn>
    {
        /// <summary>
        /// A null source yields null. Configuration and DMSPermissions use the null-conditional
        /// operator, so a null collection stays null and an empty one becomes an empty array.
        /// Otherwise each element is mapped in order into a fresh array.
        /// </summary>
        protected override MgmtTableColumn Map(MgmtTableColumn source, IMapper mapper)
            => source == null
            ? null
            : new MgmtTableColumn
            {
                State = source.State,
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
                Type = source.Type,
                StorageType = source.StorageType,
                ReferenceName = source.ReferenceName,
                Configuration = source.Configuration?.Select(a => mapper.Map<MgmtTableColumnConfiguration, MgmtTableColumnConfiguration>(a)).ToArray(),
                IsReadOnly = source.IsReadOnly,
                ExpressionError = source.ExpressionError,
                Archivable = source.Archivable,
                IsTranslateable = source.IsTranslateable,
                DMSPermissions = source.DMSPermissions?.Select(a => mapper.Map<MgmtDMSPermissionConfig, MgmtDMSPermissionConfig>(a)).ToArray(),
            };
    }
}
