using System;
using System.ServiceModel;
using MelnoTec.DMS.App.Connect.AppAccess;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// The application's end of the named pipe a desktop client opens when started with
    /// "appconnect": the client with process id 4711 serves IIPCAppAccess at
    /// IPCGlobals.PipeName_Interface2 + "CPKDMS-4711" + "CPKDMS-".
    /// </summary>
    internal sealed class IPCConnection
    {
        private const string ChannelName = "CPKDMS-";
        private const uint APIVersion = 1;

        private readonly ChannelFactory<IIPCAppAccess> m_factory;

        public IPCConnection(int processId)
        {
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            IPCGlobals.SetupBindingLimits(binding, false);
            m_factory = new ChannelFactory<IIPCAppAccess>(binding, new EndpointAddress(IPCGlobals.PipeName_Interface2 + ChannelName + processId + ChannelName));
            AppService = m_factory.CreateChannel();
        }

        public IIPCAppAccess AppService { get; }

        /// <summary>
        /// Throws unless the client answers and speaks this interface version.
        /// </summary>
        public void Initialize()
        {
            var request = CreateRequest<InitializeRequest>();
            request.MinAPIVersion = APIVersion;
            request.MaxAPIVersion = APIVersion;
            HandleResult(AppService.Initialize(request));
        }

        public T CreateRequest<T>() where T : Request, new() => new T();

        /// <summary>
        /// True on Ok, false when the user cancelled; any other answer throws.
        /// </summary>
        public bool HandleResult(RequestResult result)
        {
            if (result.Type == RequestResultType.Ok)
                return true;
            if (result.Type == RequestResultType.UserCancel)
                return false;
            throw new ConnectionException(ExceptionErrorType.InternalError, result.Code, result.Message);
        }
    }
}
