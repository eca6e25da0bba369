/*
 * Defines the settings of a decimal field as five properties persisted under ConfigValue keys and
 * stored through the base class's GetValue and SetValue. The SimpleConfigDialog attributes declare
 * six settings dialogs. Each dialog's first PropertyNames entry is the setting it edits. In the
 * three value dialogs, slot 1 is MinValue, slot 2 is MaxValue and slot 3 is Mask. A null fills the
 * slot that would repeat the edited property; for example, the minimum dialog lists MinValue,
 * null, MaxValue, Mask.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Model for decimal settings controls
    /// </summary>
    [SimpleConfigDialog(SettingsType.Decimal, "Min. Wert", 652, PropertyNames = new string[] { "MinValue", null, "MaxValue", "Mask" })]
    [SimpleConfigDialog(SettingsType.Decimal, "Max. Wert", 653, PropertyNames = new string[] { "MaxValue", "MinValue", null, "Mask" })]
    [SimpleConfigDialog(SettingsType.Decimal, "Standardwert", 654, PropertyNames = new string[] { "DefaultValue", "MinValue", "MaxValue", "Mask" }, ExpressionProperty = "DefaultValueExpression")]
    [SimpleConfigDialog(SettingsType.DecimalMask, "Maske", 655, PropertyNames = new string[] { "Mask" })]
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 656, PropertyNames = new string[] { "Mandatory" })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 657, PropertyNames = new string[] { "Uncloneable" })]
    internal class DecimalConfigModel : ConfigModelBase
    {
        // Holds the six dialog labels wrapped in tr._, in the same order as the second argument of
        // the SimpleConfigDialog attributes above.
        private static readonly String[] _attributeTranslationMarking = new String[]{
            tr._("Min. Wert"),
            tr._("Max. Wert"),
            tr._("Standardwert"),
            tr._("Maske"),
            tr._("Pflichtfeld"),
            tr._("Nicht duplizieren")
        };

        /// <summary>
        /// minimum value
        /// </summary>
        [ConfigValue("min_value", ERPConfigType.DECIMAL)]
        public decimal? MinValue
        {
            // Typed as decimal?, so the stored minimum can be null as well as a number.
            get { return GetValue<decimal?>(); }
            set { SetValue<decimal?>(value); }
        }

        /// <summary>
        /// maximum value
        /// </summary>
        [ConfigValue("max_value", ERPConfigType.DECIMAL)]
        public decimal? MaxValue
        {
            get { return GetValue<decimal?>(); }
            set { SetValue<decimal?>(value); }
        }

        /// <summary>
        /// default value
        /// </summary>
        [ConfigValue("default_value", ERPConfigType.DECIMAL)]
        public decimal? DefaultValue
        {
            // The Standardwert dialog lists MinValue, MaxValue and Mask after this property.
            get { return GetValue<decimal?>(); }
            set { SetValue<decimal?>(value); }
        }

        /// <summary>
        /// expression for the default value
        /// </summary>
        [ConfigValue("default_value_expression", ERPConfigType.STRING)]
        public string DefaultValueExpression
        {
            // Only the Standardwert dialog refers to this property, and it does so through
            // ExpressionProperty rather than PropertyNames.
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        /// <summary>
        /// display mask
        /// </summary>
        [ConfigValue("mask", ERPConfigType.MASK)]
        public string Mask
        {
            // Appears last in all three value dialogs and is edited alone by the DecimalMask
            // dialog; it is persisted as ERPConfigType.MASK, not STRING.
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }
    }
}
