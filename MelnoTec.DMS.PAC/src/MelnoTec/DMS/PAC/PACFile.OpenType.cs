using System;

#pragma warning disable 0067

namespace MelnoTec.DMS.PAC
{
    public partial class PACFile : IDisposable, IPacArchive
    {
        #region Options

        /// <summary>
        /// Values of PACFile.Options property
        /// </summary>
        public enum OpenType
        {
            /// <summary>
            /// Does not allow changes.
            /// If a password is given the encryption key is verified
            /// </summary>
            ReadOnly,

            /// <summary>
            /// Allows changes. Opens as read only, if the file is in use by another client.
            /// If a password is given the encryption key is verified
            /// </summary>
            Default,

            /// <summary>
            /// Allows changes. Automatically performs a file recovery according <see cref="PACFile.RecoveryOptions"/>, if the last client didn't perform a Close().
            /// Opens read only if the file is still in use by another client.
            /// If a password is given the encryption key is verified
            /// </summary>
            DoRecovery,

            /// <summary>
            /// Like <seealso cref="Default"/> - but ignores the values of <see cref="PACFile.RecoveryOptions"/>.
            /// If a password is given the encryption key is verified
            /// </summary>
            IgnoreRecovery,

            /// <summary>
            /// Works like Default, does NOT verify the encryption key and will perform a Recovery if needed
            /// </summary>
            OverrideReadOnly,

            /// <summary>
            /// Works like OverrideReadOnly - but does not allow changes.
            /// If a password is given the encryption key is verified
            /// </summary>
            PerformUpgrade,

            // the names the callers use for the same options
            Normal = Default,
            Recover = DoRecovery,
            IgnoreRecover = IgnoreRecovery,
            /// <summary>
            /// Loads an archive from a stream to read it.
            /// </summary>
            Load = ReadOnly,
        }
        #endregion // Options
    }
}
