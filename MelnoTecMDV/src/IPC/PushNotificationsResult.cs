using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// Result data contract returned by the <see cref="IIPC.PushNotifications"/> calls.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PushNotificationsResult : RequestResult
    {
    }
}
