/*
 * Carries the settings that MgmtElements exposes as RootProps: a change state, extended and user
 * configuration strings, scan template names, credential rules and a menu. Values go through the
 * base class's property store, and Clone asks the connection to map the object to its own type.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtRootProperties : BindableClass
  {
    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public string[] ScanTemplates { get => GetProperty<string[]>(); set => SetProperty(value); }

    public ERPCredRule[] CredRules { get => GetProperty<ERPCredRule[]>(); set => SetProperty(value); }

    public string UserConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    /// <summary>
    /// Typed by the interface IERPMenu, so entries can be of any type that implements it.
    /// </summary>
    public IERPMenu[] Menu { get => GetProperty<IERPMenu[]>(); set => SetProperty(value); }


    public MgmtRootProperties Clone(ERPConnection conn) => conn.MapTo<MgmtRootProperties, MgmtRootProperties>(this);
  }
}
