/*
 * Close request contract that adds no fields and carries only what Request itself defines.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class CloseRequest : Request
{
}
