/*
 * Copies a ConfTableColumn by assigning all eight of its fields directly to a new instance.
 * Nothing goes through mapper.Map, so ReferencedTable and the other fields are carried over as
 * they are.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(ConfTableColumn), typeof(ConfTableColumn))]
    internal class ConfTableColumnCloneMapper : TypeMapperBase<ConfTableColumn, ConfTableColumn>
    {
        protected override ConfTableColumn Map(ConfTableColumn source, IMapper mapper)
        {
            // Returns null for a null column, which keeps null entries in place in the
            // TableColumns arrays of ConfTable and ConfPermissionGroup copies.
            if (source == null) {
                return null;
            }
            var returnValue = new ConfTableColumn();
            returnValue.Id = source.Id;
            returnValue.ColumnName = source.ColumnName;
            returnValue.DisplayName = source.DisplayName;
            returnValue.Type = source.Type;
            returnValue.StorageType = source.StorageType;
            returnValue.IsSystemColumn = source.IsSystemColumn;
            returnValue.ReferencedTable = source.ReferencedTable;
            returnValue.ReferenceName = source.ReferenceName;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
