/*
 * Creates application-menu windows and tracks their view models in one static list shared by all
 * windows, guarded by a lock. CreateMenuWindow builds the window and links it to its parent, then
 * builds and registers the model. It then copies the model's icon to the parent, binds the model
 * as DataContext and titles the window after the menu. When a window closes, the Closed handler
 * unhooks itself and removes that window's model from the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for AppMenuWindow.xaml
    /// </summary>
    internal partial class AppMenuWindow : FavoriteAppWindow
    {
        #region Properties
        /// <summary>
        /// Holds the models of menu windows created here until their Closed event fires. Every
        /// access shown locks on the list itself.
        /// </summary>
        private static List<AppMenuWindowModel> openWindows = new List<AppMenuWindowModel>();
        #endregion Properties

        #region Constructor
        public AppMenuWindow(ConnectionAddon addon) : base(addon, ClientPlugin.ERP.Properties.Resources.ERPMinAppMenu) => InitializeComponent();
        #endregion Constructor

        #region Methods

        internal static AppMenuWindowModel CreateMenuWindow(ConnectionAddon addon, ERPViewStructure ctx, AppMenuParams para, IAppParentWindow pwin)
        {
            AppMenuWindow window = new AppMenuWindow(addon);
            window.ParentWindow = pwin;

            AppMenuWindowModel model = new AppMenuWindowModel(addon, ctx, window, pwin, para);

            lock (openWindows)
                openWindows.Add(model);

            pwin.IconName = model.Icon;

            window.DataContext = model;
            window.Title = para.Menu.Name;
            // Hooked last, after DataContext is set, so the handler can find the same model that
            // was added to the list above.
            window.Closed += Window_Closed;
            return model;
        }

        private static void Window_Closed(object sender, EventArgs e)
        {
            AppMenuWindow window = sender as AppMenuWindow;
            window.Closed -= Window_Closed;
            if (window != null)
            {
                // The model is found again through DataContext, which depends on CreateMenuWindow
                // having assigned it. A window whose DataContext is not an AppMenuWindowModel
                // removes nothing.
                AppMenuWindowModel model = window?.DataContext as AppMenuWindowModel;
                if (model != null)
                {
                    lock (openWindows)
                        openWindows.Remove(model);
                }
            }
        }
        #endregion Methods
    }
}
