/*
 * Configuration model for a phone field. The SimpleConfigDialog attributes declare three settings:
 * a default value with an expression, a mandatory flag and a do-not-duplicate flag. The
 * ConfigValue attributes map the default value properties to configuration keys.
 */
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	[SimpleConfigDialog(SettingsType.String, "Standardwert", 867, PropertyNames = new[] { nameof(DefaultValue) }, ExpressionProperty = nameof(DefaultValueExpression))]
	[SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 868, PropertyNames = new[] { nameof(Mandatory) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 869, PropertyNames = new[] { nameof(Uncloneable) })]
	class PhoneConfigModel : ConfigModelBase
	{
		public PhoneConfigModel()
		{

		}

		// The array passes the same three labels used in the attributes through tr._. It is not
		// read elsewhere in this class.
		static readonly string[] _attributeTranslationMarking =
		{
			MelnoTec.Common.tr._("Standardwert"),
			MelnoTec.Common.tr._("Pflichtfeld"),
			MelnoTec.Common.tr._("Nicht duplizieren")
		};

		[ConfigValue("default_value", ERPConfigType.String)]
		public string DefaultValue
		{
			get => GetValue<string>();
			set => SetValue(value);
		}
		// This is the expression counterpart named by ExpressionProperty in the first attribute.
		[ConfigValue("default_value_expression", ERPConfigType.Expression)]
		public string DefaultValueExpression
		{
			get => GetValue<string>();
			set => SetValue(value);
		}
	}
}
