using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// The notification center's service (a second client process showing the notifications in the
    /// tray): the main client pushes each connection's plug-in notifications to it.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public interface IIPCNotificationService
    {
        [OperationContract]
        InitializeResult Initialize(InitializeRequest req);

        [OperationContract]
        PushNotificationsResult PushNotifications(PushNotificationsRequest req);

        /// <summary>The center checks at once which notifications are due.</summary>
        [OperationContract]
        WakeUpResult WakeUp(WakeUpRequest req);

        /// <summary>The center ends (notifications were switched off).</summary>
        [OperationContract]
        CloseResult Close(CloseRequest req);
    }
}
