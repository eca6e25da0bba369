/*
 * Holds a named link with a flag marking it as the default choice. All three values are plain
 * settable properties with no checks.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ActionLink : IActionLink
    {
        public string DisplayName
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }

        public bool IsDefault
        {
            get;
            set;
        }

    }
}
