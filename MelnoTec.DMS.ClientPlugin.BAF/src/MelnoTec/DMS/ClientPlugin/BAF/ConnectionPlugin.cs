/*
 * Registers this assembly with the host through MEF as a connection plugin under PluginName. The
 * host injects an IMelveVo, which goes straight to MelveVoHolder. Createinstance builds a
 * ConnectionAddon only when the configuration holds both required keys. Otherwise it returns null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    [Export(typeof(IConnectionPlugin))]
    [Export(typeof(IDMSPlugin))]
    [DMSPluginMetadataAttribute(typeof(ConnectionPlugin), Name = PluginName)]
    class ConnectionPlugin : IConnectionPlugin
    {
        internal const string PluginName = "MelnoTec.DMS.ClientPlugin.BAF";

        /// <summary>
        /// Import-only setter: the injected instance is handed to MelveVoHolder and never kept on
        /// this object.
        /// </summary>
        [Import(typeof(IMelveVo))]
        private IMelveVo MelveVo
        {
            set
            {
                MelveVoHolder.SetMelveVo(value);
            }
        }

        public ConnectionPlugin()
        {
        }

        public IConnectionAddon Createinstance(string uri, string id, Dictionary<string, string> configuration)
        {
            // Both keys must be present. If either is missing, no addon is built and the caller
            // gets null, not an exception.
            if (!configuration.ContainsKey(StringResolver.GetString(-1710207620))
                || !configuration.ContainsKey(StringResolver.GetString(-1710207605)))
                return null;
            return new ConnectionAddon(uri, id, configuration);
        }

        public Task<ObservableCollection<IConfigItem>> ConfigItems
        {
            get
            {
                // The task is already completed and its result is null, not an empty collection,
                // so awaiting callers must handle null.
                return Task.FromResult<ObservableCollection<IConfigItem>>(null);
            }
        }

        public void Dispose()
        {
        }
    }
}
