/*
 * Request contract that asks the peer process to open a URI, with an OpenType that chooses how the
 * link is opened.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class GotoLinkRequest : Request
{
    [DataMember]
    public string Uri;
    [DataMember]
    public OpenType Action;
}
