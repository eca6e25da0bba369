/*
 * Converts objects between the Connection.ServerV2 types and the unqualified types of the same
 * names, with a separate TypeMapperBase subclass for each direction of most pairs. Each Map
 * override copies plain values itself and hands every nested object or collection element to the
 * IMapper it receives, so mapping one object walks its whole graph through the other mappers. A
 * view maps its group, columns, view configuration, state, actions and prefilters, and each
 * prefilter maps its FilterView back through a view mapper. Most mappers return null for a null
 * source and keep a null array null, but the prefilter-configuration array and dictionary mappers
 * return empty results, and the notification and string-dictionary mappers throw.
 */
using System.Collections.Generic;
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Turns a server view group into the unqualified group type; State and each CredRules entry go
    /// through the mapper, and all other members are copied as they stand.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.MgmtViewGroup), typeof(MgmtViewGroup))]
    internal class MgmtViewGroupMapper1 : TypeMapperBase<Connection.ServerV2.MgmtViewGroup, MgmtViewGroup>
    {
        protected override MgmtViewGroup Map(Connection.ServerV2.MgmtViewGroup source, IMapper mapper)
        {
            // A null source gives null rather than an exception, so optional nested members, such
            // as a view's Group or a prefilter's FilterView, stay null when the mapper is called
            // on them.
            if (source == null) return null;

            // CredRules uses ?. so a null array stays null rather than becoming empty, while an
            // empty array gives a new empty array; this pattern recurs for every array member in
            // the file.
            return new MgmtViewGroup()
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
                State = mapper.Map<Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                CredRules = source.CredRules?.Select(a => mapper.Map<Connection.ServerV2.ERPCredRule, ERPCredRule>(a)).ToArray(),
                StopInheritance = source.StopInheritance,
                IconName = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                AvailableExpression = source.AvailableExpression,
                HasChildViewGroups = source.HasChildViewGroups,
                HasError = source.HasError,
                Timestamp = source.Timestamp
            };
        }
    }

    /// <summary>
    /// Maps an unqualified view to the server view; it is the reverse of MgmtViewMapper1, and both
    /// must list the same members or the missing one is left at its default in that direction.
    /// </summary>
    [GeneratedMapper(typeof(MgmtView), typeof(Connection.ServerV2.MgmtView))]
    internal class MgmtViewMapper : TypeMapperBase<MgmtView, Connection.ServerV2.MgmtView>
    {
        protected override Connection.ServerV2.MgmtView Map(MgmtView source, IMapper mapper)
        {
            if (source == null) return null;

            // Group, ViewConfig and State are single nested objects mapped through the mapper,
            // while Columns, Actions and Prefilters are mapped element by element. Each prefilter
            // then maps its FilterView back through this mapper, so the depth of the call chain
            // follows the object graph. DashboardConfig and UserConfiguration are assigned as they
            // are, not mapped.
            return new Connection.ServerV2.MgmtView()
            {
                Id = source.Id,
                Name = source.Name,
                ApplicationId = source.ApplicationId,
                TableId = source.TableId,
                InterfaceId = source.InterfaceId,
                Group = mapper.Map<MgmtViewGroup, Connection.ServerV2.MgmtViewGroup>(source.Group),
                Columns = source.Columns?.Select(a => mapper.Map<MgmtViewColumn, Connection.ServerV2.MgmtViewColumn>(a)).ToArray(),
                ViewConfig = mapper.Map<ERPViewConfiguration, Connection.ServerV2.ERPViewConfiguration>(source.ViewConfig),
                IsReadOnly = source.IsReadOnly,
                State = mapper.Map<MgmtChangeState, Connection.ServerV2.MgmtChangeState>(source.State),
                Actions = source.Actions?.Select(a => mapper.Map<MgmtViewAction, Connection.ServerV2.MgmtViewAction>(a)).ToArray(),
                Prefilters = source.Prefilters?.Select(a => mapper.Map<MgmtViewPrefilter, Connection.ServerV2.MgmtViewPrefilter>(a)).ToArray(),
                DashboardConfig = source.DashboardConfig,
                Timestamp = source.Timestamp,
                UserConfiguration = source.UserConfiguration
            };
        }
    }

    /// <summary>
    /// Maps a server view to the unqualified view, member for member with MgmtViewMapper, with the
    /// same null rules for the nested objects and arrays.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.MgmtView), typeof(MgmtView))]
    internal class MgmtViewMapper1 : TypeMapperBase<Connection.ServerV2.MgmtView, MgmtView>
    {
        protected override MgmtView Map(Connection.ServerV2.MgmtView source, IMapper mapper)
        {
            if (source == null) return null;

            return new MgmtView()
            {
                Id = source.Id,
                Name = source.Name,
                ApplicationId = source.ApplicationId,
                TableId = source.TableId,
                InterfaceId = source.InterfaceId,
                Group = mapper.Map<Connection.ServerV2.MgmtViewGroup, MgmtViewGroup>(source.Group),
                Columns = source.Columns?.Select(a => mapper.Map<Connection.ServerV2.MgmtViewColumn, MgmtViewColumn>(a)).ToArray(),
                ViewConfig = mapper.Map<Connection.ServerV2.ERPViewConfiguration, ERPViewConfiguration>(source.ViewConfig),
                DashboardConfig = source.DashboardConfig,
                IsReadOnly = source.IsReadOnly,
                State = mapper.Map<Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                Actions = source.Actions?.Select(a => mapper.Map<Connection.ServerV2.MgmtViewAction, MgmtViewAction>(a)).ToArray(),
                Prefilters = source.Prefilters?.Select(a => mapper.Map<Connection.ServerV2.MgmtViewPrefilter, MgmtViewPrefilter>(a)).ToArray(),
                Timestamp = source.Timestamp,
                UserConfiguration = source.UserConfiguration
            };
        }
    }

    /// <summary>
    /// Maps a single prefilter configuration entry to the server type: Key and Value are copied and
    /// ConfigType goes through the mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewPrefilterConfiguration), typeof(Connection.ServerV2.MgmtViewPrefilterConfiguration))]
    internal class MgmtViewPrefilterConfigurationMapper : TypeMapperBase<MgmtViewPrefilterConfiguration, Connection.ServerV2.MgmtViewPrefilterConfiguration>
    {
        protected override Connection.ServerV2.MgmtViewPrefilterConfiguration Map(MgmtViewPrefilterConfiguration source, IMapper mapper)
        {
            if (source == null) return null;

            return new Connection.ServerV2.MgmtViewPrefilterConfiguration()
            {
                Key = source.Key,
                Value = source.Value,
                ConfigType = mapper.Map<ERPConfigType, Connection.ServerV2.ERPConfigType>(source.ConfigType)
            };
        }
    }

    /// <summary>
    /// Reverse of MgmtViewPrefilterConfigurationMapper, turning a server configuration entry back
    /// into the unqualified one.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.MgmtViewPrefilterConfiguration), typeof(MgmtViewPrefilterConfiguration))]
    internal class MgmtViewPrefilterConfigurationMapper1 : TypeMapperBase<Connection.ServerV2.MgmtViewPrefilterConfiguration, MgmtViewPrefilterConfiguration>
    {
        protected override MgmtViewPrefilterConfiguration Map(Connection.ServerV2.MgmtViewPrefilterConfiguration source, IMapper mapper)
        {
            if (source == null) return null;

            return new MgmtViewPrefilterConfiguration()
            {
                Key = source.Key,
                Value = source.Value,
                ConfigType = mapper.Map<Connection.ServerV2.ERPConfigType, ERPConfigType>(source.ConfigType)
            };
        }
    }

    /// <summary>
    /// Flattens an array of server configuration entries into a Key-to-Value dictionary and drops
    /// ConfigType; for example, entries {a,1} and {b,2} give {"a":"1","b":"2"}.
    /// </summary>
    internal class MgmtViewPrefilterConfigurationMapper2 : TypeMapperBase<Connection.ServerV2.MgmtViewPrefilterConfiguration[], Dictionary<string, string>>
    {
        /// <summary>
        /// A null array gives an empty dictionary rather than null. ToDictionary throws if two
        /// entries share a key, if a key is null, or if an element is null.
        /// </summary>
        protected override Dictionary<string, string> Map(Connection.ServerV2.MgmtViewPrefilterConfiguration[] source, IMapper mapper) => source?.ToDictionary(c => c.Key, c => c.Value) ?? new Dictionary<string, string>();
    }

    /// <summary>
    /// Builds server configuration entries from a dictionary, one entry for each pair, in the
    /// dictionary's enumeration order.
    /// </summary>
    internal class MgmtViewPrefilterConfigurationMapper3 : TypeMapperBase<Dictionary<string, string>, Connection.ServerV2.MgmtViewPrefilterConfiguration[]>
    {
        /// <summary>
        /// Only Key and Value are set, so ConfigType keeps its default on every entry; {"a":"1"}
        /// gives a single entry with Key "a" and Value "1". A null dictionary gives an empty array.
        /// </summary>
        protected override Connection.ServerV2.MgmtViewPrefilterConfiguration[] Map(Dictionary<string, string> source, IMapper mapper) => source?.Select(kv => new Connection.ServerV2.MgmtViewPrefilterConfiguration() { Key = kv.Key, Value = kv.Value }).ToArray() ?? new Connection.ServerV2.MgmtViewPrefilterConfiguration[] { };
    }

    /// <summary>
    /// Maps an unqualified prefilter to the server type; FilterView is a whole view and is mapped
    /// through the view mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewPrefilter), typeof(Connection.ServerV2.MgmtViewPrefilter))]
    internal class MgmtViewPrefilterMapper : TypeMapperBase<MgmtViewPrefilter, Connection.ServerV2.MgmtViewPrefilter>
    {
        protected override Connection.ServerV2.MgmtViewPrefilter Map(MgmtViewPrefilter source, IMapper mapper)
        {
            if (source == null) return null;

            // Configuration is mapped entry by entry with MgmtViewPrefilterConfigurationMapper,
            // which keeps each ConfigType, and not through the dictionary form.
            return new Connection.ServerV2.MgmtViewPrefilter()
            {
                Name = source.Name,
                DisplayName = source.DisplayName,
                State = mapper.Map<MgmtChangeState, Connection.ServerV2.MgmtChangeState>(source.State),
                TableColumnId = source.TableColumnId,
                FilterView = mapper.Map<MgmtView, Connection.ServerV2.MgmtView>(source.FilterView),
                AvailableExpression = source.AvailableExpression,
                Configuration = source.Configuration?.Select(a => mapper.Map<MgmtViewPrefilterConfiguration, Connection.ServerV2.MgmtViewPrefilterConfiguration>(a)).ToArray(),
                ExtendedConfiguration = source.ExtendedConfiguration
            };

        }
    }

    /// <summary>
    /// Reverse of MgmtViewPrefilterMapper, with the same members and the same null handling for
    /// FilterView and Configuration.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.MgmtViewPrefilter), typeof(MgmtViewPrefilter))]
    internal class MgmtViewPrefilterMapper1 : TypeMapperBase<Connection.ServerV2.MgmtViewPrefilter, MgmtViewPrefilter>
    {
        protected override MgmtViewPrefilter Map(Connection.ServerV2.MgmtViewPrefilter source, IMapper mapper)
        {
            if (source == null) return null;

            return new MgmtViewPrefilter()
            {
                Name = source.Name,
                DisplayName = source.DisplayName,
                State = mapper.Map<Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                AvailableExpression = source.AvailableExpression,
                Configuration = source.Configuration?.Select(a => mapper.Map<Connection.ServerV2.MgmtViewPrefilterConfiguration, MgmtViewPrefilterConfiguration>(a)).ToArray(),
                FilterView = mapper.Map<Connection.ServerV2.MgmtView, MgmtView>(source.FilterView),
                TableColumnId = source.TableColumnId,
                ExtendedConfiguration = source.ExtendedConfiguration
            };

        }
    }

    /// <summary>
    /// Maps an unqualified virtual group to the server type; State is the only member that goes
    /// through the mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtVirtualGroup), typeof(Connection.ServerV2.MgmtVirtualGroup))]
    internal class MgmtVirtualGroupMapper : TypeMapperBase<MgmtVirtualGroup, Connection.ServerV2.MgmtVirtualGroup>
    {
        protected override Connection.ServerV2.MgmtVirtualGroup Map(MgmtVirtualGroup source, IMapper mapper)
        {
            if (source == null) return null;
            // SetOnImport and ExtendedConfiguration are copied directly like the other scalars, so
            // the two virtual-group mappers must stay in step when members are added.
            return new Connection.ServerV2.MgmtVirtualGroup()
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = mapper.Map<MgmtChangeState, Connection.ServerV2.MgmtChangeState>(source.State),
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                EntityId = source.EntityId,
                ExtendedConfiguration = source.ExtendedConfiguration,
                SetOnImport = source.SetOnImport
            };
        }
    }

    /// <summary>
    /// Reverse of MgmtVirtualGroupMapper, copying the same members back to the unqualified virtual
    /// group.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.MgmtVirtualGroup), typeof(MgmtVirtualGroup))]
    internal class MgmtVirtualGroupMapper1 : TypeMapperBase<Connection.ServerV2.MgmtVirtualGroup, MgmtVirtualGroup>
    {
        protected override MgmtVirtualGroup Map(Connection.ServerV2.MgmtVirtualGroup source, IMapper mapper)
        {
            if (source == null) return null;

            return new MgmtVirtualGroup()
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = mapper.Map<Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                EntityId = source.EntityId,
                SetOnImport = source.SetOnImport,
                ExtendedConfiguration = source.ExtendedConfiguration,
            };
        }
    }

    /// <summary>
    /// Converts a server notification to the connection's own notification; it has no null guard
    /// and rebuilds Values as a new dictionary instead of sharing the source's.
    /// </summary>
    internal class NotificationMapper : TypeMapperBase<Connection.ServerV2.Notification, Connection.Notification>
    {
        protected override Connection.Notification Map(Connection.ServerV2.Notification source, IMapper mapper)
        {
            // A null source throws here. A null Values collection throws in ToDictionary, as does
            // a repeated or null key. Keys are compared without case ("viewRef" is read as "ViewRef").
            return new Connection.Notification()
            {
                Timestamp = source.Timestamp,
                Type = mapper.Map<Connection.ServerV2.NotificationType, Connection.NotificationType>(source.Type),
                Values = source.Values.ToDictionary(kv => kv.Key, kv => kv.Value, System.StringComparer.OrdinalIgnoreCase)
            };
        }
    }

    /// <summary>
    /// Copies Name, CurrentValue and AllowedValue from a server information value; none of them is
    /// nested, so the mapper is not used.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.ServerInformationValue), typeof(ServerInformationValue))]
    internal class ServerInformationValueMapper : TypeMapperBase<Connection.ServerV2.ServerInformationValue, ServerInformationValue>
    {
        protected override ServerInformationValue Map(Connection.ServerV2.ServerInformationValue source, IMapper mapper)
        {
            if (source == null) return null;

            return new ServerInformationValue()
            {
                Name = source.Name,
                CurrentValue = source.CurrentValue,
                AllowedValue = source.AllowedValue
            };
        }
    }

    /// <summary>
    /// Maps a string dictionary to a fresh copy, so later changes to either dictionary do not
    /// affect the other.
    /// </summary>
    internal class StringDictionaryMapper : TypeMapperBase<Dictionary<string, string>, Dictionary<string, string>>
    {
        /// <summary>
        /// A null source throws from the Dictionary constructor. The copy uses the default
        /// case-sensitive comparer whatever comparer the source had.
        /// </summary>
        protected override Dictionary<string, string> Map(Dictionary<string, string> source, IMapper mapper) => new Dictionary<string, string>(source);
    }

    /// <summary>
    /// Maps a table together with its import configurations; Table is assigned as it is, and each
    /// ImportConfig entry goes through the mapper.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.TableWithImportConfig), typeof(TableWithImportConfig))]
    internal class TableWithImportConfigMapper : TypeMapperBase<Connection.ServerV2.TableWithImportConfig, TableWithImportConfig>
    {
        protected override TableWithImportConfig Map(Connection.ServerV2.TableWithImportConfig source, IMapper mapper)
        {
            if (source == null) return null;

            return new TableWithImportConfig()
            {
                Table = source.Table,
                ImportConfig = source.ImportConfig?.Select(a => mapper.Map<Connection.ServerV2.ERPFileImportConfig, ERPFileImportConfig>(a)).ToArray()
            };
        }
    }

    /// <summary>
    /// Maps the server's import-validation result, copying the package details and root-directory
    /// suggestion directly.
    /// </summary>
    [GeneratedMapper(typeof(Connection.ServerV2.ValidateImportResult), typeof(ValidateImportResult))]
    internal class ValidateImportResultMapper : TypeMapperBase<Connection.ServerV2.ValidateImportResult, ValidateImportResult>
    {
        protected override ValidateImportResult Map(Connection.ServerV2.ValidateImportResult source, IMapper mapper)
        {
            if (source == null) return null;

            // Error is a single nested object passed to the mapper, and Versions is mapped element
            // by element, staying null when the source array is null.
            return new ValidateImportResult()
            {
                Error = mapper.Map<Connection.ServerV2.ImportError, ImportError>(source.Error),
                ApplicationId = source.ApplicationId,
                PackageName = source.PackageName,
                NeedsRootDir = source.NeedsRootDir,
                RootDirSuggestion = source.RootDirSuggestion,
                Versions = source.Versions?.Select(a => mapper.Map<Connection.ServerV2.ValidateImportVersionResult, ValidateImportVersionResult>(a)).ToArray()
            };
        }
    }
}
