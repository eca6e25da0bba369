/*
 * Backs a directory-link field of an ERP entity edit form that may cover several records at once.
 * Reload gathers each record's directory value model for the field, subscribes to their changes
 * and starts a background refresh of the displayed folder name. Every later value change, whether
 * reset, assigned from a DMS link or created from configuration, passes through SetValue, which
 * raises validation, notifies bindings and reruns UpdateFolderName. Popup commands open, create,
 * reset or print a barcode for the directory, and most of their Can checks require an editable
 * single-record view. UpdateFolderName may rewrite the stored link once it has resolved the
 * folder, but only if the value has not changed in the meantime.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using System.Linq;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.DMS.App.Connect;
using System.IO;
using MelnoTec.Mapping;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// The string value holds a DMS link, and the display-only FolderName and FolderId are derived
    /// from it in the background.
    /// </summary>
    internal class EntityDirectoryPropertyModel : PrimitiveProperty<ERPEntityStringProperty, string>, IDirectoryValueModel
    {
        #region Fields

        /// <summary>
        /// Holds one value model per edited record for this field and is rebuilt on every Reload.
        /// Records whose value for the field is not an EntityDirectoryValueModel are left out, so
        /// the array can be shorter than Parent.Values.
        /// </summary>
        private EntityDirectoryValueModel[] m_values;
        /// <summary>
        /// Directory configuration taken from the first record's value, or built from the addon and
        /// field when there is no such value.
        /// </summary>
        private DirectoryConfig m_dirConfig;
        #endregion

        public EntityDirectoryPropertyModel(EntityPropertyList parent, ERPDialogField field,  
            int refPath) : base(parent, field, null, null)
        {
            // RefPath is passed to the ERP connection when a directory is created, to fetch the
            // field's configuration for the current entity.
            RefPath = refPath;
            OpenDirectoryCommand = new DelegateCommand(OpenDirectory, CanOpenDirectory);
            // Both create commands run the same CreateDirectory. They differ only in their
            // can-execute checks: one uses IsReadOnly, the other IsReadOnlyScript.
            CreateDirecoryCommand = new DelegateCommand(() => CreateDirectory(), CanCreateDirectory);
            ResetDirectoryCommand = new DelegateCommand(ResetDirectory, CanResetDirectory);
            PrintBarcodeCommand = new DelegateCommand(PrintBarcode, CanPrintBarcode);
            ScriptCreateDirectoryCommand = new DelegateCommand(() => CreateDirectory(), CanCreateDirectoryScript);
            // Reload fills m_values and m_dirConfig and starts the first folder-name refresh.
            Reload();
        }

        public override void Reload()
        {
            // Handlers on the previous set are removed first, so repeated reloads do not leave old
            // value models subscribed to this model.
            if (m_values != null)
            {
                foreach (EntityDirectoryValueModel val in m_values)
                {
                    PropertyChangedEventManager.RemoveHandler(val, ValuePropertyChanged, string.Empty);
                }
            }
            base.Reload();
            // Collects each record's value for this field and keeps only the directory value
            // models.
            m_values = Parent.Values.Select(c => c.Values[Field.FieldName]).OfType<EntityDirectoryValueModel>().ToArray();
            // FirstOrDefault returns null on an empty array, in which case the fallback config is
            // used when no record holds a directory value.
            m_dirConfig = m_values.FirstOrDefault()?.DirectoryConfig ?? new DirectoryConfig(Parent.Addon, Field);

            if (m_values != null)
            {
                foreach (EntityDirectoryValueModel val in m_values)
                {
                    // The weak event manager, with an empty property name, listens to every
                    // property change of each value model without keeping that model alive.
                    PropertyChangedEventManager.AddHandler(val, ValuePropertyChanged, string.Empty);
                }
            }
            RaisePropertyChanged();

            // The folder-name refresh runs on a thread pool task and is not awaited, so Reload
            // returns before FolderName and FolderId are known.
            Task.Run(async () =>
            {
                await UpdateFolderName();
            });
        }

        private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in any record's directory value refreshes bindings and recomputes the
            // folder name in the background.
            RaisePropertyChanged();
            Task.Run(async () =>
            {
                await UpdateFolderName();
            });     
        }

        /// <summary>
        /// Editing is possible only with exactly one record. For zero or several records the field
        /// is read-only, whatever the base setting says.
        /// </summary>
        public override bool IsReadOnly => base.IsReadOnly || Parent.Values.Length != 1;
        /// <summary>
        /// if set Popup menu button appears in ui
        /// </summary>
        public bool HasAction => CanOpenDirectory() || CanCreateDirectory() || CanResetDirectory() || CanPrintBarcode();

        /// <summary>
        /// Bound to the popup menu; each action closes the menu by setting this to false before
        /// doing its work.
        /// </summary>
        public bool IsPopupOpen
        {
            get => GetValue<bool>(nameof(IsPopupOpen));
            set => SetValue(value, nameof(IsPopupOpen));
        }

        protected void ClosePopup()
        {
            IsPopupOpen = false;
        }

        public override bool Validate(out string message)
        {
            bool result = true;
            message = string.Empty;
            // Validation fails only for a mandatory field whose combined Value is empty and where
            // not every record reports its own value as set. With several records that each hold a
            // value, an empty combined Value still passes. The plural form of the message follows
            // the record count, or one when m_values is null.
            if (IsMandatory && String.IsNullOrEmpty(Value))
            {
                if (m_values?.All(a => a.IsSet) != true)
                {
                    message = tr.P_("Mandatory field(s) {0} missing value!", "Mandatory field(s) {0} missing values!",
                        m_values?.Count() ?? 1, DisplayName);
                    result = false;
                }
            }
            // The result is stored on the model so the UI can show the message.
            HasValidationError = !result;
            ValidationErrorMessage = message;
            return result;
        }

        public event EventHandler ValidationNeeded;

        #region Attributes
        private int RefPath { get; set; }
        #endregion

        #region Service

        
        private ISMEHelperService HelperService => this.GetService<ISMEHelperService>();
        
        private IOpenFileDialogService OpenFileDialog => this.GetService<IOpenFileDialogService>();

        #endregion

        #region Command
        /// <summary>
        /// Gets the reset directory command.
        /// </summary>
        /// <value>The reset directory command.</value>
        public ICommand ResetDirectoryCommand { get; private set; }

        /// <summary>
        /// Gets the create directory command.
        /// </summary>
        /// <value>The create direcory command.</value>
        public DelegateCommand CreateDirecoryCommand { get; private set; }

        /// <summary>
        /// Gets the open directory command.
        /// </summary>
        /// <value>The open directory command.</value>
        public DelegateCommand OpenDirectoryCommand { get; private set; }

        /// <summary>
        /// Gets the print bardocde command.
        /// </summary>
        /// <value>The print barcode command.</value>
        public DelegateCommand PrintBarcodeCommand { get; private set; }

        /// <summary>
        /// Gets the create directory from script command.
        /// </summary>
        /// <value>The create directory from script command.</value>
        public ICommand ScriptCreateDirectoryCommand { get; private set; }
        #endregion

        private DirectoryEdit Control
        {
            get => GetValue<DirectoryEdit>(nameof(Control));
            set => SetValue(value, nameof(Control));
        }

        private void ResetDirectory()
        {
            ClosePopup();
            // Assigning Value goes through the overridden setter, so a reset also triggers
            // validation and the folder-name refresh.
            Value = null;
        }

        private bool CanResetDirectory()
        {
            // The single-record rule applies here through IsReadOnly.
            return !IsReadOnly && !String.IsNullOrEmpty(Value);
        }

        public bool CanCreateDirectory()
        {
            return !IsReadOnly && !HasMultipleValues && String.IsNullOrEmpty(Value);
        }

        public bool CanCreateDirectoryScript()
        {
            // Checks the record count itself next to IsReadOnlyScript, then applies the same
            // multiple-value and empty-value rules as CanCreateDirectory.
            return !IsReadOnlyScript && Parent.Values.Length == 1 && !HasMultipleValues && String.IsNullOrEmpty(Value);
        }

        public bool CanAssignDirectory()
        {
            return !IsReadOnly;
        }

        /// <summary>
        /// Takes a DMS link chosen by the user. It throws when the link carries no id or names no
        /// existing folder, so callers must handle the exception.
        /// </summary>
        public void AssignDirectory(string link) 
        {
            DMSHelper.SplitDMSLink(Parent.Addon.Connection, link, out string id, out string path);
            if (id == null)
            {
                throw new Exception(tr.@_("Selected element is not a directory!"));
            }
            var folder = DMSHelper.GetFolderFromDMSLink(Parent.Addon.Connection, link);
            if (folder == null)
            {
                throw new Exception(tr.@_("Directory {0} doesn't exist!", link));
            }

            // The stored value has the form "name|id", for example "Invoices|4711" for folder
            // Invoices with id 4711.
            link = id;
            var prevVal = Value;
            // Passing true for wait blocks until UpdateFolderName has finished, so FolderName is
            // current when this method returns.
            SetValue(folder.Name + "|" + link, true);

            // Moves the lock held for the old value over to the new value.
            Parent.LockDict.SwitchLock(prevVal, Value);
        }

        #region PrintBarcode
        private bool CanPrintBarcode()
        {
            // Offered only when a barcode profile has an active config for this field with a
            // non-empty barcode pattern.
            if (!IsReadOnly && Parent.Values.Length == 1)
            {
                return Parent.Model.ScanProfiles?.Any(sp => sp.IsBarcodeProfile
                                && sp.Configs.Any(sc => sc.IsActive && sc.Field.FieldName == Field.FieldName && !String.IsNullOrEmpty(sc.BarcodeRegex))) == true;
            }

            return false;
        }

        private void PrintBarcode()
        {
            try
            {
                ClosePopup();
                if(Parent?.Model?.ScanProfiles?.Any() != true)
                    return;

                // Selects barcode profiles with an active config for this field. The barcode
                // pattern check from CanPrintBarcode is not repeated here.
                var barcodeScanProfiles = Parent.Model.ScanProfiles
                    .Where(
                        sp => sp.IsBarcodeProfile &&
                              sp.Configs.Any(
                                  sc => sc.IsActive && sc.Field.FieldName == Field.FieldName))
                    .ToArray();
                if (barcodeScanProfiles.Any())
                {
                    // The reference path comes from the first record's value model, not from the
                    // constructor's RefPath. The dialog is then built for the model's first
                    // entity.
                    int refPath = m_values.FirstOrDefault().RefPath;
                    var printModel = new PrintBarcodeModel(Parent.Addon, barcodeScanProfiles, refPath, true,
                        Parent.Model.Entities.FirstOrDefault(), Field.FieldName);
                    PrintBarcodeDlg dialog = new PrintBarcodeDlg();
                    dialog.DataContext = printModel;
                    HelperService.HostDialog(dialog);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown in a message box, so the command does not pass
                // them on to its caller.
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Message, tr.@_("Error printing barcode"), MessageButton.OK, MessageIcon.Error);
            }
        }
        #endregion

        private void OpenDirectory()
        {
            ClosePopup();
            try
            {
                
                // Nothing is opened when there is no value; CanOpenDirectory normally keeps the
                // command disabled in that case.
                if (Value != null)
                {
                    var link = DMSHelper.GetLinkLink(Parent.Addon.Connection, Value);
                    Helper.MelveVo.GotoLink(link, LinkOpenType.OpenTree);
                }
            }
            catch (Exception ex)
            {
                HelperService.ShowMessage(tr.@_("Error opening DMS file/folder:\n{0}", ex.Unwrap().Message), tr.@_("Error"), MessageButton.OK, MessageIcon.Error);
                Logging.WriteException(ex);
            }
        }

        private bool CanOpenDirectory()
        {
            return !String.IsNullOrEmpty(Value);
        }

        public override string Value
        {
            set
            {
                // Whether this set waits for the folder-name refresh depends on the model's
                // NoAsyncLoad flag.
                SetValue(value, Parent.Model.NoAsyncLoad);
            }
        }

        public void SetValue(string value, bool wait)
        {
            // The base value is stored first, then ValidationNeeded fires, then FolderName
            // subscribers are told to re-read before the refresh starts.
            base.Value = value;
            ValidationNeeded?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged(nameof(FolderName));
            var updateTask = Task.Run(async () =>
            {
                await UpdateFolderName();
            });
            // When wait is false, the refresh continues after SetValue returns and can finish
            // after later sets.
            if (wait)
            {
                updateTask.Wait();
            }
        }

        #region CreateDirectory

        public void CreateDirectory()
        {
            ClosePopup();
            CreateDirectoryInternal();
        }

        private void CreateDirectoryInternal()
        {
            try
            {
                string rootID = null;
                string relatedPath = string.Empty;
                // Configuration-based creation needs exactly one record, because it fetches that
                // record's entity with pending edits applied.
                if (Parent.Values.Length == 1)
                {
                    var entity = Parent.ApplyChanges(true).FirstOrDefault();
                    var dict = Parent.Addon.ERPConnection.UpdateDialogFieldConfig(RefPath, Field.FieldName, entity);
                    rootID = ERPItemHelper.GetRootDirId(Parent.Addon, Parent.Model.DialogConfig, dict);
                    if (string.IsNullOrEmpty(rootID))
                    {
                        // An empty root id falls back to the "ERP" marker, which later opens the
                        // folder picker.
                        rootID = "ERP";  
                    }
                    
                    var relPath = dict.GetStringValue("RelatedPath", string.Empty);
                    if (!String.IsNullOrEmpty(relPath))
                    {
                        // A related path such as "$/Customers/1001" yields the tokens Customers
                        // and 1001. Each one is found or created under the previous folder, so
                        // rootID ends as the id of 1001 inside Customers and relatedPath holds the
                        // last token.
                        var tokens = relPath.Split(new string[] { "$/", "/" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var t in tokens)
                        {
                            rootID = GetOrCreateDirectory(rootID, t);
                            relatedPath = t;
                        }

                        // If the entry can be read, the last folder's server-side name replaces
                        // the token, since GetOrCreateDirectory may have sanitized the token or
                        // matched a name with different casing.
                        relatedPath = Parent.Addon.Connection.GetEntries(new[] { rootID })
                            .FirstOrDefault()?.Name ?? relatedPath;
                    }
                }

                // The picker appears only when rootID still holds the marker after the
                // related-path walk.
                if (rootID == "ERP")
                {
                    OpenFileResult file = Helper.MelveVo.OpenFile(
                        new OpenFileRequest()
                        {
                            SelectFolder = true, RootConnection = Parent.Addon.Connection.URI.ToString(),
                            ParentWindow = Parent.Model.HelperService
                        });                    
                    // Cancelling, or confirming with no selection, returns and leaves the value
                    // unchanged.
                    if (!file.Cancelled && file.SelectedFiles?.Length > 0)
                    {
                        rootID = file.SelectedFiles?.FirstOrDefault()?.FileId;
                        relatedPath = file.SelectedFiles?.FirstOrDefault()?.FileName;      
                    }
                    else
                    {
                        return;
                    }
                }
                string dmsLink = DMSHelper.CreateDMSLink(Parent.Addon.Connection, rootID, relatedPath, false);
                
                // Setting Value raises property changes for bindings, so it goes through the UI
                // dispatcher when this code runs on another thread.
                if (HelperService?.ThreadDispatcher?.CheckAccess() == false)
                {
                    HelperService?.ThreadDispatcher?.Invoke(() => Value = dmsLink);
                }
                else
                {
                    Value = dmsLink;
                }
                
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                HelperService.ShowMessage(tr.@_("Error creating DMS file/folder:\n{0}", e.Unwrap().Message), tr.@_("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }


        private string GetOrCreateDirectory(string parent, string name)
        {
            // A name that is empty after sanitizing adds no level. The parent is returned so the
            // walk continues from there.
            name = name.CreateValidFileSystemName();
            if (string.IsNullOrWhiteSpace(name))
            {
                return parent;
            }
            // Existing child folders are matched by name without regard to case.
            var folder = Parent.Addon.Connection.GetChildEntries(parent, FileSystemEntryType.Folder).Entries.FirstOrDefault(a => a.Name.ToLower() == name.ToLower());
            if (folder == null)
            {
                var folderInfo = new FolderInfo() { Name = name };
                // CreateFolder returns the new folder's id, which becomes the parent for the next
                // token.
                return Parent.Addon.Connection.CreateFolder(parent, folderInfo);
            }
            return folder.Id;
        }

        #endregion

        #region Folder

        /// <summary>
        /// Display text for the link. It is first set from the name part of the link, then replaced
        /// by the path relative to the root once the folder is resolved.
        /// </summary>
        public string FolderName
        {
            get => GetValue<string>(nameof(FolderName));
            set => SetValue(value, nameof(FolderName));
        }


        /// <summary>
        /// Id of the resolved folder, cleared together with FolderName when Value is null.
        /// </summary>
        public string FolderId
        {
            get => GetValue<string>(nameof(FolderId));
            set => SetValue(value, nameof(FolderId));
        }

        private async Task UpdateFolderName()
        {
            // The value is captured once so that results arriving later can be compared against
            // it.
            var val = Value;
            if (val != null)
            {
                DMSHelper.GetLinkParts(Parent.Addon.Connection, val, out string name, out string path);
                FolderName = name;
                
                if (path != null)
                {
                    // The folder lookup runs on its own task. A link that resolves to no folder
                    // keeps the name taken from the link parts.
                    var folder = await Task.Run(() =>
                    {
                        return DMSHelper.GetFolderFromDMSLink(Parent.Addon.Connection, path);
                    });
                    if (folder != null)
                    {
                        FolderId = folder.Id;
                        // Joins folder.Path and folder.Name with the platform separator; for
                        // example, Root and Invoices give Root\Invoices on Windows.
                        var dirPath = folder.Path + System.IO.Path.DirectorySeparatorChar + folder.Name;
                        var entity = Parent.ApplyChanges(true).FirstOrDefault();
                        // Any failure while finding the root yields null, and that null is passed
                        // on to RemoveBaseDir.
                        var rootPath = await Task.Run(() =>
                        {
                            try
                            {
                                return ERPItemHelper.GetRootDirId(Parent.Addon, Parent.Model.DialogConfig,
                                    m_values.FirstOrDefault().RefPath, Field.FieldName, entity);
                            }
                            catch {}

                            return null;
                        });

                        dirPath = DMSHelper.RemoveBaseDir(rootPath, folder.GuidPath, dirPath);

                        // The name and link are rewritten only if the relative path differs and
                        // Value still equals the snapshot, so a result for an older value never
                        // overwrites a newer one.
                        if (dirPath != FolderName && Value == val)
                        {
                            FolderName = dirPath;
                            var dmsLink = DMSHelper.CreateDMSLink(Parent.Addon.Connection, folder.Id, folder.Name, false);
                            // The link is written through the property store rather than the Value
                            // setter, so no ValidationNeeded event or further refresh starts from
                            // here.
                            SetValue(dmsLink, nameof(Value));
                        }
                    }
                }
            }
            else
            {
                FolderName = null;
                FolderId = null;
            }
        }

        #endregion
    }
}
