/*
 * Holds the settings of one named counter: a name and display name, a mask, a start value, an
 * optional next value, an owning application and a change state. Each property reads and writes
 * through the base class's GetProperty and SetProperty rather than a field of its own, and Clone
 * asks the connection to map the counter to its own type.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtCounter : BindableClass
  {
    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string Mask { get => GetProperty<string>(); set => SetProperty(value); }

    public long StartValue { get => GetProperty<long>(); set => SetProperty(value); }

    /// <summary>
    /// Nullable, unlike StartValue, so a counter can carry no next value at all.
    /// </summary>
    public long? NextValue { get => GetProperty<long?>(); set => SetProperty(value); }

    public DateTime Timestamp { get => GetProperty<DateTime>(); set => SetProperty(value); }

    public int? ApplicationId { get => GetProperty<int?>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }

    public MgmtCounter Clone(ERPConnection conn) => conn.MapTo<MgmtCounter, MgmtCounter>(this);
  }
}
