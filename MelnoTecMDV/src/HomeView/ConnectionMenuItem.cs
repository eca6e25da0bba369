/*
 * Menu entry for one SystemConnection that follows the connection's Name and runs a command to
 * open it. Cloud and server connections select the matching entry in the home view's server list.
 * Other connections open or reuse a DMS window and navigate it to the connection. Both paths
 * connect first when needed and clear the selected menu item once done.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using TorroNix.HomeView.Models;

namespace TorroNix.HomeView
{
    class ConnectionMenuItem : MenuItemBase
    {
        readonly SystemConnection m_connection;

        public ConnectionMenuItem(SystemConnection connection)
            : base(connection.Id, connection.Name)
        {
            // Subscribes through PropertyChangedEventManager and only for Name changes, so the
            // connection's event does not hold this item alive.
            PropertyChangedEventManager.AddHandler(connection, ConnectionPropertyChanged, nameof(SystemConnection.Name));

            m_connection = connection;

            // Icon choice: cloud is checked before server, and anything else gets the folder icon.
            if(connection.IsCloudConnection)
                IconName = "icoCloud";
            else if(connection.IsServerConnection)
                IconName = "serverIcon";
            else
                IconName = "icoTargetFolder";

            if(connection.IsCloudConnection || connection.IsServerConnection)
                Command = new DevExpress.Mvvm.DelegateCommand<IHomeViewContent>(a =>
                    {
                        if(!Connection.Connected)
                        {
                            // If connecting fails or is declined, the command returns and the menu
                            // item stays selected.
                            if(!Connection.Connect(a.Parent.ParentWindow, false, false, true))
                                return;
                        }

                        try
                        {
                            // Matches by connection reference; when no server entry matches,
                            // selection is left unchanged but the menu item is still cleared.
                            var conn = a.Parent.Servers.FirstOrDefault(b => b.Connection == this.Connection);
                            if(conn != null)
                                a.Parent.SelectedConnection = conn;

                            a.SelectedMenuItem = null;
                        }
                        catch(Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                );
            else
                Command = new DevExpress.Mvvm.DelegateCommand<IHomeViewContent>(a =>
                    {
                        if(!Connection.Connected)
                        {
                            if(!Connection.Connect(a.Parent.ParentWindow, false, false, false))
                                return;
                        }

                        try
                        {
                            // The DMS window is keyed by the parent window's Id, so each home
                            // window drives its own DMS window.
                            var wnd = Singleton<WindowManager>.Instance.GetOrStartDMSWindow(a.Parent.ParentWindow.Id);
                            wnd.Window.Activate();

                            var path = new GotoPath();
                            path.Server = this.Connection;
                            wnd.GotoPath(path);
                            a.SelectedMenuItem = null;
                        }
                        catch(Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                );
        }

        public SystemConnection Connection
        {
            get { return m_connection; }
        }

        /// <summary>
        /// The filter in the constructor means this runs only for Name changes, and it copies the
        /// current name into the menu item.
        /// </summary>
        void ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Name = Connection.Name;
        }
    }
}
