using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    /// <summary>A plug-in's current notifications on a connection (HasChanged: they differ from the last push).</summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class IPCNotificationsWithPlugin
    {
        [DataMember]
        public string PluginName;

        [DataMember]
        public bool HasChanged;

        [DataMember]
        public IPCNotification[] Notifications;
    }
}
