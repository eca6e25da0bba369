/*
 * Result contract that adds an array of returned file links to the shared result fields.
 */
using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PerformFileActionResult : RequestResult
    {
        [DataMember]
        public MainFileDataReturn[] FileLinks;
    }
}
