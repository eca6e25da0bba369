/*
 * Data contract for the request that reports a closed document. It carries the file path and an
 * optional flag, which the receiving service reads as false when it is absent.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class DocumentClosedRequest : Request
{
    [DataMember]
    public string FilePath;
    /// <summary>
    /// Nullable so that senders which never set it, such as IPCConnection.DocumentClosed, send no
    /// value. IPCInterface then reads it with GetValueOrDefault(), so it becomes false.
    /// </summary>
    [DataMember]
    public bool? StopAfterUpdate;
}
