/*
 * Result contract that adds the token string to the common result fields.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class CreateImpersonalisationTokenResult : RequestResult
{
    [DataMember]
    public string Token;
}
