/*
 * Holds a configuration value only in memory. LoadValue and SaveValue do nothing, so the value is
 * whatever the constructor or UpdateValueAndDefaultValue last stored, cloned through the
 * converter.
 */
namespace TorroNix.Config
{
    /// <summary>
    /// Config-Value im externen Config-Speicher gespeichert
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class SimpleValueConfigValue<T> : EditableConfigValue<T>
    {
        private readonly bool m_readOnly;

        public SimpleValueConfigValue(ConfigGroup parent, string name, bool readOnly,
            T value, T defaultValue = default, IConfigValueConverter<T> valConv = null)
            : base(parent, name, defaultValue, valConv)
        {
            m_readOnly = readOnly;
            m_value = m_valConv.Clone(value);
        }

        #region Overrides
        internal override void LoadValue()
        {
        }

        internal override void SaveValue(T value)
        {
        }

        /// <summary>
        /// Stores clones of the new value as both the value and the default, so the two match
        /// afterwards.
        /// </summary>
        internal void UpdateValueAndDefaultValue(T newValue)
        {
            m_value = m_valConv.Clone(newValue);
            m_defValue = m_valConv.Clone(newValue);
            RaisePropertyChanged(nameof(Value));
        }

        /// <summary>
        /// A read-only value cannot be modified, whatever the base class allows.
        /// </summary>
        public override bool CanModify => !m_readOnly && base.CanModify;
        #endregion
    }
}
