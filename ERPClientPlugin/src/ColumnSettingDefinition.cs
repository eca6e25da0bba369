/*
 * Describes one column setting: its internal name, its display name, the setting type, an optional
 * default value as text, and an expression name.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
    {
    internal class ColumnSettingDefinition
        {
        /// <summary>
        /// DefaultValue is null when omitted; the constructor does not set ExpressionName, so it
        /// stays null until assigned.
        /// </summary>
        public ColumnSettingDefinition(string name, string displayName, SettingsType type, string defaultValue = null)
            {
            this.Name = name;
            this.DisplayName = displayName;
            this.Type = type;
            this.DefaultValue = defaultValue;
            }

        public string Name
            {
            get;
            set;
            }

        public string DisplayName
            {
            get;
            set;
            }

        public SettingsType Type
            {
            get;
            set;
            }

        public string DefaultValue
            {
            get;
            set;
            }

        public string ExpressionName
            {
            get;
            set;
            }
        }
    }
