/*
 * Property-panel model for one file on a system connection: it loads the file's credential rules
 * and metadata fields, and exposes its file info, its linked latest-version model and its attached
 * sub-files. Reload runs LoadAdditionalData and then resyncs the attached files against the file's
 * group data. LoadRules runs before LoadMetadata so that Credentials is set before CanSaveChanges
 * decides whether the metadata is read-only. SaveChanges writes the file info only when the lock
 * and the Modify credential allow it, and writes non-inherited rules only after the CredRules
 * setter has marked them dirty.
 */
namespace TorroNix.PropertiesManagement.Models.ObjectModels;

using TorroNix.SystemItems;

using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Progress;

using DevExpress.Xpf.Core;

using static TorroNix.MainActions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using TorroNix.PropertiesManagement.Models.Editors;

internal class FilePropertiesObjectModel : PropertiesObjectModelBase, IFileSystemPropertyObjectModel, ICredentialPropertiesObjectModel
{
    /// <summary>
    /// The file's own rules; null means rules could not be loaded, which disables
    /// CanChangeCredentials and makes the CredRules setter a no-op.
    /// </summary>
    private List<CredRule> Rules_;
    private List<CredRule> InheritedRules_;
    /// <summary>
    /// Set by the CredRules setter; SaveChanges writes rules only when this is true.
    /// </summary>
    private bool SaveRules_;
    /// <summary>
    /// Null when there are no fields to show, so FieldData falls back to the base value.
    /// </summary>
    private MetadataWrapper[] Metadata_;
    private Credential[] Credentials_;
    private bool CanChangeCredentials_;

    public FilePropertiesObjectModel(FileItem item)
        : base(item)
    {
    }

    public FilePropertiesObjectModel(string id, SystemConnection connection)
        : base(id, connection)
    {
    }

    /// <summary>
    /// Throws when Id is blank or there is no connection; if the fetched item is not a FileItem,
    /// the previous FileInfo is kept.
    /// </summary>
    public void UpdateFileItem()
    {
        if (string.IsNullOrWhiteSpace(Id) || Connection is null)
        {
            throw new InvalidOperationException();
        }

        SystemItem = Connection.GetItem(Id);
        FileInfo = (SystemItem as FileItem)?.DataInfo ?? FileInfo;
    }

    internal override void LoadAdditionalData()
    {
        LoadRules();
        LoadMetadata();
    }

    public override void Reload()
    {
        LoadAdditionalData();
        UpdateAttachedFileData(syncToGroupData: true);
    }

    public override void SaveChanges(IProgressParentWindow pgWin)
    {
        if (CanSaveChanges)
        {
            // UpdateItems follows ModifyFile with the same id so that the connection refreshes the
            // changed file.
            Connection.ModifyFile(FileInfo, FileSystemEditOptions.None);
            Connection.UpdateItems(FileInfo.Id);
        }

        if (CanChangeCredentials && SaveRules_)
        {
            // Inherited rules come from the parent, so only the file's own rules are sent.
            Connection.SaveCredRules(Id, CredRules.Where(a => !a.Inherited).ToArray());
        }
    }

    /// <summary>
    /// Saving needs a lock whose flags include HasLock, plus the Modify credential loaded by
    /// LoadRules.
    /// </summary>
    internal override bool CanSave
    {
        get => FileInfo?.Lock is not null &&
                FileInfo.Lock.Flags.HasFlag(LockFlags.HasLock) &&
                Credentials.Contains(Credential.Modify);
    }

    public override string Name => FileInfo?.Name ?? Id;

    public override string Type => tr._("File");

    public override string Path => FileInfo?.Path ?? base.Path;

    /// <summary>
    /// False when FileInfo is null or access is denied; otherwise true if the file has field data,
    /// is archived, or its parent folder defines fields.
    /// </summary>
    public override bool HasMetadata => !(FileInfo?.AccessDenied != false || (!(FileInfo?.FieldData?.Any() ?? false) && FileInfo?.Archived == null && !(ParentFolder?.FolderInfo?.Fields?.Any() ?? false)));

    public override MetadataWrapper[] FieldData => Metadata_ ?? base.FieldData;

    /// <summary>
    /// Two passes: folder-defined fields first, then fields the file still carries that the folder
    /// no longer defines; the done dictionary records field ids so the second pass skips the ones
    /// already covered.
    /// </summary>
    private void LoadMetadata()
    {
        if (FileInfo is null || (FileInfo.FieldData is null && !(ParentFolder?.FolderInfo?.Fields?.Any() ?? false)))
        {
            // No fields to show
            Metadata_ = null;
            return;
        }

        // Archived files, and files the user cannot save, get read-only wrappers for every field.
        var isArchivedOrReadOnly = FileInfo.Archived != null || !CanSaveChanges;
        var done = new Dictionary<string, object>();
        var loaded = new List<MetadataWrapper>();

        // Folder defaults are applied only to non-archived files; archived files show just their
        // own stored fields.
        if (FileInfo.Archived == null && ParentFolder?.FolderInfo?.Fields is not null)
        {
            var folderFields = ParentFolder.FolderInfo.Fields;
            // All field definitions are requested at once and handled in whatever order they
            // finish.
            var metaTasks = folderFields.Select(a => Connection.GetFieldAsync(a.FieldId)).ToList();
            while (metaTasks.Any())
            {
                // WhenAny yields the inner task that completed, so temp is that task, not its
                // field value.
                var task = Task.WhenAny(metaTasks);
                Task<MetaField> temp = null;
                try
                {
                    task.Wait();
                    temp = task.Result;
                }
                catch (AggregateException aex)
                {
                    if (aex.InnerExceptions?.Any() == true)
                    {
                        foreach (var ex in aex.InnerExceptions)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                // Removing the finished task shrinks the list so the loop ends once every request
                // has been handled.
                metaTasks.Remove(temp);
                // A faulted or cancelled request, or one returning no field, is logged and skipped
                // instead of aborting the load.
                if (temp?.Status != TaskStatus.RanToCompletion || temp.Result is null)
                {
                    Logging.WriteWarn(tr._("Error while retrieving field data!"));
                    continue;
                }
                var field = temp.Result;
                // Completion order differs from the folder's order, so the folder entry is found
                // again by the returned field's Id.
                var folderField = folderFields.Where(a => a.FieldId == field.Id).First();
                var data = FileInfo.FieldData?.Where(a => a.FieldId == folderField.FieldId).FirstOrDefault();
                // A field is also read-only when the folder flags it SystemReadOnly, even if the
                // file is editable.
                var mw = MetadataWrapper.Create(FileInfo.Id, field, data?.Data, isArchivedOrReadOnly || folderField.Flags.HasFlag(FieldFlags.SystemReadOnly));
                mw.IsOptional = folderField.Flags.HasFlag(FieldFlags.Optional);
                mw.IsDeleted = false;
                mw.Continue = !folderField.Flags.HasFlag(FieldFlags.NoContinue);
                // If the folder lists a field twice, each entry gets a wrapper but the id is
                // recorded once.
                if (!done.ContainsKey(mw.Field.Id))
                {
                    done.Add(mw.Field.Id, null);
                }
                loaded.Add(mw);
            }
        }

        if (FileInfo.FieldData is not null)
        {
            // Only stored fields that the folder pass did not already cover are fetched.
            var metaTasks = new List<Task<MetaField>>();
            foreach (var metaField in FileInfo.FieldData)
            {
                if (!done.ContainsKey(metaField.FieldId))
                {
                    metaTasks.Add(Connection.GetFieldAsync(metaField.FieldId));
                }
            }
            while (metaTasks.Any())
            {
                var task = Task.WhenAny(metaTasks);
                Task<MetaField> temp = null;
                try
                {
                    task.Wait(1000);
                    temp = task.Result;
                }
                catch (AggregateException aex)
                {
                    if (aex.InnerExceptions?.Any() == true)
                    {
                        foreach (var ex in aex.InnerExceptions)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                // temp stays null only when the wait threw, and then there is nothing to remove.
                if (temp != null)
                {
                    metaTasks.Remove(temp);
                }
                if (temp?.Status != TaskStatus.RanToCompletion || temp.Result is null)
                {
                    Logging.WriteWarn(tr._("Error while retrieving field data!"));
                    continue;
                }
                var field = temp.Result;
                var data = FileInfo.FieldData.Where(a => a.FieldId == field.Id).FirstOrDefault();
                var mw = MetadataWrapper.Create(FileInfo.Id, field, data?.Data, isArchivedOrReadOnly);
                // Leftover fields are treated as optional and flagged deleted.
                mw.IsOptional = true; // we don't want to have any validation errors about this not existing in the folder
                mw.IsDeleted = true; // it was removed from the defaults
                done.Add(data.FieldId, null);
                loaded.Add(mw);
            }
        }

        Metadata_ = loaded.ToArray();
    }

    public FileDataInfo FileInfo
    {
        get => GetValue<FileDataInfo>();
        set => SetValue(value);
    }

    public void UpdateFileInfo()
    {
        if (string.IsNullOrWhiteSpace(Id) || Connection is null)
        {
            throw new InvalidOperationException();
        }

        // Takes the first file returned for this id, or null if none.
        FileInfo = Connection.GetFiles(Id).FirstOrDefault();
    }

    public VersionPropertiesObjectModel LinkedVersionModel
    {
        get => GetValue<VersionPropertiesObjectModel>();
        set => SetValue(value);
    }

    /// <summary>
    /// Without FileInfo, only an existing version model is refreshed; with no MaxVersion the link
    /// is cleared.
    /// </summary>
    public void UpdateLinkedVersion()
    {
        if (FileInfo is null)
        {
            LinkedVersionModel?.UpdateVersionInfo(false);
            return;
        }

        if (!string.IsNullOrWhiteSpace(FileInfo.MaxVersion))
        {
            // The model is created once with id "fileId\maxVersion", e.g. "F1\3"; an existing
            // model is reused even if MaxVersion later changes.
            LinkedVersionModel ??= new VersionPropertiesObjectModel(FileInfo.Id + '\\' + FileInfo.MaxVersion, Connection);
            LinkedVersionModel.UpdateVersionInfo(false);
        }
        else
        {
            LinkedVersionModel = null;
        }
    }

    public string FileName
    {
        get => FileInfo?.Name;
        // Renaming needs loaded file info; otherwise this throws.
        set
        {
            if (FileInfo is not null)
            {
                FileInfo.Name = value;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
    }

    public bool CanSaveChanges
    {
        get => CanSave;
    }

    public bool CanSaveInfo
    {
        get => CanSave;
    }

    public ImageSource FileIcon
    {
        get
        {
            if (FileInfo is null)
            {
                return null;
            }

            return IconWrapper.getSystemIconForExtension(System.IO.Path.GetExtension(FileInfo.Name));
        }
    }

    public string FileType
    {
        get
        {
            if (FileInfo is null)
            {
                return string.Empty;
            }

            return FileTypeNames.GetExtensionTypeName(FileInfo.Name);
        }
    }

    public IFolderPropertyObjectModel ParentFolder
    {
        get => GetValue<IFolderPropertyObjectModel>();
        set => SetValue(value);
    }

    /// <summary>
    /// File and Version expose this model and its linked version to code that works through the
    /// interfaces.
    /// </summary>
    public FilePropertiesObjectModel File
    {
        get => this;
    }

    public VersionPropertiesObjectModel Version
    {
        get => LinkedVersionModel;
    }

    #region Implementation of ICredentialPropertiesObjectModel

    /// <summary>
    /// Splits the rules into own and inherited lists, then loads credentials; both rule lists stay
    /// null if the connection returns no rules.
    /// </summary>
    private void LoadRules()
    {
        Rules_ = null;
        InheritedRules_ = null;
        var rules = Connection.GetCredRules(Id, out _, out _);
        if (rules is not null)
        {
            Rules_ = new List<CredRule>(rules.Where(a => !a.Inherited));
            InheritedRules_ = new List<CredRule>(rules.Where(a => a.Inherited));
        }

        LoadCredentials(Connection.GetCredentials(Id));
        // Permission to change rules depends on the parent folder's item holding
        // ChangeCredentials, not on the file's own credentials.
        CanChangeCredentials = ParentFolder?.PropertiesObjectModel?.SystemItem is ICredentialItem parent && parent.Credentials?.Contains(Credential.ChangeCredentials) == true;
    }

    public CredRule[] CredRules
    {
        // Returns own rules followed by inherited ones, with duplicates dropped by Union; null
        // when rules were not loaded.
        get => Rules_ is null ? null : Rules_.Union(InheritedRules_).ToArray();

        // Ignored if rules were not loaded; inherited entries in value are dropped, and the rules
        // are marked for saving.
        set
        {
            if (Rules_ is null)
            {
                return;
            }

            Rules_.Clear();
            Rules_.AddRange(value.Where(a => !a.Inherited));
            SaveRules_ = true;
        }
    }

    internal Credential[] Credentials { get => Credentials_; }

    private void LoadCredentials(Credential[] a)
    {
        Credentials_ = a;
    }

    public bool CanChangeCredentials
    {
        get => CanChangeCredentials_ && Rules_ is not null;
        set => CanChangeCredentials_ = value;
    }

    /// <summary>
    /// Files have no inheritance switch or hide option of their own, so these return fixed values
    /// and ignore writes.
    /// </summary>
    public bool StopInheritance { get => false; set { } }

    public bool? HideInaccessible { get => null; set { } }

    #endregion

    #region Folders

    public List<FilePropertiesObjectModel> AttachedFiles { get; internal set; }

    /// <summary>
    /// With syncToGroupData, AttachedFiles is reconciled to the group's SubfileIds: new ids get
    /// bare models, missing ids are removed and existing models are kept. Then every attached model
    /// is refreshed.
    /// </summary>
    public void UpdateAttachedFileData(bool syncToGroupData)
    {
        // get the sub files
        if (syncToGroupData)
        {
            if (FileInfo?.GroupData?.Any() != true)
            {
                AttachedFiles = null;
            }
            else
            {
                if (AttachedFiles is null)
                {
                    AttachedFiles = new List<FilePropertiesObjectModel>();
                }

                // report subtype data, add NotLoaded file objects
                foreach (var group in FileInfo.GroupData)
                {
                    if (!AttachedFiles.Any(a => a.Id.Equals(group.SubfileId)))
                    {
                        AttachedFiles.Add(new FilePropertiesObjectModel(group.SubfileId, Connection));
                    }
                }

                // remove any that aren't relevant anymore
                foreach (var af in AttachedFiles.ToArray())
                {
                    if (!FileInfo.GroupData.Any(a => a.SubfileId.Equals(af.Id)))
                    {
                        AttachedFiles.Remove(af);
                    }
                }
            }
        }

        if (!(AttachedFiles?.Any() == true))
        {
            return;
        }

        // get subtype data
        foreach (var af in AttachedFiles)
        {
            // A model without a SystemItem gets a full item fetch; otherwise only its file info is
            // reread.
            if (af.SystemItem is null)
            {
                af.UpdateFileItem();
            }
            else
            {
                af.UpdateFileInfo();
            }

            af.UpdateLinkedVersion();
        }
    }

    #endregion Folders
}
