/*
 * Serializable record that describes one file through a source id, a source file and a file name,
 * under the shared IPC contract namespace.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
 [DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class FileData
{
    [DataMember]
    public string SourceId;
    [DataMember]
    public string SourceFile;
    [DataMember]
    public string FileName;
}
