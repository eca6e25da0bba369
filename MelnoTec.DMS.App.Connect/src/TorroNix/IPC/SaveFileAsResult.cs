/*
 * Result contract that adds a file link and a checkout path to the shared type, code and message.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class SaveFileAsResult : RequestResult
    {
        [DataMember]
        public string FileLink;

        [DataMember]
        public string CheckoutPath;
    }
}
