/*
 * Read-only description of a view action: its name, display and context-menu labels, icon,
 * permission name, action type and optional export type. All of these are set once through the
 * constructor.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP;

internal class ViewActionConfig
{
	public string ActionName { get; private set; }

	public string DisplayName { get; private set; }

	public string ContextMenuDisplayName { get; private set; }

	public string IconName { get; private set; }

	public string PermissionName { get; private set; }

	public string ExportType { get; private set; }

	public ERPActionType ActionType { get; private set; }

	/// <summary>
	/// Parameter order differs from property order: contextMenuDisplayName and iconName come after
	/// actionType, and exportType is null when omitted.
	/// </summary>
	public ViewActionConfig(string actionName, string displayName, string permissionName, ERPActionType actionType, string contextMenuDisplayName, string iconName, string exportType = null)
	{
		ActionName = actionName;
		DisplayName = displayName;
		PermissionName = permissionName;
		ExportType = exportType;
		ActionType = actionType;
		ContextMenuDisplayName = contextMenuDisplayName;
		IconName = iconName;
	}
}
