/*
 * Converts between the ServerV2 types and the Connection-level ERP types, with one TypeMapperBase
 * subclass per source and destination pair, and several pairs mapped in both directions. Each Map
 * override builds the destination with an object initializer. Plain values are copied as they are,
 * while nested objects and array elements are handed back to the IMapper passed in. A single call
 * for an ERPView therefore walks down through Info, configuration, columns, prefilters and actions
 * via the other mappers. Arrays are rebuilt with Select and ToArray, and a null collection stays
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	#pragma warning disable

	/// <summary>
	/// Maps a ServerV2 view configuration into the Connection type; ERPViewInfoMapper reaches it
	/// through IMapper for its Configuration member.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewConfiguration), typeof(Connection.ERPViewConfiguration))]
	internal class ERPViewConfigurationMapper1 : TypeMapperBase<Connection.ServerV2.ERPViewConfiguration, Connection.ERPViewConfiguration>
	{
		protected override Connection.ERPViewConfiguration Map(Connection.ServerV2.ERPViewConfiguration source, IMapper mapper)
		{
			// A null source yields null rather than an empty configuration, so an ERPViewInfo
			// built from a server view without a configuration gets Configuration set to null.
			if (source is null) return null;
			// Summary entries are converted one by one through the mapper, but Groups is only
			// copied into a fresh array with its elements unchanged. The result therefore does not
			// share the source array instance, while Filter, DatabaseFilter, FormatConditions and
			// ExtendedConfiguration are assigned as they are.
			return new Connection.ERPViewConfiguration
			{
				ShowSummary = source.ShowSummary ,
				ShowGroupBox = source.ShowGroupBox ,
				AllowSearch = source.AllowSearch ,
				AllowFilter = source.AllowFilter ,
				ShowPreview = source.ShowPreview ,
				GroupCount = source.GroupCount ,
				SummaryConfiguration = source.SummaryConfiguration is {} sourceSummaryConfiguration ? sourceSummaryConfiguration.Select(a => mapper.Map<Connection.ServerV2.ERPViewSummaryConfiguration, Connection.ERPViewSummaryConfiguration>(a)).ToArray() : default ,
				Groups = source.Groups is {} sourceGroups ? sourceGroups.ToArray() : default ,
				Filter = source.Filter ,
				DatabaseFilter = source.DatabaseFilter ,
				FormatConditions = source.FormatConditions ,
				ExtendedConfiguration = source.ExtendedConfiguration ,
			};
		}
	}

	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewGroup), typeof(Connection.ERPViewGroup))]
	internal class ERPViewGroupMapper : TypeMapperBase<Connection.ServerV2.ERPViewGroup, Connection.ERPViewGroup>
	{
		protected override Connection.ERPViewGroup Map(Connection.ServerV2.ERPViewGroup source, IMapper mapper)
		{
			if (source is null) return null;
			// Flags is the only member whose type differs between the two sides
			// (ServerV2.ViewFlags to ERPViewFlags), so it alone goes through the mapper; every
			// other member is copied directly.
			return new Connection.ERPViewGroup
			{
				Id = source.Id ,
				Timestamp = source.Timestamp ,
				ApplicationId = source.ApplicationId ,
				ParentId = source.ParentId ,
				DisplayName = source.DisplayName ,
				ViewId = source.ViewId ,
				IconName = source.IconName ,
				ExtendedConfiguration = source.ExtendedConfiguration ,
				HasChildViewGroups = source.HasChildViewGroups ,
				Flags = mapper.Map<Connection.ServerV2.ViewFlags, Connection.ERPViewFlags>(source.Flags) ,
			};
		}
	}

	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewInfo), typeof(Connection.ERPViewInfo))]
	internal class ERPViewInfoMapper : TypeMapperBase<Connection.ServerV2.ERPViewInfo, Connection.ERPViewInfo>
	{
		protected override Connection.ERPViewInfo Map(Connection.ServerV2.ERPViewInfo source, IMapper mapper)
		{
			if (source is null) return null;
			// Configuration and TranslationInfo go through the mapper as single objects, while
			// ViewColumns and Prefilters are converted element by element. Each prefilter carries
			// its own ViewInfo, so ERPViewPrefilterMapper calls back into this mapping for nested
			// view definitions.
			return new Connection.ERPViewInfo
			{
				Configuration = mapper.Map<Connection.ServerV2.ERPViewConfiguration, Connection.ERPViewConfiguration>(source.Configuration) ,
				ViewColumns = source.ViewColumns is {} sourceViewColumns ? sourceViewColumns.Select(a => mapper.Map<Connection.ServerV2.ERPViewColumn, Connection.ERPViewColumn>(a)).ToArray() : default ,
				DirectEdit = source.DirectEdit ,
				TranslationInfo = mapper.Map<Connection.ServerV2.ERPTranslationInfo, Connection.ERPTranslationInfo>(source.TranslationInfo) ,
				UserConfiguration = source.UserConfiguration ,
				Prefilters = source.Prefilters is {} sourcePrefilters ? sourcePrefilters.Select(a => mapper.Map<Connection.ServerV2.ERPViewPrefilter, Connection.ERPViewPrefilter>(a)).ToArray() : default ,
			};
		}
	}
	/// <summary>
	/// Reverse direction of ERPViewInfoMapper with the same member list, reached for example from
	/// ERPViewPrefilterMapper1 when a prefilter's ViewInfo is converted back to ServerV2 form.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ERPViewInfo), typeof(Connection.ServerV2.ERPViewInfo))]
	internal class ERPViewInfoMapper1 : TypeMapperBase<Connection.ERPViewInfo, Connection.ServerV2.ERPViewInfo>
	{
		protected override Connection.ServerV2.ERPViewInfo Map(Connection.ERPViewInfo source, IMapper mapper)
		{
			if (source is null) return null;
			return new Connection.ServerV2.ERPViewInfo
			{
				Configuration = mapper.Map<Connection.ERPViewConfiguration, Connection.ServerV2.ERPViewConfiguration>(source.Configuration) ,
				ViewColumns = source.ViewColumns is {} sourceViewColumns ? sourceViewColumns.Select(a => mapper.Map<Connection.ERPViewColumn, Connection.ServerV2.ERPViewColumn>(a)).ToArray() : default ,
				DirectEdit = source.DirectEdit ,
				TranslationInfo = mapper.Map<Connection.ERPTranslationInfo, Connection.ServerV2.ERPTranslationInfo>(source.TranslationInfo) ,
				UserConfiguration = source.UserConfiguration ,
				Prefilters = source.Prefilters is {} sourcePrefilters ? sourcePrefilters.Select(a => mapper.Map<Connection.ERPViewPrefilter, Connection.ServerV2.ERPViewPrefilter>(a)).ToArray() : default ,
			};
		}
	}


	/// <summary>
	/// Maps a complete server view: header fields are copied, Info and each ImportConfig entry go
	/// through the mapper, and Actions is assembled by ActionTypeResolve instead of a plain nested
	/// Map call.
	/// </summary>
	internal class ERPViewMapper : TypeMapperBase<Connection.ServerV2.ERPView, Connection.ERPView>
	{
		protected override Connection.ERPView Map(ServerV2.ERPView source, IMapper mapper)
		{
			// ImportConfig stays null when the source has none, matching the null handling of the
			// other array members in this file.
			return new Connection.ERPView()
			{
				Id = source.Id ,
				Timestamp = source.Timestamp ,
				Name = source.Name ,
				ApplicationId = source.ApplicationId ,
				LastDataChange = source.LastDataChange ,
				Info = mapper.Map<Connection.ServerV2.ERPViewInfo, Connection.ERPViewInfo>(source.Info) ,
				ImportConfig = source.ImportConfig == null ? null : source.ImportConfig.Select(a => mapper.Map<Connection.ServerV2.ERPFileImportConfig, Connection.ERPFileImportConfig>(a)).ToArray() ,
				ApplicationConfiguration = source.ApplicationConfiguration ,
				Actions = ActionTypeResolve(source, mapper)
			};
		}

		/// <summary>
		/// Returns null when the view has no Actions at all. Once a container is created, its
		/// ViewActions and PrefilterActions are never null, because a missing source array is
		/// replaced by an empty one.
		/// </summary>
		protected static ERPViewActions? ActionTypeResolve(ServerV2.ERPView source, IMapper mapper)
		{
			if (source.Actions == null) return null;

			var viewActions = new ERPViewActions
			{
				ViewRef = source.Actions.ViewRef ,
				SourceId = source.Actions.SourceId ,
				SourceName = source.Actions.SourceName
			};
			if (source.Actions.ViewActions != null)
			{
				// The whole array is converted in one mapper call; the loop below then edits the
				// resulting objects in place, so its changes land in viewActions.ViewActions.
				viewActions.ViewActions = mapper.Map<ServerV2.ERPViewAction[], ERPViewAction[]>(source.Actions.ViewActions);

				// Only actions whose mapped type is still Unknown are touched, so a type already
				// set by the element mapper wins over the name. Reserved names select the type,
				// and several names can share one: "__import" and "__mail_import" both become
				// Import, and the four export names all become Export. A name that matches none of
				// the checks stays Unknown.
				foreach (var viewAction in viewActions.ViewActions.Where(va => va.ActionType == ERPActionType.Unknown))
				{
					if (viewAction.ActionName == "__create")
					{
						viewAction.ActionType = ERPActionType.Create;
					}
					else if (viewAction.ActionName == "__edit")
					{
						viewAction.ActionType = ERPActionType.Edit;
					}
					else if (viewAction.ActionName == "__delete")
					{
						viewAction.ActionType = ERPActionType.Delete;
					}
					else if (viewAction.ActionName == "__import" || viewAction.ActionName == "__mail_import")
					{
						viewAction.ActionType = ERPActionType.Import;
					}
					else if (viewAction.ActionName == "__scan")
					{
						viewAction.ActionType = ERPActionType.Scan;
					}
					else if (viewAction.ActionName == "__scan_prepare")
					{
						viewAction.ActionType = ERPActionType.PrepareScan;
					}
					else if (viewAction.ActionName == "__direct_scan")
					{
						viewAction.ActionType = ERPActionType.DirectScan;
					}
					else if (viewAction.ActionName == "__direct_scan_edit")
					{
						viewAction.ActionType = ERPActionType.DirectScanEdit;
					}
					else if (viewAction.ActionName == "__csv_export" || viewAction.ActionName == "__xlsx_export" || viewAction.ActionName == "__datev_online" || viewAction.ActionName == "__datev_pro")
					{
						viewAction.ActionType = ERPActionType.Export;
					}
					else if (viewAction.ActionName == "__selectfileandcreate")
					{
						viewAction.ActionType = ERPActionType.SelectFileAndCreate;
					}
					else if (viewAction.ActionName == "__destroy")
					{
						viewAction.ActionType = ERPActionType.Destroy;
					}
					// These assignments sit outside the if chain, so every action that entered the
					// loop, including one left at Unknown, takes SourceId and SourceName from the
					// container. Actions that already had a type keep whatever the element mapper
					// gave them.
					viewAction.SourceId = viewActions.SourceId;
					viewAction.SourceName = viewActions.SourceName;
				}
			}
			else
			{
				// With this fallback, code reading ViewActions can iterate it without a null
				// check.
				viewActions.ViewActions = Array.Empty<ERPViewAction>();
			}

			// Prefilter actions get the same empty-array fallback; each one carries its own nested
			// ERPViewActions, which is converted by ERPViewPrefilterActionMapper.
			viewActions.PrefilterActions = source.Actions.PrefilterActions is { } sourcePrefilterActions ? mapper.Map<ServerV2.ERPViewPrefilterAction[], ERPViewPrefilterAction[]>(sourcePrefilterActions) : Array.Empty<ERPViewPrefilterAction>();

			// ScanProfiles has no fallback here: the source array, null or not, is passed straight
			// to the mapper, and its result is stored as it comes back.
			viewActions.ScanProfiles = mapper.Map<ServerV2.ERPScanProfile[], ERPScanProfile[]>(source.Actions.ScanProfiles);

			return viewActions;
		}
	}

	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewPrefilterAction), typeof(Connection.ERPViewPrefilterAction))]
	internal class ERPViewPrefilterActionMapper : TypeMapperBase<Connection.ServerV2.ERPViewPrefilterAction, Connection.ERPViewPrefilterAction>
	{
		protected override Connection.ERPViewPrefilterAction Map(Connection.ServerV2.ERPViewPrefilterAction source, IMapper mapper)
		{
			if (source is null) return null;
			// FilterActions goes through a plain ServerV2.ERPViewActions to ERPViewActions
			// mapping. ActionTypeResolve needs a whole ERPView, so it is not involved for these
			// nested actions.
			return new Connection.ERPViewPrefilterAction
			{
				Name = source.Name ,
				Entity = mapper.Map<Connection.ServerV2.ERPEntity, Connection.ERPEntity>(source.Entity) ,
				FilterActions = mapper.Map<Connection.ServerV2.ERPViewActions, Connection.ERPViewActions>(source.FilterActions) ,
			};
		}
	}

	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewPrefilter), typeof(Connection.ERPViewPrefilter))]
	internal class ERPViewPrefilterMapper : TypeMapperBase<Connection.ServerV2.ERPViewPrefilter, Connection.ERPViewPrefilter>
	{
		protected override Connection.ERPViewPrefilter Map(Connection.ServerV2.ERPViewPrefilter source, IMapper mapper)
		{
			if (source is null) return null;
			// Config goes through the mapper even though key and value types are the same on both
			// sides, instead of the source dictionary being assigned directly.
			return new Connection.ERPViewPrefilter
			{
				Name = source.Name ,
				DisplayName = source.DisplayName ,
				ViewInfo = mapper.Map<Connection.ServerV2.ERPViewInfo, Connection.ERPViewInfo>(source.ViewInfo) ,
				Config = mapper.Map<Dictionary<string, string>, Dictionary<string, string>>(source.Config) ,
			};
		}
	}
	/// <summary>
	/// Reverse direction of ERPViewPrefilterMapper with the same members; ViewInfo is converted via
	/// the Connection-to-ServerV2 view info mapping.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ERPViewPrefilter), typeof(Connection.ServerV2.ERPViewPrefilter))]
	internal class ERPViewPrefilterMapper1 : TypeMapperBase<Connection.ERPViewPrefilter, Connection.ServerV2.ERPViewPrefilter>
	{
		protected override Connection.ServerV2.ERPViewPrefilter Map(Connection.ERPViewPrefilter source, IMapper mapper)
		{
			if (source is null) return null;
			return new Connection.ServerV2.ERPViewPrefilter
			{
				Name = source.Name ,
				DisplayName = source.DisplayName ,
				ViewInfo = mapper.Map<Connection.ERPViewInfo, Connection.ServerV2.ERPViewInfo>(source.ViewInfo) ,
				Config = mapper.Map<Dictionary<string, string>, Dictionary<string, string>>(source.Config) ,
			};
		}
	}

	[GeneratedMapper(typeof(Connection.ERPViewSummaryConfiguration), typeof(Connection.ServerV2.ERPViewSummaryConfiguration))]
	internal class ERPViewSummaryConfigurationMapper : TypeMapperBase<Connection.ERPViewSummaryConfiguration, Connection.ServerV2.ERPViewSummaryConfiguration>
	{
		protected override Connection.ServerV2.ERPViewSummaryConfiguration Map(Connection.ERPViewSummaryConfiguration source, IMapper mapper)
		{
			if (source is null) return null;
			// Type has a different type on each side, so it goes through the mapper; FieldName,
			// DisplayFormat and Column are copied.
			return new Connection.ServerV2.ERPViewSummaryConfiguration
			{
				Type = mapper.Map<Connection.ERPViewSummaryType, Connection.ServerV2.ERPViewSummaryType>(source.Type) ,
				FieldName = source.FieldName ,
				DisplayFormat = source.DisplayFormat ,
				Column = source.Column ,
			};
		}
	}
	/// <summary>
	/// Element mapper that ERPViewConfigurationMapper1 reaches for each SummaryConfiguration entry.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ServerV2.ERPViewSummaryConfiguration), typeof(Connection.ERPViewSummaryConfiguration))]
	internal class ERPViewSummaryConfigurationMapper1 : TypeMapperBase<Connection.ServerV2.ERPViewSummaryConfiguration, Connection.ERPViewSummaryConfiguration>
	{
		protected override Connection.ERPViewSummaryConfiguration Map(Connection.ServerV2.ERPViewSummaryConfiguration source, IMapper mapper)
		{
			if (source is null) return null;
			return new Connection.ERPViewSummaryConfiguration
			{
				Type = mapper.Map<Connection.ServerV2.ERPViewSummaryType, Connection.ERPViewSummaryType>(source.Type) ,
				FieldName = source.FieldName ,
				DisplayFormat = source.DisplayFormat ,
				Column = source.Column ,
			};
		}
	}

	/// <summary>
	/// Properties is listed in IgnoredMembers, so the object initializer in Map leaves it out and
	/// AfterMapping sets it instead.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ExportEntitiesMainSet), typeof(Connection.ServerV2.ExportEntitiesMainSet), IgnoredMembers = new string[] { nameof(Connection.ExportEntitiesMainSet.Properties) })]
	internal class ExportEntitiesMainSetMapper : TypeMapperBase<Connection.ExportEntitiesMainSet, Connection.ServerV2.ExportEntitiesMainSet>
	{
		private void AfterMapping(Connection.ExportEntitiesMainSet source, Connection.ServerV2.ExportEntitiesMainSet destination, IMapper mapper)
		{
#pragma warning disable CS8602

			// Rebuilds the dictionary with the same keys and each value converted through the
			// mapper; when source.Properties is null, the null-conditional chain assigns null.
			destination.Properties = source.Properties?
								.ToDictionary(
									kvp => kvp.Key, 
									kvp => mapper.Map<Connection.ERPExportEntityProperty, Connection.ServerV2.ERPExportEntityProperty>(kvp.Value)
									);
#pragma warning restore CS8602
		}

		protected override Connection.ServerV2.ExportEntitiesMainSet Map(Connection.ExportEntitiesMainSet source, IMapper mapper)
		{
			if (source is null) return null;
			// Files goes through the mapper rather than being assigned; the message strings Error,
			// Warning, Info and Question are copied as they are.
			var destination = new Connection.ServerV2.ExportEntitiesMainSet
			{
				DisplayName = source.DisplayName ,
				Entities = source.Entities is {} sourceEntities ? sourceEntities.Select(a => mapper.Map<Connection.ERPExportEntity, Connection.ServerV2.ERPExportEntity>(a)).ToArray() : default ,
				ERPEntities = source.ERPEntities is {} sourceERPEntities ? sourceERPEntities.Select(a => mapper.Map<Connection.ERPEntity, Connection.ServerV2.ERPEntity>(a)).ToArray() : default ,
				Dialog = mapper.Map<Connection.ERPDialogConfig, Connection.ServerV2.ERPDialogConfig>(source.Dialog) ,
				Files = mapper.Map<Dictionary<string, byte[]>, Dictionary<string, byte[]>>(source.Files) ,
				Error = source.Error ,
				Warning = source.Warning ,
				Info = source.Info ,
				Question = source.Question ,
			};
			// Must run after the initializer because AfterMapping writes into the finished
			// destination; without this call Properties would stay unset.
			AfterMapping(source, destination, mapper);
			return destination;
		}
	}

	/// <summary>
	/// ServerV2-to-Connection counterpart with the same split: the initializer first, then
	/// AfterMapping for Properties.
	/// </summary>
	[GeneratedMapper(typeof(Connection.ServerV2.ExportEntitiesMainSet), typeof(Connection.ExportEntitiesMainSet), IgnoredMembers = new string[] { nameof(Connection.ServerV2.ExportEntitiesMainSet.Properties) })]
	internal class ExportEntitiesMainSetMapper1 : TypeMapperBase<Connection.ServerV2.ExportEntitiesMainSet, Connection.ExportEntitiesMainSet>
	{
		private void AfterMapping(Connection.ServerV2.ExportEntitiesMainSet source, Connection.ExportEntitiesMainSet destination, IMapper mapper)
		{
			destination.Properties = source.Properties?
								.ToDictionary(
									kvp => kvp.Key, 
									kvp => mapper.Map<Connection.ServerV2.ERPExportEntityProperty, Connection.ERPExportEntityProperty>(kvp.Value)
									);
		}

		protected override Connection.ExportEntitiesMainSet Map(Connection.ServerV2.ExportEntitiesMainSet source, IMapper mapper)
		{
			if (source is null) return null;
			var destination = new Connection.ExportEntitiesMainSet
			{
				DisplayName = source.DisplayName ,
				Entities = source.Entities is {} sourceEntities ? sourceEntities.Select(a => mapper.Map<Connection.ServerV2.ERPExportEntity, Connection.ERPExportEntity>(a)).ToArray() : default ,
				ERPEntities = source.ERPEntities is {} sourceERPEntities ? sourceERPEntities.Select(a => mapper.Map<Connection.ServerV2.ERPEntity, Connection.ERPEntity>(a)).ToArray() : default ,
				Dialog = mapper.Map<Connection.ServerV2.ERPDialogConfig, Connection.ERPDialogConfig>(source.Dialog) ,
				Files = mapper.Map<Dictionary<string, byte[]>, Dictionary<string, byte[]>>(source.Files) ,
				Error = source.Error ,
				Warning = source.Warning ,
				Info = source.Info ,
				Question = source.Question ,
			};
			// Same ordering rule as the other direction: Properties is filled only once the
			// destination object exists.
			AfterMapping(source, destination, mapper);
			return destination;
		}
	}
#pragma warning restore
}
