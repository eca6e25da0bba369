using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// An entry of a listing: a folder, file, link, field group or field.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class FileSystemEntry
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Parent { get; set; }
        [DataMember] public FileSystemEntryType Type { get; set; }

        /// <summary>
        /// The lock on the entry, null when it has none.
        /// </summary>
        [DataMember] public LockInfo Lock { get; set; }

        /// <summary>
        /// For a link, the id of the entry it points to.
        /// </summary>
        [DataMember] public string LinkTo { get; set; }

        [DataMember] public uint NumChildren { get; set; }
        [DataMember] public uint NumContainers { get; set; }
    }

    /// <summary>
    /// The entries of a folder and the rights the user has there.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class EntriesResult
    {
        [DataMember] public FileSystemEntry[] Entries { get; set; }
        [DataMember] public Credential[] Credentials { get; set; }
    }
}
