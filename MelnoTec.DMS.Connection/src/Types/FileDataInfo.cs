using System;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a single file in the file system
    /// </summary>
    public class FileDataInfo
    {
        /// <summary>
        /// The name of the file
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The guid of the file
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The creation date of the file
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The name of the user, whos created the file
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// The display name of the user, who made the file for the createdby user
        /// </summary>
        public string CreatedOnBehalfOf { get; set; }

        /// <summary>
        /// The lastchange date of the file
        /// </summary>
        public DateTime? Modified { get; set; }

        /// <summary>
        /// The name of the user, whos modified the file
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// The display name of the user, who changed the file for the createdby user
        /// </summary>
        public string ModifiedOnBehalfOf { get; set; }

        /// <summary>
        /// The imported date of the file
        /// </summary>
        public DateTime? Imported { get; set; }

        /// <summary>
        /// The name of the user, whos imported the file
        /// </summary>
        public string ImportedBy { get; set; }

        /// <summary>
        /// The display name of the user, who imported the file for the createdby user
        /// </summary>
        public string ImportedOnBehalfOf { get; set; }

        /// <summary>
        /// The date, the file was archived
        /// </summary>
        public DateTime? Archived { get; set; }

        /// <summary>
        /// The name of the user, whos archived the file
        /// </summary>
        public string ArchivedBy { get; set; }

        /// <summary>
        /// The display name of the user, who archived the file for the createdby user
        /// </summary>
        public string ArchivedOnBehalfOf { get; set; }

        /// <summary>
        /// The date, the archive timer will expire
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// The size of the binary file
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The maximum allowed version for the file
        /// </summary>
        public string MaxVersion { get; set; }

        /// <summary>
        /// The SHA512 hash builded from binary file
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// The display path of the file
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The GuidPath of the file
        /// </summary>
        public string GuidPath { get; set; }

        /// <summary>
        /// The <see cref="FieldData"/> of the file
        /// </summary>
        public FieldData[] FieldData { get; set; }

        /// <summary>
        ///  The mails <see cref="GroupData"/> of the file
        /// </summary>
        public GroupData[] GroupData { get; set; }

        /// <summary>
        /// The Attachments <see cref="GroupData"/> of the file
        /// </summary>
        public GroupData[] AttachmentData { get; set; }

        /// <summary>
        /// Backing field for Lock; null means the file is not locked.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private LockInfo m_lock;

        /// <summary>
        /// The <see cref="LockInfo"/> of the file if is is locked
        /// </summary>
        public LockInfo Lock
        {
            get
            {
                return m_lock;
            }
            set
            {
                m_lock = value;
            }
        }

        /// <summary>
        /// Defines, if the <see cref="BinaryVersion"/> is the latest version of the binary file
        /// </summary>
        public bool OnLastVersion { get; set; }

        /// <summary>
        /// Defines the version, where the binary file is hold
        /// </summary>
        public string BinaryVersion { get; set; }

        /// <summary>
        /// Only for internal use. Pass null at this time.
        /// </summary>
        public Credential[] Credentials { get; set; }

        /// <summary>
        /// Will be set to false, if the user not have the permission to read the file
        /// </summary>
        public bool AccessDenied { get; set; }

        /// <summary>
        /// Additional data if getting by paths.
        /// </summary>
        public string AdditionalInformation { get; set; }
    }

    /// <summary>
    /// Represents the version of a file in the system
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// The id of file, wheres this version belongs to
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The number of the version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The date of transaction, which created the version
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The name of the user , who created the version
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// The display name of the user , who created the version for the createdby user
        /// </summary>
        public string CreatedOnBehalfOf { get; set; }

        /// <summary>
        /// The date of transaction, which imports a new binary
        /// </summary>
        public DateTime? Imported { get; set; }

        /// <summary>
        /// The name of the user , who imported the new binary
        /// </summary>
        public string ImportedBy { get; set; }

        /// <summary>
        /// The display name of the user , who imported for the createdby user
        /// </summary>
        public string ImportedOnBehalfOf { get; set; }

        /// <summary>
        /// The size of the binary
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The SHA512 hash of the binary
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// The <see cref="FieldData"/> of the version
        /// </summary>
        public FieldData[] FieldData { get; set; }

        /// <summary>
        /// The mail <see cref="GroupData"/> of the version
        /// </summary>
        public GroupData[] GroupData { get; set; }

        /// <summary>
        /// The attachments <see cref="GroupData"/> of the version
        /// </summary>
        public GroupData[] AttachmentData { get; set; }

        /// <summary>
        /// The version the binary
        /// </summary>
        public string BinaryVersion { get; set; }
    }

    /// <summary>
    /// The Fields and the data on version
    /// </summary>
    public class FieldData
    {
        /// <summary>
        /// The guid of the related file
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// The version of the file
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The id of the related <see cref="MetaField"/>
        /// </summary>
        public string FieldId { get; set; }

        /// <summary>
        /// The related value of the <see cref="MetaField"/>
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// The configuration of the <see cref="FieldData"/>
        /// </summary>
        public FieldDataFlags Flags { get; set; }
    }

    /// <summary>
    /// The attached files in a mail on version
    /// </summary>
    public class GroupData
    {
        /// <summary>
        /// The guid of the related file
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// The related version of the file
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The guid of the related attachment
        /// </summary>
        public string SubfileId { get; set; }

        /// <summary>
        /// The version of the attachment
        /// </summary>
        public string SubfileVersion { get; set; }

        /// <summary>
        /// The datetime of transaction, when the attachment was removed
        /// </summary>
        public DateTime? Deleted { get; set; }

        /// <summary>
        /// The name of the user, who removes the attachment
        /// </summary>
        public string DeletedBy { get; set; }

        /// <summary>
        /// The display name of the user, who removed the attachment for the deletedby user
        /// </summary>
        public string DeletedOnBehalfOf { get; set; }

        /// <summary>
        /// The lastname of the file
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The configuration of the <see cref="GroupData"/>
        /// </summary>
        public SubfileFlags Flags { get; set; }
    }
}
