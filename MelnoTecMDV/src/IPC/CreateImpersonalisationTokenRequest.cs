/*
 * Request contract for an impersonation token. It sends the connection URI, session id, parent
 * window handle, application details, the requesting user and the token lifetime to the peer.
 */
using System;
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class CreateImpersonalisationTokenRequest : Request
{
    [DataMember]
    public Uri ConnectionUri;
    [DataMember]
    public string SessionId;
    [DataMember]
    public IntPtr ParentWindow;
    [DataMember]
    public string ApplicationName;
    [DataMember]
    public string Description;
    [DataMember]
    public string RequestingUserName;
    [DataMember]
    public string RequestingUserDisplayName;
    [DataMember]
    public TimeSpan LifeTime;
}
