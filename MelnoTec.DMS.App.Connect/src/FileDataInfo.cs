using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// A file: its dates and who made them, size, hash, versions, place and field values.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class FileDataInfo
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }

        [DataMember] public DateTime? Imported { get; set; }
        [DataMember] public string ImportedBy { get; set; }

        [DataMember] public DateTime Created { get; set; }
        [DataMember] public string CreatedBy { get; set; }
        [DataMember] public string CreatedOnBehalfOf { get; set; }

        [DataMember] public DateTime? Modified { get; set; }
        [DataMember] public string ModifiedBy { get; set; }
        [DataMember] public string ModifiedOnBehalfOf { get; set; }

        [DataMember] public DateTime? Archived { get; set; }
        [DataMember] public string ArchivedBy { get; set; }
        [DataMember] public string ArchivedOnBehalfOf { get; set; }

        [DataMember] public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Hex MD5 of the current content.
        /// </summary>
        [DataMember] public string Hash { get; set; }
        [DataMember] public long Size { get; set; }

        [DataMember] public bool OnLastVersion { get; set; }
        [DataMember] public string MaxVersion { get; set; }

        /// <summary>
        /// Names of the folders above the file, e.g. \Projects\2024; GuidPath holds their ids.
        /// </summary>
        [DataMember] public string Path { get; set; }
        [DataMember] public string[] GuidPath { get; set; }

        [DataMember] public string AdditionalInformationen { get; set; }

        [DataMember] public FieldData[] FieldData { get; set; }
        [DataMember] public GroupData[] GroupData { get; set; }
        [DataMember] public GroupData[] AttachmentData { get; set; }
    }

    /// <summary>
    /// The value of one metadata field.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class FieldData
    {
        [DataMember] public string FieldId { get; set; }
        [DataMember] public string Data { get; set; }
    }

    /// <summary>
    /// The link of a file version to a subfile version.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class GroupData
    {
        [DataMember] public string FileId { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string SubfileId { get; set; }
        [DataMember] public string SubfileVersion { get; set; }
        [DataMember] public DateTime? Deleted { get; set; }
        [DataMember] public string DeletedBy { get; set; }
        [DataMember] public string DeletedOnBehalfOf { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public SubfileFlags Flags { get; set; }
    }
}
