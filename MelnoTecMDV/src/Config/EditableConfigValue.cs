/*
 * A config value keeps its local copy in m_value and persists it through the LoadValue and
 * SaveValue hooks that a subclass supplies. Reads and writes follow one precedence. A global
 * value, when HasGlobalValue reports one, wins and makes the value read-only. Under
 * GlobalConfigType.Server, the base class value and permission apply. Otherwise the local copy is
 * used.
 */
using MelnoTec.Common.Expression;
using System;
using Newtonsoft.Json.Linq;

namespace TorroNix.Config
{
  abstract class EditableConfigValue<T> : ConfigValue<T>
  {
    protected T m_value;
    protected T m_defValue;
    protected IConfigValueConverter<T> m_valConv;

    abstract internal void LoadValue();
    abstract internal void SaveValue(T value);

    public EditableConfigValue(ConfigGroup parent, string name, T defaultValue = default, IConfigValueConverter<T> valConv = null)
      : base(parent, name, defaultValue)
    { 
      m_defValue = defaultValue;

      // When no converter is passed, the shared default converter is used.
      m_valConv = valConv ?? MelnoTec.Common.Singleton<DefaultConfigValueConverter<T>>.Instance;

      // m_value gets a copy rather than the default itself, so changing a mutable value in place
      // cannot alter m_defValue.
      CloneDefaultValue();      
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
        if (SetProperty(() => HasGlobalValue, value))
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
        // The comparison is against the local copy, not against Value. Nothing is saved when the
        // value is unchanged or modification is blocked.
        if (CanModify && !Equal(m_value, value))
        {
          m_value = value;
          SaveValue(value);
          RaisePropertyChanged("Value");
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

    void CloneDefaultValue()
    {
      m_value = m_valConv.Clone(m_defValue);
    }

    protected override void LoadConfigValue(JToken token)
    {
      // Resetting before LoadValue means that whatever LoadValue leaves untouched starts from a
      // fresh copy of the default.
      CloneDefaultValue();

      LoadValue();

      if (GlobalConfigType == GlobalConfigType.Server)
      {
        // Under Server, a loaded value that differs from DefaultValue (taken from the global value
        // or the base class) is replaced by a copy of it and saved, so the stored value matches
        // the server default.
        if (!m_valConv.Equal(m_value, DefaultValue))
        {
          m_value = m_valConv.Clone(DefaultValue);
          SaveValue(DefaultValue);
        }
      }
    }

    public override bool Equal(T a, T b)
    {
      return m_valConv.Equal(a, b);
    }
  }
}
