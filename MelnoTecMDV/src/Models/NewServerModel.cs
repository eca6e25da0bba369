/*
 * Collects a server name and host for a new connection and adds it through AddCommand, which is
 * enabled only while CanPerformAdd accepts both values. PerformAdd registers the server, connects
 * it if needed, clears the fields and raises ConnectionAdded with the new connection.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;

namespace TorroNix.Models
{
    class NewServerModel : ViewModelBase
    {
        public event EventHandler<DataEventArgs<SystemConnection>> ConnectionAdded;

        /// <summary>
        /// Invoked at each use to get the parent window for dialogs, and a null delegate passes
        /// null.
        /// </summary>
        Func<IParentWindow> m_getParent;

        public NewServerModel(Func<IParentWindow> getParent)
        {
            m_getParent = getParent;

            AddCommand = new DelegateCommand(PerformAdd, CanPerformAdd);
        }

        public string ServerName
        {
            get { return GetProperty(() => ServerName); }
            set { SetProperty(() => ServerName, value); }
        }

        public string Host
        {
            get { return GetProperty(() => Host); }
            set { SetProperty(() => Host, value); }
        }

        public DelegateCommand AddCommand
        {
            get { return GetProperty(() => AddCommand); }
            set { SetProperty(() => AddCommand, value); }
        }

        public void ResetValues()
        {
            ServerName = string.Empty;
            Host = string.Empty;
        }

        void PerformAdd()
        {
            try
            {
                // Any exception is only logged, so the fields keep their values and no event is
                // raised.
                var newCon = MainActions.AddServer(m_getParent?.Invoke(), ServerName, Host);
                if (newCon != null)
                {
                    if (!newCon.Connected)
                    {
                        newCon.Connect(m_getParent?.Invoke(), false, false, false);
                    }
                        
                    // Clearing the fields makes CanPerformAdd fail until new values are entered.
                    ResetValues();
                    ConnectionAdded?.Invoke(this, new DataEventArgs<SystemConnection>(newCon));
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        bool CanPerformAdd()
        {
            // The name needs content, and both values must pass the ConnectionManager checks.
            if (string.IsNullOrEmpty(ServerName))
                return false;

            if (!ConnectionManager.ValidServerName(ServerName))
                return false;

            if (!ConnectionManager.ValidServerUri(Host))
                return false;

            return true;
        }
    }
}
