/*
 * Leaf configuration entry that holds one typed value. It also has an item type, a default value
 * and optional ERPParameters constraints. Incoming values pass through
 * CheckAndUpdateFromConfigValue, which lets the parameters accept or convert them first.
 * UpdateInitialValues takes a snapshot of the current value, and HasChanges and Revert compare
 * against or restore that snapshot. Two commands clear the minimum or maximum bound when the
 * parameters are int or double parameters.
 */
using Microsoft.Win32;

using System;

using MelnoTec.Common;
using MelnoTec.ERP.Configuration;
using MelnoTec.Reporting;

using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public class ApplicationConfigParameter : ApplicationConfigItem
    {
        /// <summary>
        /// Snapshot used by HasChanges and Revert; it stays null until UpdateInitialValues is
        /// called.
        /// </summary>
        private object m_InitialValue;
       
        internal ApplicationConfigParameter()
        {
            // The CanExecute checks read Parameters each time they run, so they follow later
            // changes to Parameters.
            ClearMinValueCommand = new DelegateCommand(new Action(this.ClearMinValue), new Func<bool>(this.CanClearMinvalue), null);
            ClearMaxValueCommand = new DelegateCommand(new Action(this.ClearMaxValue), new Func<bool>(this.CanClearMaxvalue), null);
        }

        public string IntMaskHelp { get { return Properties.Resources.mask_help; } }
        public string DecimalMaskHelp { get { return Properties.Resources.decimal_help; } }

        /// <summary>
        /// The wrapper object itself never changes; views bind to Value.Value and get change
        /// notifications from ConfigValue.
        /// </summary>
        public ConfigValue Value { get; } = new ConfigValue();

        public DelegateCommand ClearMinValueCommand { get; private set; }

        public DelegateCommand ClearMaxValueCommand { get; private set; }

        public ERPConfigurationItemType ItemType { get; internal set; }

        public object DefaultValue { get; internal set; }

        public ERPParameters Parameters { get; set; }

        /// <summary>
        /// True when there is no parent or the parent is not protected, including protection the
        /// parent inherits from its own ancestors.
        /// </summary>
        public bool ProtectionEditable
        {
            get
            {
                return Parent?.ProtectionEnabled != true;
            }
        }

        public override string IconName
        {
            get
            {
                // Item types not listed here fall through and get an empty icon name.
                switch (this.ItemType)
                {
                    case ERPConfigurationItemType.SubItem:
                        return ApplicationImageNames.Folder_16x16;
                    case ERPConfigurationItemType.String:
                        return ApplicationImageNames.ChooseFolder_16x16;
                    case ERPConfigurationItemType.Bool:
                        return ApplicationImageNames.Check_16x16;
                    case ERPConfigurationItemType.Int:
                        return ApplicationImageNames.IntValue_16x16;
                    case ERPConfigurationItemType.Double:
                        return ApplicationImageNames.FloatValue_16x16;
                    case ERPConfigurationItemType.Date:
                        return ApplicationImageNames.CalendarNoborders_16x16;
                    case ERPConfigurationItemType.Time:
                        return ApplicationImageNames.Timespan_16x16;
                    case ERPConfigurationItemType.DateTime:
                        return ApplicationImageNames.Calendar_16x16;
                    case ERPConfigurationItemType.MailProfile:
                        return ApplicationImageNames.POP3_16x16;

                }
                return string.Empty;
            }
        }

        internal override bool HasChanges()
        {
            var result = false;
            // String and mail-profile values are compared as strings through
            // UtilityFunctions.NullEmptyEquals, whatever their other type checks would be.
            if (this.ItemType == ERPConfigurationItemType.String || this.ItemType == ERPConfigurationItemType.MailProfile)
            {
                result = !UtilityFunctions.NullEmptyEquals(this.Value.Value as string, m_InitialValue as string);
            }
            else if (this.Value.Value != null && m_InitialValue != null)
            {
                switch (this.ItemType)
                {
                    case ERPConfigurationItemType.Bool:
                    case ERPConfigurationItemType.Int:
                    case ERPConfigurationItemType.Double:
                    case ERPConfigurationItemType.Date:
                    case ERPConfigurationItemType.Time:
                    case ERPConfigurationItemType.DateTime:
                        // Other types are compared by their ToString text, e.g. an int 5 and a
                        // snapshot of 5 give "5" and "5", so no change. Types not listed, such as
                        // SubItem, leave the result false.
                        result = string.Compare(this.Value.Value.ToString(), m_InitialValue.ToString()) != 0;
                        break;
                }
            }
            else
            {
                // Reached when at least one side is null: exactly one null counts as a change, and
                // both null does not.
                result = (this.Value.Value == null) != (m_InitialValue == null);
            }
            return result;
        }

        internal void Revert()
        {
            // If UpdateInitialValues was never called, this sets the value to null.
            this.Value.Value = m_InitialValue;
        }

        internal void UpdateInitialValues()
        {
            m_InitialValue = Value.Value;
        }

        internal void RevertToDefault()
        {            
            this.Value.Value = this.DefaultValue;
        }

        private void ClearMinValue()
        {
            // Both casts are tried, and only the one matching the actual parameter type has an
            // effect; other parameter types make this a no-op.
            var intParams = this.Parameters as ERPIntParameters;
            if (intParams != null)
            {
                intParams.MinValue = null;
            }
            var doubleParams = Parameters as ERPDoubleParameters;
            if (doubleParams != null)
            {
                doubleParams.MinValue = null;
            }
        }

        /// <summary>
        /// False when Parameters is null or is neither an int nor a double parameter set, which
        /// keeps the command disabled.
        /// </summary>
        private bool CanClearMinvalue()
        {
            var intParams = this.Parameters as ERPIntParameters;
            if (intParams != null)
            {
                return intParams.MinValue != null;
            }
            var doubleParams = this.Parameters as ERPDoubleParameters;
            if (doubleParams != null)
            {
                return doubleParams.MinValue != null;
            }
            return false;                        
        }

        private void ClearMaxValue()
        {
            var intParams = this.Parameters as ERPIntParameters;
            if (intParams != null)
            {
                intParams.MaxValue = null;
            }

            var doubleParams = this.Parameters as ERPDoubleParameters;
            if (doubleParams != null)
            {
                doubleParams.MaxValue = null;
            }
        }

        private bool CanClearMaxvalue()
        {
            var intParams = this.Parameters as ERPIntParameters;
            if (intParams != null)
            {
                return intParams.MaxValue != null;
            }
            var doubleParams = this.Parameters as ERPDoubleParameters;
            if (doubleParams != null)
            {
                return doubleParams.MaxValue != null;
            }
            return false;
        }

        /// <summary>
        /// With Parameters set, the value is applied only when CheckConfigValue accepts it, and
        /// then the converted tempValue is used. A rejected value leaves Value and DefaultValue
        /// unchanged and raises no error. Without Parameters, the value is stored as given. Loading
        /// from a template passes true; loading saved values passes false.
        /// </summary>
        internal void CheckAndUpdateFromConfigValue(object value, bool updateDefaultToo)
        {
            if (this.Parameters != null)
            {
                object tempValue;
                if (this.Parameters.CheckConfigValue(value, out tempValue))
                {
                    Value.Value = tempValue;
                    if (updateDefaultToo)
                    {
                        this.DefaultValue = tempValue;
                    }
                }
            }
            else
            {
                Value.Value = value;

                if (updateDefaultToo)
                {
                    this.DefaultValue = value;
                }
            }

        }

        internal object GetERPConfigItemplateItemValue()
        {
            return Value.Value;
        }

        /// <summary>
        /// Gives a fresh empty value for each item type, separate from the DefaultValue property.
        /// Date and time types get the current time, and an unknown type throws
        /// InvalidOperationException.
        /// </summary>
        internal object GetDefaultValue()
        {
            switch (this.ItemType)
            {
                case ERPConfigurationItemType.SubItem:
                    return new ERPConfigurationTemplate();
                case ERPConfigurationItemType.String:
                    return String.Empty;
                case ERPConfigurationItemType.Bool:
                    return false;
                case ERPConfigurationItemType.Int:
                    return 0;
                case ERPConfigurationItemType.Double:
                    return 0.0;
                case ERPConfigurationItemType.Date:
                case ERPConfigurationItemType.Time:
                case ERPConfigurationItemType.DateTime:
                    return DateTime.Now;
                case ERPConfigurationItemType.MailProfile:
                    return string.Empty;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Observable holder, so bindings see changes to the value while the parameter keeps one
        /// wrapper instance.
        /// </summary>
        public class ConfigValue : ViewModelBase
        {
            public object Value
            {
                get { return GetValue<object>("Value"); }
                set { SetValue(value, "Value"); }
            }        
        }
    }
}
