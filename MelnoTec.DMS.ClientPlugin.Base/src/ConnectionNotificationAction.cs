/*
 * Holds one action of a notification: its display name, its link text and whether it is the
 * default action.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ConnectionNotificationAction : IConnectionNotificationAction
    {
        public string ActionLink { get; set; }
        public bool IsDefault { get; set; }
        public string DisplayName { get; set; }
    }
}
