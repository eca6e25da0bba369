/*
 * Status bar entry that shows the current user and connection name. It is visible only while the
 * wrapped connection reports Connected. It listens to the connection's status change event and
 * raises a change for IsVisible so that bindings read it again.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Net.NetworkInformation;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using System.Windows;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class ConnectionInfoStatusBarItem : StatusBarItemBase
    {
        private MelveVoConnection m_conn;
        public ConnectionInfoStatusBarItem(MelveVoConnection conn)
        {
            m_conn = conn;
            // A weak subscription keeps the connection's event from holding this item alive.
            WeakEventManager<MelveVoConnection, System.EventArgs>.AddHandler(m_conn, nameof(MelveVoConnection.ConnectionStatusChanged), ConnectionStatusChanged);
        }

        public override bool IsVisible => m_conn.Status == ConnectionStatus.Connected;

        public string UserName => m_conn.UserDisplayName;
        public string ServerName => m_conn.ConnectionName;

        private void ConnectionStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsVisible));
        }
    }
}
