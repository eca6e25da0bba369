/*
 * Extends the entity picker so that its credential objects come from the connection addon, limited
 * to the given virtual group ids. It also adds a refresh command that resets the addon's cached
 * objects and reloads them on a background task while a wait window shows.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Models;
using DevExpress.Mvvm;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class EntityPickerModelEx : EntityPickerModel
    {
        private ConnectionAddon m_client;
        private string[] m_virtualGroupIds;

        public EntityPickerModelEx(ConnectionAddon addon, params string[] virtualGroupIds)
        {
            this.m_client = addon;
            this.m_virtualGroupIds = virtualGroupIds;

            CredObjects = m_client.GetCredObjects(virtualGroupIds);
            RefreshCommand = new DelegateCommand(DoRefresh);
        }

        /// <summary>
        /// Does nothing when no addon was given.
        /// </summary>
        private void DoRefresh()
        {
            if (m_client != null)
            {
                var task = Task.Run(() =>
                {
                    m_client.ResetCredObjects();
                    CredObjects = m_client.GetCredObjects(m_virtualGroupIds);
                });
                WaitWindow.Show(tr._("CacheLoaded"), task, HelperService);
            }
        }
    }
}
