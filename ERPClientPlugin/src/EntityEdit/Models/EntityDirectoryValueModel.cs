/*
 * Keeps a DMS folder link as the string value of an ERP dialog field and offers commands to
 * create, assign or clear it. The constructor takes a DirectoryConfig that is shared per field
 * through the parent's CommonData. Creation asks the ERP connection for the field's settings,
 * starts at the entity's root folder, walks or creates the configured subfolder path, and falls
 * back to a folder picker. AssignDirectory checks a given link first. Assigning and resetting both
 * pass the old and new value to the model's LockDict.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Linq;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityDirectoryValueModel : EntityPrimitiveValue<ERPEntityStringProperty, string>, MelnoTec.DMS.ClientPlugin.ERP.Scripting.IDirectoryValueModel
    {
        internal const string TempFileIdsToAdd_PropertyName = "TempFileIdsToAdd";

        public EntityDirectoryValueModel(EntityValueContainer parent, ERPDialogField field, int refPath)
            : base(parent, field)
        {
            RefPath = refPath;

            // The first model built for a field creates the DirectoryConfig and stores it; later
            // models for the same field reuse that object. The "as" cast gives null if the stored
            // entry has another type.
            if (!parent.CommonData.ContainsKey(field))
                parent.CommonData[field] = DirectoryConfig = new DirectoryConfig(parent.Addon, field);
            else
                DirectoryConfig = parent.CommonData[field] as DirectoryConfig;

            ScriptCreateDirectoryCommand = new DelegateCommand(() => CreateDirectoryInternal(), CanCreateDirectory);
            ResetDirectoryCommand = new DelegateCommand(ResetFile, CanResetFile);
        }

        public int RefPath
        {
            get;
            private set;
        }

        public DirectoryConfig DirectoryConfig
        {
            get;
            private set;
        }

        protected ISMEHelperService HelperService
        {
            get { return this.Parent.Model.HelperService; }
        }


        public ICommand ScriptCreateDirectoryCommand
        {
            get;
            private set;
        }

        public ICommand ResetDirectoryCommand
        {
            get;
            private set;
        }

        public bool CanCreateDirectory()
        {
            // Creation is offered only while the field is editable and empty, so an existing link
            // is never replaced this way.
            return !IsReadOnly && string.IsNullOrEmpty(Value);
        }

        public bool CanAssignDirectory()
        {
            return !IsReadOnly;
        }

        public void AssignDirectory(string link)
        {
            // Both checks run before Value changes, so an invalid link throws and leaves the field
            // as it was.
            DMSHelper.SplitDMSLink(this.Parent.Addon.Connection, link, out var resultRootConnection, out var otherConfigs);
            if (resultRootConnection == null)
                throw new Exception(Common.tr._("Posten-Ordnerlink hat keinen gültigen Datenraum."));
            FolderInfo folderInfo = DMSHelper.GetFolderFromDMSLink(this.Parent.Addon.Connection, link);
            if (folderInfo == null)
                throw new Exception(Common.tr._("Der Posten-Ordnerlink {0} ist ungültig. Der angegebene Ordner existiert nicht.", link));
            // Only the folder's id, the item part returned by SplitDMSLink, is stored after the
            // folder name.
            link = resultRootConnection;

            string oldValue = Value;
            // The stored form is "<folder name>|<folder id>", the form CreateDMSLink builds and
            // GetLinkParts reads.
            Value = folderInfo.Name + "|" + link;
            this.Parent.Model.LockDict.SwitchLock(oldValue, Value);
        }

        private void CreateDirectoryInternal()
        {
            try
            {
                // Passing the modified entity lets the ERP side build the field settings from the
                // current unsaved edits.
                var edit = this.Parent.GetModifiedEntity(true);
                var configs = this.Parent.Addon.ERPConnection.UpdateDialogFieldConfig(RefPath, this.Field.FieldName, edit);

                string folderId = ERPItemHelper.GetRootDirId(this.Parent.Addon, this.Parent.Model.DialogConfig, configs);
                // "<NEWFILE>" marks that no root folder is known yet.
                if (string.IsNullOrEmpty(folderId))
                    folderId = "<NEWFILE>";

                // Each segment of NEWFOLDER nests under the one before. For example, "<ROOT>\A\B"
                // with root "R" splits into "A" and "B": A is found or created under R, then B
                // under A, and B's id becomes folderId.
                string newFolder = configs.GetStringValue("NEWFOLDER", string.Empty);
                if (!string.IsNullOrEmpty(newFolder))
                {
                    foreach (string p in newFolder.Split(new string [] { "<ROOT>", "\\" }, StringSplitOptions.RemoveEmptyEntries))
                        folderId = GetOrCreateDirectory(folderId, p);
                }

                // The marker is still there when there is no root and no usable segment. The user
                // then picks a folder, and a cancel or empty selection returns with Value
                // unchanged.
                if (folderId == "<NEWFILE>")
                {
                    OpenFileResult result = Helper.MelveVo.OpenFile(new OpenFileRequest()
                    {
                        SelectFolder = true,
                        RootConnection = this.Parent.Addon.Connection.URI.ToString(),
                        ParentWindow = this.Parent.Model.HelperService,
                    });
                    if (!result.Cancelled && result.SelectedFiles != null && result.SelectedFiles.Length > 0)
                        folderId = result.SelectedFiles.FirstOrDefault()?.FileId;
                    else
                        return;
                }

                string tempValue = DMSHelper.CreateDMSLink(this.Parent.Addon.Connection, folderId, string.Empty, false);
                
                // Value is set on the dispatcher thread when called from another thread. If there
                // is no dispatcher, it is set directly.
                if (HelperService?.ThreadDispatcher?.CheckAccess() == false)
                    HelperService.ThreadDispatcher.Invoke(() => Value = tempValue);
                else
                    Value = tempValue;
            }
            catch (Exception ex)
            {
                // A failure at any step is logged and shown to the user, and Value keeps its
                // earlier content.
                Logging.WriteException(ex);
                this.HelperService.ShowMessage(Common.tr._("Der Ordner konnte nicht erstellt werden:\r\n\r\n{0}", ex.Unwrap().Message),
                    Common.tr._("Ordnererstellung"), DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
            }
        }

        private string GetOrCreateDirectory(string parent, string name)
        {
            // If nothing is left after the name is made file-system safe, the segment is skipped
            // and the parent id is passed on unchanged.
            name = MelnoTec.Common.UtilityFunctions.CreateValidFileSystemName(name);
            if (string.IsNullOrWhiteSpace(name))
                return parent;

            var fileSys = this.Parent.Addon.Connection.GetChildEntries(parent, FileSystemEntryType.Folder).Entries;
            // The match ignores case through ToLower, and the first matching child wins, so an
            // existing folder is reused instead of creating a duplicate.
            var childFolder = fileSys.FirstOrDefault(x => x.Name.ToLower() == name.ToLower());
            if (childFolder == null)
            {
                FolderInfo folderInfo = new FolderInfo()
                {
                    Name = name,
                };
                // CreateFolder's return value is used as the new folder's id for the next segment.
                return this.Parent.Addon.Connection.CreateFolder(parent, folderInfo);
            }
            else
                return childFolder.Id;
        }

        public bool CanResetFile()
        {
            // Reset is offered only when there is a link to clear.
            return !IsReadOnly && !string.IsNullOrEmpty(Value);
        }

        public void ResetFile()
        {
            string oldValue = Value;

            Value = null;
            // The lock change runs after Value is cleared, with the old link and null.
            this.Parent.Model.LockDict.SwitchLock(oldValue, Value);
        }
    }
}
