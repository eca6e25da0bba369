/*
 * Configuration model for an integer field, covering its bounds, a default value or default
 * expression, a display mask and two flags. Each ConfigValue attribute binds a property to a
 * stored key and value kind. Each SimpleConfigDialog attribute declares one settings entry with
 * its editor kind, label and the properties it involves. Values are kept in the DevExpress
 * property store.
 */
using MelnoTec.ERP.Connection;
using System;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// The three numeric entries share one array layout: the edited property comes first, then a
    /// MinValue slot, a MaxValue slot and Mask. A null fills the slot that would name the edited
    /// property again, so the minimum entry leaves its MinValue slot empty and the maximum entry
    /// its MaxValue slot.
    /// </summary>
    [SimpleConfigDialog(SettingsType.IntNumber, "Min. Wert", 480, PropertyNames = new string[] { nameof(MinValue), null, nameof(MaxValue), nameof(Mask) })]
    [SimpleConfigDialog(SettingsType.IntNumber, "Max. Wert", 481, PropertyNames = new string[] { nameof(MaxValue), nameof(MinValue), null, nameof(Mask) })]
    [SimpleConfigDialog(SettingsType.IntNumber, "Standardwert", 482, 
        PropertyNames = new string[] { nameof(DefaultValue), nameof(MinValue), nameof(MaxValue), nameof(Mask) }, 
        ExpressionProperty = nameof(DefaultValueExpression))]
    [SimpleConfigDialog(SettingsType.DecimalMask, "Maske", 483, PropertyNames = new string[] { nameof(Mask) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 484, PropertyNames = new string[] { nameof(Mandatory) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 485, PropertyNames = new string[] { nameof(Uncloneable) })]
    class IntConfigModel : ConfigModelBase
    {
        public IntConfigModel() { }

        static readonly string[] _attributeTranslationMarking = new[] {
            _("{nameof(MinValue)}"),
            _("{nameof(MaxValue)}"),
            _("{nameof(DefaultValue)}"),
            _("{nameof(Mask)}"),
            _("{nameof(Mandatory)}"),
            _("{nameof(Uncloneable)}")
        };

        #region XAML


        [ConfigValue("min_value", ERPConfigType.DecimalValue)]
        public decimal? MinValue
        {
            get { return GetValue<decimal?>(); }
            set { SetValue(value); }
        }

        [ConfigValue("max_value", ERPConfigType.DecimalValue)]
        public decimal? MaxValue
        {
            get { return GetValue<decimal?>(); }
            set { SetValue(value); }
        }

        [ConfigValue("default_value", ERPConfigType.DecimalValue)]
        public decimal? DefaultValue
        {
            get { return GetValue<decimal?>(); }
            set { SetValue(value); }
        }

        // Stored with the ExpressionValue kind under its own key, beside the plain default_value.
        // The Standardwert entry names it as its ExpressionProperty.
        [ConfigValue("default_value_expression", ERPConfigType.ExpressionValue)]
        public string DefaultValueExpression
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        [ConfigValue("mask", ERPConfigType.StringValue)]
        public string Mask
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion
    }
}
