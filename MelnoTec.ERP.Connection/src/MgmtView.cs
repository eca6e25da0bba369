/*
 * Describes a view: its columns, actions and prefilters, a view group, a view configuration and a
 * dashboard config string, linked to an application, table or interface by id. Values go through
 * the base class's property store, and Clone asks the connection to map the view to its own type.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtView : BindableClass
  {
    public int Id { get => GetProperty<int>(); set => SetProperty(value); }

    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    /// <summary>
    /// All three ids are nullable, so a view may point at a table, an interface, both or neither;
    /// nothing here checks which.
    /// </summary>
    public int? ApplicationId { get => GetProperty<int?>(); set => SetProperty(value); }

    public int? TableId { get => GetProperty<int?>(); set => SetProperty(value); }

    public int? InterfaceId { get => GetProperty<int?>(); set => SetProperty(value); }

    public MgmtViewGroup Group { get => GetProperty<MgmtViewGroup>(); set => SetProperty(value); }

    public MgmtViewColumn[] Columns { get => GetProperty<MgmtViewColumn[]>(); set => SetProperty(value); }

    public ERPViewConfiguration ViewConfig { get => GetProperty<ERPViewConfiguration>(); set => SetProperty(value); }

    public string DashboardConfig { get => GetProperty<string>(); set => SetProperty(value); }

    public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public MgmtViewAction[] Actions { get => GetProperty<MgmtViewAction[]>(); set => SetProperty(value); }

    public MgmtViewPrefilter[] Prefilters { get => GetProperty<MgmtViewPrefilter[]>(); set => SetProperty(value); }

    public MgmtView Clone(ERPConnection conn) => conn.MapTo<MgmtView, MgmtView>(this);

    /// <summary>
    /// Nullable here, while MgmtCounter keeps a non-null Timestamp.
    /// </summary>
    public DateTime? Timestamp { get => GetProperty<DateTime?>(); set => SetProperty(value); }

    public string UserConfiguration { get => GetProperty<string>(); set => SetProperty(value); }
  }
}
