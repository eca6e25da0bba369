/*
 * Describes one push settings group: its identifier, display name, icon, sort order and the
 * default JSON string given to new entries. It also creates the matching tree node for each
 * configuration entry of that group.
 */
using System;


namespace TorroNix.Config
{
    class PushedGlobalSettingsItemParameters
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string IconName { get; set; }
        public int SortIndex { get; set; }
        public string DefaultConfig { get; set; }


        /// <summary>
        /// Chooses the node type by comparing Id with the three group identifiers also declared in
        /// PushedGlobalSettingsParentItem. Any other Id gives null, and the group then adds no tree
        /// node for that entry.
        /// </summary>
        internal PushedGlobalSettingsConfigItem CreateChild(PushedGlobalSettingsGroupItem parent, ConfigurationPartConfigWrapper wrapper)
        {
            PushedGlobalSettingsConfigItem result = null;
            if (Id.Equals("6938040E-8AE5-4011-95AA-0F77B1B683CD"))
            {
                return new PushedLocalConfigGeneralItem(parent, wrapper);
            }
            if (Id.Equals("0EB70C63-5702-4D43-A80B-B0E4E34966CF"))
            {
                return new PushedLocalConfigFileTypesItem(parent, wrapper);
            }
            if (Id.Equals("8A265D0B-C2DE-41CC-BB72-4CB7F50D56F6"))
            {
                return new PushedLocalConfigPhoneItem(parent, wrapper);
            }
            return result;
        }
    }
}
