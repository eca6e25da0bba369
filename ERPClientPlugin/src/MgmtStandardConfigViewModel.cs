/*
 * View model for a view action configuration that only needs the action itself. The display name
 * comes from cfgDisplayName, or from the configuration if that is null. Adding the action looks it
 * up or creates it in the list, clears its dialog id and marks an unchanged action as updated.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtStandardConfigViewModel : MgmtConfigViewModelBase
    {
        private ViewActionConfig m_config = null;

        public MgmtStandardConfigViewModel(ConnectionAddon addon, MgmtView view, ViewActionConfig config, string cfgDisplayName = null)
            : base(addon)
        {
            m_config = config;
            DisplayName = cfgDisplayName ?? config.DisplayName;

            ViewActionHelper.GetAction(view.Actions, config);

            // Resetting the flag here makes a freshly built model start out as unchanged.
            HasChanged = false;
        }

        public override MgmtViewAction AddAction(List<MgmtViewAction> actions)
        {
            var action = ViewActionHelper.GetOrCreateAction(actions, m_config);
            action.DialogId = null;
            // Only an action in state NONE is promoted to UPDATED. Any other state is left as it
            // is.
            if (action.State == MgmtChangeState.NONE)
                action.State = MgmtChangeState.UPDATED;
            return action;
        }

        public override bool IsSupported
        {
            get { return true; }
        }
    }
}
