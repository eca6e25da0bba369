using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a folder in the file system
    /// </summary>
    public class FolderInfo
    {
        /// <summary>
        /// The name of the folder in the file system
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The guid of the folder
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The creation date of the folder
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The name of the user, whos created the folder
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// The display name of the user, who made the folder for the createdby user
        /// </summary>
        public string CreatedOnBehalfOf { get; set; }

        /// <summary>
        /// The lastchange date of the folder
        /// </summary>
        public DateTime? Modified { get; set; }

        /// <summary>
        /// The name of the user, whos modified the folder
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// The display name of the user, who changed the folder for the createdby user
        /// </summary>
        public string ModifiedOnBehalfOf { get; set; }

        /// <summary>
        /// Indicates, whether to inherit credential information from the parent folders.
        /// </summary>
        public bool StopInheritance { get; set; }

        /// <summary>
        /// Indicates, whether to hide the files without view permission in downlevel applications.
        /// </summary>
        public bool HideInaccessible { get; set; }

        /// <summary>
        /// The display path of the folder
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The GuidPath of the folder
        /// </summary>
        public string GuidPath { get; set; }

        /// <summary>
        /// Same lock storage as on FileSystemEntry; the property below reads and writes this field
        /// directly.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private LockInfo m_lock;

        /// <summary>
        /// Defines the number of Files in this folder
        /// </summary>
        public int NumFiles { get; set; }

        /// <summary>
        /// Defines the number of subfolders in this folder
        /// </summary>
        public int NumFolders { get; set; }

        /// <summary>
        /// The allowed fields and there configurations
        /// </summary>
        public FolderField[] Fields { get; set; }

        /// <summary>
        /// The dictionary for given configurations for this folder
        /// </summary>
        public Dictionary<string, string> Configuration { get; set; }

        /// <summary>
        /// The <see cref="LockInfo"/> of the folder if it is locked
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
        /// Only for internal use. Pass null at this time.
        /// </summary>
        public Credential[] Credentials { get; set; }

        /// <summary>
        /// Defines if the server should do OCR on Filecreation is possible
        /// </summary>
        public bool AutomaticOCR { get; set; }

        /// <summary>
        /// Defines whether the server will create a version when the Import function is used on a new file.
        /// </summary>
        public bool CreateVersionCreate { get; set; }

        /// <summary>
        /// Defines whether the server will create a version when an existing file is imported.
        /// </summary>
        public bool CreateVersionCheckin { get; set; }
    }

    /// <summary>
    /// Represents a the fieldconfiguration for fields, allowed in the folder
    /// </summary>
    public class FolderField
    {
        /// <summary>
        /// The guid of the related folder
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Position given by the user, null if should be added a position to the end
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The guid of the <see cref="MetaField"/>
        /// </summary>
        public string FieldId { get; set; }

        /// <summary>
        ///  Value of the <see cref="MetaField"/>, if the <see cref="FieldFlags"/> has not the flag <see cref="FieldFlags.HasMetaValue"/> set
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        ///  Settings of how the field is handled in the folder
        /// </summary>
        public FieldFlags Flags { get; set; }
    }
}
