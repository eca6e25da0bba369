using System;
using System.ServiceModel;
using MelnoTec.Common;
using TorroNix.Notifications;

namespace TorroNix.IPC
{
    /// <summary>The notification center's service: pushed notifications go to its manager.</summary>
    [ServiceBehavior(Namespace = "http://schemas.melnotec.com/TelneTec/", InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class IPCNotificationInterface : IIPCNotificationService
    {
        /// <summary>The center's manager (set when the center starts).</summary>
        internal static NotificationManager Manager { get; set; }

        /// <summary>Ends the center (Close).</summary>
        internal static Action CloseCenter { get; set; }

        public InitializeResult Initialize(InitializeRequest req)
        {
            // A null request is accepted. Only API version 1 is served: the client's range must
            // include 1, and MaxAPIVersion 0 means no upper limit. For example, Min 1/Max 0 gives
            // Ok and Min 2 gives InvalidAPIVersion.
            bool versionOk = req == null || (req.MinAPIVersion <= 1 && (req.MaxAPIVersion == 0 || req.MaxAPIVersion >= 1));
            // Not ready takes precedence over a version mismatch.
            return new InitializeResult { Type = Manager == null ? RequestResultType.InstanceNotReady : versionOk ? RequestResultType.Ok : RequestResultType.InvalidAPIVersion, APIVersion = 1 };
        }

        public PushNotificationsResult PushNotifications(PushNotificationsRequest req)
        {
            try
            {
                // Until the center sets Manager, pushes are dropped but still answered Ok; a null
                // request throws and is answered Failed.
                Manager?.Update(req.ConnectionUri, req.Notifications);
                return new PushNotificationsResult { Type = RequestResultType.Ok };
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return new PushNotificationsResult { Type = RequestResultType.Failed, Message = ex.Message };
            }
        }

        public WakeUpResult WakeUp(WakeUpRequest req)
        {
            Manager?.WakeUpNotify();
            return new WakeUpResult { Type = RequestResultType.Ok };
        }

        public CloseResult Close(CloseRequest req)
        {
            CloseCenter?.Invoke();
            return new CloseResult { Type = RequestResultType.Ok };
        }
    }
}
