using System.Threading.Tasks;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.SME.GUI.Models;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    /// <summary>
    /// Picker over the users and groups the add-on's DMS connection knows (and the members of the
    /// given virtual groups); refresh drops the add-on's cached list and reads it again.
    /// </summary>
    internal class CredObjectPickerModel : EntityPickerModel
    {
        private readonly ConnectionAddon m_addon;
        private readonly string[] m_virtualGroupIds;

        public CredObjectPickerModel(ConnectionAddon addon, params string[] virtualGroupIds)
        {
            m_addon = addon;
            m_virtualGroupIds = virtualGroupIds;

            CredObjects = m_addon.GetCredObjects(virtualGroupIds);
            RefreshCommand = new DelegateCommand(DoRefresh);
        }

        private void DoRefresh()
        {
            var task = Task.Run(() =>
            {
                m_addon.ResetCredObjects();
                CredObjects = m_addon.GetCredObjects(m_virtualGroupIds);
            });
            WaitWindow.Show(tr._("Loading ..."), task, HelperService);
        }
    }
}
