/*
 * Declares the settings of a time field: lower and upper bounds, a default value or default-value
 * expression, and the inherited Mandatory and Uncloneable flags. The three time entries refer to
 * each other through PropertyNames. ConfigValue attributes map each property to its config key,
 * its type and a null default.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.ERP.Connection;
	using Newtonsoft.Json;
	using System;
	using MelnoTec.Common;
	using Properties;


	/// <summary>
	/// Each time entry lists its own property first; the second slot holds MinValue and the third
	/// holds MaxValue, with null in whichever slot would repeat the entry's own property.
	/// </summary>
	[SimpleConfigDialog(SettingsType.Time, "Min. Wert", 611,
			PropertyNames = new string[] { nameof(MinValue), null, nameof(MaxValue) })]
	[SimpleConfigDialog(SettingsType.Time, "Max. Wert", 612,
			PropertyNames = new string[] { nameof(MaxValue), nameof(MinValue), null })]
	[SimpleConfigDialog(SettingsType.Time, "Standardwert", 613,
			PropertyNames = new string[] {nameof(DefaultValue), nameof(MinValue), nameof(MaxValue)}, ExpressionProperty = nameof(DefaultValueExpression))]
	[SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 614,
			PropertyNames = new string[] { nameof(Mandatory) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 615,
			PropertyNames = new string[] { nameof(Uncloneable) })]
	internal class TimeConfigModel
		: ConfigModelBase
	{
		private static readonly string[] _attributeTranslationMarking = new string[]{
		tr._($"{nameof(Resources.datetime_min_value)}"),
		tr._($"{nameof(Resources.datetime_max_value)}"),
		tr._($"{nameof(Resources.time_default_value)}"),
		tr._($"{nameof(Resources.datetime_mandatory)}"),
		tr._($"{nameof(Resources.datetime_uncloneable)}")
	};

		// All three time values are nullable DateTime with null defaults, so an unset bound reads
		// back as null.
		[ConfigValue("min_value", ERPConfigType.Time, null)]
		public DateTime? MinValue
		{
			get => GetValue<DateTime?>();
			set => SetValue(value);
		}

		[ConfigValue("max_value", ERPConfigType.Time, null)]
		public DateTime? MaxValue
		{
			get => GetValue<DateTime?>();
			set => SetValue(value);
		}

		[ConfigValue("default_value", ERPConfigType.Time, null)]
		public DateTime? DefaultValue
		{
			get => GetValue<DateTime?>();
			set => SetValue(value);
		}

		[ConfigValue("default_value_expression", ERPConfigType.Code, null)]
		public string DefaultValueExpression
		{
			get => GetValue<string>();
			set => SetValue(value);
		}
	}
}
