using System;
using System.Linq;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Arguments for a string notification
    /// </summary>
    public class DMSStringEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message</param>
        public DMSStringEventArgs(String message)
        {
            Message = message;
        }

        /// <summary>
        /// THe message received from the notification
        /// </summary>
        public String Message {
            get;
            // The private setter makes the message fixed once the event arguments are created.
            private set;
        }
    }
}
