/*
 * Request contract naming a source file and a target file name, with a flag that asks for a
 * checkout.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class SaveFileAsRequest : Request
    {
        [DataMember]
        public string SourceFile;

        [DataMember]
        public string FileName;

        [DataMember]
        public bool CreateCheckout;
    }
}
