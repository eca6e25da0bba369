/*
 * Wraps one ERP menu as a bindable model that exposes its icon, name, id, a collection of group
 * models and an optional embedded table view. Reload swaps the menu and looks up the view by app
 * and view name in the shared view structure. When the view object changes, it detaches the old
 * wrapper, then refreshes the groups. The view wrapper and the group collection are only built
 * when View or Groups is first read; later Reloads update them in place. Preview instances report
 * a scale factor of 0.5 instead of 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class AppMenuModel : MenuModelBase
    {
        /// <summary>
        /// View resolved by the last Reload; null when the menu names no view or the view structure
        /// is missing.
        /// </summary>
        ERPView m_view;
        /// <summary>
        /// Created lazily by the View getter and detached and dropped by Reload when the resolved
        /// view changes.
        /// </summary>
        IViewControlWrapper m_viewWrapper;
        /// <summary>
        /// Stays null until Groups is first read, and ReloadChildren does nothing while it is null.
        /// </summary>
        LinkedCollectionsMenuModel<IMenuGroup, MenuGroupModel> m_subItems;
        /// <summary>
        /// Handed to every MenuGroupModel so it can turn connection menu items into plugin menu
        /// items.
        /// </summary>
        Func<MelnoTec.ERP.Connection.IMenuItem, IMenuItem> m_convertItem;
        bool m_forPreview;

        public AppMenuModel(ConnectionAddon addon, ERPViewStructure ctx, AppMenuParams para, Func<MelnoTec.ERP.Connection.IMenuItem, IMenuItem> convertItem, bool forPreview)
        {
            m_convertItem = convertItem;
            Addon = addon;
            Context = ctx;
            m_forPreview = forPreview;
            // Reload is virtual, so a derived override runs here before the derived constructor
            // body has set its own fields.
            Reload(para);
        }
        public IAppParentWindow ParentWindow { get; protected set; }
        public bool ForPreview
        {
            get { return m_forPreview; }
        }
        public double ScaleFactor
        {
            get
            {
                if (!m_forPreview)
                    return 1;
                return 0.5;
            }
        }

        public virtual void Reload(AppMenuParams para)
        {
            var oldView = m_view;
            Menu = para.Menu;
            // Icon, Name and Id all read straight from Menu, so they change together with it.
            RaisePropertiesChanged(nameof(Icon), nameof(Name), nameof(Id));
            if (!string.IsNullOrEmpty(Menu?.ViewName))
            {
                // Menu is non-null here because ViewName was non-empty; a null Context leaves the
                // view null.
                m_view = Context?.GetView(Menu?.AppName, Menu.ViewName);
            }
            else
            {
                m_view = null;
            }
            // Reloading with the same view object keeps the existing wrapper and its control; a
            // new wrapper is only built on the next View read.
            if (m_viewWrapper != null && !ReferenceEquals(oldView, m_view))
            {
                m_viewWrapper.Detached();
                m_viewWrapper = null;
            }
            ReloadChildren();
            // A binding that reads View after this notification triggers creation of the wrapper
            // for the new view.
            RaisePropertiesChanged(nameof(Groups), nameof(View));
        }
        public IViewControlWrapper CreateView()
        {
            // Every call builds a fresh wrapper; the View getter calls it at most once per
            // resolved view.
            return new ERPTableViewWrapper(Addon, m_view, false, string.Empty)
            {
                EmbedEditDialog = true,
                IsHomeView = true,
            };
        }
        public UIElement View
        {
            get
            {
                // The wrapper is created on first read while a view exists, and detached and
                // dropped by Reload when the view changes. Attached and Detached therefore stay
                // paired per wrapper.
                if (HasView && m_viewWrapper == null)
                {
                    m_viewWrapper = CreateView();
                    m_viewWrapper.Attached();
                }
                if (!HasView)
                    return null;
                return m_viewWrapper?.Control;
            }
        }
        public bool HasView
        {
            get { return m_view != null; }
        }

        public ConnectionAddon Addon { get; }
        public ERPViewStructure Context { get; }

        IERPMenu Menu { get; set; }
        public string Icon
        {
            get { return Menu?.Icon; }
        }
        public string Name
        {
            get { return Menu?.Name; }
        }
        public override string Id
        {
            get { return Menu?.Id; }
        }
        public System.Collections.ObjectModel.ObservableCollection<MenuGroupModel> Groups
        {
            get
            {
                if (m_subItems == null)
                {
                    // Groups are keyed by "group_" plus the group name, so a group with the same
                    // name is updated in place through Update, while a renamed group gets a new
                    // model.
                    m_subItems = new LinkedCollectionsMenuModel<IMenuGroup, MenuGroupModel>(new List<IMenuGroup>(),
                        a => "group_" + a.Name,
                        g => new MenuGroupModel(this, g, m_convertItem),
                        (a, b) => b.Update(a));
                    // The collection starts empty and earlier Reloads skipped it, so it is filled
                    // from the current menu here.
                    ReloadChildren();
                }
                return m_subItems.Collection;
            }
        }

        /// <summary>
        /// A null menu or a null group list becomes an empty array, which clears the groups.
        /// Exceptions are logged and not rethrown, so Reload still raises its change notifications.
        /// </summary>
        void ReloadChildren()
        {
            if (m_subItems == null)
                return;
            try
            {
                m_subItems.ChangeCollection(Menu?.Groups ?? Array.Empty<IMenuGroup>());
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public MelnoTec.SME.GUI.ISMEHelperService HelperService
        {
            // Resolved again on every read and not cached.
            get { return this.GetService<MelnoTec.SME.GUI.ISMEHelperService>(); }
        }
    }
}
