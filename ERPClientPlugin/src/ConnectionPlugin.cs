/*
 * Sets up the ERP connection plugin that the DMS host discovers through MEF. The constructor
 * prepares the DevExpress server mode, the ERP mapper and API, helper events and extra icons, and
 * aborts plugin creation if any of these steps fails. The host then injects the IMelveVo service
 * through the import setter. That setter stores the service in Helper and resets ConfigHelper
 * whenever the service raises ResetConfig. Connection addons are created per configuration through
 * Createinstance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Xml.Serialization;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DevExpress.Data.Helpers;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Both exports point at this one class, so the host can find it either as a generic DMS plugin
    /// or as a connection plugin.
    /// </summary>
    [Export(typeof(IDMSPlugin))]
    [Export(typeof(IConnectionPlugin))]
    [DMSPluginMetadataAttribute(typeof(ConnectionPlugin), Name = "MelnoTec.DMS.ClientPlugin.ERP")]
    internal class ConnectionPlugin
        : IConnectionPlugin, IDisposable
    {
        internal const string PluginName = "MelnoTec.DMS.ClientPlugin.ERP";

        private bool disposedValue;

        public ConnectionPlugin()
        {
            // Any failure is written to the log and rethrown, so the host never receives a partly
            // initialized plugin.
            try
            {
                //von Devexpress eingefügt, weil sonst der Datenbankzugriff zu langsam war
                ServerModeCore.DefaultForceCaseInsensitiveForAnySource = true;

                MelnoTec.ERP.Connection.ERPConnection.InitMapper();
                MelnoTec.ERP.Connection.ERPConnection.InitializeAPI("DMSERP");
                Helper.InitEvents();
                MelnoTec.ERP.AdditionalIcons.RegisterIcons();
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
                throw;
            }
        }

        #region IDMSPlugin Implementierung

        /// <summary>
        /// MEF calls this setter when it satisfies the import. The handler is attached to whatever
        /// instance is passed in.
        /// </summary>
        [Import(typeof(IMelveVo))]
        IMelveVo MelveVo
        {
            set
            {
                Helper.MelveVo = value;
                Helper.MelveVo.ResetConfig += MelveVo_ResetConfig;
            }
        }

        private void MelveVo_ResetConfig(object sender, EventArgs e)
        {
            ConfigHelper.ResetConfig();
        }

        #endregion

        #region IConnectionPlugin Implementierung

        /// <summary>
        /// Returns null when the configuration has no "Type" key, so callers must handle a missing
        /// addon. A null dictionary throws before that check.
        /// </summary>
        public IConnectionAddon Createinstance(string uri, string id, Dictionary<string, string> configuration)
        {
            if (!configuration.ContainsKey("Type"))
                return null;
            return new ConnectionAddon(uri, id, configuration);
        }

        internal ConfigRootItem DatevItem { get; private set; }

        /// <summary>
        /// Always a completed task whose result is null, so this plugin contributes no
        /// configuration items.
        /// </summary>
        public Task<ObservableCollection<IConfigItem>> ConfigItems => Task.FromResult<ObservableCollection<IConfigItem>>(null);

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Only marks the object as disposed and releases nothing. Calls after the first do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                this.disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in "Dispose(bool disposing)" ein, der weiter oben geschrieben wird.
            Dispose(true);

            // Keeps the runtime from running a finalizer for an object whose cleanup has already
            // happened.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
