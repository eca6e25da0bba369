/*
 * Bit flags for a menu item; Highlight is bit 0 (value 1) and is tested with a bitwise AND.
 */
using System;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.API
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    [Flags]
    public enum MenuFlags
    {
        None = 0,
        Highlight = 1 << 0
    }
}
