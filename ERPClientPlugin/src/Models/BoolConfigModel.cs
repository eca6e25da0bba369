/*
 * Config model for a boolean setting. Two dialog attributes describe a default-value entry, which
 * can use an expression instead of a value, and a do-not-duplicate entry. Two ConfigValue
 * properties map default_value, which defaults to false, and default_value_expression, which
 * defaults to null.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json.Linq;
using rg;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    [SimpleConfigDialog(SettingsType.Boolean, "Standardwert", 813, PropertyNames = new string[] { nameof(DefaultValue) }, ExpressionProperty = nameof(DefaultValueExpression))]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 814, PropertyNames = new string[] { nameof(Uncloneable) })]
    class BoolConfigModel : ConfigModelBase
    {
        static readonly string[] _attributeTranslationMarking = new string[] { tr._("Standardwert"), tr._("Standard ist Wahr") };
        public BoolConfigModel() : base() { }

        // The attribute ties the property to the config key, its ERP type and the value used when
        // the key is absent.
        [ConfigValue("default_value", ERPConfigType.Boolean, false)]
        public bool DefaultValue { get { return GetValue<bool>(); } set { SetValue(value); } }
        [ConfigValue("default_value_expression", ERPConfigType.String, null)]
        public string DefaultValueExpression { get { return GetValue<string>(); } set { SetValue(value); } }
    }
}
