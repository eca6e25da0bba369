using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    /// <summary>Asks the desktop client who a phone number belongs to, on the given connections (all when none).</summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class LookupPhoneNumberRequest : Request
    {
        [DataMember]
        public string PhoneNumber;

        [DataMember]
        public string[] ConnectionUris;
    }
}
