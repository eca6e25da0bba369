/*
 * Carries the details of a lost session to event handlers: whether it ended through a disconnect,
 * and an optional message. Both values are fixed at construction.
 */
using System;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    public class SessionLostEventArgs : EventArgs
    {
        private bool m_byDisconnect;
        private string m_message;

        public bool ByDisconnect { get { return m_byDisconnect; } }
        public string Message { get { return m_message; } }

        /// <summary>
        /// With this constructor, Message stays null.
        /// </summary>
        public SessionLostEventArgs(bool byDisconnect)
        {
            m_byDisconnect = byDisconnect;
        }

        public SessionLostEventArgs(bool byDisconnect, string message)
        {
            m_byDisconnect = byDisconnect;
            m_message = message;
        }

    }
}
