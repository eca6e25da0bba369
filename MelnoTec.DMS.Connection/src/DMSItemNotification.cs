using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// An item notification
    /// </summary>
    public class DMSItemNotification
    {
        /// <summary>
        /// Possible types of notifications
        /// </summary>
        public enum NotificationType
        {
            /// <summary>
            /// An item notification for the contents of a directory was changed
            /// </summary>
            ItemAdded,

            /// <summary>
            /// An item notification for the contents of a directory was changed
            /// </summary>
            ItemRemoved,

            /// <summary>
            /// An item notification for properties of a directory entry was changed
            /// </summary>
            ItemChanged,

            /// <summary>
            /// An item notification for properties of a directory entry was changed
            /// </summary>
            ItemLockChanged,

            /// <summary>
            /// An item notification for properties of a directory entry was changed
            /// </summary>
            ItemCredentialsChanged,

            /// <summary>
            /// An item notification the favorites were changed
            /// </summary>
            FavoriteAdded,

            /// <summary>
            /// An item notification the favorites were changed
            /// </summary>
            FavoriteRemoved,

            /// <summary>
            /// An item notification the favorites were changed
            /// </summary>
            FavoriteChanged,

            /// <summary>
            /// An item notification recent edits were changed
            /// </summary>
            RecentEditsChanged,

            // Names the callers use for the members above
            ItemContentChanged = ItemChanged,
            ItemLocked = ItemLockChanged,
            // and the desktop client's names
            CREATED_ENTRY = ItemAdded, DELETED_ENTRY = ItemRemoved, DELETED = ItemRemoved, Deleted = ItemRemoved,
            UPDATED_ENTRY = ItemChanged, Updated = ItemChanged, Changed = ItemChanged, MODIFIED = ItemChanged,
            LOCK = ItemLockChanged, Locking = ItemLockChanged, RightsChanged = ItemCredentialsChanged,
            // notifications of their own there (handled apart from the ones above)
            RESTORED_ENTRY = RecentEditsChanged + 1, MOVED, TRANSACTED, AttributesChanged, ItemVersionCreated, ItemVersionUpdated, ItemVersionWorkflowUpdated,
        }

        /// <summary>
        /// The arguments of the notification
        /// </summary>
        private Dictionary<String, String> m_args;

        /// <summary>
        /// The type of the notification
        /// </summary>
        private NotificationType m_type;

        /// <summary>
        /// Constructs the notification
        /// </summary>
        /// <param name="type">The type of the notification</param>
        /// <param name="args">The arguments for the notification</param>
        public DMSItemNotification(NotificationType type, Dictionary<String, String> args)
        {
            // The type is fixed at construction; there is no setter.
            m_type = type;
            // Copies the arguments so the sender's later changes do not leak in; a null dictionary
            // throws.
            m_args = new Dictionary<String, String>(args);
        }

        /// <summary>
        /// The type of the notification
        /// </summary>
        public NotificationType Type {
            get {
                return m_type;
            }
        }

        /// <summary>
        /// The id of the parent
        /// </summary>
        public String ParentId {
            get {
                // Returns an empty string when the notification carries no parent, never null.
                return this["parent"];
            }
        }

        /// <summary>
        /// The id of the changed item
        /// </summary>
        public String ItemId {
            get {
                return this["item"];
            }
        }

        /// <summary>
        /// Returns the item as a dictionary
        /// </summary>
        /// <returns></returns>
        public Dictionary<String, String> ToDictionary()
        {
            // Returns the internal copy itself, so changes made by the caller alter this
            // notification.
            return m_args;
        }

        /// <summary>
        /// Returns a notification item value
        /// </summary>
        /// <param name="name">The name of the value</param>
        /// <returns></returns>
        public String this[String name] {
            // A missing key, a null value and an empty value all read as an empty string.
            get {

                if (!m_args.ContainsKey(name))
                    return "";

                if (String.IsNullOrEmpty(m_args[name]))
                    return "";

                return m_args[name];
            }
        }

        /// <summary>
        /// Returns the keys from the dictionary
        /// </summary>
        public IEnumerable<String> Keys {
            // Lists every argument name, including those whose value reads as empty through the
            // indexer.
            get {
                return m_args.Keys;
            }
        }
    }
}
