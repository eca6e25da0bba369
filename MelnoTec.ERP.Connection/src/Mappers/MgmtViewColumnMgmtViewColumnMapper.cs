/*
 * Builds a new MgmtViewColumn from an existing one. Scalars are assigned directly.
 * TableColumnNames is copied into a new array without mapping its elements. TableColumn,
 * InterfaceField and Configuration are each handed to the mapper for their own type.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtViewColumn to MgmtViewColumn mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewColumn), typeof(MgmtViewColumn))]
    internal class MgmtViewColumnMgmtViewColumnMapper : TypeMapperBase<MgmtViewColumn, MgmtViewColumn>
    {
        /// <summary>
        /// A null source returns null. TableColumnNames uses the null-conditional operator and
        /// stays null when null. The single-object members TableColumn, InterfaceField and the
        /// string dictionary Configuration are passed to the mapper with no null check here, so
        /// their result for a null value depends on the mapper registered for that type.
        /// </summary>
        protected override MgmtViewColumn Map(MgmtViewColumn source, IMapper mapper)
            => source == null
            ? null
            : new MgmtViewColumn
            {
                Type = source.Type,
                TableColumnNames = source.TableColumnNames?.ToArray(),
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Width = source.Width,
                SortOrder = source.SortOrder,
                Hidden = source.Hidden,
                AvailableExpression = source.AvailableExpression,
                ShowMemo = source.ShowMemo,
                State = source.State,
                StorageType = source.StorageType,
                TableColumn = mapper.Map<MgmtTableColumn, MgmtTableColumn>(source.TableColumn),
                InterfaceField = mapper.Map<MgmtInterfaceField, MgmtInterfaceField>(source.InterfaceField),
                ExtendedConfiguration = source.ExtendedConfiguration,
                Configuration = mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>, System.Collections.Generic.Dictionary<System.String, System.String>>(source.Configuration),
            };
    }
}
