using System.ServiceModel;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Names and limits the desktop client and the programs talking to it over named pipes share.
    /// </summary>
    public static class IPCGlobals
    {
        /// <summary>
        /// Start of the pipe addresses of the client's second interface generation; the client
        /// adds its session name.
        /// </summary>
        public const string PipeName_Interface2 = "net.pipe://localhost/MelnoTec.DMS/Interface2/";

        /// <summary>
        /// Start of the pipe address of the client's notification center (a second client process
        /// showing the notifications in the tray); the center adds its session name.
        /// </summary>
        public const string PipeName_NotificationInterface1 = "net.pipe://localhost/MelnoTec.DMS/NotificationInterface1/";

        /// <summary>The mutex the notification center holds while it runs (pushed notifications go to it then).</summary>
        public const string MutexNameMessenger = "CPKDMS-Notify_NotifyGui";

        /// <summary>
        /// Lifts the binding's size limits, since files and listings travel whole; streamed
        /// transfers only where asked.
        /// </summary>
        public static void SetupBindingLimits(NetNamedPipeBinding binding, bool streamed)
        {
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = 128;
            binding.TransferMode = streamed ? TransferMode.Streamed : TransferMode.Buffered;
        }
    }
}
