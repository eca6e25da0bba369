/*
 * Holds the settings of one view action: its type, name and parameter, a permission name, an
 * export type, an optional dialog id with a dialog action, and display data such as names for the
 * toolbar and context menu, an icon, a group name and flags for where it shows.
 * AvailableExpression and Condition are kept as plain strings; nothing here evaluates them. Values
 * go through the base class's property store, and Clone maps a copy through the connection.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtViewAction : BindableClass
  {
    public ERPActionType ActionType { get => GetProperty<ERPActionType>(); set => SetProperty(value); }

    public string ActionName { get => GetProperty<string>(); set => SetProperty(value); }

    public string ActionParameter { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string PermissionName { get => GetProperty<string>(); set => SetProperty(value); }

    public string ExportType { get => GetProperty<string>(); set => SetProperty(value); }

    /// <summary>
    /// Nullable, so an action can refer to no dialog; DialogAction is a separate string kept beside
    /// it.
    /// </summary>
    public int? DialogId { get => GetProperty<int?>(); set => SetProperty(value); }

    public string DialogAction { get => GetProperty<string>(); set => SetProperty(value); }

    public string ContextMenuDisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string IconName { get => GetProperty<string>(); set => SetProperty(value); }

    public bool ShowInToolbar { get => GetProperty<bool>(); set => SetProperty(value); }

    public string AvailableExpression { get => GetProperty<string>(); set => SetProperty(value); }

    public bool ShowInContextMenu { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool UseWholeView { get => GetProperty<bool>(); set => SetProperty(value); }

    public string Condition { get => GetProperty<string>(); set => SetProperty(value); }

    public bool IsDefault { get => GetProperty<bool>(); set => SetProperty(value); }

    public string GroupName { get => GetProperty<string>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public MgmtViewAction Clone(ERPConnection conn) => conn.MapTo<MgmtViewAction, MgmtViewAction>(this);
  }
}
