using Newtonsoft.Json.Linq;

namespace TorroNix.Config
{
    /// <summary>
    /// A pushed setting in a <see cref="PushGroup"/>, stored in the group's JSON object under its name
    /// (as the converter's text when one is given).
    /// </summary>
    internal class JsonConfigPushValue<T> : IPushValue, IModelSource<T>
    {
        private readonly T m_defValue;
        private readonly IConfigValueConverter<T> m_valConv;
        private readonly bool m_asText;

        public JsonConfigPushValue(PushGroup parent, string name, T defaultValue = default, IConfigValueConverter<T> valConv = null)
        {
            Name = name;
            m_defValue = defaultValue;
            // Only a converter given by the caller makes the value be stored as text; the default
            // converter only clones and compares.
            m_asText = valConv != null;
            m_valConv = valConv ?? MelnoTec.Common.Singleton<DefaultConfigValueConverter<T>>.Instance;
            // Value starts as a clone of the default, so editing it does not touch the default.
            Value = m_valConv.Clone(defaultValue);
            parent.Add(this);
        }

        public string Name { get; }

        public T Value { get; set; }

        public T DefaultValue => m_defValue;

        public bool CanModify => true;

        public bool Equal(T a, T b) => m_valConv.Equal(a, b);

        public T Clone(T value) => m_valConv.Clone(value);

        public void Load(JToken token)
        {
            // A missing or JSON null token resets to a fresh clone of the default, and FromString
            // gets such a clone as its fallback.
            Value = token == null || token.Type == JTokenType.Null
                ? m_valConv.Clone(m_defValue)
                : m_asText ? m_valConv.FromString((string)token, m_valConv.Clone(m_defValue)) : token.ToObject<T>();
        }

        public JToken Save()
        {
            // Without a converter, a null Value is written as JSON null because JToken.FromObject
            // does not accept null.
            return m_asText ? new JValue(m_valConv.ToString(Value)) : (Value == null ? JValue.CreateNull() : JToken.FromObject(Value));
        }
    }
}
