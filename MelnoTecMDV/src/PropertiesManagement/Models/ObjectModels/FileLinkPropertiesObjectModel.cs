/*
 * Presents a file link in the properties UI by combining two sources. Its own file system entry
 * supplies the name, rename and lock state, while a referenced file model supplies the path, icon,
 * metadata, attachments, version and credentials. Reload copies the entry's name into a pending
 * name, which the FileName setter edits and SaveChanges writes back through the connection before
 * the referenced file saves its own changes. Most file-facing members forward to
 * ReferencedFileModel and fall back to null, false or the link's own values when it is not set.
 */
using System.Collections.Generic;
using System.Windows.Media;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using AccKind = MelnoTec.DMS.Connection.Types.LockFlags;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal class FileLinkPropertiesObjectModel : PropertiesObjectModelBase, IFileSystemPropertyObjectModel, ICredentialPropertiesObjectModel
    {
        #region Fields

        /// <summary>
        /// Pending name edited through FileName; it stays equal to FSInfo's name until changed.
        /// </summary>
        private string m_filename;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a FileLinkPropertiesModel by basing it on the data taken from the FileLinkItem.
        /// </summary>
        /// <param name="item">The corresponding FileLinkItem.</param>
        public FileLinkPropertiesObjectModel(FileLinkItem item) : base(item)
        {
        }

        /// <summary>
        /// Constructs a FileLinkPropertiesModel by generating it from a given filelink id.
        /// </summary>
        /// <param name="id">The id for which to generate the model.</param>
        /// <param name="connection">Optional: The connection to use for the model.</param>
        public FileLinkPropertiesObjectModel(string id, SystemConnection connection = null) : base(id, connection)
        {
        }

        #endregion

        public override void Reload()
        {
            // Discards any unsaved rename by resetting the pending name to the entry's current
            // name.
            m_filename = FSInfo?.Name;

            LoadAdditionalData();
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            // Renames only with write access, a loaded entry and a pending name that differs from
            // the current one; e.g. editing "a.txt" back to "a.txt" sends nothing.
            if (CanSave && FSInfo != null && m_filename != null && m_filename != FSInfo.Name)
            {
                FSInfo.Name = m_filename;

                // RenameEntry receives the entry's id and the name just stored on the entry.
                Connection.RenameEntry(FSInfo.Id, FSInfo.Name);
            }

            // Runs whether or not a rename happened, so file-level edits are saved even when the
            // link itself cannot be renamed.
            ReferencedFileModel?.SaveChanges(pgWin);
        }

        internal override bool CanSave
        {
            // Requires a lock on the entry whose flags include write; with no entry or no lock,
            // saving is off.
            get { return FSInfo?.Lock != null && (FSInfo.Lock.Flags & AccKind.write) != 0; }
        }


        internal override void LoadAdditionalData()
        {
            // The referenced file loads its data before the base class loads the link's own.
            ReferencedFileModel?.LoadAdditionalData();
            base.LoadAdditionalData();
        }

        #region Properties

        public override string Name
        {
            get { return FSInfo?.Name ?? Id; }
        }

        public override string Type
        {
            get { return tr._("Filelink"); }
        }

        public override string Path
        {
            get
            {
                // Uses the target file's path when it has one, otherwise the link's own path from
                // the base class.
                if (string.IsNullOrEmpty(ReferencedFileModel?.Path))
                {
                    return base.Path;
                }
                else
                {
                    return ReferencedFileModel.Path;
                }
            }
        }

        public FilePropertiesObjectModel ReferencedFileModel
        {
            get { return GetValue<FilePropertiesObjectModel>("ReferencedFileModel"); }
            set { SetValue(value, "ReferencedFileModel"); }
        }

        public FileSystemEntry FSInfo
        {
            get { return GetValue<FileSystemEntry>("FSInfo"); }
            set { SetValue(value, "FSInfo"); }
        }

        #region IFileSystemPropertyObjectModelProperties

        public string FileName
        {
            // Shows the pending edit if there is one, else the entry's name, else null.
            get { return m_filename ?? FSInfo?.Name; }
            set { m_filename = value; }
        }

        public bool CanSaveChanges => CanSave;

        /// <summary>
        /// Reflects whether the target file can be saved, separate from CanSaveChanges, which
        /// concerns the link's own entry.
        /// </summary>
        public bool CanSaveInfo => File?.CanSaveChanges ?? false;

        public FileDataInfo FileInfo => ReferencedFileModel?.FileInfo;

        public ImageSource FileIcon => ReferencedFileModel?.FileIcon;

        public string FileType
        {
            get
            {
                var format = ReferencedFileModel?.Type;

                var filelink = tr._("Filelink");

                // Example: a target whose type is "PDF" gives "Filelink: PDF" with a translated
                // prefix; no target or an empty type gives only the prefix.
                return string.IsNullOrEmpty(format) ? filelink : $"{filelink}: {format}";
            }
        }

        public IFolderPropertyObjectModel ParentFolder => ReferencedFileModel?.ParentFolder;

        public FilePropertiesObjectModel File => ReferencedFileModel;

        public override bool HasMetadata => ReferencedFileModel?.HasMetadata ?? false;

        public List<FilePropertiesObjectModel> AttachedFiles => ReferencedFileModel?.AttachedFiles;

        #endregion

        #region ICredentialPropertiesModel Properties

        /// <summary>
        /// The credential members go straight to ReferencedFileModel with no null fallback, so it
        /// must be set before any of them is used.
        /// </summary>
        public CredRule[] CredRules
        {
            get { return ((ICredentialPropertiesObjectModel)ReferencedFileModel).CredRules; }
            set { ((ICredentialPropertiesObjectModel)ReferencedFileModel).CredRules = value; }
        }

        public bool CanChangeCredentials
        {
            get { return ((ICredentialPropertiesObjectModel)ReferencedFileModel).CanChangeCredentials; }
        }

        public bool StopInheritance
        {
            get { return ((ICredentialPropertiesObjectModel)ReferencedFileModel).StopInheritance; }
            set { ((ICredentialPropertiesObjectModel)ReferencedFileModel).StopInheritance = value; }
        }

        public bool? HideInaccessible
        {
            get { return ((ICredentialPropertiesObjectModel)ReferencedFileModel).HideInaccessible; }
            set { ((ICredentialPropertiesObjectModel)ReferencedFileModel).HideInaccessible = value; }
        }

        #endregion

        /// <summary>
        /// Like the credential members, this needs File, and therefore ReferencedFileModel, to be
        /// set.
        /// </summary>
        public VersionPropertiesObjectModel Version => ((IFileSystemPropertyObjectModel)File).Version;

        #endregion

        /// <summary>
        /// Forwards to the target file, which likewise must be set.
        /// </summary>
        public void UpdateAttachedFileData(bool syncToGroupData)
        {
            ((IFileSystemPropertyObjectModel)ReferencedFileModel).UpdateAttachedFileData(syncToGroupData);
        }
    }
}
