/*
 * Copies an MgmtApplication into a new instance. Scalar and text fields, including Script,
 * Configuration and UserConfiguration, are assigned directly. Export and import information,
 * translation configuration and every array member are rebuilt through mapper.Map with the same
 * source and target type. Arrays go through Select and ToArray, so a non-null source array always
 * gives the copy its own array object. The export side goes deeper:
 * MgmtExportInformationCloneMapper maps the History entries, and their mapper in turn maps their
 * Dependencies.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtApplication), typeof(MgmtApplication))]
    internal class MgmtApplicationCloneMapper : TypeMapperBase<MgmtApplication, MgmtApplication>
    {
        protected override MgmtApplication Map(MgmtApplication source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtApplication();
            returnValue.State = source.State;
            returnValue.Id = source.Id;
            returnValue.ApplicationId = source.ApplicationId;
            returnValue.Timestamp = source.Timestamp;
            returnValue.RootViewGroupId = source.RootViewGroupId;
            returnValue.Name = source.Name;
            returnValue.RootDir = source.RootDir;
            returnValue.DisplayName = source.DisplayName;
            returnValue.Copyright = source.Copyright;
            returnValue.Description = source.Description;
            returnValue.Changelog = source.Changelog;
            returnValue.Version = source.Version;
            returnValue.IsProtected = source.IsProtected;
            returnValue.PermissionDenied = source.PermissionDenied;
            returnValue.DeleteDenied = source.DeleteDenied;
            // Each array keeps its length and order. A null array stays null, and two CredRules
            // give a new array of two mapped rules in the same positions.
            returnValue.CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, ERPCredRule>(a)).ToArray();
            returnValue.IconName = source.IconName;
            returnValue.ExtendedConfiguration = source.ExtendedConfiguration;
            // ExportInformation and ImportInformation are single objects, passed to mapper.Map as
            // they are even when null; MgmtExportInformationCloneMapper returns null for a null
            // source.
            returnValue.ExportInformation = mapper.Map<MgmtExportInformation, MgmtExportInformation>(source.ExportInformation);
            returnValue.ImportInformation = mapper.Map<MgmtImportInformation, MgmtImportInformation>(source.ImportInformation);
            returnValue.Script = source.Script;
            returnValue.ConfigurationTemplate = source.ConfigurationTemplate;
            // ConfigurationTemplate and Configuration are assigned, not mapped, so the copy holds
            // the same values as the source.
            returnValue.Configuration = source.Configuration;
            returnValue.ConfigurationId = source.ConfigurationId;
            returnValue.HasError = source.HasError;
            returnValue.StopInheritance = source.StopInheritance;
            returnValue.ExportedFunctions = source.ExportedFunctions?.Select(a => mapper.Map<MgmtScriptAction, MgmtScriptAction>(a)).ToArray();
            returnValue.ScheduledActions = source.ScheduledActions?.Select(a => mapper.Map<MgmtScheduledAction, MgmtScheduledAction>(a)).ToArray();
            returnValue.Counters = source.Counters?.Select(a => mapper.Map<MgmtCounter, MgmtCounter>(a)).ToArray();
            // Menu entries are mapped with IERPMenu on both sides, so the pairing used is the one
            // for the interface rather than for a concrete menu type.
            returnValue.Menu = source.Menu?.Select(a => mapper.Map<IERPMenu, IERPMenu>(a)).ToArray();
            returnValue.VirtualGroups = source.VirtualGroups?.Select(a => mapper.Map<MgmtVirtualGroup, MgmtVirtualGroup>(a)).ToArray();
            returnValue.PermissionGroups = source.PermissionGroups?.Select(a => mapper.Map<MgmtPermissionGroup, MgmtPermissionGroup>(a)).ToArray();
            returnValue.TranslationConfiguration = mapper.Map<MgmtTranslationConfiguration, MgmtTranslationConfiguration>(source.TranslationConfiguration);
            returnValue.UserConfiguration = source.UserConfiguration;
            returnValue.IsReadOnly = source.IsReadOnly;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
