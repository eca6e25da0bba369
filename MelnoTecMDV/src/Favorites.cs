/*
 * Keeps a client-side copy of the user's favourite file and folder entries, and of the favourites
 * that have change notices turned on, in step with a system connection. The constructor subscribes
 * to the connection's item-notification, new-session and session-lost events, and Dispose
 * unsubscribes them. A new session rebuilds everything through Reload, and a lost session empties
 * it. Item notifications apply create, restore, delete and notice-flag changes one at a time. All
 * three collections share the monitor of Items, and every method here that changes them, except
 * Dispose, takes that lock first.
 */
namespace TorroNix
{
    using TorroNix.SystemItems;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class Favorites : IDisposable
    {
        private SystemConnection m_Connection;
        /// <summary>
        /// Ids of the entries in Items, kept beside them so membership checks don't scan the
        /// collection; the add and delete paths change both together.
        /// </summary>
        private readonly HashSet<string> m_ItemIds = new();
        /// <summary>
        /// Ids flagged through the UserNotification key; a TRUE notice adds its id even when it is
        /// not in ItemIds, so this set is not limited to held favourites.
        /// </summary>
        private readonly HashSet<string> m_UserNotificationItemIds = new();
        /// <summary>
        /// Being observable, Items raises CollectionChanged on whichever thread changes it, which
        /// can be a pool thread started by ItemNotificationsReceived.
        /// </summary>
        private readonly ObservableCollection<BaseItem> m_Items = new();

        public Favorites(SystemConnection connection)
        {
            m_Connection = connection;
            // These three handlers are removed again only by Dispose(true).
            Connection.ItemNotifications += ItemNotificationsReceived;
            Connection.NewSession += NewSessionReceived;
            Connection.SessionLost += SessionLostReceived;
        }

        /// <summary>
        /// A batch with at least one create, restore, update or delete notice is handed whole to
        /// UpdateFavorites, which skips the other types itself; a batch with none of them is
        /// dropped.
        /// </summary>
        private void ItemNotificationsReceived(object? sender, DMSItemNotificationEventArgs e)
        {
            if (e.Notifications.Any(UpdateFilter))
            {
                // try sync, if not possible, use thread
                if (Monitor.TryEnter(Items))
                {
                    try
                    {
                        UpdateFavorites(e.Notifications);
                    }
                    finally
                    {
                        Monitor.Exit(Items);
                    }
                }
                else
                {
                    // When another thread holds the lock, for example during Reload, the work
                    // moves to a pool thread that waits for the lock, so the thread raising the
                    // event is not blocked. The monitor is reentrant, so a thread that already
                    // holds it takes the first branch.
                    _ = Task.Run(() =>
                    {
                        Monitor.Enter(Items);
                        try
                        {
                            UpdateFavorites(e.Notifications);
                        }
                        finally
                        {
                            Monitor.Exit(Items);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Matches exactly the four notice types that UpdateFavorites has cases for.
        /// </summary>
        private bool UpdateFilter(DMSItemNotification x)
        {
            return x.Type == DMSItemNotification.NotificationType.CREATED_ENTRY ||
                   x.Type == DMSItemNotification.NotificationType.RESTORED_ENTRY ||
                   x.Type == DMSItemNotification.NotificationType.UPDATED_ENTRY ||
                   x.Type == DMSItemNotification.NotificationType.DELETED_ENTRY;
        }

        /// <summary>
        /// Applies each notice in order; both callers hold the Items lock while it runs.
        /// </summary>
        private void UpdateFavorites(IEnumerable<DMSItemNotification> notifications)
        {
            foreach (var notification in notifications)
            {
                switch (notification.Type)
                {
                    case DMSItemNotification.NotificationType.CREATED_ENTRY:
                    // A restored entry comes back into the favourites like a created one.
                    case DMSItemNotification.NotificationType.RESTORED_ENTRY:
                        {
                            // A duplicate create or restore notice for an id already held is
                            // ignored.
                            if (!ItemIds.Contains(notification.ItemId))
                            {
                                // Only file-system entries are added; if GetItem returns any other
                                // kind of item, the notice is dropped.
                                if (Connection.GetItem(notification.ItemId) is FileSystemEntryItem item)
                                {
                                    Items.Add(item);
                                    ItemIds.Add(item.Id);
                                }
                            }
                        }
                        break;

                    // A deleted entry leaves the favourites and also its notice flag.
                    case DMSItemNotification.NotificationType.DELETED_ENTRY:
                        if (ItemIds.Contains(notification.ItemId))
                        {
                            BaseItem? baseItem = Items.FirstOrDefault((a) => a.Id == notification.ItemId);
                            _ = Items.Remove(baseItem);
                            _ = ItemIds.Remove(notification.ItemId);
                            if (UserNotificationItemIds.Contains(notification.ItemId))
                            {
                                _ = UserNotificationItemIds.Remove(notification.ItemId);
                            }
                        }
                        break;

                        // Only the UserNotification key is read. TRUE adds the id to the notice
                        // set, FALSE removes it, and any other value changes nothing. A notice
                        // with a blank item id reloads the whole set from the server instead.
                        case DMSItemNotification.NotificationType.UPDATED_ENTRY:
                        if (notification.Keys.Contains("UserNotification"))
                        {
                            switch (notification["UserNotification"])
                            {
                                case "TRUE":
                                    if (string.IsNullOrWhiteSpace(notification.ItemId))
                                    {
                                        ReloadUserNotificationStatus();
                                    }
                                    else
                                    {
                                        _ = UserNotificationItemIds.Add(notification.ItemId);
                                    }
                                    break;

                                case "FALSE":
                                    if (string.IsNullOrWhiteSpace(notification.ItemId))
                                    {
                                        ReloadUserNotificationStatus();
                                    }
                                    else
                                    {
                                        _ = UserNotificationItemIds.Remove(notification.ItemId);
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Empties all three collections under the lock, then signals FavoritesRootItem outside the
        /// lock, so code that reacts to the signal does not run while the lock is held.
        /// </summary>
        private void SessionLostReceived(object? sender, SessionLostEventArgs e)
        {
            lock (Items)
            {
                Items.Clear();
                ItemIds.Clear();
                UserNotificationItemIds.Clear();
            }
            Connection.FavoritesRootItem.OnStructureChanged();
        }

        /// <summary>
        /// Rebuilds the favourites from the server. Everything is cleared first, and entries are
        /// fetched only with read or write permission on metafields; without either, the
        /// collections stay empty. Only file and folder items are requested. Notice flags are
        /// reloaded after the entries, inside the same lock.
        /// </summary>
        public void Reload()
        {
            lock (Items)
            {
                Items.Clear();
                ItemIds.Clear();
                UserNotificationItemIds.Clear();
                if (Helper.HasPermission(Connection.Configuration, DMSConnection.CAN_READ_METAFIELDS) ||
                    Helper.HasPermission(Connection.Configuration, DMSConnection.CAN_WRITE_METAFIELDS))
                {
                    IEnumerable<FileSystemEntryItem>? items = Connection.GetFavorites([typeof(FileItem), typeof(FolderItem)]);
                    // A null list returns at once, which leaves the collections empty and skips
                    // the structure-change signal at the end.
                    if (items is null)
                        { return; }

                    foreach (var item in items)
                    {
                        ItemIds.Add(item.Id);
                        Items.Add(item);
                    }
                    ReloadUserNotificationStatus();
                }
            }
            Connection.FavoritesRootItem.OnStructureChanged();
        }

        /// <summary>
        /// Replaces the notice set with the server's list. Without the
        /// FAVORITE_CHANGE_NOTIFICATIONS permission, or with a null or empty list, the set stays
        /// empty. Reload and UpdateFavorites call this while already holding the lock, which the
        /// monitor allows on the same thread.
        /// </summary>
        public void ReloadUserNotificationStatus()
        {
            lock (Items)
            {
                UserNotificationItemIds.Clear();
                if (Connection?.Configuration?.HasPermission(DMSConnection.FAVORITE_CHANGE_NOTIFICATIONS) == true)
                {
                    IEnumerable<string>? ids = Connection.GetUserNotificationFavorites();
                    if (ids is not null && ids.Any())
                    {
                        foreach (var id in ids)
                        {
                            _ = UserNotificationItemIds.Add(id);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each new session runs a full Reload on the thread that raises the event.
        /// </summary>
        private void NewSessionReceived(object? sender, EventArgs e)
        {
            Reload();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the collections without taking the Items lock and detaches from the connection's
        /// three events; with disposing false it does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                Items.Clear();
                ItemIds.Clear();
                UserNotificationItemIds.Clear();
                Connection.ItemNotifications -= ItemNotificationsReceived;
                Connection.NewSession -= NewSessionReceived;
                Connection.SessionLost -= SessionLostReceived;
            }
        }

        public SystemConnection Connection => m_Connection;
        public HashSet<string> ItemIds => m_ItemIds;
        public HashSet<string> UserNotificationItemIds => m_UserNotificationItemIds;
        public ObservableCollection<BaseItem> Items => m_Items;
    }
}
