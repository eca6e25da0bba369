/*
 * A file-backed config value whose subclass supplies loading, writing and a UserConfigured flag
 * recording whether the user chose a value of their own. Value, DefaultValue and CanModify share
 * one precedence: an active global value first, then the base class under Server, then the local
 * m_value. GlobalConfigType decides what survives a load. Client keeps what was loaded,
 * ClientOverwrite keeps it only when UserConfigured is set, and Server always forces the default.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using Newtonsoft.Json.Linq;
using System;

namespace TorroNix.Config
{
  abstract class FileConfigValue<T> : ConfigValue<T>
  {
    protected T m_value;
    protected T m_defValue;
    protected IConfigValueConverter<T> m_valConv;

    abstract protected void InternalSetValue(T newValue);
    abstract protected bool UserConfigured { get; set; }

    abstract protected void LoadValue();
    abstract protected void ForceDefaultValue();

    public FileConfigValue(ConfigGroup parent, string name, T defaultValue, IConfigValueConverter<T> valConv)
      : base(parent, name, defaultValue)
    {
      m_defValue = defaultValue;

      m_valConv = valConv ?? MelnoTec.Common.Singleton<DefaultConfigValueConverter<T>>.Instance;
    }

    public Func<T> GetGlobalValue
    {
      get { return GetProperty(() => GetGlobalValue); }
      set
      {
        if (SetProperty(() => GetGlobalValue, value))
          RaisePropertyChanged();
      }
    }

    public Func<bool> HasGlobalValue
    {
      get { return GetProperty(() => HasGlobalValue); }
      set
      {
        if (this.SetProperty(() => this.HasGlobalValue, value))
          RaisePropertyChanged();
      }
    }

    public override T Value 
    {
      get 
      {
        if ((HasGlobalValue?.Invoke() ?? false) && GetGlobalValue != null)
          return GetGlobalValue();

        if (GlobalConfigType == GlobalConfigType.Server)
          return base.Value;

        return m_value;
      }
      set 
      {
        // There is no equality check here, so every allowed write reaches InternalSetValue even
        // when the value is unchanged. Under Client, the flag is left as it was.
        if (CanModify)
        {
          InternalSetValue(value);

          switch (this.GlobalConfigType)
          {
            case GlobalConfigType.ClientOverwrite:
              // This reads m_value as it stands after InternalSetValue. Setting a value equal to
              // the default therefore clears the flag, and the next load will force the default.
              UserConfigured = !Equal(m_value, DefaultValue);
              break;
            case GlobalConfigType.Server:
              UserConfigured = false;
              break;
          }
        }
      }
    }

    public override T DefaultValue
    {
      get
      {
        if ((HasGlobalValue?.Invoke() ?? false) && GetGlobalValue != null)
          return GetGlobalValue();

        if (this.GlobalConfigType == GlobalConfigType.Client)
          return m_defValue;
        
        return base.DefaultValue;
      }
    }

    public override bool CanModify
    {
      get {
        
        if (HasGlobalValue?.Invoke() ?? false)
          return false;
        
        if(this.GlobalConfigType == GlobalConfigType.Server)
          return base.CanModify;

        return true;
      }
    }

    protected override T ParseValue(Newtonsoft.Json.Linq.JToken token)
    {
      // Every fallback returns m_defValue itself: a missing token or "Value" entry, an empty
      // string, a failed conversion (FromString returns the default), or a logged exception from
      // reading the entry.
      T val = m_defValue;

      if (token != null && token["Value"] != null)
      {
        try
        {
          string valStr = token.Value<string>("Value");

          if (!string.IsNullOrEmpty(valStr))
            val = m_valConv.FromString(valStr, m_defValue);
        }
        catch (Exception e)
        {
          Logging.WriteException(e);
        }
      }

      return val;
    }

    protected override void LoadConfigValue(JToken token)
    {
      LoadValue();

      switch (GlobalConfigType)
      {
        // Under ClientOverwrite, values the user never set follow the current default, so a
        // changed default reaches them on the next load.
        case GlobalConfigType.ClientOverwrite:
          if (!UserConfigured)
            ForceDefaultValue();
          break;
        case GlobalConfigType.Server:
          // Under Server, the default is always forced and the flag is cleared, so no earlier
          // choice survives a load.
          ForceDefaultValue();
          UserConfigured = false;
          break;
      }
    }

    public override bool Equal(T a, T b)
    {
      return m_valConv.Equal(a, b);
    }
  }
}
