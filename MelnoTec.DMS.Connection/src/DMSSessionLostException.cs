/*
 * Signals a lost session; carries only an optional message and adds no fields.
 */
using System;

namespace MelnoTec.DMS.Connection
{
    public class DMSSessionLostException : Exception
    {
        public DMSSessionLostException() : base()
        {

        }

        public DMSSessionLostException(string message) : base(message)
        {

        }
    }
}
