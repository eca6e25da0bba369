/*
 * Adds current, minimum and maximum progress values to a status entry. Nothing checks that
 * CurrentValue lies between the bounds.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class PluginStatusItemWithProgress : PluginStatusItem ,IPluginStatusItemWithProgress
    {
        public int CurrentValue
        {
            get;
            set;
        }

        public int MaxValue
        {
            get;
            set;
        }

        public int MinValue
        {
            get;
            set;
        }
    }
}
