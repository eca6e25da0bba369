/*
 * Builds a new MgmtViewGroup from an existing one by assigning its properties directly. The only
 * member routed through the mapper is CredRules, which is rebuilt element by element.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtViewGroup to MgmtViewGroup mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewGroup), typeof(MgmtViewGroup))]
    internal class MgmtViewGroupMgmtViewGroupMapper : TypeMapperBase<MgmtViewGroup, MgmtViewGroup>
    {
        /// <summary>
        /// A null source gives null. Parent and ExtendedConfiguration are assigned directly rather
        /// than mapped. A null CredRules stays null, and an empty one becomes an empty array.
        /// </summary>
        protected override MgmtViewGroup Map(MgmtViewGroup source, IMapper mapper)
            => source == null
            ? null
            : new MgmtViewGroup
            {
                Id = source.Id,
                ApplicationId = source.ApplicationId,
                Parent = source.Parent,
                IsHidden = source.IsHidden,
                DisplayName = source.DisplayName,
                Name = source.Name,
                TableName = source.TableName,
                HasView = source.HasView,
                IsReadOnly = source.IsReadOnly,
                State = source.State,
                CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, ERPCredRule>(a)).ToArray(),
                StopInheritance = source.StopInheritance,
                IconName = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                AvailableExpression = source.AvailableExpression,
                HasChildViewGroups = source.HasChildViewGroups,
                HasError = source.HasError,
                Timestamp = source.Timestamp,
            };
    }
}
