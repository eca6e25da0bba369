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
        Error = 3
    }
}
