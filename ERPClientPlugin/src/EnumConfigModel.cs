/*
 * Configuration model for an enumeration field. Its attributes declare config dialogs for the list
 * of values, the default value, the mandatory flag and the no-duplicate flag. EnumStr converts the
 * stored "enum_values" setting, a JSON array of strings, to and from the bindable EnumValues list.
 * Any edit to that list raises a change notification for EnumValues.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Xpf.ReportDesigner;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    [SimpleConfigDialog(SettingsType.StringList, "Werte", 941, PropertyNames = new[] { "EnumValues" })]
    [SimpleConfigDialog(SettingsType.Enum, "Standardwert", 942, PropertyNames = new[] { "DefaultValue", "EnumValues" })]
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 943, PropertyNames = new[] { "Mandatory" })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 944, PropertyNames = new[] { "Uncloneable" })]
    class EnumConfigModel : ConfigModelBase
    {
        private static readonly string[] _attributeTranslationMarking = {
            tr._("Enum_EnumValue"),
            tr._("Enum_EnumValues"),
            tr._("Enum_DefaultValue"),
            tr._("Enum_SkipUnchanged"),
        };

        public EnumConfigModel()
        {
        }

        public ObservableBindingList<StringWrapper> EnumValues
        {
            get { return GetValue<ObservableBindingList<StringWrapper>>(); }
            set 
            { 
                SetValue(value);
                // Subscribes to the newly assigned list, so that adding, removing or editing
                // entries raises a change for EnumValues itself.
                EnumValues.ListChanged += EnumValues_ListChanged;
            }
        }

        private void EnumValues_ListChanged(object sender, ListChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(EnumValues));
        }

        [ConfigValue("default_value", ERPConfigType.String)]
        public string DefaultValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        [ConfigValue("enum_values", ERPConfigType.StringArray)]
        public string EnumStr
        {
            get
            {
                // Serializes the wrapped strings as a JSON array, e.g. entries A and B give
                // ["A","B"].
                return JsonConvert.SerializeObject(EnumValues.Select(a => a.Value));
            }
            set
            {
                // A null setting, or JSON that deserializes to null such as the literal null,
                // yields an empty list instead.
                List<string> json = null;
                if (value != null)
                {
                    json = JsonConvert.DeserializeObject<List<string>>(value);
                }
                if (json == null)
                {
                    json = new List<string>();
                }
                EnumValues = new ObservableBindingList<StringWrapper>(json.Select(d => new StringWrapper { Value = d }).ToList());
            }
        }
    }
}
