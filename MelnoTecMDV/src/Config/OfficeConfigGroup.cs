using MelnoTec.Common;

namespace TorroNix.Config
{
    /// <summary>
    /// Office add-in settings; they live in the add-in's settings file, which the add-in settings
    /// collector reads and writes.
    /// </summary>
    internal class OfficeConfigGroup : ConfigGroup
    {
        public OfficeConfigGroup(IGroupParent parent, string name) : base(parent, name)
        {
            SaveAsMsg = new AddinFileValue(this, "SaveAsMsg");
        }

        /// <summary>Mails are saved as .msg files.</summary>
        public EditableConfigValue<bool> SaveAsMsg { get; }

        /// <summary>Read from the add-in file; written there with the local actions (UpdateLocalActions).</summary>
        private sealed class AddinFileValue : EditableConfigValue<bool>
        {
            public AddinFileValue(ConfigGroup parent, string name) : base(parent, name) { }

            internal override void LoadValue()
            {
                m_value = Singleton<OutlookAddinSettingsCollector, OutlookAddinSettingsCollector>.Instance.SaveAsMsg;
            }

            internal override void SaveValue(bool value) { }
        }
    }
}
