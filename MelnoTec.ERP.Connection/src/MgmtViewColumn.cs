/*
 * Describes one column of a view: its type, table column names, field name, display name, width,
 * sort order, visibility and storage type, with links to a table column object or an interface
 * field. A string-to-string Configuration dictionary sits next to the ExtendedConfiguration
 * string. Values go through the base class's property store; Clone maps a copy through the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtViewColumn : BindableClass
  {
    public MgmtViewColumnType Type { get => GetProperty<MgmtViewColumnType>(); set => SetProperty(value); }

    /// <summary>
    /// An array, so one column can list several table column names besides the single TableColumn
    /// object below.
    /// </summary>
    public string[] TableColumnNames { get => GetProperty<string[]>(); set => SetProperty(value); }

    public string FieldName { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public double Width { get => GetProperty<double>(); set => SetProperty(value); }

    public SortOrder SortOrder { get => GetProperty<SortOrder>(); set => SetProperty(value); }

    public bool Hidden { get => GetProperty<bool>(); set => SetProperty(value); }

    public string AvailableExpression { get => GetProperty<string>(); set => SetProperty(value); }

    public bool ShowMemo { get => GetProperty<bool>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public ERPStorageType StorageType { get => GetProperty<ERPStorageType>(); set => SetProperty(value); }

    public MgmtTableColumn TableColumn { get => GetProperty<MgmtTableColumn>(); set => SetProperty(value); }

    public MgmtInterfaceField InterfaceField { get => GetProperty<MgmtInterfaceField>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    /// <summary>
    /// Whether Clone copies this dictionary or shares it with the source depends on the
    /// connection's mapping.
    /// </summary>
    public Dictionary<string, string> Configuration { get => GetProperty<Dictionary<string, string>>(); set => SetProperty(value); }

    public MgmtViewColumn Clone(ERPConnection conn) => conn.MapTo<MgmtViewColumn, MgmtViewColumn>(this);
  }
}
