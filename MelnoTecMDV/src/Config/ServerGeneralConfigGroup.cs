/*
 * Holds one connection's general settings as editable config values: auto-connect, notifications,
 * phone lookup, and whether this connection supplies the global settings. Each value is seeded
 * from the SystemConnection when the group is built. The constructor weakly subscribes to the
 * static ConnectionManager event GlobalSettingsConnectionChanged so the global-settings flag
 * follows changes made elsewhere, and Dispose removes that handler. Save copies the three flags
 * onto the connection and pushes it with UpdateConnection. Only after that does it change the
 * global-settings connection, and only when the checkbox differs from the cached flag.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Windows;

namespace TorroNix.Config
{
    internal class ServerGeneralConfigGroup : PluginConfigGroup, IDisposable
    {
        private SystemConnection connection;

        /// <summary>
        /// Cached result of IsGlobalSettingsConnection; Save compares the checkbox against it to
        /// decide whether the global-settings connection must change.
        /// </summary>
        private bool isGlobalSettingsConnection;

        private readonly SimpleValueConfigValue<bool> autoConnect;

        private readonly SimpleValueConfigValue<bool> showNotifications;

        private readonly SimpleValueConfigValue<bool> doPhoneLookup;

        private readonly SimpleValueConfigValue<bool> defaultSettingsConnection;

        private bool disposedValue;

        public ServerGeneralConfigGroup(IGroupParent parent, SystemConnection connection) : base(parent, connection)
        {
            Connection = connection;
            // Computed before the config values are built because defaultSettingsConnection uses
            // it as both value and default.
            isGlobalSettingsConnection = ConnectionManager.IsGlobalSettingsConnection(connection);

            // The three per-connection values receive connection.ReadOnly as their third argument,
            // while the global-settings value below always receives false.
            autoConnect = new SimpleValueConfigValue<bool>(this, "AutoConnect", connection.ReadOnly, connection.AutoConnect);
            showNotifications = new SimpleValueConfigValue<bool>(this, "ShowNotifications", connection.ReadOnly, connection.ShowNotifications);
            doPhoneLookup = new SimpleValueConfigValue<bool>(this, "PhoneLookup", connection.ReadOnly, connection.DoPhoneLookup);
            defaultSettingsConnection = new SimpleValueConfigValue<bool>(this, "GlobalSettings", false, isGlobalSettingsConnection, isGlobalSettingsConnection);
            // A null source subscribes to the static event. The weak manager lets this group be
            // collected even if Dispose is never called.
            WeakEventManager<ConnectionManager, EventArgs>.AddHandler(null, "GlobalSettingsConnectionChanged", Instance_GlobalSettingsConnectionChanged);
        }

        public SystemConnection Connection
        {
            get => connection; set { connection = value; }
        }

        private void Instance_GlobalSettingsConnectionChanged(object sender, EventArgs e)
        {
            isGlobalSettingsConnection = ConnectionManager.IsGlobalSettingsConnection(Connection);
            // Resets value and default together, so a pending toggle of the checkbox is replaced
            // by the new state and does not count as an edit.
            DefaultSettingsConnection.UpdateValueAndDefaultValue(isGlobalSettingsConnection);
        }

        public SimpleValueConfigValue<bool> AutoConnect => autoConnect;

        public SimpleValueConfigValue<bool> ShowNotifications => showNotifications;

        public SimpleValueConfigValue<bool> DoPhoneLookup => doPhoneLookup;

        public SimpleValueConfigValue<bool> DefaultSettingsConnection => defaultSettingsConnection;

        internal override void Save()
        {
            base.Save();

            Connection.AutoConnect = AutoConnect.Value;
            Connection.ShowNotifications = ShowNotifications.Value;
            Connection.DoPhoneLookup = DoPhoneLookup.Value;

            ConnectionManager.UpdateConnection(Connection);

            // For example, if this connection was global (cached true) and the user unchecked it
            // (Value false), null is passed and the global connection is cleared. Equal values
            // skip the call.
            if (isGlobalSettingsConnection != DefaultSettingsConnection.Value)
            {
                if (DefaultSettingsConnection.Value)
                {
                    ConnectionManager.SetGlobalSettingsConnection(Connection, true);
                }
                else
                {
                    ConnectionManager.SetGlobalSettingsConnection(null, true);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Must use the same null source and handler as the constructor to actually
                    // detach.
                    WeakEventManager<ConnectionManager, EventArgs>.RemoveHandler(null, "GlobalSettingsConnectionChanged", Instance_GlobalSettingsConnectionChanged);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
