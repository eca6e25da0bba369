/*
 * Holds one named status entry of a plugin together with its text.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class PluginStatusItem : IPluginStatusItem
    {
        public string Name
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }
    }
}
