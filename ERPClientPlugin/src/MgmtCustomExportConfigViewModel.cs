/*
 * Wraps one export configuration for the management editor and resolves its export type definition
 * once, at construction. AddAction fetches or creates the matching export action and marks it
 * changed. IsSupported requires the definition, an active configuration and export-module support
 * on the connection.
 */
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtCustomExportConfigViewModel : MgmtConfigViewModelBase
    {
        private ExportTypeDefinition m_expDef = null;

        private MgmtExportConfiguration Config { get; set; }

        public MgmtCustomExportConfigViewModel(ConnectionAddon addon, MgmtView view, MgmtExportConfiguration config) : base(addon)
        {
            Config = config;
            DisplayName = Config.DisplayName;
            m_expDef = ExportTypeDefinition.GetExportTypeDefinition(config.ExportTypeId);
            HasChanged = false;
        }

        public override MgmtViewAction AddAction(List<MgmtViewAction> actions)
        {
            // A missing definition passes a null action name to the helper.
            var action = ViewActionHelper.GetOrCreateExportAction(actions, Config, m_expDef?.ActionName);
            action.DialogId = null;
            // Only an Unchanged action is promoted; any other state is kept.
            if (action.State == MgmtChangeState.Unchanged)
            {
                action.State = MgmtChangeState.Changed;
            }
            return action;
        }

        public override bool IsSupported
        {
            get { return m_expDef != null && Config != null && Config.IsActive && Addon.ERPConnection.IsExportModuleSupported(Config.ExportTypeId); }
        }
    }
}
