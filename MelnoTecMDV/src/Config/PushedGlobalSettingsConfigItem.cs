using System;

namespace TorroNix.Config
{
    /// <summary>
    /// One pushed configuration entry of a group: its values are edited as model values over the
    /// entry's config manager, which is read from the entry's JSON string and written back to it by
    /// SaveData. Lock, save and rollback are the group's.
    /// </summary>
    abstract class PushedGlobalSettingsConfigItem : ModelValuesItem
    {
        protected readonly PushConfigManager m_ConfigManager;
        private readonly ConfigurationPartConfigWrapper m_ConfigWrapper;

        internal PushedGlobalSettingsConfigItem(PushedGlobalSettingsGroupItem parent, PushConfigManager configManager, ConfigurationPartConfigWrapper configWrapper)
            : base(parent, parent.Id + TreeIdSeperator + configWrapper.ConfigPart.DisplayName, configWrapper.ConfigPart.DisplayName)
        {
            m_ConfigManager = configManager;
            m_ConfigWrapper = configWrapper;
            LockId = parent.LockId;
            IconName = parent.IconName;
            m_ConfigManager.Load(configWrapper.ConfigPart.JsonString);
            configWrapper.ConfigType = m_ConfigManager.ConfigType;
        }

        public override int SortIndex => m_ConfigWrapper.ConfigPart.Position;

        public override bool IsEditable => HasLock;

        /// <summary>Writes the edited values back into the entry's JSON string.</summary>
        internal void SaveData()
        {
            Values.ForEach(a => a.Apply());
            m_ConfigManager.ConfigType = m_ConfigWrapper.ConfigType;
            m_ConfigWrapper.ConfigPart.JsonString = m_ConfigManager.GetJsonString();
        }

        private PushedGlobalSettingsGroupItem Group => (PushedGlobalSettingsGroupItem)Parent;

        public override void PerformSave(bool allowException) => Group.PerformSave(allowException);

        public override void PerformRollback() => Group.PerformRollback();

        public override void PerformAquireLock() => Group.PerformAquireLock();

        public override bool PerformReleaseLock() => Group.PerformReleaseLock();

        public override string UnlockedInfoText => Group.UnlockedInfoText;
    }
}
