using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ExeActions
{
    /// <summary>
    /// Interface implementation for the exe actions plugin
    /// </summary>
    [Export( typeof( IDMSPlugin ) )]
    [Export( typeof( IConnectionPlugin ) )]
    [DMSPluginMetadata( typeof( ExeActionsPlugin ) )]
    public class ExeActionsPlugin : IConnectionPlugin, IDMSPlugin, IDisposable
    {
        /// <summary>
        /// MEF injects the host API through this setter and it is only forwarded to ResourceLoader;
        /// there is no getter.
        /// </summary>
        [Import(typeof(IMelveVo))]
        private IMelveVo melveVo { set { ResourceLoader.DmsApi = value; } }

        /// <summary>
        /// creates the connection addon instance
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public IConnectionAddon Createinstance( string uri, string id, Dictionary<string, string> configuration )
        {
            // The id argument is not passed on; each call yields a new addon.
            return new ConnectionAddon( uri, configuration );
        }

        /// <summary>
        /// The plugin offers no configuration items, so the task completes immediately with null
        /// rather than an empty collection.
        /// </summary>
        public Task<ObservableCollection<IConfigItem>> ConfigItems
        {
            get { return Task.FromResult<ObservableCollection<IConfigItem>>( null ); }
        }

        /// <summary>
        /// disposes the instance
        /// </summary>
        public void Dispose() { }
    }
}
