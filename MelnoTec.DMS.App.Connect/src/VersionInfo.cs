using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// One version of a file, with the field values it was made with.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class VersionInfo
    {
        /// <summary>
        /// The id of the file.
        /// </summary>
        [DataMember] public string Id { get; set; }
        [DataMember] public string Version { get; set; }

        [DataMember] public DateTime? Imported { get; set; }
        [DataMember] public string ImportedBy { get; set; }

        [DataMember] public DateTime Created { get; set; }
        [DataMember] public string CreatedBy { get; set; }

        [DataMember] public string Hash { get; set; }
        [DataMember] public long Size { get; set; }

        [DataMember] public FieldData[] FieldData { get; set; }
    }
}
