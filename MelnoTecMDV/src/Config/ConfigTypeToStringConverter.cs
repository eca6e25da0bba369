namespace TorroNix.Config
{
    using System;
    using System.Linq;
    using MelnoTec.Common;
    using DevExpress.Mvvm;

    public class ConfigTypeToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null yields null so an unset binding shows no source label. Any non-null value must
            // be a GlobalConfigType or the cast throws.
            if (value == null)
                return null;
            // Every value other than ClientOverwrite and Server, including values added to the
            // enum later, is shown as the system source.
            switch ((GlobalConfigType)value)
            {
                case GlobalConfigType.ClientOverwrite: return tr._("Client");
                case GlobalConfigType.Server: return tr._("Server");
                default: return tr._("System");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Display-only converter; the source label cannot be edited back.
            return null;
        }
    }

    /// <summary>
    /// Base class for config value
    /// </summary>
    abstract class ConfigValueBase : ViewModelBase
    {
        GlobalConfigType? m_configType = null;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="parent">Parent Group</param>
        /// <param name="name">Config name</param>
        public ConfigValueBase(ConfigGroup parent, string name)
        {
            Parent = parent;
            Name = name;
            // Registers itself with the parent group on construction, so creating a value is
            // enough to make it part of the group; parent must not be null.
            parent.Values.Add(this);
        }

        /// <summary>
        /// Parent Group
        /// </summary>
        public ConfigGroup Parent { get; private set; }

        /// <summary>
        /// Config Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Global Config Type 
        /// </summary>
        public virtual GlobalConfigType GlobalConfigType
        {
            get
            {
                // A type read from this value's own JSON overrides the group's; otherwise the
                // value inherits the parent group's type.
                if (m_configType != null)
                {
                    return m_configType.Value;
                }
                return Parent.GlobalConfigType;
            }
        }

        /// <summary>
        /// Allow modification (= Group has correct config lock)
        /// </summary>
        public virtual bool CanModify { get { return false; } }

        /// <summary>
        /// Load config data
        /// </summary>
        /// <param name="token">Config token</param>
        public virtual void LoadConfig(Newtonsoft.Json.Linq.JToken token) 
        {
            // Reset first so a reload without the type tag falls back to the group type instead of
            // keeping a stale override.
            m_configType = null;
            if (token != null)
            {
                try
                {
                    var hack = token.Value<int?>(Constants.ConfigValueConfigTypeTag);
                    // Only integers that match a defined enum member are accepted; for example an
                    // unknown 7 would be ignored and the group's type used. Parse errors are
                    // logged, not thrown.
                    if (hack != null && Enum.GetValues(typeof(GlobalConfigType)).Cast<int>().Any(y => y == hack.Value))
                    {
                        m_configType = (GlobalConfigType)hack.Value;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }
    }

    /// <summary>
    /// Client config value
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    abstract class ConfigValue<T> : ConfigValueBase, IModelSource<T>
    {
        T m_defValue;
        T m_value;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="parent">Parent Group</param>
        /// <param name="name">Config name</param>
        /// <param name="defValue">Initial config value</param>
        public ConfigValue(ConfigGroup parent, string name, T defValue)
            : base(parent, name)
        {
            m_defValue = defValue;
            m_value = m_defValue;
        }

        /// <summary>
        /// Value
        /// </summary>
        public virtual T Value { get { return m_value; } set { } }

        /// <summary>
        /// Default value
        /// </summary>
        public virtual T DefaultValue
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Parse value from config file
        /// </summary>
        /// <returns>Parsed value</returns>
        protected virtual T ParseValue(Newtonsoft.Json.Linq.JToken token)
        {
            // Missing token or missing key keeps the constructor default; a value that cannot be
            // converted to T is logged and also falls back to the default.
            T value = m_defValue;
            if (token != null && token[Name] != null)
            {
                try
                {
                    value = token.Value<T>(Name);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
            return value;
        }

        /// <summary>
        /// Load config data
        /// </summary>
        /// <param name="token">Config token</param>
        public sealed override void LoadConfig(Newtonsoft.Json.Linq.JToken token)
        {
            // Snapshots taken before loading so change notifications fire only for properties
            // whose value actually differs afterwards.
            T oldDefValue = DefaultValue;
            T oldValue = Value;

            // Base load runs first so the config type is known before the value and subclass data
            // are read.
            base.LoadConfig(token);

            m_value = ParseValue(token);
            // Hook for subclasses to read additional fields after the main value is parsed;
            // LoadConfig itself is sealed to keep this order.
            LoadConfigValue(token);

            if (!Equal(oldDefValue, DefaultValue))
            {
                RaisePropertyChanged(nameof(DefaultValue));
            }
            if (!Equal(oldValue, Value))
            {
                RaisePropertyChanged(nameof(Value));
            }
        }

        protected virtual void LoadConfigValue(Newtonsoft.Json.Linq.JToken token)
        {
        }

        /// <summary>
        /// Copmare values
        /// </summary>
        /// <param name="a">First value</param>
        /// <param name="b">Second value</param>
        /// <returns>true = values are the same</returns>
        public virtual bool Equal(T a, T b)
        {
            // Comparison is delegated to a shared per-type converter instance so all values of the
            // same T compare alike.
            return Singleton<DefaultConfigValueConverter<T>, DefaultConfigValueConverter<T>>.Instance.Equal(a,b);
        }

        /// <summary>
        /// Create clone of value
        /// </summary>
        /// <param name="value">input value</param>
        /// <returns>Clone</returns>
        public virtual T Clone(T value)
        {
            if (typeof(T).IsValueType)
            {
                // value type (value is cloned automatically)
                return value;
            }

            if (typeof(T) == typeof(string))
            {
                // string (value is cloned automatically)
                return value;
            }

            // The ICloneable check comes before the null check, but a null reference never matches
            // "is", so null still reaches the next branch.
            if (value is ICloneable)
            {
                // object with ICloneable
                return (T)((ICloneable)value).Clone();
            }

            if (value == null)
            {
                return value;
            }

            // Fallback (may work)
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }
    }
}
