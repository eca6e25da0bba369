/*
 * Kind of indicator badge shown on a menu item.
 */
using System;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.API
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    [Flags]
    public enum IndicatorType
    {
        /// <summary>
        /// Integer is 0, so HasFlag(Integer) is always true; test for Warning instead.
        /// </summary>
        Integer = 0,
        Warning = 1,
        Normal = Integer, red_star = Warning, // names the desktop client (017) uses
    }
}
