using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    /// <summary>The connections' answers to a phone number lookup.</summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class LookupPhoneNumberResult : RequestResult
    {
        [DataMember]
        public PhoneServerLookupResult[] Results;
    }
}
