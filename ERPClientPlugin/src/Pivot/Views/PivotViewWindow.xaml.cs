/*
 * Opens pivot view windows and tracks their models in a shared static list, so an open window can
 * be found again by addon and restore id. CreatePivotViewWindow builds the window and its
 * PivotWindowModel, registers the model and hooks Closing and Closed. Closing saves the model's
 * state, and Closed unregisters and destroys it.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    using API = MelnoTec.DMS.ClientPlugin.API;

    /// <summary>
    /// Interaktionslogik für PivotViewWindow.xaml
    /// </summary>
    internal partial class PivotViewWindow : FavoriteAppWindow
    {
        #region Member

        /// <summary>
        /// Shared by all windows; every access locks the list itself.
        /// </summary>
        private static List<PivotWindowModel> s_currentWindows = new List<PivotWindowModel>();

        #endregion

        #region Construction

        public PivotViewWindow(ConnectionAddon addon) : base(addon, "appshell16/pivottable.png")
        {
            InitializeComponent();
        }

        #endregion

        #region The Manager

        internal static PivotWindowModel CreatePivotViewWindow(ConnectionAddon addon, int? appId, int viewId, PivotWindowParams para, API.IAppParentWindow pwin)
        {
            PivotViewWindow window = new PivotViewWindow(addon);
            window.ParentWindow = pwin;
            PivotWindowModel newWin = new PivotWindowModel(addon, window, pwin, appId, viewId, para);

            lock (s_currentWindows)
            {
                s_currentWindows.Add(newWin);
            }
            // Set after registration so the Closed handler can find the model through the
            // DataContext and remove it.
            window.DataContext = newWin;

            // init window properties
            window.Title = para.DisplayName;

            // capture the windows closing
            window.Closing += p_Closing;
            window.Closed += p_Closed;
            return newWin;
        }

        internal static PivotWindowModel FindIdleWindow(ConnectionAddon addon, string restoreId)
        {
            lock (s_currentWindows)
            {
                // The object cast makes the addon comparison by reference; returns null when no
                // registered model matches.
                return s_currentWindows.FirstOrDefault(a => (object)a.Addon == addon && a.RestoreId == restoreId);
            }
        }

        private static void p_Closing(object sender, CancelEventArgs e)
        {
            FrameworkElement window = sender as FrameworkElement;
            var model = (window?.DataContext as PivotWindowModel);
            model?.SaveState();

        }


        /// <summary>
        /// Removes the handlers first, then drops the model from the registry so FindIdleWindow can
        /// no longer return it, and only then destroys it.
        /// </summary>
        private static void p_Closed(object sender, EventArgs e)
        {
            FavoriteAppWindow window = sender as FavoriteAppWindow;
            window.Closing -= p_Closing;
            window.Closed -= p_Closed;
            if (window is FrameworkElement fwel)
            {
                // get data context
                if (fwel.DataContext is PivotWindowModel model)
                {
                    lock (s_currentWindows)
                    {
                        s_currentWindows.Remove(model);
                    }
                    model.Destroy();
                }
            }
        }
        #endregion
    }
}
