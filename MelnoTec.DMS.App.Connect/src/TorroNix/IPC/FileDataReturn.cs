/*
 * Serializable pair that sends back a file link together with the SourceId it belongs to, under
 * the shared IPC contract namespace.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class FileDataReturn
{
    [DataMember]
    public string SourceId;
    [DataMember]
    public string FileLink;
}
