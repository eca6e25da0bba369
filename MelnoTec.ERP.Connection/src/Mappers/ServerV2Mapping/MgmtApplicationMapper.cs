/*
 * Converts this library's MgmtApplication into the ServerV2 type, and only this direction appears
 * here. Scalar members and strings are copied as is, while nested objects such as State,
 * ExportInformation, ImportInformation and TranslationConfiguration go through the shared IMapper.
 * Each collection is mapped element by element into a new array. A null source gives null, and a
 * null collection stays null rather than becoming empty.
 */
using System;
using System.Linq;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MgmtApplication), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtApplication))]
internal class MgmtApplicationMapper
    : TypeMapperBase<MgmtApplication, MelnoTec.ERP.Connection.ServerV2.MgmtApplication>
{
    /// <summary>
    /// Every nested call passes the same IMapper, so mappings for the nested pairs, for example
    /// MgmtChangeState, ERPCredRule and IERPMenu to their ServerV2 types, must be available from
    /// it.
    /// </summary>
    protected override MelnoTec.ERP.Connection.ServerV2.MgmtApplication? Map(MgmtApplication? source, IMapper mapper)
    {
        // Returns before any nested mapping is attempted, so none of the nested mappers ever see
        // this null.
        if (source is null)
            return null;

        // Timestamp falls back to default when it is null; for a nullable value type such as
        // DateTime? that yields DateTime.MinValue. Menu is read as IERPMenu and mapped to the
        // concrete ServerV2 ERPMenu. Each array is rebuilt element by element, so an empty source
        // array gives an empty array.
        return new MelnoTec.ERP.Connection.ServerV2.MgmtApplication
        {
            State = mapper.Map<MgmtChangeState, MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
            Id = source.Id,
            ApplicationId = source.ApplicationId,
            Timestamp = source.Timestamp ?? default,
            Name = source.Name,
            DisplayName = source.DisplayName,
            Copyright = source.Copyright,
            Description = source.Description,
            Changelog = source.Changelog,
            Version = source.Version,
            RootViewGroupId = source.RootViewGroupId,
            IsProtected = source.IsProtected,
            ExportInformation = mapper.Map<MgmtExportInformation, MelnoTec.ERP.Connection.ServerV2.MgmtExportInformation>(source.ExportInformation),
            ImportInformation = mapper.Map<MgmtImportInformation, MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation>(source.ImportInformation),
            IsReadOnly = source.IsReadOnly,
            CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, MelnoTec.ERP.Connection.ServerV2.ERPCredRule>(a)).ToArray(),
            IconName = source.IconName,
            ExtendedConfiguration = source.ExtendedConfiguration,
            RootDir = source.RootDir,
            Script = source.Script,
            ConfigurationTemplate = source.ConfigurationTemplate,
            Configuration = source.Configuration,
            ConfigurationId = source.ConfigurationId,
            HasError = source.HasError,
            PermissionDenied = source.PermissionDenied,
            DeleteDenied = source.DeleteDenied,
            StopInheritance = source.StopInheritance,
            ExportedFunctions = source.ExportedFunctions?.Select(a => mapper.Map<MgmtScriptAction, MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction>(a)).ToArray(),
            ScheduledActions = source.ScheduledActions?.Select(a => mapper.Map<MgmtScheduledAction, MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction>(a)).ToArray(),
            VirtualGroups = source.VirtualGroups?.Select(a => mapper.Map<MgmtVirtualGroup, MelnoTec.ERP.Connection.ServerV2.MgmtVirtualGroup>(a)).ToArray(),
            PermissionGroups = source.PermissionGroups?.Select(a => mapper.Map<MgmtPermissionGroup, MelnoTec.ERP.Connection.ServerV2.MgmtPermissionGroup>(a)).ToArray(),
            Counters = source.Counters?.Select(a => mapper.Map<MgmtCounter, MelnoTec.ERP.Connection.ServerV2.MgmtCounter>(a)).ToArray(),
            Menu = source.Menu?.Select(a => mapper.Map<IERPMenu, MelnoTec.ERP.Connection.ServerV2.ERPMenu>(a)).ToArray(),
            TranslationConfiguration = mapper.Map<MgmtTranslationConfiguration, MelnoTec.ERP.Connection.ServerV2.MgmtTranslationConfiguration>(source.TranslationConfiguration),
            UserConfiguration = source.UserConfiguration,
        };
    }
}
