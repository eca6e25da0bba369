using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Arguments for a item notification
    /// </summary>
    public class DMSItemNotificationEventArgs: EventArgs
    {
        /// <summary>
        /// Notifications
        /// </summary>
        private DMSItemNotification[] m_notifications;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">Notifications</param>
        public DMSItemNotificationEventArgs(IEnumerable<DMSItemNotification> args)
        {
            // Snapshots the sequence, so a lazy source is enumerated once here and later changes
            // to it are not seen.
            m_notifications = args.ToArray();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">Notifications</param>
        public DMSItemNotificationEventArgs(params DMSItemNotification[] args)
        {
            // Copies the params array so a caller that reuses its array cannot change these
            // arguments.
            m_notifications = args.ToArray();
        }

        /// <summary>
        /// The notification
        /// </summary>
        public IEnumerable<DMSItemNotification> Notifications {
            get {
                // Exposes the internal array, so a caller casting back to an array could modify
                // it.
                return m_notifications;
            }
        }
    }
}
