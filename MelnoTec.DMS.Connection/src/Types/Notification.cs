using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a notification
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Specifies the onoficifying event
        /// </summary>
        private NotificationType m_type;

        /// <summary>
        /// The exception for <see cref="NotificationType.Error"/>
        /// </summary>
        private DMSException m_error;

        /// <summary>
        /// Specifies the onoficifying event
        /// </summary>
        public NotificationType Type
        {
            // A plain read and write of the field with no check, so Type and Error can disagree;
            // Error is only meaningful when Type is NotificationType.Error.
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }

        /// <summary>
        /// Contains values for the notification
        /// </summary>
        private Dictionary<string, string> m_values = new Dictionary<string, string>();

        /// <summary>
        /// Contains values for the notification
        /// </summary>
        public Dictionary<string, string> Values
        {
            // Starts as an empty dictionary, but the setter accepts null, so readers cannot assume
            // Values is non-null after it has been assigned.
            get
            {
                return m_values;
            }
            set
            {
                m_values = value;
            }
        }

        /// <summary>
        /// The exception for <see cref="NotificationType.Error"/>
        /// </summary>
        public DMSException Error
        {
            get
            {
                return m_error;
            }
            set
            {
                m_error = value;
            }
        }
    }
}
