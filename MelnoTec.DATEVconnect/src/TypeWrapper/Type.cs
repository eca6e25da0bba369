using System;

namespace MelnoTec.DATEVconnect.TypeWrapper
{
    /// <summary>
    /// Severity of a protocol entry; 0 is left unnamed, so a default value is none of these.
    /// </summary>
    public enum Type
    {
        Unkown = -1,
        Information = 1,
        Warning = 2,
        Error = 3,

        /// <summary>
        /// Names the desktop client uses: Info and Exception are Information and Error under
        /// other names; Debug and Success are its own.
        /// </summary>
        Info = Information,
        Exception = Error,
        Debug = 4,
        Success = 5
    }
}
