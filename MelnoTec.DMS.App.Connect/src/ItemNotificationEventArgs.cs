using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// Entries added, changed or removed under one parent.
    /// </summary>
    public class ItemNotificationEventArgs : EventArgs
    {
        public ItemNotificationEventArgs(string parentId, IEnumerable<EntryNotifcation> entries)
        {
            ParentId = parentId;
            Entries = entries;
        }

        public string ParentId { get; }

        public IEnumerable<EntryNotifcation> Entries { get; }
    }

    /// <summary>
    /// One entry of a notification, as the server's named values (e.g. item, parent).
    /// </summary>
    public class EntryNotifcation
    {
        private readonly Dictionary<string, string> m_values;

        public EntryNotifcation(Dictionary<string, string> values)
        {
            m_values = new Dictionary<string, string>(values);
        }

        public IEnumerable<string> Keys => m_values.Keys;

        /// <summary>
        /// A value by name; null when the notification has none.
        /// </summary>
        public string this[string name] => m_values.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// The id of the entry the notification is about (the value "item").
        /// </summary>
        public string ItemId => this["item"];
    }
}
