using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace MelnoTec.DMS.App.Connect.AppAccess
{
    /// <summary>
    /// What a desktop client started with "appconnect" offers the application over its named pipe
    /// (see IPCConnection for the address): a handshake, a token for a session of the client's,
    /// and ending the client.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public interface IIPCAppAccess
    {
        [OperationContract]
        RequestResult Initialize(InitializeRequest request);

        [OperationContract]
        CreateImpersonalisationTokenResult CreateImpersonalisationToken(CreateImpersonalisationTokenRequest request);

        [OperationContract(IsOneWay = true)]
        void Exit();
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public class Request
    {
    }

    public enum RequestResultType
    {
        Ok = 0,
        Failed = 1,
        UserCancel = 2,
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public class RequestResult
    {
        [DataMember] public RequestResultType Type;
        [DataMember] public int Code;
        [DataMember] public string Message;
    }

    /// <summary>
    /// The interface versions the application speaks; the client answers Ok when it speaks one.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public class InitializeRequest : Request
    {
        [DataMember] public uint MinAPIVersion;
        [DataMember] public uint MaxAPIVersion;
    }

    /// <summary>
    /// Asks the client to let its user allow an application to act in the given session.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public class CreateImpersonalisationTokenRequest : Request
    {
        [DataMember] public Uri ConnectionUri;
        [DataMember] public string SessionId;
        [DataMember] public IntPtr ParentWindow;
        [DataMember] public string ApplicationName;
        [DataMember] public string Description;
        [DataMember] public string RequestingUserName;
        [DataMember] public string RequestingUserDisplayName;
        [DataMember] public TimeSpan LifeTime;
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess")]
    public class CreateImpersonalisationTokenResult : RequestResult
    {
        [DataMember] public string Token;
    }
}
