using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using TorroNix.PropertiesManagement.Models.Editors;
using TorroNix.SystemItems;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    /// <summary>
    /// A version of a file in the properties dialog (id "fileId?version"): the versions of the file
    /// known so far, the one selected (browsed with next/previous; version zero is the working
    /// version) and its metadata, shown read-only.
    /// </summary>
    internal class VersionPropertiesObjectModel : PropertiesObjectModelBase, IFileSystemPropertyObjectModel
    {
        /// <summary>A version of the file and its info (null until loaded).</summary>
        internal sealed class VersionEntry
        {
            public string Version { get; set; }
            public VersionInfo Info { get; set; }
        }

        private readonly List<VersionEntry> m_Versions = new List<VersionEntry>();

        public VersionPropertiesObjectModel(string id, SystemConnection connection)
            : base(id, connection)
        {
            // "fileId?version" (search results, the dialog's list) or "fileId\version" (a file's linked version)
            int pos = id.IndexOfAny(new[] { '?', '\\' });
            MainId = pos < 0 ? id : id.Substring(0, pos);
            var version = pos < 0 ? CKVersion.Zero.ToString(3) : id.Substring(pos + 1);
            SelectedVersion = Add(version);
        }

        public VersionPropertiesObjectModel(VersionItem item)
            : this(item.FileId + "?" + item.Version.ToString(3), item.Connection)
        {
            SystemItem = item;
        }

        /// <summary>Id of the file the version belongs to.</summary>
        public string MainId { get; }

        public FilePropertiesObjectModel ReferencedFileModel
        {
            get => GetValue<FilePropertiesObjectModel>();
            set => SetValue(value);
        }

        public IFolderPropertyObjectModel ParentFolder => ReferencedFileModel?.ParentFolder;

        // The file the version belongs to, as the file tabs see it; a stored version itself is not changed.
        public FileDataInfo FileInfo => ReferencedFileModel?.FileInfo;

        public FilePropertiesObjectModel File => ReferencedFileModel;

        public string FileName
        {
            get => ReferencedFileModel?.FileName;
            set => ReferencedFileModel.FileName = value;
        }

        public System.Windows.Media.ImageSource FileIcon => ReferencedFileModel?.FileIcon;

        public string FileType => ReferencedFileModel?.FileType;

        public bool CanSaveInfo => false;

        public bool CanSaveChanges => false;

        public List<FilePropertiesObjectModel> AttachedFiles => ReferencedFileModel?.AttachedFiles;

        public void UpdateAttachedFileData(bool syncToGroupData) => ReferencedFileModel?.UpdateAttachedFileData(syncToGroupData);

        public VersionPropertiesObjectModel Version => this;

        public IList<VersionEntry> AvailableVersions => m_Versions;

        public VersionEntry SelectedVersion
        {
            get => GetValue<VersionEntry>();
            private set
            {
                if (SetValue(value))
                    RaisePropertiesChanged(nameof(SelectedVersionInfo), nameof(SelectedVersionId), nameof(IsWorkingVersionSelected), nameof(FieldData), nameof(HasMetadata));
            }
        }

        public VersionInfo SelectedVersionInfo => SelectedVersion?.Info;

        public string SelectedVersionId => MainId + "?" + SelectedVersion?.Version;

        /// <summary>Version zero: the file as it is now, not a stored version.</summary>
        public bool IsWorkingVersionSelected => SelectedVersion == null || new CKVersion(SelectedVersion.Version).IsZero;

        /// <summary>The version shown is the working version (the file as it is now).</summary>
        public bool HasWorkingVersion => IsWorkingVersionSelected;

        public override string Name => ReferencedFileModel?.Name ?? MainId;

        public override string Type => tr._("Version");

        public override bool HasMetadata => SelectedVersionInfo?.FieldData?.Any() == true;

        /// <summary>The selected version's metadata, read-only.</summary>
        public override MetadataWrapper[] FieldData
        {
            get
            {
                var info = SelectedVersionInfo;
                if (info?.FieldData == null)
                    return base.FieldData;
                return info.FieldData
                    .Select(a => new { Data = a, Field = Connection.GetField(a.FieldId).ServerField })
                    .Where(a => a.Field != null)
                    .Select(a => MetadataWrapper.Create(MainId, a.Field, a.Data.Data, true))
                    .ToArray();
            }
        }

        private VersionEntry Add(string version)
        {
            var key = new CKVersion(version);
            var entry = m_Versions.FirstOrDefault(a => new CKVersion(a.Version).Equals(key));
            if (entry == null)
            {
                entry = new VersionEntry { Version = version };
                m_Versions.Add(entry);
                m_Versions.Sort((a, b) => new CKVersion(a.Version).CompareTo(new CKVersion(b.Version)));
            }
            return entry;
        }

        /// <summary>Takes a version's info (the file's versions as the server reports them).</summary>
        public void AddOrReplaceVersionInfo(VersionInfo info)
        {
            Add(info.Version).Info = info;
            RaisePropertiesChanged(nameof(AvailableVersions), nameof(SelectedVersionInfo), nameof(FieldData), nameof(HasMetadata));
        }

        public bool CanSelectNextVersion => m_Versions.IndexOf(SelectedVersion) < m_Versions.Count - 1;

        public bool CanSelectPreviousVersion => m_Versions.IndexOf(SelectedVersion) > 0;

        public void SelectNextVersion()
        {
            if (CanSelectNextVersion)
                SelectedVersion = m_Versions[m_Versions.IndexOf(SelectedVersion) + 1];
            UpdateVersionInfo();
        }

        public void SelectPreviousVersion()
        {
            if (CanSelectPreviousVersion)
                SelectedVersion = m_Versions[m_Versions.IndexOf(SelectedVersion) - 1];
            UpdateVersionInfo();
        }

        /// <summary>Loads the selected version's info when it has none yet (again with reload).</summary>
        public void UpdateVersionInfo(bool reload = false)
        {
            var entry = SelectedVersion;
            if (reload && entry != null)
                entry.Info = null;
            if (entry == null || entry.Info != null || new CKVersion(entry.Version).IsZero)
                return;
            entry.Info = Connection.GetVersion(MainId, entry.Version, true);
            RaisePropertiesChanged(nameof(SelectedVersionInfo), nameof(FieldData), nameof(HasMetadata));
        }

        /// <summary>
        /// Lists all versions of the referenced file and selects the one the file stands at (the
        /// newest, or the working version when the file is not on its last version).
        /// </summary>
        public void SyncToFileVersion()
        {
            var info = ReferencedFileModel?.FileInfo;
            if (info == null)
                return;
            if (!string.IsNullOrEmpty(info.MaxVersion))
            {
                var max = new CKVersion(info.MaxVersion);
                foreach (var version in Connection.GetVersions(new[] { MainId }, true) ?? new VersionInfo[0])
                    Add(version.Version).Info = version;
                SelectedVersion = info.OnLastVersion ? Add(max.ToString(3)) : Add(CKVersion.Zero.ToString(3));
            }
            UpdateVersionInfo();
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            // A stored version is not changed.
        }

        public override void Reload()
        {
            foreach (var entry in m_Versions)
                entry.Info = null;
            UpdateVersionInfo();
        }
    }
}
