/*
 * Wraps one custom import configuration for the management editor. AddAction fetches or creates
 * the matching import action, clears its dialog id and promotes an Unchanged action to Changed.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using System;
using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtCustomImportConfigViewModel : MgmtConfigViewModelBase
    {
        private MgmtImportConfiguration Config { get; set; }

        public MgmtCustomImportConfigViewModel(ConnectionAddon addon, MgmtView view, MgmtImportConfiguration config) : base(addon)
        {
            Config = config;
            DisplayName = config.DisplayNameConfig;
            // Without a configured name, a translated default is built from the import type:
            // "custom_orders" becomes "CUSTOM_ORDERS" and then "ORDERS".
            if (string.IsNullOrEmpty(DisplayName) && string.IsNullOrEmpty(DisplayName))
            {
                DisplayName = tr._("ALLG_CUSTOM_IMPORT_NAME", config.ImportType.ToUpper().Replace("CUSTOM_", string.Empty));
            }
            HasChanged = false;
        }

        public override MgmtViewAction AddAction(List<MgmtViewAction> actions)
        {
            var action = ViewActionHelper.GetOrCreateImportAction(actions, Config);
            action.DialogId = null;
            if (action.State == MgmtChangeState.Unchanged)
            {
                action.State = MgmtChangeState.Changed;
            }
            return action;
        }

        /// <summary>
        /// Support depends only on a configuration being present.
        /// </summary>
        public override bool IsSupported { get { return Config != null; } }
    }
}
