/*
 * Holds one phone lookup hit: the group it belongs to, the text to show and the action links
 * offered for it.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class PhoneLookupResult : IPhoneLookupResult
    {
        public string ResultGroup
        {
            get;
            set;
        }

        public string DisplayText
        {
            get;
            set;
        }

        public IActionLink[] Actions
        {
            get;
            set;
        }

    }
}
