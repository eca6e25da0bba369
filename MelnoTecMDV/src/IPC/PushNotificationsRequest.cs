/*
 * Request contract that delivers a batch of notification groups for one connection URI in a single
 * call.
 */
using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PushNotificationsRequest : Request
    {
        [DataMember]
        public string ConnectionUri;

        [DataMember]
        public IPCNotificationsWithPlugin[] Notifications;
    }
}
