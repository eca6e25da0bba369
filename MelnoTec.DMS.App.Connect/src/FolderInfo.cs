using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// A folder: its dates and who made them, its place and the fields its files carry.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class FolderInfo
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }

        [DataMember] public DateTime Created { get; set; }
        [DataMember] public string CreatedBy { get; set; }
        [DataMember] public string CreatedOnBehalfOf { get; set; }

        [DataMember] public DateTime? Modified { get; set; }
        [DataMember] public string ModifiedBy { get; set; }
        [DataMember] public string ModifiedOnBehalfOf { get; set; }

        [DataMember] public FolderField[] Fields { get; set; }

        [DataMember] public string Path { get; set; }
        [DataMember] public string[] GuidPath { get; set; }
    }

    /// <summary>
    /// A field of the files in a folder, with the value new files get.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class FolderField
    {
        [DataMember] public string FieldId { get; set; }
        [DataMember] public string DefaultValue { get; set; }

        /// <summary>
        /// Whether a file keeps its value when copied here, rather than taking the default.
        /// </summary>
        [DataMember] public bool KeepValue { get; set; }
        [DataMember] public bool Optional { get; set; }
    }
}
