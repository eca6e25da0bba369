/*
 * Configuration model for date columns. The SimpleConfigDialog attributes declare five dialog
 * entries: minimum, maximum and default date, plus flags backed by the inherited Mandatory and
 * Uncloneable properties. Each ConfigValue attribute maps a property to a stored key and type, and
 * the default value expression is stored as text.
 */
using MelnoTec.Common;
using System;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Each PropertyNames array names the edited property first. In the second and third slots
    /// MinValue precedes MaxValue, and the entry for a bound puts null where it would name itself.
    /// </summary>
    [
        SimpleConfigDialog(
            SettingsType.Date, "Min. Wert", 529,
            PropertyNames = new string[] { nameof(MinValue), null, nameof(MaxValue) }
        ),
        SimpleConfigDialog(
            SettingsType.Date, "Max. Wert", 530,
            PropertyNames = new string[] { nameof(MaxValue), nameof(MinValue), null }
        ),
        SimpleConfigDialog(
            SettingsType.Date, "Standardwert", 531,
            PropertyNames = new string[] { nameof(DefaultValue), nameof(MinValue), nameof(MaxValue) },
            ExpressionProperty = nameof(DefaultValueExpression)
        ),
        SimpleConfigDialog(
            SettingsType.Boolean, "Pflichtfeld", 532,
            PropertyNames = new string[] {nameof(Mandatory)}
        ),
        SimpleConfigDialog(
            SettingsType.Boolean, "Nicht duplizieren", 533,
            PropertyNames = new string[] {nameof(Uncloneable)}
        )

    ]
    internal class DateConfigModel : ConfigModelBase
    {
        public DateConfigModel()
        {

        }

        // Attribute arguments must be compile-time constants and cannot call tr._, so the same
        // five labels pass through tr._ here when the type is initialized; this class never reads
        // the array.
        private static readonly string[] _attributeTranslationMarking =
        {
            tr._("Min. Wert"),
            tr._("Max. Wert"),
            tr._("Standardwert"),
            tr._("Pflichtfeld"),
            tr._("Nicht duplizieren")
        };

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
