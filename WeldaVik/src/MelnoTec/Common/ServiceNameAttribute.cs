/*
 * Assembly-level attribute holding a service name, a display name and a delayed-start flag, plus a
 * lookup for the attribute itself.
 */
using System;

namespace MelnoTec.Common
{
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
  public sealed class ServiceNameAttribute : Attribute
  {
    private string serviceName;
    private string serviceDisplayName;
    private bool delayedAutoStart;

    public ServiceNameAttribute(string serviceName, string serviceDisplayName)
    {
      this.serviceName = serviceName;
      this.serviceDisplayName = serviceDisplayName;
    }

    /// <summary>
    /// With one argument, the name is used as the display name too.
    /// </summary>
    public ServiceNameAttribute(string name)
    {
      this.serviceName = name;
      this.serviceDisplayName = name;
    }

    public string ServiceName
    {
      get
      {
        return this.serviceName;
      }
    }

    public string ServiceDisplayName
    {
      get
      {
        return this.serviceDisplayName;
      }
    }

    public bool DelayedAutoStart
    {
      get
      {
        return this.delayedAutoStart;
      }
      set
      {
        this.delayedAutoStart = value;
      }
    }

    /// <summary>
    /// Reads the attribute from the assembly that defines this type. AllowMultiple is false, so
    /// index 0 is the only match. If none is present, it logs and the process exits with code 1
    /// before the cast is reached.
    /// </summary>
    public static ServiceNameAttribute GetServiceNameAttribute()
    {
      object[] customAttributes = typeof (ServiceNameAttribute).Assembly.GetCustomAttributes(typeof (ServiceNameAttribute), false);
      if (customAttributes.Length == 0)
      {
        Logging.WriteInfo(global::StringTable.yf(-1086266339));
        Environment.Exit(1);
      }
      return (ServiceNameAttribute) customAttributes[0];
    }
  }
}
