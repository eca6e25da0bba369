/*
 * Request contract that carries an action link and the main file entries it applies to.
 */
using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PerformFileActionRequest : Request
    {
        [DataMember]
        public string ActionLink;

        [DataMember]
        public MainFileData[] FileData;
    }
}
