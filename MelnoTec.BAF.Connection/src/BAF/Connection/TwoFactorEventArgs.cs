using System;

namespace MelnoTec.BAF.Connection
{
    /// <summary>
    /// Passed to TwoFactorAuthRequired handlers, which write the user's answer back into Code and
    /// Cancel.
    /// </summary>
    public class TwoFactorEventArgs : EventArgs {
        /// <summary>
        /// Returns true, if the authentication dialog has been 
        /// triggered as part of the initial authentication.
        /// It will be false, if a session already exists.
        /// </summary>
        public bool IsInitial { get; }

        /// <summary>
        /// The verification code entered by the user.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Set to true, if the user cancels two factor authentication.
        /// Leave null, if the user tries again.
        /// </summary>
        public bool? Cancel { get; set; }

        /// <summary>
        /// IsInitial is fixed at construction; only Code and Cancel are for the handler to set.
        /// </summary>
        public TwoFactorEventArgs(bool isInitial) { 
            IsInitial = isInitial;
        }
    }
}
