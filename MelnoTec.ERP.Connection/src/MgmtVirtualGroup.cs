/*
 * Describes a virtual group and a permission rule. A virtual group belongs to an application by
 * ApplicationId and has a name, display name, description, an entity id string and a SetOnImport
 * flag. A permission rule pairs a permission name with a Deny flag and a condition string. Both
 * keep values through the base class's property store, and each Clone asks the connection to map
 * the object to its own type.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtVirtualGroup : BindableClass
  {
    public int Id { get => GetProperty<int>(); set => SetProperty(value); }

    public DateTime Timestamp { get => GetProperty<DateTime>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public int ApplicationId { get => GetProperty<int>(); set => SetProperty(value); }

    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string Description { get => GetProperty<string>(); set => SetProperty(value); }

    public string EntityId { get => GetProperty<string>(); set => SetProperty(value); }

    public bool SetOnImport { get => GetProperty<bool>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtVirtualGroup Clone(ERPConnection conn) => conn.MapTo<MgmtVirtualGroup, MgmtVirtualGroup>(this);
  }

  public class MgmtPermissionRule : BindableClass
  {
    public string Permission { get => GetProperty<string>(); set => SetProperty(value); }

    /// <summary>
    /// A plain flag per rule; how allow and deny rules combine is left to the code that reads them.
    /// </summary>
    public bool Deny { get => GetProperty<bool>(); set => SetProperty(value); }

    public string Condition { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtPermissionRule Clone(ERPConnection conn) => conn.MapTo<MgmtPermissionRule, MgmtPermissionRule>(this);
  }
}
