/*
 * Converts a ServerV2 MgmtApplication into the client-side MgmtApplication. A null source gives
 * null. Otherwise one object initializer copies the scalar members unchanged and sends the change
 * state, the export and import information, the translation configuration and each element of the
 * seven arrays through the supplied IMapper. Those arrays hold credential rules, exported
 * functions, scheduled actions, counters, menus, virtual groups and permission groups;
 * MgmtCounterMapper1 in this folder declares the counter pair.
 */
#region PUBLIC

#nullable enable
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "MelnoTec.ERP.Connection.ServerV2.MgmtApplication" to "global::MelnoTec.ERP.Connection.MgmtApplication"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtApplication), typeof(global::MelnoTec.ERP.Connection.MgmtApplication))]
	internal class MgmtApplicationMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtApplication, global::MelnoTec.ERP.Connection.MgmtApplication>
	{
		protected override global::MelnoTec.ERP.Connection.MgmtApplication? Map(MelnoTec.ERP.Connection.ServerV2.MgmtApplication? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// A null application maps to null rather than to an object with default members.
			if (source is null)
			{
				return null;
			}

			// Each array member uses ?. then Select and ToArray: null stays null, an empty array
			// becomes a new empty array, and ToArray forces every element mapping to run now
			// rather than later. Menu elements are requested with IERPMenu as the target type, so
			// the mapper is asked for an interface target rather than a concrete class.
			var result = new global::MelnoTec.ERP.Connection.MgmtApplication
			{
				// Initializer assignments run in the order written, so the nested mapper calls
				// happen with State first and TranslationConfiguration last; moving lines changes
				// when each call runs.
				State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
				Id = source.Id,
				ApplicationId = source.ApplicationId,
				Timestamp = source.Timestamp,
				RootViewGroupId = source.RootViewGroupId,
				Name = source.Name,
				RootDir = source.RootDir,
				DisplayName = source.DisplayName,
				Copyright = source.Copyright,
				Description = source.Description,
				Changelog = source.Changelog,
				Version = source.Version,
				IsProtected = source.IsProtected,
				PermissionDenied = source.PermissionDenied,
				DeleteDenied = source.DeleteDenied,
				ExportInformation = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtExportInformation, global::MelnoTec.ERP.Connection.MgmtExportInformation>(source.ExportInformation),
				ImportInformation = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation, global::MelnoTec.ERP.Connection.MgmtImportInformation>(source.ImportInformation),
				IsReadOnly = source.IsReadOnly,
				CredRules = source.CredRules?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPCredRule, global::MelnoTec.ERP.Connection.ERPCredRule>(a)).ToArray(),
				IconName = source.IconName,
				ExtendedConfiguration = source.ExtendedConfiguration,
				Script = source.Script,
				ConfigurationTemplate = source.ConfigurationTemplate,
				Configuration = source.Configuration,
				ConfigurationId = source.ConfigurationId,
				HasError = source.HasError,
				StopInheritance = source.StopInheritance,
				ExportedFunctions = source.ExportedFunctions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction, global::MelnoTec.ERP.Connection.MgmtScriptAction>(a)).ToArray(),
				ScheduledActions = source.ScheduledActions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction, global::MelnoTec.ERP.Connection.MgmtScheduledAction>(a)).ToArray(),
				Counters = source.Counters?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtCounter, global::MelnoTec.ERP.Connection.MgmtCounter>(a)).ToArray(),
				Menu = source.Menu?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPMenu, global::MelnoTec.ERP.Connection.IERPMenu>(a)).ToArray(),
				VirtualGroups = source.VirtualGroups?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtVirtualGroup, global::MelnoTec.ERP.Connection.MgmtVirtualGroup>(a)).ToArray(),
				PermissionGroups = source.PermissionGroups?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtPermissionGroup, global::MelnoTec.ERP.Connection.MgmtPermissionGroup>(a)).ToArray(),
				TranslationConfiguration = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtTranslationConfiguration, global::MelnoTec.ERP.Connection.MgmtTranslationConfiguration>(source.TranslationConfiguration),
				UserConfiguration = source.UserConfiguration,
			};

			return result;
		}
	}
}

#endregion
