/*
 * Converts management model objects between the ServerV2 connection types, reached through the
 * Connection alias, and the local types of the same names, with one mapper class per direction.
 * Each Map override builds a new destination from the source. It copies plain members directly and
 * hands change states, action and column types, sort orders and nested objects back to the
 * supplied IMapper, so the mapper registered for that pair does the work. Collections are mapped
 * element by element into new arrays, and a null collection stays null. View columns fill their
 * key/value configuration in a separate AfterMapping step, because it is an array of pairs on one
 * side and a dictionary on the other.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

using Connection = MelnoTec.ERP.Connection.ServerV2;

/// <summary>
/// Maps a ServerV2 table to the local table. ImportInformationJson is listed as ignored, so it is
/// never assigned here and keeps whatever value the local type gives it on construction.
/// </summary>
[GeneratedMapper(typeof(Connection.MgmtTable), typeof(MgmtTable), IgnoredMembers = ["ImportInformationJson"])]
internal class MgmtTableMapper1 : TypeMapperBase<Connection.MgmtTable, MgmtTable>
{
    /// <summary>
    /// A null source returns null. Each nested list goes through mapper.Map one element at a time,
    /// so columns, scan profiles, rules and so on are converted by their own mappers. A null list
    /// yields a null array, while an empty list yields an empty array.
    /// </summary>
    protected override MgmtTable Map(Connection.MgmtTable source, IMapper mapper) => source is null ? null : new()
    {
        State = mapper.Map<Connection.MgmtChangeState, MgmtChangeState>(source.State),
        Id = source.Id,
        Timestamp = source.Timestamp,
        ApplicationId = source.ApplicationId,
        TableName = source.TableName,
        IsReadOnly = source.IsReadOnly,
        DisplayName = source.DisplayName,
        ImportDataRef = source.ImportDataRef,
        TableColumns = source.TableColumns?.Select(a => mapper.Map<Connection.MgmtTableColumn, MgmtTableColumn>(a)).ToArray(),
        ScanProfiles = source.ScanProfiles?.Select(a => mapper.Map<Connection.MgmtScanProfile, MgmtScanProfile>(a)).ToArray(),
        ImportConfigurations = source.ImportConfigurations?.Select(a => mapper.Map<Connection.MgmtImportConfiguration, MgmtImportConfiguration>(a)).ToArray(),
        ExportConfigurations = source.ExportConfigurations?.Select(a => mapper.Map<Connection.MgmtExportConfiguration, MgmtExportConfiguration>(a)).ToArray(),
        CredRules = source.CredRules?.Select(a => mapper.Map<Connection.ERPCredRule, ERPCredRule>(a)).ToArray(),
        StopInheritance = source.StopInheritance,
        ExtendedConfiguration = source.ExtendedConfiguration,
        PostOperations = source.PostOperations?.Select(a => mapper.Map<Connection.MgmtScriptAction, MgmtScriptAction>(a)).ToArray(),
        InterfaceMapping = source.InterfaceMapping?.Select(a => mapper.Map<Connection.MgmtInterfaceMapping, MgmtInterfaceMapping>(a)).ToArray(),
        HasError = source.HasError,
        StaticTable = source.StaticTable,
    };
}

/// <summary>
/// Converts in the local-to-ServerV2 direction. MgmtTranslationConfigurationMapper1 is its inverse,
/// and both copy the same two members.
/// </summary>
[GeneratedMapper(typeof(MgmtTranslationConfiguration), typeof(Connection.MgmtTranslationConfiguration))]
internal class MgmtTranslationConfigurationMapper : TypeMapperBase<MgmtTranslationConfiguration, Connection.MgmtTranslationConfiguration>
{
    /// <summary>
    /// Each translation entry is converted by the registered MgmtTranslation to
    /// Connection.MgmtTranslation mapper, so a change there also changes the result here.
    /// </summary>
    protected override Connection.MgmtTranslationConfiguration Map(MgmtTranslationConfiguration source, IMapper mapper) => source is null ? null : new()
    {
        Translations = source.Translations?.Select(a => mapper.Map<MgmtTranslation, Connection.MgmtTranslation>(a)).ToArray(),
        DefaultLanguage = source.DefaultLanguage,
    };
}

[GeneratedMapper(typeof(Connection.MgmtTranslationConfiguration), typeof(MgmtTranslationConfiguration))]
internal class MgmtTranslationConfigurationMapper1 : TypeMapperBase<Connection.MgmtTranslationConfiguration, MgmtTranslationConfiguration>
{
    /// <summary>
    /// A null source gives null, and a null Translations list stays null rather than becoming
    /// empty.
    /// </summary>
    protected override MgmtTranslationConfiguration Map(Connection.MgmtTranslationConfiguration source, IMapper mapper) => source is null ? null : new()
    {
        Translations = source.Translations?.Select(a => mapper.Map<Connection.MgmtTranslation, MgmtTranslation>(a)).ToArray(),
        DefaultLanguage = source.DefaultLanguage,
    };
}

[GeneratedMapper(typeof(MgmtTranslation), typeof(Connection.MgmtTranslation))]
internal class MgmtTranslationMapper : TypeMapperBase<MgmtTranslation, Connection.MgmtTranslation>
{
    /// <summary>
    /// Copies the four members flat, with no nested mapping. A null source returns null.
    /// </summary>
    protected override Connection.MgmtTranslation Map(MgmtTranslation source, IMapper mapper) => source is null ? null : new()
    {
        Language = source.Language,
        FileId = source.FileId,
        FileName = source.FileName,
        IsReadOnly = source.IsReadOnly,
    };
}

[GeneratedMapper(typeof(Connection.MgmtTranslation), typeof(MgmtTranslation))]
internal class MgmtTranslationMapper1 : TypeMapperBase<Connection.MgmtTranslation, MgmtTranslation>
{
    /// <summary>
    /// Copies the same four members as MgmtTranslationMapper in the opposite direction, so the two
    /// stay in step for a round trip.
    /// </summary>
    protected override MgmtTranslation Map(Connection.MgmtTranslation source, IMapper mapper) => source is null ? null : new()
    {
        Language = source.Language,
        FileId = source.FileId,
        FileName = source.FileName,
        IsReadOnly = source.IsReadOnly,
    };
}

/// <summary>
/// Unlike the attributed mappers, this one carries no GeneratedMapper attribute and lists every
/// member explicitly. Any member left out of the initializer is not carried over, so a member added
/// to MgmtViewAction must be added here and in MgmtViewActionMapper1 to survive a round trip.
/// </summary>
internal class MgmtViewActionMapper : TypeMapperBase<Connection.MgmtViewAction, MgmtViewAction>
{
    /// <summary>
    /// Only ActionType and State cross through the mapper. The rest, ExportType included, are
    /// assigned directly, which compiles because those members have assignable types on both sides.
    /// </summary>
    protected override MgmtViewAction Map(Connection.MgmtViewAction action, IMapper mapper) => new()
    {
        ActionName = action.ActionName,
        ActionType = mapper.Map<Connection.ERPActionType, ERPActionType>(action.ActionType),
        ActionParameter = action.ActionParameter,
        DialogId = action.DialogId,
        DisplayName = action.DisplayName,
        PermissionName = action.PermissionName,
        ExportType = action.ExportType,

        Condition = action.Condition,
        ContextMenuDisplayName = action.ContextMenuDisplayName, 
        DialogAction = action.DialogAction,
        IconName = action.IconName,
        ShowInToolbar = action.ShowInToolbar,
        AvailableExpression = action.AvailableExpression,
        ShowInContextMenu = action.ShowInContextMenu,
        UseWholeView = action.UseWholeView,
        GroupName = action.GroupName,
        IsDefault = action.IsDefault,
        ExtendedConfiguration = action.ExtendedConfiguration,

        State = mapper.Map<Connection.MgmtChangeState, MgmtChangeState>(action.State),
    };
}

internal class MgmtViewActionMapper1 : TypeMapperBase<MgmtViewAction, Connection.MgmtViewAction>
{
    /// <summary>
    /// Mirrors MgmtViewActionMapper.Map with the ActionType and State conversions reversed, so the
    /// two member lists have to be kept identical.
    /// </summary>
    protected override Connection.MgmtViewAction Map(MgmtViewAction action, IMapper mapper) => new()
    {
        ActionName = action.ActionName,
        ActionType = mapper.Map<ERPActionType, Connection.ERPActionType>(action.ActionType),
        ActionParameter = action.ActionParameter,
        DialogId = action.DialogId,
        DisplayName = action.DisplayName,
        PermissionName = action.PermissionName,
        ExportType = action.ExportType,

        Condition = action.Condition,
        ContextMenuDisplayName = action.ContextMenuDisplayName,
        DialogAction = action.DialogAction,
        IconName = action.IconName,
        ShowInToolbar = action.ShowInToolbar,
        AvailableExpression = action.AvailableExpression,
        ShowInContextMenu = action.ShowInContextMenu,
        UseWholeView = action.UseWholeView,
        GroupName = action.GroupName,
        IsDefault = action.IsDefault,
        ExtendedConfiguration = action.ExtendedConfiguration,

        State = mapper.Map<MgmtChangeState, Connection.MgmtChangeState>(action.State),
    };
}

/// <summary>
/// Turns the ServerV2 list of key/value pairs into a dictionary. For example,
/// [{Key="Width",Value="2"},{Key="Align",Value="left"}] gives a dictionary with two entries.
/// </summary>
internal class MgmtViewColumnConfigurationMapper : TypeMapperBase<Connection.MgmtViewColumnConfiguration[], Dictionary<string, string>>
{
    /// <summary>
    /// A null array gives an empty dictionary, not null. ToDictionary throws ArgumentException when
    /// two entries share a Key and ArgumentNullException when a Key is null, so the array needs
    /// unique, non-null keys.
    /// </summary>
    protected override Dictionary<string, string> Map(Connection.MgmtViewColumnConfiguration[] source, IMapper mapper)
        => source?.ToDictionary(x => x.Key, x => x.Value) ?? new();
}

internal class MgmtViewColumnConfigurationMapper1 : TypeMapperBase<Dictionary<string, string>, Connection.MgmtViewColumnConfiguration[]>
{
    /// <summary>
    /// A null dictionary gives an empty array. The order of the pairs follows the dictionary's
    /// enumeration order, which is not sorted.
    /// </summary>
    protected override Connection.MgmtViewColumnConfiguration[] Map(Dictionary<string, string> source, IMapper mapper)
        => source?.Select(kv => new Connection.MgmtViewColumnConfiguration { Key = kv.Key, Value = kv.Value })?.ToArray() ?? [];
}

/// <summary>
/// Configuration is excluded from the generated member list because its shape differs between the
/// two types, and AfterMapping fills it instead.
/// </summary>
[GeneratedMapper(typeof(MgmtViewColumn), typeof(Connection.MgmtViewColumn), IgnoredMembers = ["Configuration"])]
internal class MgmtViewColumnMapper : TypeMapperBase<MgmtViewColumn, Connection.MgmtViewColumn>
{
    /// <summary>
    /// Builds the pair array inline rather than through MgmtViewColumnConfigurationMapper1. As a
    /// result a null dictionary stays null here, whereas that mapper would return an empty array.
    /// </summary>
    private void AfterMapping(MgmtViewColumn source, Connection.MgmtViewColumn destination, IMapper mapper)
        => destination.Configuration = source.Configuration?.Select(c => new Connection.MgmtViewColumnConfiguration { Key = c.Key, Value = c.Value })?.ToArray();

    /// <summary>
    /// A null source returns null before any member is read.
    /// </summary>
    protected override Connection.MgmtViewColumn Map(MgmtViewColumn source, IMapper mapper)
    {
        if (source is null)
            return null;

        // TableColumnNames is copied with ToArray, so the destination gets its own array instead
        // of sharing the source's collection. The nested table column and interface field are
        // converted by their own mappers.
        var destination = new Connection.MgmtViewColumn
        {
            TableColumnNames = source.TableColumnNames?.ToArray(),
            Type = mapper.Map<MgmtViewColumnType, Connection.MgmtViewColumnType>(source.Type),
            FieldName = source.FieldName,
            DisplayName = source.DisplayName,
            Width = source.Width,
            SortOrder = mapper.Map<SortOrder, Connection.SortOrder>(source.SortOrder),
            Hidden = source.Hidden,
            AvailableExpression = source.AvailableExpression,
            ShowMemo = source.ShowMemo,
            State = mapper.Map<MgmtChangeState, Connection.MgmtChangeState>(source.State),
            TableColumn = mapper.Map<MgmtTableColumn, Connection.MgmtTableColumn>(source.TableColumn),
            InterfaceField = mapper.Map<MgmtInterfaceField, Connection.MgmtInterfaceField>(source.InterfaceField),
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
        // Must run after the initializer, since it writes to the already constructed destination.
        // Skipping it would leave Configuration unset.
        AfterMapping(source, destination, mapper);
        return destination;
    }
}

/// <summary>
/// Besides Configuration, StorageType is ignored, so the local column never receives a StorageType
/// from the server object.
/// </summary>
[GeneratedMapper(typeof(Connection.MgmtViewColumn), typeof(MgmtViewColumn), IgnoredMembers = ["Configuration", "StorageType"])]
internal class MgmtViewColumnMapper1 : TypeMapperBase<Connection.MgmtViewColumn, MgmtViewColumn>
{
    /// <summary>
    /// Unlike MgmtViewColumnConfigurationMapper, this leaves a null array as null instead of
    /// turning it into an empty dictionary. Duplicate or null keys make ToDictionary throw, which
    /// aborts the whole column mapping.
    /// </summary>
    private void AfterMapping(Connection.MgmtViewColumn source, MgmtViewColumn destination, IMapper mapper)
        => destination.Configuration = source.Configuration?.ToDictionary(c => c.Key, c => c.Value);

    protected override MgmtViewColumn Map(Connection.MgmtViewColumn source, IMapper mapper)
    {
        if (source is null)
            return null;

        // Type, SortOrder and State are converted through the mapper, and the remaining members
        // are copied as they are. This is the same set as in MgmtViewColumnMapper, in the opposite
        // direction.
        var destination = new MgmtViewColumn
        {
            Type = mapper.Map<Connection.MgmtViewColumnType, MgmtViewColumnType>(source.Type),
            TableColumnNames = source.TableColumnNames?.ToArray(),
            FieldName = source.FieldName,
            DisplayName = source.DisplayName,
            Width = source.Width,
            SortOrder = mapper.Map<Connection.SortOrder, SortOrder>(source.SortOrder),
            Hidden = source.Hidden,
            AvailableExpression = source.AvailableExpression,
            ShowMemo = source.ShowMemo,
            State = mapper.Map<Connection.MgmtChangeState, MgmtChangeState>(source.State),
            TableColumn = mapper.Map<Connection.MgmtTableColumn, MgmtTableColumn>(source.TableColumn),
            InterfaceField = mapper.Map<Connection.MgmtInterfaceField, MgmtInterfaceField>(source.InterfaceField),
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
        // Runs last so that Configuration is set on the finished object. An exception from
        // duplicate keys surfaces here, after the destination has been built.
        AfterMapping(source, destination, mapper);
        return destination;
    }
}

/// <summary>
/// Converts the view group in the local-to-ServerV2 direction. Parent is assigned as is rather than
/// sent through the mapper, so its type matches on both sides.
/// </summary>
[GeneratedMapper(typeof(MgmtViewGroup), typeof(Connection.MgmtViewGroup))]
internal class MgmtViewGroupMapper : TypeMapperBase<MgmtViewGroup, Connection.MgmtViewGroup>
{
    /// <summary>
    /// A null source returns null. CredRules is the only collection, and a null list stays null.
    /// Timestamp is copied unchanged, so the server object gets the same value the local one held.
    /// </summary>
    protected override Connection.MgmtViewGroup Map(MgmtViewGroup source, IMapper mapper) => source is null ? null : new()
    {
        Id = source.Id,
        ApplicationId = source.ApplicationId,
        Parent = source.Parent,
        DisplayName = source.DisplayName,
        Name = source.Name,
        TableName = source.TableName,
        IsHidden = source.IsHidden,
        HasView = source.HasView,
        IsReadOnly = source.IsReadOnly,
        State = mapper.Map<MgmtChangeState, Connection.MgmtChangeState>(source.State),
        CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, Connection.ERPCredRule>(a)).ToArray(),
        StopInheritance = source.StopInheritance,
        IconName = source.IconName,
        ExtendedConfiguration = source.ExtendedConfiguration,
        AvailableExpression = source.AvailableExpression,
        HasChildViewGroups = source.HasChildViewGroups,
        HasError = source.HasError,
        Timestamp = source.Timestamp,
    };
}
