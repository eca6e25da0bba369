/*
 * Creates view windows for an ERP connection addon and tracks their view models so that an idle
 * window can be reused. CreateViewWindow builds the window, attaches a new ViewWindowModel as its
 * DataContext, and registers the model in a static list shared by all windows, which is guarded by
 * a lock on the list itself. FindIdleWindow searches that list for a model belonging to the same
 * addon whose restore id matches and whose Model is not in edit. On closing the model saves its
 * state; on close the handlers are detached, and the model is removed from the list and destroyed.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm.Native;
using DevExpress.Data.Filtering;
using SharedTypes = MelnoTec.SME.SharedTypes;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for ViewWindow.xaml
    /// </summary>
    internal partial class ViewWindow : Views.FavoriteAppWindow
    {
        public ViewWindow(ConnectionAddon addon, string serverUri, string viewId) 
            : base(addon, "MelnoTec.DMS.ClientPlugin.ERP.ViewWindow")
        {
            m_serverUri = serverUri;
            m_viewId = viewId;
            InitializeComponent();
        }

        string m_serverUri;
        string m_viewId;

        /// <summary>
        /// Shared by every ViewWindow; each read or write of this list locks on the list itself.
        /// </summary>
        static List<ViewWindowModel> m_activeModels = new List<ViewWindowModel>();

        internal static ViewWindowModel FindIdleWindow(ConnectionAddon addon, string restoreId)
        {
            lock (m_activeModels)
            {
                // A null Model makes the comparison null rather than false, so models without a
                // Model are never returned as idle.
                return m_activeModels.FirstOrDefault(a => a.Addon == addon && a.RestoreId == restoreId && a.Model?.InEdit == false);
            }
        }

        internal static ViewWindowModel FindIdleWindow(ConnectionAddon addon, ERPViewGroup vg)
        {
            lock (m_activeModels)
            {
                return m_activeModels.FirstOrDefault(a => a.Addon == addon && IsEqualViewId(a.RestoreId, vg) && a.Model?.InEdit == false);
            }
        }

        /// <summary>
        /// Restore ids take the form "prefix/number", e.g.
        /// "MelnoTec.DMS.ClientPlugin.ERP.ViewGroup/12" matches a group with Id 12; the ViewByType
        /// prefix is matched against ViewId instead.
        /// </summary>
        private static bool IsEqualViewId(string restoreId, ERPViewGroup vg)
        {
            if (!string.IsNullOrEmpty(restoreId) && restoreId.Contains("/"))
            {
                var val = restoreId.Split('/');
                // Segments after the second are ignored, so
                // "MelnoTec.DMS.ClientPlugin.ERP.ViewGroup/12/3" still compares 12; a non-numeric
                // id such as "ViewGroup/abc" yields false.
                if (val.Length >= 2 && int.TryParse(val[1], out int id))
                {
                    if (val[0] == "MelnoTec.DMS.ClientPlugin.ERP.ViewGroup" && (vg.Id == id))
                    {
                        return true;
                    }
                    else if (vg.ViewId is not null && val[0] == "MelnoTec.DMS.ClientPlugin.ERP.ViewByType" && (id == vg.ViewId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static ViewWindowModel CreateViewWindow(ConnectionAddon addon, int? appId, int viewId, ViewWindowParams para, IAppParentWindow pwin)
        {
            // The connection URI and the view id are handed to the window as strings and kept in
            // its fields.
            var window = new ViewWindow(addon, addon.Connection.URI.ToString(), viewId.ToString());
            window.ParentWindow = pwin;
            var viewmodel = new ViewWindowModel(addon, window, pwin, appId, viewId, para);

            lock (m_activeModels)
            {
                m_activeModels.Add(viewmodel);
            }

            window.DataContext = viewmodel;
            window.Title = para.DisplayName;

            // The handlers are static methods and are removed again in WindowClosed.
            window.Closing += WindowClosing;
            window.Closed += WindowClosed;

            return viewmodel;
        }

        static void WindowClosing(object sender, CancelEventArgs e)
        {
            if (sender is FrameworkElement f && f?.DataContext is ViewWindowModel model)
            {
                // The state is saved on Closing, before WindowClosed destroys the model.
                model.SaveState();
            }
        }

        static void WindowClosed(object sender, EventArgs e)
        {
            var wnd = sender as Views.FavoriteAppWindow;
            wnd.Closing -= WindowClosing;
            wnd.Closed -= WindowClosed;

            // Only a window whose DataContext is a ViewWindowModel is unregistered and destroyed.
            if (wnd is not null && (wnd as FrameworkElement)?.DataContext is ViewWindowModel model)
            {
                lock (m_activeModels)
                {
                    _ = m_activeModels.Remove(model);
                }

                // The model is destroyed only after it has left the list, so FindIdleWindow can no
                // longer return it.
                model.Destroy();
            }
        }
    }
}
