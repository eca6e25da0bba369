/*
 * Declares the settings of a text field. Each SimpleConfigDialog attribute defines one dialog
 * entry and names the properties it edits. Each ConfigValue attribute binds a property to a config
 * key, a config type and a default. Mandatory, Uncloneable and AllowSpellChecking are inherited
 * from ConfigModelBase.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.ERP.Connection;
	using Newtonsoft.Json;
	using System;
	using MelnoTec.Common;
	using Properties;


	[SimpleConfigDialog(SettingsType.String, "Standardwert", 836,
			PropertyNames = new string[] { nameof(DefaultValue) }, ExpressionProperty = nameof(DefaultValueExpression))]
	[SimpleConfigDialog(SettingsType.Boolean, "Rechtschreibprüfung", 837,
			PropertyNames = new string[] { nameof(SpellChecking) }, AvailableProperty = nameof(AllowSpellChecking))]
	[SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 838,
			PropertyNames = new string[] { nameof(Mandatory) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 839,
			PropertyNames = new string[] { nameof(Uncloneable) })]
	internal class TextConfigModel
		: ConfigModelBase
	{
		private static readonly string[] _attributeTranslationMarking = new string[]{
		tr._($"{nameof(Resources.text_default_value)}"),
		tr._($"{nameof(Resources.text_spellchecking)}"),
		tr._($"{nameof(Resources.text_mandatory)}"),
		tr._($"{nameof(Resources.text_uncloneable)}")
	};

		[ConfigValue("default_value", ERPConfigType.String, null)]
		public string DefaultValue
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		// Typed as Code rather than String; the default-value dialog entry names it as its
		// ExpressionProperty, alongside the literal DefaultValue.
		[ConfigValue("default_value_expression", ERPConfigType.Code, null)]
		public string DefaultValueExpression
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		// Defaults to true here, unlike TextLineConfigModel, where the same key defaults to false.
		[ConfigValue("spell_checking", ERPConfigType.Boolean, true)]
		public bool SpellChecking
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
	}
}
