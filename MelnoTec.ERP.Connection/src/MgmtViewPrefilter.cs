/*
 * Describes a view prefilter and its configuration entries. A prefilter has a name, display name,
 * change state, an availability expression, an array of key, value and config type entries, a
 * referenced view in FilterView and a table column id. Values go through the base class's property
 * store; only the prefilter has a Clone.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtViewPrefilterConfiguration : BindableClass
  {
    public string Key { get => GetProperty<string>(); set => SetProperty(value); }

    public string Value { get => GetProperty<string>(); set => SetProperty(value); }

    public ERPConfigType ConfigType { get => GetProperty<ERPConfigType>(); set => SetProperty(value); }
  }

  public class MgmtViewPrefilter : BindableClass
  {
    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public string AvailableExpression { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtViewPrefilterConfiguration[] Configuration { get => GetProperty<MgmtViewPrefilterConfiguration[]>(); set => SetProperty(value); }
    /// <summary>
    /// Holds a whole MgmtView object, so the prefilter and the view it refers to are nested objects
    /// rather than linked by id.
    /// </summary>
    public MgmtView FilterView { get => GetProperty<MgmtView>(); set => SetProperty(value); }
    public int TableColumnId { get => GetProperty<int>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtViewPrefilter Clone(ERPConnection conn) => conn.MapTo<MgmtViewPrefilter, MgmtViewPrefilter>(this);
  }
}
