using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Config
{
    /// <summary>
    /// The plug-in settings of one connection: one config value per item each plug-in's add-on
    /// offers (a switch or a text), handed back to the add-on on save.
    /// </summary>
    internal class PluginConfigGroup : ConfigGroup
    {
        private readonly List<KeyValuePair<IConnectionAddon, IPluginConfigItem[]>> m_Plugins = new List<KeyValuePair<IConnectionAddon, IPluginConfigItem[]>>();
        private readonly List<ModelValue> m_ModelValues = new List<ModelValue>();
        private readonly Dictionary<IPluginConfigItem, ConfigValueBase> m_ItemValues = new Dictionary<IPluginConfigItem, ConfigValueBase>();

        public PluginConfigGroup(IGroupParent parent, SystemConnection connection) : base(parent, "Plugins")
        {
            // A connection without plug-ins gives an empty group.
            foreach (var addon in connection.Plugins ?? Enumerable.Empty<SystemConnection.AddonInfo>())
            {
                var items = addon.Addon.LoadPluginConfigurationItems()?.ToArray();
                // Add-ons with no items are left out, so Save never calls them.
                if (items == null || items.Length == 0)
                    continue;
                m_Plugins.Add(new KeyValuePair<IConnectionAddon, IPluginConfigItem[]>(addon.Addon, items));
                foreach (var item in items)
                {
                    // Every item type other than Bool is handled as text.
                    if (item.ValueType == PluginConfigItemValueType.Bool)
                    {
                        // A value or default that is not a bool becomes false. The caption is used
                        // as the name when there is one, and a read-only connection makes the
                        // value read-only.
                        var value = new SimpleValueConfigValue<bool>(this, item.Caption ?? item.Name, connection.ReadOnly, item.Value as bool? ?? false, item.DefaultValue as bool? ?? false);
                        // Keyed by item instance, so the same item twice throws on Add.
                        m_ItemValues.Add(item, value);
                        m_ModelValues.Add(new ModelValue<bool>(value));
                    }
                    else
                    {
                        // A value or default that is not a string becomes null.
                        var value = new SimpleValueConfigValue<string>(this, item.Caption ?? item.Name, connection.ReadOnly, item.Value as string, item.DefaultValue as string);
                        m_ItemValues.Add(item, value);
                        m_ModelValues.Add(new ModelValue<string>(value));
                    }
                }
            }
        }

        internal IEnumerable<ModelValue> GetModelValues() => m_ModelValues;

        /// <summary>The applied values go back into the items, and each add-on saves its own.</summary>
        internal virtual void Save()
        {
            foreach (var plugin in m_Plugins)
            {
                foreach (var item in plugin.Value)
                {
                    // The value type chosen in the constructor decides which cast applies.
                    if (m_ItemValues[item] is SimpleValueConfigValue<bool> b)
                        item.Value = b.Value;
                    else
                        item.Value = ((SimpleValueConfigValue<string>)m_ItemValues[item]).Value;
                }
                // Each add-on gets its whole item array once, after all of its values are written
                // back.
                plugin.Key.SavePluginConfigurationItems(plugin.Value);
            }
        }
    }
}
