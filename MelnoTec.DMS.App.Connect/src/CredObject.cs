/*
 * Data-contract record used as the Object of a CredRule and returned by GetCredObjects; it has no
 * logic, and each property is a plain serialized auto-property with no checks.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class CredObject
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public CredObjectType Type { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Login { get; set; }
        [DataMember]
        public string SourceName { get; set; }
        [DataMember]
        public string SourceDisplayName { get; set; }
    }
}
