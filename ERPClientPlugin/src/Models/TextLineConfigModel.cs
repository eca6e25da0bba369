/*
 * Declares the settings of a text-line field in the same way as TextConfigModel, adding a maximum
 * length and an input mask. SimpleConfigDialog attributes define the dialog entries and the
 * properties each edits. ConfigValue attributes bind the properties to config keys, types and
 * defaults.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.ERP.Connection;
	using System;
	using MelnoTec.Common;
	using Properties;


	/// <summary>
	/// The default-value entry also lists Length and Mask after DefaultValue, so it refers to the
	/// configured length and mask along with the value it edits.
	/// </summary>
	[SimpleConfigDialog(SettingsType.NonNegIntNumber, "Max. Länge", 892,
		   PropertyNames = new string[] { nameof(Length) })]
	[SimpleConfigDialog(SettingsType.String, "Standardwert", 893,
			PropertyNames = new string[] { nameof(DefaultValue), nameof(Length), nameof(Mask) }, ExpressionProperty = nameof(DefaultValueExpression))]
	[SimpleConfigDialog(SettingsType.Mask, "Maske", 894,
			PropertyNames = new string[] { nameof(Mask) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Rechtschreibprüfung", 895,
			PropertyNames = new string[] { nameof(SpellChecking) }, AvailableProperty = nameof(AllowSpellChecking))]
	[SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 896,
			PropertyNames = new string[] { nameof(Mandatory) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 897,
			PropertyNames = new string[] { nameof(Uncloneable) })]
	internal class TextLineConfigModel
		: ConfigModelBase
	{
		private static readonly string[] _attributeTranslationMarking = new string[]{
		tr._($"{nameof(Resources.textline_mask)}"),
		tr._($"{nameof(Resources.text_default_value)}"),
		tr._($"{nameof(Resources.textline_max_length)}"),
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

		[ConfigValue("default_value_expression", ERPConfigType.Code, null)]
		public string DefaultValueExpression
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		// Nullable with a null default, so no length is configured until one is set; its dialog
		// entry uses a non-negative integer setting although the stored type is decimal.
		[ConfigValue("length", ERPConfigType.Number, null)]
		public decimal? Length
		{
			get => GetValue<decimal?>();
			set => SetValue(value);
		}

		[ConfigValue("mask", ERPConfigType.String, null)]
		public string Mask
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		// Defaults to false, whereas TextConfigModel defaults the same key to true.
		[ConfigValue("spell_checking", ERPConfigType.Boolean, false)]
		public bool SpellChecking
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
	}
}
