/*
 * One action offered on a notification: the label to show, the link it runs, and whether it is the
 * default choice.
 */
using System.Runtime.Serialization;
namespace TorroNix.IPC;
[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
public class IPCNotificationAction
{
    [DataMember]
    public string DisplayName;
    [DataMember]
    public string ActionLink;
    [DataMember]
    public bool IsDefault;
}
