/*
 * Maps configuration models to and from string settings using reflection over attributes.
 * ConfigValueAttribute marks a property with a setting name, type, default and access mode.
 * ConfigModelBase.InitFrom reads those properties from a name-to-string dictionary, then the fixed
 * keys Uncloneable, Mandatory and ExtConfig, and finally calls InitCompleted. SaveTo does the
 * reverse into PropertyInformation entries and gives subclasses PerformSave to add more. Both
 * directions use the invariant culture, and enums are written as numbers, so values round-trip
 * across locales. ConfigDialogAttribute carries tab, position and server requirements for dialog
 * layout.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    abstract class ConfigDialogAttribute : Attribute
    {
        public ConfigDialogAttribute(int position)
        {
            TabName = null;
            Position = position;
        }

        public string TabName { get; set; }

        public int Position { get;  private set; }

        /// <summary>
        /// The getter always returns null. The setter wraps the single name in a one-element
        /// RequiredServerConfigs array and replaces any earlier value.
        /// </summary>
        public string RequiredServerConfig
        {
            get => null;
            set
            {
                RequiredServerConfigs = new string[] { value };
            }
        }
        public string[] RequiredServerConfigs { get; set; }

        public string AvailableProperty { get; set; }
        public string ToolTipProperty { get; set; }
    }

    abstract class ConfigModelBase : ViewModelBase
    {
        protected ConfigModelBase()
        {

        }

        public IConfigModelParent Parent { get; set; }

        /// <summary>
        /// Comes from Parent and is null without one. Assigned values are ignored.
        /// </summary>
        public MgmtCache ElementCache
        {
            get => Parent?.ElementCache;
            set
            {
            }
        }

        public MgmtFieldWrapperBase Column { get; set; }

        public ERPDataInfo DataInfo { get; set; }

        public int ApplicationId { get; set; }

        /// <summary>
        /// Stored under fixed names and handled outside the attribute loop in both InitFrom and
        /// SaveTo.
        /// </summary>
        public bool Uncloneable { get => GetValue<bool>("Uncloneable"); set => SetValue<bool>(value, "Uncloneable"); }
        public bool Mandatory { get => GetValue<bool>("Mandatory"); set => SetValue<bool>(value, "Mandatory"); }
        public string ExtConfig { get => GetValue<string>("ExtConfig"); set => SetValue<string>(value, "ExtConfig"); }

        public bool AllowSpellChecking => true;

        public bool IsReadOnly { get; set; }

        public virtual bool HasChanges => false;
        public void OnValueChanged()
        {
            RaisePropertyChanged();
        }

        /// <summary>
        /// Only properties carrying ConfigValueAttribute with a non-empty ConfName and the Read
        /// flag are handled. Each starts at the attribute's DefaultValue and is replaced when the
        /// dictionary holds a non-null string. Strings are copied, enums and nullable enums parsed,
        /// and other types converted with the invariant culture. Example: "1.5" for a double?
        /// property gives 1.5 even under a comma-decimal culture.
        /// </summary>
        public virtual void InitFrom(Dictionary<string, string> values)
        {
            foreach (var prop in GetType().GetProperties().Where(a => Attribute.IsDefined(a, typeof(ConfigValueAttribute))))
            {
                var attr = (ConfigValueAttribute)prop.GetCustomAttribute(typeof(ConfigValueAttribute));

                if (!string.IsNullOrEmpty(attr.ConfName) && attr.Mode.HasFlag(ConfigValueMode.Read))
                {
                    var type = prop.PropertyType;
                    var value = attr.DefaultValue;
                    if (values != null && values.ContainsKey(attr.ConfName))
                    {
                        var strValue = values[attr.ConfName];
                        if (strValue != null)
                        {
                            try
                            {
                                if (type == typeof(string))
                                {
                                    value = strValue;
                                }
                                else if (type.IsGenericType &&
                                    type.GetGenericTypeDefinition() == typeof(Nullable<>))
                                {
                                    var itemType = type.GetGenericArguments()[0];
                                    if (itemType.IsEnum)
                                    {
                                        // Enum.Parse accepts names and numeric strings, so the
                                        // numeric form SaveTo writes, such as "2", reads back.
                                        value = Enum.Parse(itemType, strValue);
                                    }
                                    else
                                    {
                                        value = Convert.ChangeType(strValue, prop.PropertyType.GetGenericArguments()[0], System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                                else if (type.IsEnum)
                                {
                                    value = Enum.Parse(type, strValue);
                                }
                                else
                                {
                                    value = Convert.ChangeType(strValue, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                                // A parse failure skips the assignment entirely, so the property
                                // keeps its previous value rather than the default.
                                continue;
                            }
                        }
                    }

                    try
                    {
                        prop.SetValue(this, value);
                    }
                    catch (Exception ex)
                    {
                        // A failing setter is logged and the remaining properties are still
                        // processed.
                        Logging.WriteException(ex);
                    }
                }
            }

            // Missing keys reset these to false or null, so values from an earlier InitFrom call
            // do not survive.
            if (values != null && values.ContainsKey("Uncloneable"))
            {
                Uncloneable = UtilityFunctions.ToBool(values["Uncloneable"]);
            }
            else
            {
                Uncloneable = false;
            }

            if (values != null && values.ContainsKey("Mandatory"))
            {
                Mandatory = UtilityFunctions.ToBool(values["Mandatory"]);
            }
            else
            {
                Mandatory = false;
            }

            if (values != null && values.ContainsKey("ExtConfig"))
            {
                ExtConfig = values["ExtConfig"];
            }
            else
            {
                ExtConfig = null;
            }

            InitCompleted();
        }

        protected virtual void InitCompleted()
        {
        }

        public virtual void ReleaseData()
        {
        }

        public virtual MgmtView GetView()
        {
            return null;
        }

        public virtual void SetView(MgmtView view)
        {
        }

        /// <summary>
        /// Enums become their decimal value and IFormattable values use the invariant culture,
        /// matching how InitFrom parses them. Example: 2.5 is written as "2.5" in every locale.
        /// </summary>
        private string GetString(Type type, object value)
        {
            if (type.IsEnum)
            {
                return Enum.Format(type, value, "d");
            }
            else if (value != null && typeof(IFormattable).IsAssignableFrom(type))
            {
                return ((IFormattable)value).ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Properties with ConfigValueAttribute are written only when they carry the Read flag and
        /// a ConfName. An attribute naming an AvailableProperty adds a gate: the property is
        /// skipped unless that named property exists and returns true. A null value still yields an
        /// entry, with a null string. Failures are logged per property and do not stop the loop.
        /// </summary>
        public IEnumerable<PropertyInformation> SaveTo(bool forTableConfig)
        {
            var retVal = new List<PropertyInformation>();

            foreach (var prop in GetType().GetProperties().Where(a => Attribute.IsDefined(a, typeof(ConfigValueAttribute))))
            {
                var attr = (ConfigValueAttribute)prop.GetCustomAttribute(typeof(ConfigValueAttribute));

                if (!string.IsNullOrEmpty(attr.AvailableProperty))
                {
                    var availableProperty = GetType().GetProperty(attr.AvailableProperty);
                    if (availableProperty == null)
                    {
                        continue;
                    }
                    var nullableBool = availableProperty.GetValue(this) as bool?;
                    if (nullableBool == null || !nullableBool.Value)
                        continue;

                }

                if (!string.IsNullOrEmpty(attr.ConfName) && attr.Mode.HasFlag(ConfigValueMode.Read))
                {
                    try
                    {
                        string str = null;

                        object value = prop.GetValue(this);
                        if (value != null)
                        {
                            Type valueType = value.GetType();
                            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            {
                                var itemType = valueType.GetGenericArguments()[0];
                                str = GetString(itemType, value);
                            }
                            else
                            {
                                str = GetString(valueType, value);
                            }
                        }

                        retVal.Add(new PropertyInformation(attr.ConfName, str, attr.Type));
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }

            // Uncloneable and Mandatory are written only for table configuration, as "True" or
            // "False".
            if (forTableConfig)
            {
                retVal.Add(new PropertyInformation("Uncloneable", Uncloneable.ToString(), ERPConfigType.Option));
                retVal.Add(new PropertyInformation("Mandatory", Mandatory.ToString(), ERPConfigType.Option));
            }

            // ExtConfig is included only when it is not blank.
            if (!string.IsNullOrWhiteSpace(ExtConfig))
            {
                retVal.Add(new PropertyInformation("ExtConfig", ExtConfig, ERPConfigType.Category));
            }

            // Runs after all base entries exist, so subclasses can append to or change the
            // finished list.
            PerformSave(retVal);

            return retVal;
        }

        protected virtual void PerformSave(List<PropertyInformation> rv)
        {
        }
    }

    class ConfigValueAttribute : Attribute
    {
        public ConfigValueAttribute(ConfigValueMode mode, string confName, ERPConfigType type, object defaultValue = null)
        {
            ConfName = confName;
            DefaultValue = defaultValue;
            Type = type;
            Mode = mode;
        }

        /// <summary>
        /// Defaults the mode to Read, which is the flag both InitFrom and SaveTo require.
        /// </summary>
        public ConfigValueAttribute(string confName, ERPConfigType type, object defaultValue = null)
        {
            ConfName = confName;
            DefaultValue = defaultValue;
            Type = type;
            Mode = ConfigValueMode.Read;
        }

        public string ConfName { get; private set; }

        public ERPConfigType Type { get; private set; }

        public object DefaultValue { get; private set; }

        /// <summary>
        /// The shown code checks only the Read flag of this value.
        /// </summary>
        public ConfigValueMode Mode { get; set; }

        /// <summary>
        /// Name of a bool property on the model; SaveTo writes the value only while that property
        /// returns true.
        /// </summary>
        public string AvailableProperty { get; set; }
    }
}
