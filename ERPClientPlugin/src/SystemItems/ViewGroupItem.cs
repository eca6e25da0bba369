/*
 * Wraps an ERP view group as a navigation item that rebuilds itself from the ERP connection. A
 * weak handler on the connection's notifications refreshes the group when its own update arrives,
 * or refreshes its child list when a view under it changes. Groups without a view id lazily list
 * their child groups as further ViewGroupItems, each with this item as parent. Groups with a view
 * id are leaves whose view is fetched by that id. Reload(ERPViewGroup) is also the update callback
 * for child items already in the list.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.ERP.Connection;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    internal class ViewGroupItem : TableViewItem
    {
        /// <summary>
        /// Prefix of the keys the child groups are kept under.
        /// </summary>
        private const string IDPrefix = "ViewGroup:";

        private ERPViewGroup viewGroup;
        private ObservableCollection<ISystemItem> childItems;
        private LinkedCollectionSystemItem<ERPViewGroup, ViewGroupItem> viewGroupItems;
        private TableViewItem parent;

        public ViewGroupItem(ConnectionAddon addon, ERPViewGroup group, string parentPath, TableViewItem parent = null)
            : this(addon, group, group.DisplayName, parentPath, parent)
        {
        }

        public ViewGroupItem(ConnectionAddon addon, ERPViewGroup group, string name, string parentPath, TableViewItem parent)
            : base(group.Id.ToString(), Properties.Resources.ViewGroup, name, parentPath)
        {
            this.Addon = addon;
            this.parent = parent;
            this.viewGroup = group;
            this.LoadIcon();
            // A weak handler is used, so the connection's event does not keep this item alive.
            WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(
                this.Addon.ERPConnection,
            nameof(this.Addon.ERPConnection.Notifications),
                    (a, b) =>
                    {
                        // A ViewGroupUpdate for this group refetches it with Reload(), which also
                        // reloads children, so the child check below is skipped.
                        if (b.Notifications.Any(n => n.Values.ContainsKey(ERPNotificationAttribute.ID) &&
                                                     n.Values[ERPNotificationAttribute.ID] == this.viewGroup.Id.ToString() &&
                                                     n.Type == NotificationType.ViewGroupUpdate))
                        {
                            this.Reload();
                            return;
                        }

                        // ViewUpdate or ViewDelete notifications whose IDUpdate names this group
                        // only refresh the child list. LoadChildItems does nothing until
                        // ChildItems has been read.
                        if (b.Notifications.Any(c => c.Values.ContainsKey(ERPNotificationAttribute.IDUpdate) &&
                                                     c.Values[ERPNotificationAttribute.IDUpdate] == this.viewGroup.Id.ToString() &&
                                                     (c.Type == NotificationType.ViewUpdate || c.Type == NotificationType.ViewDelete)))
                        {
                            this.LoadChildItems();
                        }
                    });

            this.ResetView();
        }

        /// <summary>
        /// An explicit IconName wins. Otherwise a group with a ViewId gets the table view icon and
        /// a plain group gets the table group icon.
        /// </summary>
        private void LoadIcon()
        {
            if (!string.IsNullOrEmpty(this.viewGroup.IconName))
            {
                this.IconName = this.viewGroup.IconName;
                return;
            }

            this.IconName = this.viewGroup.ViewId.HasValue ? MelnoTecIcons.TableView_16x16 : MelnoTecIcons.TableGroup_16x16;
        }

        /// <summary>
        /// Inherited from the parent, so a group with no parent has no default view id.
        /// </summary>
        public override int? DefaultViewId => this.parent?.DefaultViewId;

        /// <summary>
        /// Returns null when the group has no ViewId, when the server returns no view, or when the
        /// fetch throws (the exception is logged).
        /// </summary>
        protected override async Task<ERPView> GetView()
        {
            if (!((this.viewGroup.ViewId) is { } viewId))
            {
                return null;
            }

            try
            {
                var result = this.Addon.ERPConnection.GetViewsAsync(new[] { viewId });
                return (await result).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }

            return null;
        }

        public override API.ItemVisibility VisibleIn => API.ItemVisibility.SideBarNavigation | API.ItemVisibility.MainMenu | API.ItemVisibility.View;

        /// <summary>
        /// Only the three visibilities in VisibleIn can have children. The server's
        /// HasChildViewGroups flag is used when present; otherwise reading ChildItems loads the
        /// children.
        /// </summary>
        public override bool HasChildItems(API.ItemVisibility vis)
        {
            if (vis != API.ItemVisibility.SideBarNavigation &&
                vis != API.ItemVisibility.View &&
                vis != API.ItemVisibility.MainMenu)
            {
                return false;
            }

            return this.viewGroup.HasChildViewGroups ?? this.ChildItems.Any(a => a.VisibleIn.HasFlag(vis));
        }

        public override ObservableCollection<ISystemItem> ChildItems
        {
            get
            {
                // Built on first read. A group with a ViewId gets a fixed empty collection and no
                // linked list, so LoadChildItems stays a no-op for it.
                if (this.childItems == null)
                {
                    if (!this.viewGroup.ViewId.HasValue)
                    {
                        // Children are keyed "ViewGroup:" plus the group id. New keys build a
                        // child item with this as parent; existing items are updated in place
                        // through Reload(group).
                        this.viewGroupItems = new(new List<ERPViewGroup>(), a => IDPrefix + a.Id.ToString(), a => new ViewGroupItem(this.Addon, a, this.Path, this), (a, b) => b.Reload(a));
                        this.childItems = this.viewGroupItems.Collection;
                        this.LoadChildItems();
                    }
                    else
                    {
                        this.childItems = new();
                    }
                }

                this.childItems.All(a => a.HasChildItems(API.ItemVisibility.SideBarNavigation));
                return this.childItems;
            }
        }

        private void LoadChildItems()
        {
            if (this.viewGroupItems == null)
            {
                return;
            }

            try
            {
                // The before and after emptiness is compared, so HasChildItems is raised only when
                // the list goes from empty to non-empty or back. For example, 0 children becoming
                // 2 raises it, while 2 becoming 3 does not.
                var update = this.viewGroupItems.Collection.Count == 0;

                // Hidden groups and a group whose Id equals the inherited DefaultViewId are left
                // out.
                this.viewGroupItems.ChangeCollection(this.Addon.ERPConnection.GetChildViewGroups(this.viewGroup.Id).Where(a => (!this.DefaultViewId.HasValue || this.DefaultViewId != a.Id) && !a.Flags.HasFlag(ERPViewFlags.Hidden)));

                if (update != (this.viewGroupItems.Collection.Count == 0))
                {
                    this.RaisePropertyChanged(nameof(this.HasChildItems));
                }
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }
        }

        public void Reload()
        {
            try
            {
                var group = this.Addon.ERPConnection.GetViewGroups(new[] { this.viewGroup.Id }).FirstOrDefault();

                // If the server no longer returns the group, the current state is kept.
                if (group == null)
                {
                    return;
                }

                this.Reload(group);
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }
        }

        public void Reload(ERPViewGroup group)
        {
            try
            {
                // The group is assigned first because the view reset, name, icon and child load
                // all read it.
                this.viewGroup = group;
                this.ResetView();
                this.Name = this.viewGroup.DisplayName;
                this.LoadIcon();
                this.LoadChildItems();
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }
        }

        public ERPViewGroup ViewGroup => this.viewGroup;
    }
}
