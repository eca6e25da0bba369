/*
 * Extends the menu model for a menu shown in its own window. It passes restore id and parameters
 * into the favorite app window and closes the parent window when the connection session is lost.
 * Reload stores the restore values and pushes them to the window on its dispatcher thread when the
 * window exists, then reloads the base. The constructor subscribes to SessionLost; both the
 * handler and Destroy unsubscribe, so Destroy is needed when the window closes without a session
 * loss. Menu items become SubMenuItem instances.
 */
using System;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.SystemItems;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Threading;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class AppMenuWindowModel : AppMenuModel
    {
        string m_restoreId;
        string m_restoreParam;

        private void SessionLost(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribes first so this handler runs at most once per subscription.
                Addon.SessionLost -= SessionLost;
                CloseParentWindow();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        public void Destroy()
        {
            try
            {
                Addon.SessionLost -= SessionLost;            
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        void CloseParentWindow()
        {
            // When the parent window reports a cross-thread call, the close is marshalled through
            // Invoke; only windows implementing IParentWindowEx are closed.
            if (ParentWindow is IParentWindow win && win.InvokeRequired)
            {
                win.Invoke(() => (ParentWindow as IParentWindowEx)?.Close());
                return;
            }
            (ParentWindow as IParentWindowEx)?.Close();
        }
        private static IMenuItem ConvertItem(ConnectionAddon addon, ERPViewStructure ctx, MelnoTec.ERP.Connection.IMenuItem item)
        {
            // Each connection item becomes a SubMenuItem bound to the same addon and view
            // structure.
            return new SubMenuItem(addon, ctx, null, item);
        }

        public AppMenuWindowModel(ConnectionAddon addon, ERPViewStructure ctx, FavoriteAppWindow appWindow, IAppParentWindow parentWindow, AppMenuParams para)
            : base(addon, ctx, para, item => ConvertItem(addon, ctx, item), false)
        {
            // The base constructor's Reload ran before the window was known: its restore values are handed on here.
            AppWindow = appWindow;
            AppWindow.RestoreId = m_restoreId;
            AppWindow.RestoreParameters = m_restoreParam;
            ParentWindow = parentWindow;
            Addon.SessionLost += SessionLost;
        }

        public FavoriteAppWindow AppWindow { get; }

        public override void Reload(AppMenuParams para)
        {
            m_restoreId = para.RestoreId;
            m_restoreParam = para.RestoreParam;
            // AppWindow is still null while the base constructor calls Reload, so only the fields
            // are set then.
            if (AppWindow != null)
            {
                // Dispatcher.Invoke blocks until the window has taken the values, so they are in
                // place before base.Reload runs.
                AppWindow.Dispatcher.Invoke(
                    () =>
                    {
                        AppWindow.RestoreId = m_restoreId;
                        AppWindow.RestoreParameters = m_restoreParam;
                    });
            }
            base.Reload(para);
        }
    }
}
