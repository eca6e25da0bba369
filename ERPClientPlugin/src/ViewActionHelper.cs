/*
 * Static configuration records describe the standard ERP view actions, and extension methods use
 * them to find, build and adjust those actions. Lookups on ERPViewActions and MgmtViewAction
 * collections match either by exact action name or by action type, and type searches prefer an
 * entry flagged IsDefault. The factory methods either reuse an existing action from a list or
 * create one marked MgmtChangeState.Created. They then overwrite its display, icon, permission and
 * visibility fields, so repeated calls reset these fields to the same values. The last two methods
 * handle the select-file-and-create action: they read its JSON ActionParameter to show a file
 * dialog on the given dispatcher and to check supplied file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using MelnoTec.ERP;
using static MelnoTec.DMS.ClientPlugin.ERP.w;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Holds no instance state; the only shared data are the read-only configs below, built once
	/// during static initialization and read by the lookup and factory methods.
	/// </summary>
	internal static class ViewActionHelper
	{
		#region Action Configs

		/// <summary>
		/// Each config pairs an action name with an action type. GetAction uses the name for exact
		/// lookups, and the default-with-type searches use the type. Display and permission names
		/// go through tr._, while context menu names and icons are passed as they stand.
		/// </summary>
		public static readonly ViewActionConfig CREATE_ACTION = new ViewActionConfig(
			actionName: bcm(-643492527),
			displayName: tr._(bcm(-643461144)),
			iconName: bcm(-643503091),
			actionType: ERPActionType.Create,
			permissionName: tr._(bcm(-643502608)),
			contextMenuDisplayName: bcm(-643506753));
		public static readonly ViewActionConfig EDIT_ACTION = new ViewActionConfig(
			actionName: bcm(-643492538),
			displayName: tr._(bcm(-643434788)),
			iconName: bcm(-643502614),
			actionType: ERPActionType.Edit,
			permissionName: tr._(bcm(-643502625)),
			contextMenuDisplayName: bcm(-643434801));
		public static readonly ViewActionConfig VIEW_ACTION = new ViewActionConfig(
			actionName: bcm(-643492555),
			displayName: tr._(bcm(-643461160)),
			iconName: bcm(-643503071),
			actionType: ERPActionType.View,
			permissionName: tr._(bcm(-643503062)),
			contextMenuDisplayName: bcm(-643544022));
		public static readonly ViewActionConfig SELECT_ACTION = new ViewActionConfig(
			actionName: bcm(-643492552),
			displayName: tr._(bcm(-643461290)),
			iconName: bcm(-643502614),
			actionType: ERPActionType.Select,
			permissionName: tr._(bcm(-643461290)),
			contextMenuDisplayName: bcm(-643461306));
		public static readonly ViewActionConfig DELETE_ACTION = new ViewActionConfig(
			actionName: bcm(-643461819),
			displayName: tr._(bcm(-643507622)),
			iconName: bcm(-643502672),
			actionType: ERPActionType.Delete,
			permissionName: tr._(bcm(-643461395)),
			contextMenuDisplayName: bcm(-643449955));
		public static readonly ViewActionConfig DESTROY_ACTION = new ViewActionConfig(
			actionName: bcm(-643492567),
			displayName: tr._(bcm(-643507246)),
			iconName: bcm(-643502695),
			actionType: ERPActionType.Destroy,
			permissionName: tr._(bcm(-643502705)),
			contextMenuDisplayName: bcm(-643454728));
		public static readonly ViewActionConfig CLONE_ACTION = new ViewActionConfig(
			actionName: bcm(-643492583),
			displayName: tr._(bcm(-643461175)),
			iconName: bcm(-643502614),
			actionType: ERPActionType.Clone,
			permissionName: tr._(bcm(-643461446)),
			contextMenuDisplayName: bcm(-643461189));
		public static readonly ViewActionConfig REMOVE_REF_ACTION = new ViewActionConfig(
			actionName: bcm(-643461814),
			displayName: tr._(bcm(-643461313)),
			iconName: bcm(-643502614),
			actionType: ERPActionType.RemoveRef,
			permissionName: tr._(bcm(-643461313)),
			contextMenuDisplayName: bcm(-643449955));
		public static readonly ViewActionConfig IMPORT_ACTION = new ViewActionConfig(
			actionName: bcm(-643468198),
			displayName: tr._(bcm(-643502761)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.Import,
			permissionName: tr._(bcm(-643502761)),
			contextMenuDisplayName: bcm(-643492593));
		public static readonly ViewActionConfig IMPORT_TEMPLATE_ACTION = new ViewActionConfig(
			actionName: bcm(-643493125),
			displayName: tr._(bcm(-643493165)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.ImportTemplate,
			permissionName: tr._(bcm(-643493193)),
			contextMenuDisplayName: bcm(-643493232));
		/// <summary>
		/// SCAN_ACTION and SCAN_ACTION_LEGACY share action name, display and permission strings and
		/// differ only in type. A name lookup through either finds the same stored action, while
		/// type-based searches treat them differently.
		/// </summary>
		public static readonly ViewActionConfig SCAN_ACTION = new ViewActionConfig(
			actionName: bcm(-643493235),
			displayName: tr._(bcm(-643461474)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.OpenScanApp,
			permissionName: tr._(bcm(-643461474)),
			contextMenuDisplayName: bcm(-643543232));
		public static readonly ViewActionConfig SCAN_ACTION_LEGACY = new ViewActionConfig(
			actionName: bcm(-643493235),
			displayName: tr._(bcm(-643461474)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.Import,
			permissionName: tr._(bcm(-643461474)),
			contextMenuDisplayName: bcm(-643543232));
		public static readonly ViewActionConfig SCAN_PREPARE_ACTION = new ViewActionConfig(
			actionName: bcm(-643493264),
			displayName: tr._(bcm(-643461496)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.OpenScanPreApp,
			permissionName: tr._(bcm(-643461496)),
			contextMenuDisplayName: bcm(-643493265));
		public static readonly ViewActionConfig DIRECT_SCAN_ACTION = new ViewActionConfig(
			actionName: bcm(-643493287),
			displayName: tr._(bcm(-643461536)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.DirectlyScan,
			permissionName: tr._(bcm(-643493323)),
			contextMenuDisplayName: bcm(-643493333));
		public static readonly ViewActionConfig DIRECT_SCAN_EDIT_ACTION = new ViewActionConfig(
			actionName: bcm(-643492873),
			displayName: tr._(bcm(-643492882)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.DirectlyScanAndEdit,
			permissionName: tr._(bcm(-643492926)),
			contextMenuDisplayName: bcm(-643492958));
		public static readonly ViewActionConfig SELECTFILE_AND_CREATE_ACTION = new ViewActionConfig(
			actionName: bcm(-643493004),
			displayName: tr._(bcm(-643493016)),
			iconName: bcm(-643503091),
			actionType: ERPActionType.SelectFileAndCreate,
			permissionName: tr._(bcm(-643493016)),
			contextMenuDisplayName: bcm(-643493032));
		/// <summary>
		/// MAIL_IMPORT_ACTION, like IMPORT_ACTION and XML_IMPORT_ACTION, has type Import, so
		/// GetImportActions must exclude it by identity rather than by type.
		/// </summary>
		public static readonly ViewActionConfig MAIL_IMPORT_ACTION = new ViewActionConfig(
			actionName: bcm(-643493083),
			displayName: tr._(bcm(-643493103)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.Import,
			permissionName: tr._(bcm(-643493103)),
			contextMenuDisplayName: bcm(-643502547));
		/// <summary>
		/// The three export configs share type Export and are told apart only by action name.
		/// </summary>
		public static readonly ViewActionConfig CSV_EXPORT_ACTION = new ViewActionConfig(
			actionName: bcm(-643493117),
			displayName: tr._(bcm(-643493636)),
			iconName: bcm(-643503071),
			actionType: ERPActionType.Export,
			permissionName: tr._(bcm(-643493636)),
			contextMenuDisplayName: bcm(-643558359));
		public static readonly ViewActionConfig EXCEL_EXPORT_ACTION = new ViewActionConfig(
			actionName: bcm(-643493649),
			displayName: tr._(bcm(-643493669)),
			iconName: bcm(-643503071),
			actionType: ERPActionType.Export,
			permissionName: tr._(bcm(-643493669)),
			contextMenuDisplayName: bcm(-643558386));
		public static readonly ViewActionConfig OPEN_IN_EXCEL_ACTION = new ViewActionConfig(
			actionName: bcm(-643493708),
			displayName: tr._(bcm(-643493725)),
			iconName: bcm(-643503071),
			actionType: ERPActionType.Export,
			permissionName: tr._(bcm(-643493725)),
			contextMenuDisplayName: bcm(-643558386));
		public static readonly ViewActionConfig XML_IMPORT_ACTION = new ViewActionConfig(
			actionName: bcm(-643493735),
			displayName: tr._(bcm(-643493750)),
			iconName: bcm(-643502752),
			actionType: ERPActionType.Import,
			permissionName: tr._(bcm(-643493750)),
			contextMenuDisplayName: bcm(-643492593));

		/// <summary>
		/// GROUP_ACTION and EXCLUSIVE_ACTION_ACTION carry string.Empty as icon, so actions built
		/// from them by GetOrCreateAction get an empty IconName.
		/// </summary>
		public static readonly ViewActionConfig GROUP_ACTION = new ViewActionConfig(
			actionName: bcm(-643493779),
			displayName: tr._(bcm(-643462700)),
			iconName: string.Empty,
			actionType: ERPActionType.GroupAction,
			permissionName: tr._(bcm(-643462700)),
			contextMenuDisplayName: bcm(-643499779));
		public static readonly ViewActionConfig EXCLUSIVE_ACTION_ACTION = new ViewActionConfig(
			actionName: bcm(-643493805),
			displayName: tr._(bcm(-643493814)),
			iconName: string.Empty,
			actionType: ERPActionType.ExclusiveAction,
			permissionName: tr._(bcm(-643493855)),
			contextMenuDisplayName: bcm(-643437264));
		public static readonly ViewActionConfig ANALYZE_DATA_ACTION = new ViewActionConfig(
			actionName: bcm(-643493870),
			displayName: tr._(bcm(-643461127)),
			iconName: bcm(-643505980),
			actionType: ERPActionType.AnalyzeData,
			permissionName: tr._(bcm(-643461127)),
			contextMenuDisplayName: bcm(-643493886));
		/// <summary>
		/// SEPARATOR_ACTION is the only config whose display and permission names are not passed
		/// through tr._.
		/// </summary>
		public static readonly ViewActionConfig SEPARATOR_ACTION = new ViewActionConfig(
			actionName: bcm(-643493390),
			displayName: bcm(-643474192),
			iconName: string.Empty,
			actionType: ERPActionType.Separator,
			permissionName: bcm(-643493396),
			contextMenuDisplayName: bcm(-643473664));

		#endregion

		#region Helper


		/// <summary>
		/// Names listed here count as standard actions: GetAdditionalActions hides a Create or Edit
		/// action whose name matches one of them. VIEW_ACTION, DESTROY_ACTION, CLONE_ACTION and
		/// several other configs are not in this list.
		/// </summary>
		private static readonly ViewActionConfig[] KNOWN_ACTIONS = new[]
		{
			CREATE_ACTION,
			EDIT_ACTION,
			SELECT_ACTION,
			DELETE_ACTION,
			REMOVE_REF_ACTION,
			IMPORT_ACTION,
			SCAN_ACTION,
			DIRECT_SCAN_ACTION,
			DIRECT_SCAN_EDIT_ACTION,
			MAIL_IMPORT_ACTION,
			CSV_EXPORT_ACTION,
			EXCEL_EXPORT_ACTION,
		};

		/// <summary>
		/// Returns an empty array rather than null when actions is null or has no ScanProfiles, so
		/// callers can enumerate the result directly.
		/// </summary>
		public static IEnumerable<ERPScanProfile> GetScanProfiles(this ERPViewActions actions)
		{
			return actions?.ScanProfiles ?? new ERPScanProfile[0];
		}
		/// <summary>
		/// Finds the first action whose ActionName equals the config's name with ordinal string
		/// equality. It returns null when actions, its list or a match is missing.
		/// </summary>
		public static ERPViewAction GetAction(this ERPViewActions actions, ViewActionConfig config)
		{
			return actions?.ViewActions?.FirstOrDefault(a => a.ActionName == config.ActionName);
		}

		/// <summary>
		/// Makes two passes over the list. The first returns the first action of the config's type
		/// that is flagged IsDefault, and the second falls back to the first action of that type at
		/// all. Example: with [Edit A, Edit B (default)] the result is B; with [Edit A, Edit B] and
		/// neither default, it is A.
		/// </summary>
		private static ERPViewAction GetDefaultWithType(this ERPViewActions actions, ConnectionAddon addon, ViewActionConfig config)
		{
			// One comparison guards against a null ERPViewActions, a null list or an empty list:
			// each of these yields null or false, and neither equals true.
			if (actions?.ViewActions?.Any() != true)
				return null;

			foreach (var action in actions.ViewActions)
			{
				if (action.ActionType == config.ActionType
					&& action.IsDefault)
					return action;
			}

			foreach (var action in actions.ViewActions)
			{
				if (action.ActionType == config.ActionType)
					return action;
			}

			return null;
		}

		/// <summary>
		/// Runs the same two-pass search for MgmtViewAction arrays but has no null guard, so the
		/// array must be non-null.
		/// </summary>
		private static MgmtViewAction GetDefaultWithType(this MgmtViewAction[] actions, ConnectionAddon addon, ViewActionConfig config)
		{
			foreach (var action in actions)
			{
				if (action.ActionType == config.ActionType
					&& action.IsDefault)
					return action;
			}

			foreach (var action in actions)
			{
				if (action.ActionType == config.ActionType)
					return action;
			}

			return null;
		}

		#endregion

		#region ViewActions

		/// <summary>
		/// Returns the DialogRef of the chosen Create action, or null when no Create action exists.
		/// </summary>
		public static int? GetDefaultCreateEntityRef(this ERPViewActions actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, CREATE_ACTION)?.DialogRef;
		}
		public static ERPViewAction GetDefaultCreateAction(this ERPViewActions actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, CREATE_ACTION);
		}
		public static MgmtViewAction GetDefaultCreateAction(this MgmtViewAction[] actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, CREATE_ACTION);
		}
		public static ERPViewAction GetDefaultSelectFileAndCreateAction(this ERPViewActions actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, SELECTFILE_AND_CREATE_ACTION);
		}
		public static int? GetDefaultEditEntityRef(this ERPViewActions actions, ConnectionAddon addon)
		{
			return GetDefaultEditAction(actions, addon)?.DialogRef;
		}
		public static ERPViewAction GetDefaultEditAction(this ERPViewActions actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, EDIT_ACTION);
		}
		public static MgmtViewAction GetDefaultEditAction(this MgmtViewAction[] actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, EDIT_ACTION);
		}
		public static ERPViewAction GetDefaultViewAction(this ERPViewActions actions, ConnectionAddon addon)
		{
			return actions.GetDefaultWithType(addon, VIEW_ACTION);
		}
		/// <summary>
		/// Picks the default action for a single entity. The dashboard shortcut returns a new
		/// synthetic Edit action and ignores the configured actions. Otherwise the first IsDefault
		/// action of the listed types wins, provided its ConditionField, if set and an entity is
		/// given, reads as true on that entity. actions and its ViewActions must be non-null.
		/// </summary>
		public static ERPViewAction GetDefaultEntityAction(this ERPViewActions actions, ConnectionAddon addon, object entity, bool isDashboard = false)
		{
			if (isDashboard)
				return GetEditDashboardAction();

			foreach (var action in actions.ViewActions)
			{
				if (action.IsDefault
					&& (action.ActionType == ERPActionType.Edit
					|| action.ActionType == ERPActionType.ViewDetailView
					|| action.ActionType == ERPActionType.View
					|| action.ActionType == ERPActionType.OpenDetailView
					|| action.ActionType == ERPActionType.OpenSelectView
					|| action.ActionType == ERPActionType.Clone))
				{
					// With no entity, the condition is not evaluated and the default action is
					// accepted as is.
					if (!string.IsNullOrWhiteSpace(action.ConditionField)
						&& entity != null)
					{
						try
						{
							// A condition that reads false, or that throws while being read (the
							// exception is logged), skips this action, and the search moves on to
							// the next default.
							if (!EntityChangesContainer.GetValue<bool>(entity, action.ConditionField))
								continue;
						}
						catch (Exception ex)
						{
							Logging.WriteException(ex);
							continue;
						}
					}

					return action;
				}
			}
			
			// When no default passes, the search falls back to the Edit search and then the View
			// search. These do not consult ConditionField, so an action skipped above for its
			// condition can still be returned here.
			return actions.GetDefaultEditAction(addon)
				?? actions.GetDefaultViewAction(addon);
		}
		/// <summary>
		/// Builds a fresh action on each call, with no DialogRef or ActionName assigned; it uses
		/// the same display string as EDIT_ACTION.
		/// </summary>
		public static ERPViewAction GetEditDashboardAction()
		{
			return new ERPViewAction
			{
				DisplayName = tr._(bcm(-643434788)),
				ActionType = ERPActionType.Edit,
				IsDefault = true,
			};
		}
		/// <summary>
		/// The Delete, Destroy, remove-reference, select, import, scan and mail lookups below match
		/// by exact action name, not by type. An action of the right type stored under a different
		/// name is not found.
		/// </summary>
		public static int? GetDeleteEntityRef(this ERPViewActions actions)
		{
			return GetDeleteAction(actions)?.DialogRef;
		}
		public static ERPViewAction GetDeleteAction(this ERPViewActions actions)
		{
			return actions.GetAction(DELETE_ACTION);
		}
		public static int? GetDestroyEntityRef(this ERPViewActions actions)
		{
			return GetDestroyAction(actions)?.DialogRef;
		}
		public static ERPViewAction GetDestroyAction(this ERPViewActions actions)
		{
			return actions.GetAction(DESTROY_ACTION);
		}
		public static int? GetRemoveReferenceRef(this ERPViewActions actions)
		{
			return GetRemoveReferenceAction(actions)?.DialogRef;
		}
		public static int? GetSelectEntityRef(this ERPViewActions actions)
		{
			return GetSelectEntityAction(actions)?.DialogRef;
		}
		public static ERPViewAction GetRemoveReferenceAction(this ERPViewActions actions)
		{
			return actions.GetAction(REMOVE_REF_ACTION);
		}
		public static ERPViewAction GetSelectEntityAction(this ERPViewActions actions)
		{
			return actions.GetAction(SELECT_ACTION);
		}
		public static ERPViewAction GetImportAction(this ERPViewActions actions)
		{
			return actions.GetAction(IMPORT_ACTION);
		}
		public static int? GetScanDataRef(this ERPViewActions actions)
		{
			return GetScanAction(actions)?.DialogRef;
		}
		public static ERPViewAction GetScanAction(this ERPViewActions actions)
		{
			return actions.GetAction(SCAN_ACTION);
		}
		public static ERPViewAction GetScanPreapreAction(this ERPViewActions actions)
		{
			return actions.GetAction(SCAN_PREPARE_ACTION);
		}
		public static ERPViewAction GetDirectScanAction(this ERPViewActions actions)
		{
			return actions.GetAction(DIRECT_SCAN_ACTION);
		}
		public static ERPViewAction GetDirectScanEditAction(this ERPViewActions actions)
		{
			return actions.GetAction(DIRECT_SCAN_EDIT_ACTION);
		}
		public static int? GetMailImportRef(this ERPViewActions actions)
		{
			return GetMailImportAction(actions)?.DialogRef;
		}
		public static ERPViewAction GetMailImportAction(this ERPViewActions actions)
		{
			return actions.GetAction(MAIL_IMPORT_ACTION);
		}
		public static ERPViewAction GetCSVExportAction(this ERPViewActions actions)
		{
			return actions.GetAction(CSV_EXPORT_ACTION);
		}
		public static ERPViewAction GetExcelExportAction(this ERPViewActions actions)
		{
			return actions.GetAction(EXCEL_EXPORT_ACTION);
		}
		/// <summary>
		/// Keeps actions of type Import except those found under the mail-import, scan and
		/// direct-scan names. The exclusion compares object references, and the three lookups run
		/// again for every element. ViewActions must be non-null.
		/// </summary>
		public static ERPViewAction[] GetImportActions(this ERPViewActions actions)
		{
			return actions.ViewActions.Where(a =>
				a.ActionType == ERPActionType.Import
				&& a != actions.GetMailImportAction()
				&& a != actions.GetScanAction()
				&& a != actions.GetDirectScanAction()
			).ToArray();
		}
		/// <summary>
		/// Selects actions shown besides the standard ones: every ViewDetailView, View,
		/// OpenSelectView, OpenDetailView and Clone action, plus Create or Edit actions whose name
		/// is not in KNOWN_ACTIONS. Example: an Edit action named like EDIT_ACTION is dropped,
		/// while a second Edit action with its own name is kept. Other types, such as Delete or
		/// Import, are dropped.
		/// </summary>
		public static ERPViewAction[] GetAdditionalActions(this ERPViewActions actions)
		{
			return actions.ViewActions.Where(a =>
			{
				// always show these actions
				if (a.ActionType == ERPActionType.ViewDetailView) return true;
				if (a.ActionType == ERPActionType.View) return true;
				if (a.ActionType == ERPActionType.OpenSelectView || a.ActionType == ERPActionType.OpenDetailView) return true;
				if (a.ActionType == ERPActionType.Clone) return true;

				if (a.ActionType == ERPActionType.Create || a.ActionType == ERPActionType.Edit)
				{
					// and not these
					var names = KNOWN_ACTIONS.Any(ka => a.ActionName == ka.ActionName);
					if (!names)
						return true;
				}

				return false;
			}).ToArray();
		}

		/// <summary>
		/// Returns null for a null sequence. A non-null but empty sequence simply yields null from
		/// FirstOrDefault.
		/// </summary>
		public static MgmtViewAction GetAction(this IEnumerable<MgmtViewAction> actions, ViewActionConfig config)
		{
			if (actions == null)
				return null;

			return actions.FirstOrDefault(a => a.ActionName == config.ActionName);
		}

		/// <summary>
		/// Applies the same filter as the ERPViewActions overload to management actions, so both
		/// lambdas need the same change when a type is added.
		/// </summary>
		public static MgmtViewAction[] GetAdditionalActions(this IEnumerable<MgmtViewAction> actions)
		{
			return actions.Where(a =>
			{
				// always show these actions
				if (a.ActionType == ERPActionType.ViewDetailView) return true;
				if (a.ActionType == ERPActionType.View) return true;
				if (a.ActionType == ERPActionType.OpenSelectView || a.ActionType == ERPActionType.OpenDetailView) return true;
				if (a.ActionType == ERPActionType.Clone) return true;

				if (a.ActionType == ERPActionType.Create || a.ActionType == ERPActionType.Edit)
				{
					// and not these
					var names = KNOWN_ACTIONS.Any(ka => a.ActionName == ka.ActionName);
					if (!names)
						return true;
				}

				return false;
			}).ToArray();
		}
		/// <summary>
		/// Export actions are matched by ExportType against the configuration's InternalName, not
		/// by action name. A null config or a null actions sequence returns null.
		/// </summary>
		public static MgmtViewAction GetExportAction(this IEnumerable<MgmtViewAction> actions, MgmtExportConfiguration config)
		{
			if (config == null)
				return null;

			if (actions == null)
				return null;

			return actions.FirstOrDefault(a => a.ExportType == config.InternalName);
		}
		/// <summary>
		/// Import actions match on type Import and an ActionParameter equal to the configuration's
		/// InternalName. Template actions below use the same key with type ImportTemplate, so one
		/// configuration can map to one action of each kind.
		/// </summary>
		public static MgmtViewAction GetImportAction(this IEnumerable<MgmtViewAction> actions, MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			if (actions == null)
				return null;

			return actions.FirstOrDefault(a => a.ActionType == ERPActionType.Import && a.ActionParameter == config.InternalName);
		}
		public static MgmtViewAction GetImportTemplateAction(this IEnumerable<MgmtViewAction> actions, MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			if (actions == null)
				return null;

			return actions.FirstOrDefault(a => a.ActionType == ERPActionType.ImportTemplate && a.ActionParameter == config.InternalName);
		}


		#endregion

		#region MgmtViewAction Factory

		/// <summary>
		/// Builds a detached action: passing null as the list skips both the lookup and the Add.
		/// The caller receives a new Created action that belongs to no collection.
		/// </summary>
		public static MgmtViewAction CreateAction(this ViewActionConfig config, bool withName, string actionParamter = null)
		{
			return GetOrCreateAction(null, config, withName, actionParamter);
		}
		/// <summary>
		/// Looks the config up by name. A match keeps its ActionName, ActionParameter and State,
		/// and only the config-derived fields below are overwritten. A miss creates a Created
		/// action, appends it to the list, and leaves ActionName unset when withName is false.
		/// </summary>
		public static MgmtViewAction GetOrCreateAction(this List<MgmtViewAction> actions, ViewActionConfig config, bool withName = true, string actionParamter = null)
		{
			var action = actions != null ? actions.GetAction(config) : null;
			if (action == null)
			{
				action = new MgmtViewAction();
				if (withName)
					action.ActionName = config.ActionName;
				action.ActionParameter = actionParamter;
				action.State = MgmtChangeState.Created;
				actions?.Add(action);
			}

			// These assignments run for found and new actions alike. Every call resets display,
			// icon, type, permission, export type and visibility flags to the config's values and
			// discards edits made to them on the stored action.
			action.DisplayName = config.DisplayName;
			action.ContextMenuDisplayName = config.ContextMenuDisplayName;
			action.IconName = config.IconName;
			action.ActionType = config.ActionType;
			action.PermissionName = config.PermissionName;
			action.ExportType = config.ExportType;
			action.ShowInContextMenu = true;
			action.UseWholeView = false;
			action.ShowInToolbar = true;
			return action;
		}

		/// <summary>
		/// Creates a standalone select-file-and-create action for a file column. Its JSON
		/// ActionParameter carries the column name, which QueryFilesToAdd later requires to be
		/// non-empty. No ActionName is assigned, and both display names append the field's display
		/// name to the config's, with a fixed separator string between them.
		/// </summary>
		public static MgmtViewAction CreateSelectFileAndCreateAction(this MgmtFieldWrapperBase field)
		{
			return new MgmtViewAction
			{
				ActionParameter = JsonConvert.SerializeObject(new SelectFileAndCreateParameters
				{
					ColumnName = field.ColumnName,
				}),
				State = MgmtChangeState.Created,
				DisplayName = SELECTFILE_AND_CREATE_ACTION.DisplayName + bcm(-643442076) + field.DisplayName,
				ContextMenuDisplayName = SELECTFILE_AND_CREATE_ACTION.ContextMenuDisplayName + bcm(-643442076) + field.DisplayName,
				IconName = SELECTFILE_AND_CREATE_ACTION.IconName,
				ActionType = SELECTFILE_AND_CREATE_ACTION.ActionType,
				PermissionName = SELECTFILE_AND_CREATE_ACTION.PermissionName,
				UseWholeView = false,
				ShowInContextMenu = true,
				ShowInToolbar = true,
			};
		}
		/// <summary>
		/// edit selects an OpenDetailView action, and otherwise an OpenSelectView action. The
		/// column name goes into ActionParameter, and both display names receive the same tr._
		/// result built with the referenced table's display name.
		/// </summary>
		public static MgmtViewAction CreateRefAction(this MgmtFieldWrapperBase field, bool edit)
		{
			var action = new MgmtViewAction();
			action.ActionParameter = field.ColumnName;
			action.State = MgmtChangeState.Created;
			action.DisplayName = action.ContextMenuDisplayName = edit ? tr._(bcm(-643493428), field.ReferencedTableDisplayName) : tr._(bcm(-643493423), field.ReferencedTableDisplayName);
			action.IconName = edit ? bcm(-643434801) : bcm(-643544022);
			action.ActionType = edit ? ERPActionType.OpenDetailView : ERPActionType.OpenSelectView;
			action.PermissionName = edit ? bcm(-643502614) : bcm(-643503071);
			action.ShowInContextMenu = true;
			action.UseWholeView = false;
			action.ShowInToolbar = true;
			return action;
		}
		/// <summary>
		/// Builds a ViewDetailView action for the referenced table, with the column name as
		/// ActionParameter; like CreateRefAction, it sets no ActionName.
		/// </summary>
		public static MgmtViewAction CreateExtRefAction(this MgmtFieldWrapperBase field)
		{
			var action = new MgmtViewAction();
			action.ActionParameter = field.ColumnName;
			action.State = MgmtChangeState.Created;
			action.DisplayName = action.ContextMenuDisplayName = tr._(bcm(-643493467), field.ReferencedTableDisplayName);
			action.IconName = bcm(-643506753);
			action.ActionType = ERPActionType.ViewDetailView;
			action.PermissionName = bcm(-643502614);
			action.ShowInContextMenu = true;
			action.ShowInToolbar = true;
			action.UseWholeView = false;
			return action;
		}

		public static MgmtViewAction GetOrCreateCreateAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, CREATE_ACTION);
		}
		public static MgmtViewAction GetOrCreateEditAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, EDIT_ACTION);
		}
		public static MgmtViewAction GetOrCreateDeleteAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, DELETE_ACTION);
		}
		public static MgmtViewAction GetOrCreateDestroyAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, DESTROY_ACTION);
		}

		public static MgmtViewAction GetOrCreateMailImportAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, MAIL_IMPORT_ACTION);
		}

		/// <summary>
		/// Builds a detached export action, then gives it a name not found in usedNames. Example:
		/// actionName "Export" with usedNames ["Export", "Export1"] tries "Export1" and settles on
		/// "Export2". Suffixes 1 to 50 are tried, and if all are taken the loop throws. usedNames
		/// must be non-null.
		/// </summary>
		public static MgmtViewAction CreateExportAction(this MgmtExportConfiguration config, string[] usedNames, string actionName)
		{
			// With a null list and a null name the early return below does not trigger, so a new
			// action with a null ActionName comes back here and is named afterwards.
			var action = GetOrCreateExportAction(null, config, null);

			var uniqueName = actionName;
			if (usedNames.Any(a => a == uniqueName))
			{
				var i = 0;
				while (usedNames.Any(a => a == uniqueName))
				{
					if (i >= 50)
						throw new Exception(bcm(-643493483));
					uniqueName = actionName + ++i;
				}
			}

			action.ActionName = uniqueName;

			return action;
		}

		/// <summary>
		/// When a list is given, actionName is required and an empty one returns null; a null
		/// config always returns null. An existing action with the same ExportType is reused under
		/// its current name, and only a new action gets the uniqueness suffix.
		/// </summary>
		public static MgmtViewAction GetOrCreateExportAction(this List<MgmtViewAction> actions, MgmtExportConfiguration config, string actionName)
		{
			if (config == null
				|| actions != null && string.IsNullOrEmpty(actionName))
			{
				return null;
			}

			var action = actions != null ? actions.GetExportAction(config) : null;
			if (action == null)
			{
				var uniqueName = actionName;
				if (!string.IsNullOrEmpty(actionName))
				{
					// make the given action name unique
					var i = 0;
					// Uses the same suffix scheme as CreateExportAction: the given name first,
					// then name1 up to name50, and it throws once all are taken.
					while (actions.Any(a => a.ActionName == uniqueName))
					{
						if (i >= 50)
							throw new Exception(bcm(-643493483));
						uniqueName = actionName + ++i;
					}
				}

				// create action
				action = new MgmtViewAction
				{
					ActionName = uniqueName,
					State = MgmtChangeState.Created,
				};
				actions?.Add(action);
			}
			// These fields are applied to reused and new actions alike. IconName falls back to a
			// fixed icon string when the configuration has none.
			action.DisplayName = action.ContextMenuDisplayName = config.DisplayName;
			action.PermissionName = bcm(-643500755);
			action.UseWholeView = false;
			action.ExportType = config.InternalName;
			action.ActionType = ERPActionType.CustomExport;
			action.IconName = config.IconName ?? bcm(-643542129);
			action.ShowInContextMenu = true;
			action.ShowInToolbar = true;

			return action;
		}
		/// <summary>
		/// Prefers InternalName. When it is null or empty, a name is derived from ImportType with
		/// one substring removed and fixed strings added before and after, so two configurations of
		/// the same ImportType without an InternalName derive the same name.
		/// </summary>
		public static string GetActionName(this MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			var actionName = config.InternalName;
			if (string.IsNullOrEmpty(actionName))
				actionName = bcm(-643510359) + config.ImportType.Replace(bcm(-643500290), string.Empty) + bcm(-643466299);
			return actionName;
		}
		/// <summary>
		/// Prefers DisplayName and otherwise formats one from ImportType through tr._.
		/// </summary>
		public static string GetDisplayName(this MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			var displayName = config.DisplayName;
			if (string.IsNullOrEmpty(displayName))
				displayName = tr._(bcm(-643466259), config.ImportType);
			return displayName;
		}
		public static MgmtViewAction CreateImportTemplateAction(this MgmtImportConfiguration config)
		{
			return GetOrCreateImportTemplateAction(null, config);
		}

		/// <summary>
		/// Existing template actions are found by configuration, not by name, and keep their
		/// ActionName. A new action gets a fixed prefix plus GetActionName, made unique with
		/// numeric suffixes up to 50 when a list is given. ActionParameter always receives
		/// InternalName, even when the name was derived from ImportType.
		/// </summary>
		public static MgmtViewAction GetOrCreateImportTemplateAction(this List<MgmtViewAction> actions, MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			var action = actions != null ? actions.GetImportTemplateAction(config) : null;

			var actionName = bcm(-643493516) + config.GetActionName();
			var displayName = config.GetDisplayName() + bcm(-643442076) + IMPORT_TEMPLATE_ACTION.DisplayName;
			if (action == null)
			{
				// create a unique action name
				var uniqueName = actionName;
				// Without a list there is nothing to collide with, so the base name is used
				// unchanged.
				if (actions != null)
				{
					var i = 0;
					while (actions.Any(a => a.ActionName == uniqueName))
					{
						if (i >= 50)
							throw new Exception(bcm(-643493483));
						uniqueName = actionName + ++i;
					}
				}

				// create action
				action = new MgmtViewAction
				{
					ActionName = uniqueName,
					State = MgmtChangeState.Created,
				};
				actions?.Add(action);
			}

			action.DisplayName = action.ContextMenuDisplayName = displayName;
			action.PermissionName = bcm(-643502752);
			action.ActionParameter = config.InternalName;
			action.UseWholeView = false;
			action.ActionType = ERPActionType.ImportTemplate;
			action.IconName = bcm(-643493232);
			action.ShowInContextMenu = true;
			action.ShowInToolbar = true;

			return action;
		}
		public static MgmtViewAction CreateImportAction(this MgmtImportConfiguration config)
		{
			return GetOrCreateImportAction(null, config);
		}

		/// <summary>
		/// Follows the same pattern as the template variant, but with type Import, the bare
		/// GetActionName as base name, and the configuration's IconName with a fixed fallback.
		/// Display, permission, parameter and visibility fields are overwritten on every call.
		/// </summary>
		public static MgmtViewAction GetOrCreateImportAction(this List<MgmtViewAction> actions, MgmtImportConfiguration config)
		{
			if (config == null)
				return null;

			var action = actions != null ? actions.GetImportAction(config) : null;

			var actionName = config.GetActionName();
			var displayName = config.GetDisplayName();

			if (action == null)
			{
				// create a unique action name
				var uniqueName = actionName;
				if (actions != null)
				{
					var i = 0;
					while (actions.Any(a => a.ActionName == uniqueName))
					{
						if (i >= 50)
							throw new Exception(bcm(-643493483));
						uniqueName = actionName + ++i;
					}
				}

				// create action
				action = new MgmtViewAction
				{
					ActionName = uniqueName,
					State = MgmtChangeState.Created,
				};
				actions?.Add(action);
			}

			action.DisplayName = action.ContextMenuDisplayName = displayName;
			action.PermissionName = bcm(-643502752);
			action.ActionParameter = config.InternalName;
			action.UseWholeView = false;
			action.ActionType = ERPActionType.Import;
			action.IconName = config.IconName ?? bcm(-643542129);
			action.ShowInContextMenu = true;
			action.ShowInToolbar = true;

			return action;
		}

		/// <summary>
		/// These reuse an existing action only when it carries the config's exact action name;
		/// otherwise they append a new one to the list.
		/// </summary>
		public static MgmtViewAction GetOrCreateCSVExportAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, CSV_EXPORT_ACTION);
		}
		public static MgmtViewAction GetOrCreateXlsxExportAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, EXCEL_EXPORT_ACTION);
		}
		public static MgmtViewAction GetOrCreateOpenExcelAction(this List<MgmtViewAction> actions)
		{
			return GetOrCreateAction(actions, OPEN_IN_EXCEL_ACTION);
		}

		#endregion

		#region Special Actions

		/// <summary>
		/// Shows an open-file dialog for a select-file-and-create action, appends the chosen paths
		/// to result, and returns whether the dialog was confirmed. It throws for any other action
		/// type, for an empty ActionParameter, and for parameters without a ColumnName. showDialog
		/// and columnNameToUploadFile are copied from the parameters before the dialog opens.
		/// </summary>
		public static bool QueryFilesToAdd(this ERPViewAction action, ERPView view, ConnectionAddon addon, Dispatcher dispatcher, Window parentWindow, IList<string> result, out bool showDialog, out string columnNameToUploadFile)
		{
			if (action.ActionType != ERPActionType.SelectFileAndCreate)
				throw new Exception(tr._(bcm(-643493530)));

			if (string.IsNullOrWhiteSpace(action.ActionParameter))
				throw new Exception(tr._(bcm(-643493538)));

			var parameters = JsonConvert.DeserializeObject<SelectFileAndCreateParameters>(action.ActionParameter);
			if (parameters == null || string.IsNullOrEmpty(parameters.ColumnName))
				throw new Exception(tr._(bcm(-643558212)));

			showDialog = parameters.ShowDialog;
			columnNameToUploadFile = parameters.ColumnName;

			// The filter is built as description and pattern pairs, the form OpenFileDialog.Filter
			// expects once joined. With two or more extensions, a combined entry listing every
			// pattern comes first, and each extension then adds its own pair. Example: extensions
			// pdf and png give six entries, that is three pairs.
			var showFilter = new List<string>();
			if (parameters.AllowedFileExtensions != null)
			{
				if (parameters.AllowedFileExtensions.Length > 1)
				{
					showFilter.Add(tr._(bcm(-643493612)));
					showFilter.Add(string.Join(bcm(-643509690), parameters.AllowedFileExtensions.Select(a => bcm(-643503577) + a)));
				}

				foreach (var fileExt in parameters.AllowedFileExtensions)
				{
					var description = string.Empty;
					try
					{
						// A failing name lookup is swallowed and leaves the description empty, so
						// the bare pattern is used as the description instead.
						description = FileTypeNames.GetNameForExtension(fileExt);
					}
					catch { }

					if (string.IsNullOrEmpty(description))
					{
						showFilter.Add(bcm(-643503577) + fileExt);
					}
					else
					{
						showFilter.Add(description + bcm(-643493623) + fileExt + bcm(-643504655));
					}
					showFilter.Add(bcm(-643503577) + fileExt);
				}
			}
		

			var fileSelected = false;

			// Invoke runs the dialog synchronously on the dispatcher's thread. fileSelected and
			// result are filled before this method returns, and the calling thread blocks until
			// the dialog closes.
			dispatcher.Invoke(() =>
			{
				// using dialog here
				var openFileDialog = new OpenFileDialog();
				openFileDialog.Multiselect = parameters.AllowMultiSelection;
				openFileDialog.CheckFileExists = true;

				// The start folder is read from configuration keyed by the connection URI and the
				// view id. After a confirmed choice, the folder of the first chosen file is
				// written back under the same key, so the next dialog opens there.
				var initialDirectory = ConfigHelper.GetConfigurationFallback(addon?.Connection?.URI?.ToString(), view?.Id, bcm(-643492421), true);
				if (!string.IsNullOrEmpty(initialDirectory))
					openFileDialog.InitialDirectory = initialDirectory;

				// Without allowed extensions, a fixed filter built from a tr._ text and a pattern
				// string is used.
				if (showFilter.Count == 0)
				{
					openFileDialog.Filter = tr._(bcm(-643552649)) + bcm(-643552672);
				}
				else
				{
					openFileDialog.Filter = string.Join(bcm(-643501994), showFilter.ToArray());
				}

				// ShowDialog returns a nullable bool. Cancelling or closing yields false, leaves
				// result untouched, and makes the method return false.
				if (openFileDialog.ShowDialog(parentWindow) == true)
				{
					if (!string.IsNullOrEmpty(openFileDialog.FileName))
					{
						var lastDir = Path.GetDirectoryName(openFileDialog.FileName);
						ConfigHelper.SetConfigurationFallback(addon?.Connection?.URI?.ToString(), view?.Id, bcm(-643492421), lastDir);
					}

					// Paths are appended to result, and earlier entries in it are kept.
					foreach (var f in openFileDialog.FileNames)
						result.Add(f);
					fileSelected = true;

					Logging.WriteInfo(bcm(-643492462), action.DisplayName, view?.Name ?? string.Empty, openFileDialog.FileNames.Length > 0 ? string.Join(bcm(-643500383), openFileDialog.FileNames) : bcm(-643505125));
				}
			});

			return fileSelected;
		}
		/// <summary>
		/// Checks given file names against a select-file-and-create action without showing a
		/// dialog. It returns false for other action types, for a null array, and for an
		/// ActionParameter that fails to deserialize (the exception is logged) or yields null.
		/// </summary>
		public static bool IsSelectAndCreateFilesAllowed(this ERPViewAction action, string[] fileNames)
		{
			if (action.ActionType != ERPActionType.SelectFileAndCreate)
				return false;

			if (fileNames == null)
				return false;

			SelectFileAndCreateParameters parameters = null;
			try
			{
				parameters = JsonConvert.DeserializeObject<SelectFileAndCreateParameters>(action.ActionParameter);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				return false;
			}

			if (parameters == null)
				return false;

			// Path.GetExtension keeps the leading dot, and the comparison ignores case, so
			// "report.PDF" passes only if an allowed entry equals ".pdf" in that form. One failing
			// file rejects the whole set, and with no allowed extensions every extension passes.
			if (parameters.AllowedFileExtensions?.Any() == true)
			{
				var extensions = fileNames.Select(f => Path.GetExtension(f));
				if (extensions.Any(a => !parameters.AllowedFileExtensions.Any(b => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase))))
				{
					return false;
				}
			}

			// An empty array passes the extension check. It then returns true when multi-selection
			// is allowed and false otherwise, since exactly one file is required in that case.
			if (parameters.AllowMultiSelection)
				return true;
			else
				return fileNames.Length == 1;
		}

		#endregion

	}
}
