using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// The rules on an entry, and whether it stops the rules of its parents.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class GetCredRulesResult
    {
        [DataMember] public CredRule[] Rules { get; set; }
        [DataMember] public bool StopInheritance { get; set; }
    }
}
