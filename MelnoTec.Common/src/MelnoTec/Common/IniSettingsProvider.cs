using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;

namespace MelnoTec.Common
{
    /// <summary>
    /// Settings provider that keeps application settings in an ini file (section "Settings", one
    /// value per setting in its serialized string form) instead of user.config. Derived classes
    /// choose the file through GetSettingsPath.
    /// </summary>
    public class IniSettingsProvider : SettingsProvider
    {
        private const string SectionName = "Settings";

        public IniSettingsProvider()
        {
            ApplicationName = UtilityFunctions.ApplicationProduct;
        }

        public override string ApplicationName { get; set; }

        /// <summary>
        /// The settings classes initialize their provider without a name.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(String.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        /// <summary>
        /// The ini file: application data (roaming or local user, or all users) \ company \
        /// application \ settings.ini.
        /// </summary>
        public virtual string GetSettingsPath(bool user, bool roaming)
        {
            var root = user ? (roaming ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData)
                            : Environment.SpecialFolder.CommonApplicationData;
            return Path.Combine(Environment.GetFolderPath(root), UtilityFunctions.ApplicationCompany ?? "", ApplicationName ?? "", "settings.ini");
        }

        private string GetSettingsPath(SettingsProperty p)
        {
            var manageability = p.Attributes[typeof(SettingsManageabilityAttribute)] as SettingsManageabilityAttribute;
            return GetSettingsPath(p.Attributes.ContainsKey(typeof(UserScopedSettingAttribute)),
                manageability != null && manageability.Manageability == SettingsManageability.Roaming);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty p in collection)
            {
                var value = new SettingsPropertyValue(p) { IsDirty = false };
                var section = new IniConfig(GetSettingsPath(p)).Sections[SectionName];
                // A setting missing from the file keeps its default value.
                if (section.HasValue(p.Name))
                    value.SerializedValue = section[p.Name].Value;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            foreach (SettingsPropertyValue v in collection)
            {
                if (!v.IsDirty)
                    continue;
                var ini = new IniConfig(GetSettingsPath(v.Property));
                ini.Sections[SectionName][v.Property.Name].Value = v.SerializedValue as string;
                ini.Save();
            }
        }
    }
}
