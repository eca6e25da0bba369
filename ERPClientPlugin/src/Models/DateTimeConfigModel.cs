/*
 * Configuration model for date-and-time columns, laid out like DateConfigModel. It declares five
 * dialog entries for minimum, maximum and default value, a mandatory flag and a do-not-duplicate
 * flag, and maps its properties to stored keys.
 */
using MelnoTec.Common;
using System;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// The first PropertyNames slot is the edited property. The other two slots hold MinValue then
    /// MaxValue, with null in the slot a bound's own entry would take.
    /// </summary>
    [
        SimpleConfigDialog(
            SettingsType.DateTime, "Min. Wert", 570,
            PropertyNames = new string[] { nameof(MinValue), null, nameof(MaxValue) }
        ),
        SimpleConfigDialog(
            SettingsType.DateTime, "Max. Wert", 571,
            PropertyNames = new string[] { nameof(MaxValue), nameof(MinValue), null }
        ),
        SimpleConfigDialog(
            SettingsType.DateTime, "Standardwert", 572,
            PropertyNames = new string[] { nameof(DefaultValue), nameof(MinValue), nameof(MaxValue) },
            ExpressionProperty = nameof(DefaultValueExpression)
        ),
        SimpleConfigDialog(
            SettingsType.Boolean, "Pflichtfeld", 573,
            PropertyNames = new string[] {nameof(Mandatory)}
        ),
        SimpleConfigDialog(
            SettingsType.Boolean, "Nicht duplizieren", 574,
            PropertyNames = new string[] {nameof(Uncloneable)}
        )

    ]
    internal class DateTimeConfigModel : ConfigModelBase
    {
        public DateTimeConfigModel()
        {

        }

        // The same five labels appear as raw strings in the attributes, because attribute
        // arguments must be constants; here they pass through tr._ when the type is initialized.
        private static readonly string[] _attributeTranslationMarking =
        {
            tr._("Min. Wert"),
            tr._("Max. Wert"),
            tr._("Standardwert"),
            tr._("Pflichtfeld"),
            tr._("Nicht duplizieren")
        };

        // Values are stored as ERPConfigType.Date under the same keys DateConfigModel uses; only
        // the dialog entries' SettingsType and numbers differ.
        [
            ConfigValue("min_value", MelnoTec.ERP.Connection.ERPConfigType.Date)
        ]
        public DateTime? MinValue
        {
            get => GetValue<DateTime?>();
            set => SetValue(value);
        }

        [
            ConfigValue("max_value", MelnoTec.ERP.Connection.ERPConfigType.Date)
        ]
        public DateTime? MaxValue
        {
            get => GetValue<DateTime?>();
            set => SetValue(value);
        }

        [
            ConfigValue("default_value", MelnoTec.ERP.Connection.ERPConfigType.Date)
        ]
        public DateTime? DefaultValue
        {
            get => GetValue<DateTime?>();
            set => SetValue(value);
        }

        [
            ConfigValue("default_value_expression", MelnoTec.ERP.Connection.ERPConfigType.Text)
        ]
        public string DefaultValueExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
