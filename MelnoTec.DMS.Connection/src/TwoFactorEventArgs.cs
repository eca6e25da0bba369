/*
 * Passes a two-factor prompt to handlers, which answer by setting Code or Cancel.
 */
using System;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    public class TwoFactorEventArgs : EventArgs
    {
        public TwoFactorEventArgs(bool isInitial)
        {
            IsInitial = isInitial;
        }

        public bool IsInitial { get; }

        public string Code { get; set; }
        
        /// <summary>
        /// Nullable, so a handler can leave the choice unset.
        /// </summary>
        public bool? Cancel { get; set; }
    }
}
