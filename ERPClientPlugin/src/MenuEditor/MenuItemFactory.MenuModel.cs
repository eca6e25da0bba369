/*
 * Turns menu configuration entries into editor models by asking each candidate model type whether
 * it accepts the config, and looks up applications and views in the management cache. Every Create
 * method returns null when no candidate accepts the config.
 */
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// Creates the correct MenuItemModel based on the menu configuration values
    /// </summary>
    internal class MenuItemFactory
    {
        public MenuItemFactory()
        {
        }

        public static MainMenuItemBaseModel CreateMainItem(IMenuRootModel parent, MgmtCache elementCache, IERPMenu config)
        {
            // A config that both reference and group main items accept becomes a reference item,
            // because that check runs first.
            if (RefMainItemModel.IsValidType(config))
                return RefMainItemModel.CreateModel(parent, elementCache, config);

            if (GroupMainItemModel.IsValidType(config))
                return GroupMainItemModel.CreateModel(parent, elementCache, config);

            return null;
        }

        public static GroupMenuItemModel CreateGroupItem(MainMenuItemWithSubItemsBaseModel parent, MgmtCache elementCache, IMenuGroup config)
        {
            if (GroupMenuItemModel.IsValidType(config))
                return GroupMenuItemModel.CreateModel(parent, elementCache, config);

            return null;
        }

        public static SubMenuItemBaseModel CreateSubItem(IMenuItemParentModel parent, MgmtCache elementCache, IMenuItem config)
        {
            if (ViewActionItemModel.IsValidType(config))
                return ViewActionItemModel.CreateModel(parent, elementCache, config);

            return null;
        }

        internal static MgmtApplication FindApp(MgmtCache cache, string appName)
        {
            // Names are matched with case-sensitive string equality; this returns the first match,
            // or null when there is none.
            return cache.GetMgmtApplications()
                .FirstOrDefault(a => a.Name == appName);
        }

        /// <summary>
        /// This is a breadth-first walk that starts at the application's root view group. A group
        /// with a view is checked against viewName and never descended into, and a group without a
        /// view is queued so its children are visited later. For example, if root 1 has a folder
        /// group 2 and a view group 3 named "A", group 3 is checked before any child of group 2.
        /// The method returns null when the application or the view is not found.
        /// </summary>
        internal static Tuple<MgmtApplication, MgmtViewGroup, MgmtView> FindView(MgmtCache cache, string appName, string viewName)
        {
            MgmtApplication app = cache.GetMgmtApplications()
                .FirstOrDefault(a => a.Name == appName);

            if (app == null)
                return null;

            Queue<int> queue = new Queue<int>();
            queue.Enqueue(app.RootViewGroupId);

            while (queue.Count > 0)
            {
                int id = queue.Dequeue();
                foreach (MgmtViewGroup group in cache.GetMgmtViewGroupsByParent(id))
                {
                    if (group.HasView)
                    {
                        MgmtView view = cache.GetView(group.Id);
                        // The null-conditional means that a group flagged HasView whose view is
                        // missing from the cache does not match; no exception is thrown.
                        if (view?.Name == viewName)
                        {
                            return Tuple.Create(app, group, view);
                        }
                    }
                    else
                    {
                        queue.Enqueue(group.Id);
                    }
                }
            }

            return null;
        }

        internal static Tuple<MgmtApplication, MgmtViewGroup, MgmtView> ResolveViewGroup(MgmtCache cache, MgmtViewGroup group)
        {
            if (group == null)
                return null;

            // .Value throws when ApplicationId is null, and First throws when the cache returns no
            // application.
            MgmtApplication app = cache.GetMgmtApplications(group.ApplicationId.Value).First();

            // The tuple's view is null for groups without a view, so callers must check it.
            MgmtView view = group.HasView ? cache.GetView(group.Id) : null;
            return Tuple.Create(app, group, view);
        }
    }
}
