/*
 * Base class for menu entries that run one ERP view action. The entry's id is "ErpAction:" plus
 * the action name, and its caption is the action's display name. Its command passes the
 * IParentWindow command parameter to the subclass's PerformAction, and CanPerformAction decides
 * whether the entry is enabled. Update lets the same entry take over a changed action without
 * being rebuilt.
 */
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
    abstract class ActionSubMenuItem : MenuItemBase, IDisposable
    {
        #region Einträge

        List<ViewWindowModel> ActiveModels = new List<ViewWindowModel>();

        #endregion

        /// <summary>
        /// Initialisiert eine neue Instanz der ActionSubMenuItem-Klasse.
        /// </summary>
        /// <param name="addon">Das Add-on, zu dem der Eintrag gehört.</param>
        /// <param name="action">Die ERP-Action dieses Menü-Eintrags.</param>
        public ActionSubMenuItem(ConnectionAddon addon, ERPViewAction action) : base("ErpAction:" + action.ActionName, action.DisplayName)
        {
            this.Action = action;
            Addon = addon;
            Update(action);
            // The command is created after the action is set. Its can-execute check ignores the
            // parameter and reads CanPerformAction, which subclasses override to disable the
            // entry.
            m_command = new DelegateCommand<IParentWindow>(PerformAction, (IParentWindow p) => { return CanPerformAction; });
        }

        public void Update(ERPViewAction action)
        {
            this.Action = action;
            // An action without an icon name keeps whatever IconName was set before.
            if (!string.IsNullOrEmpty(Action.IconName))
                this.IconName = Action.IconName;
        }

        #region Eigenschaften

        /// <summary>
        /// Ruft die Menüoptionen, die aufgerufen werden, wenn der Benutzer den MenuItem-Steuerelement wählt.
        /// </summary>
        public override System.Windows.Input.ICommand Command
        {
            get
            {
                return m_command;
            }
        }
        DelegateCommand<IParentWindow> m_command;

        /// <summary>
        /// Liefert die ERP-Action dieses Menü-Eintrags.
        /// </summary>
        protected ERPViewAction Action { get; private set; }
        /// <summary>
        /// Frame this add-on is registered to.
        /// </summary>
        protected ConnectionAddon Addon { get; }

        public override bool IsVisible
        {
            get
            {
                return this.Action != null;
            }
            set
            {
                base.IsVisible = value;
            }
        }

        protected virtual bool CanPerformAction
        {
            get { return true; }
        }

        #endregion Properties
        /// <summary>
        /// Called with the parent window passed as the command parameter when the user picks the
        /// entry.
        /// </summary>
        protected abstract void PerformAction(IParentWindow pwin);

        #region IDisposable Support
        bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only records disposal, so repeated calls are ignored; subclasses that override
                // Dispose(bool) add their own cleanup there.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion        
    }
}
