/*
 * Binds one ERP dialog field whose string value is a DMS document link, and keeps the display
 * state (file name, file id, lock, error, checkout) in step with that link. Setting Value starts a
 * background task that parses the link, resolves the DMS item and subscribes to its
 * PropertyChanged. EnsureItemLoaded waits on that task before any Script* capability check is
 * evaluated. CheckFlags reads the version, update and create flags from the property's Options,
 * and Apply writes them back into the entity, so they survive a save and reload. Locks are taken
 * through the model's LockDict and moved with SwitchLock whenever a new value replaces the old
 * one.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.SME.GUI;
using System.IO;
using DevExpress.Mvvm;
using System.Linq;
using System.Collections.Generic;
using MelnoTec.ERP.Util;
using MelnoTec.SME.SharedTypes;
using ItemNotificationEventArgs = MelnoTec.DMS.App.Connect.ItemNotificationEventArgs;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityDocumentValueModel : EntityPrimitiveValue<ERPEntityStringProperty, string>, IDocumentValueModel
    {
        /// <summary>
        /// Snapshot of the initCreateVersion option as last read; HasChanges compares CreateVersion
        /// against it.
        /// </summary>
        private bool m_initCreateVersion;
        /// <summary>
        /// Snapshot of the initUpdateFile option; HasChanges compares UpdateFile against it.
        /// </summary>
        private bool m_initUpdateFile;
        /// <summary>
        /// Carries the persisted docChanged option, so DokChanged stays true after a reload even
        /// when base.HasChanges is false.
        /// </summary>
        private bool m_docChanged;
        /// <summary>
        /// Guards starting m_loadTask and waiting on it, so EnsureItemLoaded and UpdateFileName do
        /// not interleave.
        /// </summary>
        private object m_lockObj = new object();
        private Task m_loadTask;
        private MelnoTec.DMS.ClientPlugin.API.IDMSSystemItem m_item;
        /// <summary>
        /// Backing field of CreateFile; CheckFlags writes it directly so a reload does not run
        /// DoCreateFile.
        /// </summary>
        private bool m_createFile;
        /// <summary>
        /// DocumentConfig is shared through parent.CommonData keyed by field: the first model for a
        /// field creates it and later ones reuse it. CheckFlags runs before CheckLock, and the
        /// commands are built last.
        /// </summary>
        public EntityDocumentValueModel(EntityValueContainer parent, ERPDialogField field, int refPath) : base(parent, field, null)
        {
            RefPath = refPath;
            if (!parent.CommonData.ContainsKey(field))
                parent.CommonData[field] = DocumentConfig = new DocumentConfig(parent, field);
            else
                DocumentConfig = parent.CommonData[field] as DocumentConfig;
            IsLocked = false;
            IsError = false;
            IsLockError = false;
            m_initCreateVersion = m_initUpdateFile = m_docChanged = false;
            ErrorTooltip = String.Empty;
            CheckFlags();
            CheckLock();

            ScriptOpenFileCommand = new DelegateCommand(OpenFile, ScriptCanOpenFile);
            ScriptEditFileCommand = new DelegateCommand(EditFile, ScriptCanEditFile);
            ResetCommand = new DelegateCommand(ResetFile, CanResetFile);
            ScriptPerformOcrCommand = new DelegateCommand(() => PerformOCR(false), ScriptCanPerformOCR);
            // Subscription is removed again in Dispose.
            EntityPropertyList.AddHandler<MelveVoConnection, ItemNotificationEventArgs>(parent.Addon.Connection,
                                                                               "ItemLockChanged",
                                                                               Connection_ItemLockChanged);
        }

        /// <summary>
        /// Reacts only when one of the notified entries is this field's current FileId.
        /// </summary>
        void Connection_ItemLockChanged(object sender, ItemNotificationEventArgs args)
        {
            if (args.Entries.Any(e => e.ItemId == FileId))
                UpdateHasCheckout();
        }

        public int RefPath { get; private set; }

        public DocumentConfig DocumentConfig { get; private set; }

        /// <summary>
        /// The init snapshots are cleared before CheckFlags so the reloaded property's options
        /// alone decide them; UpdateFile is cleared too because CheckFlags sets it only when a
        /// matching option exists.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            CheckLock();
            m_initCreateVersion = m_initUpdateFile = false;
            UpdateFile = false;
            CheckFlags();
        }

        /// <summary>
        /// Every flag defaults to false and is assigned at the end, so a missing option resets it.
        /// m_docChanged is the exception: it keeps its previous value when the docChanged key is
        /// absent.
        /// </summary>
        void CheckFlags()
        {
            bool updateFile = false;
            bool createVersion = false;
            bool createFile = false;
            bool tempFile = false;
            if (Property?.Options != null)
            {

                if (Property.Options.ContainsKey("docChanged"))
                    m_docChanged = Property.Options["docChanged"].ToBool();
                if (Property.Options.ContainsKey("isTempFile"))
                    tempFile = Property.Options["isTempFile"].ToBool();

                // If the document already changed and the config creates a version on create,
                // initCreateVersion is ignored. Example: docChanged "True" with
                // CreateVersionOnCreate true leaves CreateVersion false.
                if (!m_docChanged || !DocumentConfig.CreateVersionOnCreate)
                    if (Property.Options.ContainsKey("initCreateVersion"))
                        createVersion = m_initCreateVersion = Property.Options["initCreateVersion"].ToBool();

                if (!string.IsNullOrEmpty(Property.Value))
                {
                    // A value that still points to a temporary upload means a file is pending
                    // creation; in that case initUpdateFile is not read.
                    if (Property.Value.StartsWith(DMSUploadHelper.DMSLinkToUploadTemporaryFile))
                        createFile = true;
                    else if (Property.Options.ContainsKey("initUpdateFile"))
                        updateFile = m_initUpdateFile = Property.Options["initUpdateFile"].ToBool();
                }
            }
            IsTempFile = tempFile;
            CreateVersion = createVersion;
            UpdateFile = updateFile;
            m_createFile = createFile;
        }

        /// <summary>
        /// Clears all lock and error state first. Because IsReadOnly includes IsLocked and
        /// IsLockError, the read-only test below sees only base.IsReadOnly. Nothing is locked for
        /// an empty value or when the model has NoEntityLock.
        /// </summary>
        void CheckLock()
        {
            IsLocked = IsError = IsLockError = false;
            ErrorTooltip = null;
            if (!IsReadOnly && !Parent.Model.NoEntityLock)
            {
                if (Property == null || string.IsNullOrEmpty(Property.Value))
                    return;
                try
                {
                    Parent.Model.LockDict.AcquireLock(Property.Value);
                }
                catch (ConnectionException ce) when (ce.Type == ExceptionErrorType.ItemLocked)
                {
                    // Setting IsLocked makes the field read-only through the IsReadOnly override.
                    IsLocked = true;
                    ErrorTooltip = ce.Message;
                }
                catch (ConnectionException ce) when (ce.Type == ExceptionErrorType.NotSupported)
                {
                    // Only IsError is set here, so the field stays editable but the file actions
                    // that test IsError are disabled.
                    IsError = true;
                    ErrorTooltip = ce.Message;
                }
                catch (Exception ex)
                {
                    // Any other failure sets both flags, so the field becomes read-only and shows
                    // the error.
                    IsLockError = true;
                    IsError = true;
                    ErrorTooltip = ex.Message;
                }
            }
        }

        public override void Apply(ERPEntity entity, bool isFirst)
        {
            // Captured before base.Apply runs, so the options written below reflect the state on
            // entry.
            var setFlag = ShouldSetVersionFlag;
            base.Apply(entity, isFirst);
            var prop = entity.Properties.FirstOrDefault(p => p.FieldName == this.Field.FieldName);
            if (prop != null)
            {
                if (prop.Options == null)
                    prop.Options = new Dictionary<string, string>();
                // Stored as "True"/"False" strings that CheckFlags turns back into bools with
                // ToBool.
                prop.Options["initCreateVersion"] = setFlag.ToString();
                prop.Options["initUpdateFile"] = UpdateFile.ToString();
                // True only when a version is due because of the change rather than an explicit
                // CreateVersion. Example: CreateVersion false, DokChanged true and
                // CreateVersionOnCreate true give "True".
                prop.Options["docChanged"] = (setFlag && !CreateVersion).ToString();
                prop.Options["isTempFile"] = IsTempFile.ToString();
            }

            // Marks an otherwise unchanged entity as modified when only this field's flags differ,
            // so the flags are saved.
            if (HasChanges && entity.State == EntityState.None)
            {
                entity.State = EntityState.Modified;
            }
        }

        /// <summary>
        /// Does nothing without a FileId. Errors are shown to the user and not rethrown.
        /// </summary>
        public void OpenFile()
        {
            try
            {
                if (FileId != null)
                {
                    Parent.Addon.Connection.OpenFile(HelperService, FileId);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while opening document: {0}", ex.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        public void EditFile()
        {
            try
            {
                if (FileId != null)
                {
                    Parent.Addon.Connection.EditFile(HelperService, FileId);
                    // Editing can check the file out, so the checkout state is refreshed at once.
                    UpdateHasCheckout();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while opening document: {0}", ex.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Only a direct print returns the connection's result. A dialog print, or a missing
        /// FileId, returns true, and any exception returns false.
        /// </summary>
        public bool PrintFile(bool direct = false)
        {
            try
            {
                if (FileId != null)
                {
                    if (direct)
                        return Parent.Addon.Connection.PrintFileDirect(HelperService, FileId);
                    else
                        Parent.Addon.Connection.PrintFile(HelperService, FileId);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while printing document: {0}", ex.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the field config has no entry for the name.
        /// </summary>
        FileDataInfo GetFileConfig(string name)
        {
            if (Field.Config.ContainsKey(name))
                return Parent.GetFileFromDMSLink(Field.Config[name]);
            else
                return null;
        }

        protected ISMEHelperService HelperService => Parent.Model.HelperService;

        #region IDocumentValueModel Members
        public string ErrorTooltip
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }
        public bool IsLocked
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsLockError
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsError
        {
            get { return GetValue<bool>(); }
            // Many Can* members depend on IsError, so a real change raises PropertyChanged for
            // every property.
            set { if (SetValue(value)) RaisePropertiesChanged(null); }
        }

        public override bool IsReadOnly => base.IsReadOnly || IsLocked || IsLockError;

        public string FileName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FileId
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The setter returns before the file name is resolved unless the model sets NoAsyncLoad,
        /// in which case it blocks until the load task ends.
        /// </summary>
        public override string Value
        {
            set
            {
                var task = SetValueAsync(value);
                if(Parent.Model.NoAsyncLoad)
                    task.Wait();
            }
        }
        /// <summary>
        /// The error is cleared first because the load task started by UpdateFileName may set it
        /// again.
        /// </summary>
        public Task SetValueAsync(string value)
        {
            base.Value = value;
            IsError = false;
            ErrorTooltip = String.Empty;
            return UpdateFileName();
        }
        /// <summary>
        /// The setter unhooks the previous item and disposes it only if it is a different
        /// IDisposable instance. FileId follows the item's Id, so a null item also clears FileId.
        /// </summary>
        MelnoTec.DMS.ClientPlugin.API.IDMSSystemItem Item
        {
            get { return m_item; }
            set
            {
                if (m_item != null)
                {
                    EntityPropertyList.RemoveHandler<INotifyPropertyChanged, PropertyChangedEventArgs>(m_item, "PropertyChanged",
                                                                                  ItemPropertyChanged);
                    if (m_item != value && m_item is IDisposable)
                        ((IDisposable)m_item).Dispose();
                }
                m_item = value;
                FileId = m_item?.Id;
                if (m_item != null)
                {
                    EntityPropertyList.AddHandler<INotifyPropertyChanged, PropertyChangedEventArgs>(m_item, "PropertyChanged",
                                                                              ItemPropertyChanged);
                }

                UpdateFileNameByItem(false);
            }
        }

        /// <summary>
        /// Passes true so the refresh is queued on the parent's dispatcher instead of running on
        /// the thread that raised the event.
        /// </summary>
        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateFileNameByItem(true);
        }

        /// <summary>
        /// Also stores a freshly built DMS link under the "DmsLink" property name; failures are
        /// only logged.
        /// </summary>
        void UpdateFileNameByItemInternal()
        {
            try
            {
                if (m_item != null)
                {
                    FileName = m_item.Name;
                    var dmsLink = DMSHelper.CreateDMSLink(Parent.Addon.Connection, m_item.Id, m_item.Name);
                    SetValue(dmsLink, "DmsLink");
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Skips items with an empty name, or with a name equal to the current FileName, so
        /// repeated notifications do not rewrite the link.
        /// </summary>
        void UpdateFileNameByItem(bool async)
        {
            if (m_item != null
                && !string.IsNullOrEmpty(m_item.Name) &&
                m_item.Name != FileName)
            {
                if (async)
                    Parent?.Dispatcher.BeginInvoke(UpdateFileNameByItemInternal);
                else
                    UpdateFileNameByItemInternal();
            }

        }

        /// <summary>
        /// Starts a load if none has been started, blocks until it finishes, then asks the item to
        /// load fully. Because this blocks, the Script* checks that call it can stall their caller.
        /// The re-entry into UpdateFileName takes the same monitor, which C# allows on the owning
        /// thread.
        /// </summary>
        void EnsureItemLoaded()
        {
            lock (m_lockObj)
            {
                try
                {
                    if (m_loadTask == null)
                        UpdateFileName();
                    m_loadTask?.Wait();
                    Item?.EnforceFullLoad();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Each call replaces m_loadTask; an earlier task is not cancelled and keeps running.
        /// </summary>
        Task UpdateFileName()
        {
            lock (m_lockObj)
            {
                m_loadTask = Task.Run(async () =>
                 {
                     await UpdateFileNameInternal();
                 });
                return m_loadTask;
            }
        }

        /// <summary>
        /// isError stays null when nothing valid was resolved, and then name and id are cleared.
        /// false keeps them. A resolved id with a missing item sets IsError and the tooltip but
        /// leaves isError null, so FileName and FileId are cleared as well.
        /// </summary>
        async Task UpdateFileNameInternal()
        {
            bool? isError = null;
            try
            {
                if (!string.IsNullOrEmpty(Value))
                {
                    string link, fileId;
                    DMSHelper.GetLinkParts(Parent.Addon.Connection, Value, out link, out fileId);

                    if (!string.IsNullOrEmpty(link))
                    {
                        // Takes the last non-empty segment split on '/' or '\\'. Example:
                        // "docs/sub/a.pdf" gives "a.pdf", and "docs/sub/" gives "sub".
                        FileName = link.Split('/', '\\').LastOrDefault(s => !string.IsNullOrEmpty(s));
                    }
                    if (fileId != null)
                    {
                        Item = await Helper.MelveVo.GetItemAsync(fileId);
                        if (Item == null)
                        {
                            IsError = true;
                            ErrorTooltip = tr._("File not found");
                        }
                        else
                            isError = false;
                    }
                    else if (Value.StartsWith(DMSUploadHelper.DMSLinkToUploadTemporaryFile))
                        isError = false;
                }
                if (isError == true)
                {
                    Item = null;
                }
                else if (isError == null)
                {
                    FileName = null;
                    FileId = null;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Setting CreateFile false may call ResetFile again for a temporary upload value. That
        /// nested call ends at once because m_createFile is already false. The lock moves from the
        /// old value to the now empty one, and the snapshots are cleared, so HasChanges then
        /// depends on base.HasChanges.
        /// </summary>
        public void ResetFile()
        {
            UpdateFile = false;
            CreateVersion = false;
            CreateFile = false;
            IsTempFile = false;

            var oldValue = Value;
            Value = null;

            m_docChanged = m_initUpdateFile = m_initCreateVersion = false;
            Parent.Model.LockDict.SwitchLock(oldValue, Value);
        }

        /// <summary>
        /// The OCR callback flag from the shared DocumentConfig is passed to the model's
        /// PerformOcr.
        /// </summary>
        public void PerformOCR(bool ask)
        {
           Parent.Model.PerformOcr(Field.FieldName, DocumentConfig.HasOcrCallback, ask);
        }

        /// <summary>
        /// The template is read from the key Template + "File". On failure a message is shown and
        /// null is returned, which DoCreateFile treats as having no template name.
        /// </summary>
        protected string GetInitFilename(string originalFilename, string extension,
          Dictionary<string, string> cfgDict)
        {
            try
            {
                return Helper.PostprocessFilenameTemplate(cfgDict.GetStringValue(EntityFieldConfiguration.Template + "File"),
                  originalFilename, extension);
            }
            catch (Exception ex)
            {
                HelperService.Show(tr._("Error while acquiring initialize filename"), tr._("Error"),
                  MessageBoxButton.OK, MessageBoxImage.Hand);
                Logging.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Throws when the link has no file id or the item cannot be found. The stored value is
        /// "name|id", it is set synchronously, and the lock is moved afterwards.
        /// </summary>
        public void SetFile(string link)
        {
            string fileId, name;
            DMSHelper.SplitDMSLink(Parent.Addon.Connection, link, out fileId, out name);
            if (fileId == null) throw new Exception(tr._("Invalid link: The documented file is missing."));
            var item = Parent.GetFileFromDMSLink(link);
            if (item == null)
                throw new Exception(tr._("The file ‘{0}’ does not exist", link));
            link = fileId;

            var oldValue = Value;
            SetValueAsync($"{item.Name}|{link}").Wait();
            Parent.Model.LockDict.SwitchLock(oldValue, Value);
            CreateVersion = UpdateFile = false;
        }
        #endregion

        /// <summary>
        /// Example: CreateVersion false, a changed document and CreateVersionOnCreate true give
        /// true; with CreateVersionOnCreate false they give false.
        /// </summary>
        bool ShouldSetVersionFlag => CreateVersion || (DokChanged && DocumentConfig.CreateVersionOnCreate);
        bool DokChanged => base.HasChanges || m_docChanged;

        public bool CreateVersion
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsTempFile
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool UpdateFile
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Setting true runs DoCreateFile, so CreateFile stays false if creation fails or the user
        /// cancels. Setting false resets a pending temporary upload value. The Script*
        /// notifications are raised even when the value is unchanged.
        /// </summary>
        public bool CreateFile
        {
            get { return m_createFile; }
            set
            {
                if (m_createFile != value)
                {
                    if (value)
                        m_createFile = DoCreateFile();
                    else
                    {
                        m_createFile = value;
                        if (!string.IsNullOrEmpty(Value) && Value.StartsWith(DMSUploadHelper.DMSLinkToUploadTemporaryFile))
                            ResetFile();
                    }
                    RaisePropertyChanged();
                }
                RaisePropertiesChanged(nameof(ScriptCanCreateFile), nameof(ScriptCanEditFile), nameof(ScriptCanUpdateFile));

            }
        }

        /// <summary>
        /// Flag changes count as changes even when the link value itself is unchanged.
        /// </summary>
        public override bool HasChanges { get { return UpdateFile != m_initUpdateFile || CreateVersion != m_initCreateVersion || base.HasChanges; } }

        /// <summary>
        /// With temporary upload support, the value is emptied and the file is marked for upload
        /// without a dialog. Otherwise the field config is refreshed against the current modified
        /// entity, and the user picks a save location for the template copy.
        /// </summary>
        bool DoCreateFile()
        {
            try
            {
                if (DMSUploadHelper.IsTempUploadSupported(Parent.Addon.Connection))
                {
                    Value = string.Empty;
                    CreateVersion = false;
                    UpdateFile = true;
                    IsTempFile = true;
                    return true;
                }
                else
                {
                    var entity = Parent.GetModifiedEntity(true);
                    var cfg = Parent.Addon.ERPConnection.UpdateDialogFieldConfig(RefPath, Field.FieldName, entity);

                    string targetLocationId = ERPItemHelper.GetRootDirId(Parent.Addon, Parent.Model.DialogConfig, cfg);
                    string extension = string.Empty;
                    if (DocumentConfig.TemplateFile?.Name != null)
                    {
                        try
                        {
                            extension = Path.GetExtension(DocumentConfig.TemplateFile.Name);
                        }
                        catch { }
                        // When KeepTemplateExtension is set, the configured TemplateFileExtension
                        // replaces the extension taken from the template.
                        if (Field.Config.GetStringValue(EntityFieldConfiguration.KeepTemplateExtension).ToBool())
                            extension = Field.Config.GetStringValue(EntityFieldConfiguration.TemplateFileExtension);
                    }

                    var initFilename = GetInitFilename(Path.GetFileNameWithoutExtension(DocumentConfig.TemplateFile?.Name ?? string.Empty), extension, cfg);
                    var initName = string.IsNullOrEmpty(initFilename)
                              ? tr._("Neue Datei") + extension
                              : initFilename;
                    if (DocumentConfig.TemplateFile != null)
                    {
                        var targetLocLink = targetLocationId == null ? null : MelnoTec.DMS.ClientPlugin.Base.DMSLinkHelper.CreateLink(Parent.Addon.Connection, targetLocationId);

                        var oldValue = Value;
                        var newValue = DMSUploadHelper.PickFileForSaving(Parent.Model.HelperService, targetLocationId, initName, targetLocLink,
                                                                    Parent.Addon.Connection, string.IsNullOrEmpty(initFilename));
                        if (newValue != null)
                        {
                            // The lock is moved before the value changes, while oldValue still
                            // names the previous file.
                            Parent.Model.LockDict.SwitchLock(oldValue, newValue);
                            Value = newValue;
                            CreateVersion = UpdateFile = false;
                        }
                        return !string.IsNullOrEmpty(newValue);
                    }
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while creating document: {0}", ex.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Requires a live connection with a ConnectionLink and excludes report templates.
        /// </summary>
        public virtual bool CanSelectFile()
        {
            return !IsReadOnly && IsConnected() && Parent.Addon.Connection.ConnectionLink != null && !DocumentConfig.IsReportTemplate;
        }

        /// <summary>
        /// A pending create cannot be reset through this command; it is cleared by setting
        /// CreateFile false.
        /// </summary>
        public bool CanResetFile()
        {
            return !IsReadOnly && !string.IsNullOrEmpty(Value) && !this.CreateFile;
        }

        /// <summary>
        /// Blocks until the item is loaded, because CanOpenFile depends on Item.
        /// </summary>
        public bool ScriptCanOpenFile()
        {
            EnsureItemLoaded();
            return CanOpenFile();
        }

        public bool CanOpenFile()
        {
            return !IsError && !string.IsNullOrEmpty(Value) && !IsError
                && !this.CreateFile && (Item?.CanOpen ?? false);
        }
       
        public bool CanPrintFile()
        {
            return !IsError && !string.IsNullOrEmpty(Value) && !IsError && !this.CreateFile && (Item?.CanOpen ?? false);
        }

        public bool ScriptCanCreateFile {
            get
            {
                EnsureItemLoaded();
                return CanCreateFile;
            }
        }

        /// <summary>
        /// Allowed when there is no value, when the current link is in error, or when a create is
        /// already pending.
        /// </summary>
        public virtual bool CanCreateFile
        {
            get { return !IsReadOnly && IsConnected() && DocumentConfig.HasTemplate && (string.IsNullOrEmpty(Value) || IsError || this.CreateFile); }
        }

        public bool ScriptCanUpdateFile
        {
            get
            {
                EnsureItemLoaded();
                return CanUpdateFile;
            }
        }
        /// <summary>
        /// Needs a resolved FileId and an item that allows both edit and open; it is excluded when
        /// the config creates on save.
        /// </summary>
        public virtual bool CanUpdateFile
        {
            get { return !IsReadOnly && !DocumentConfig.CreateOnSave && IsConnected() && !string.IsNullOrEmpty(FileId) && 
                                                DocumentConfig.HasTemplate && !IsError && (Item?.CanEdit ?? false) &&
                                                (Item?.CanOpen ?? false); }
        }

        public bool ScriptCanCreateVersion
        {
            get
            {
                EnsureItemLoaded();
                return CanCreateVersion;
            }
        }
        /// <summary>
        /// Excluded when a version is created automatically on save, or on create after a change,
        /// so the manual flag does not duplicate the automatic one.
        /// </summary>
        public virtual bool CanCreateVersion
        {
            get
            {
                return !IsReadOnly && !DocumentConfig.CreateVersionOnSave && IsConnected() && (!string.IsNullOrEmpty(FileId) || CreateFile)
                    && !IsError && (!DocumentConfig.CreateVersionOnCreate || !DokChanged)
                    && (Item?.CanOpen ?? false) && (Item?.CanEdit ?? false);
            }
        }

        /// <summary>
        /// Returns false here; derived classes may override it.
        /// </summary>
        public virtual bool SendMailScript()
        {
            return false;
        }

        public virtual bool CanSendMailScript
        {
            get { return false; }
        }
        /// <summary>
        /// True only if an active barcode scan profile targets this field and has a non-empty
        /// regex; with no profiles it is false.
        /// </summary>
        public virtual bool CanPrintBarcode()
        {
            return !IsReadOnly && (Parent.Model.ScanProfiles?.Any(sp => sp.IsBarcodeProfile &&
                sp.Configs.Any(sc => sc.IsActive && sc.Field.FieldName == Field.FieldName &&
                !string.IsNullOrEmpty(sc.BarcodeRegex))) ?? false);
        }

        public virtual bool ScriptCanPerformOCR()
        {
            EnsureItemLoaded();
            return CanPerformOCR();
        }

        /// <summary>
        /// A field with an OCR callback can run OCR only in the root model. The file must be a PDF
        /// by extension, compared case-insensitively.
        /// </summary>
        public virtual bool CanPerformOCR()
        {
            return !(DocumentConfig.HasOcrCallback && !Parent.Model.IsRootModel) && DocumentConfig.CanOcr
                                                    && !IsReadOnly && !IsError && !string.IsNullOrEmpty(Value) && !DocumentConfig.IsReportTemplate && !CreateFile
                                                    && !string.IsNullOrEmpty(FileName) && FileName.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)
                                                    && (Item?.CanOpen ?? false) && (Item?.CanEdit ?? false);
        }

        public virtual bool CanUploadFile()
        {
            return !IsReadOnly && IsConnected() && !DocumentConfig.IsReportTemplate;
        }

        public virtual bool ScriptCanEditFile()
        {
            EnsureItemLoaded();
            return CanEditFile();
        }
        /// <summary>
        /// Unlike the other checks it does not test IsReadOnly or the connection; only IsLocked
        /// blocks it.
        /// </summary>
        public virtual bool CanEditFile()
        {
            return !IsError && !IsLocked && !string.IsNullOrEmpty(Value)
                && !DocumentConfig.IsReportTemplate && !CreateFile
                && (Item?.CanOpen ?? false) && (Item?.CanEdit ?? false);
        }

        /// <summary>
        /// A missing connection counts as disconnected.
        /// </summary>
        protected bool IsConnected()
        {
            var conn = this.Parent.Addon.Connection;
            if (conn == null)
                return false;
            return conn.Status == MelnoTec.DMS.App.Connect.ConnectionStatus.Connected;
        }

        public ICommand ScriptOpenFileCommand { get; private set; }
        public ICommand ScriptEditFileCommand { get; private set; }
        public ICommand ScriptPerformOcrCommand { get; private set; }
        public ICommand ScriptSendMailCommand { get; private set; }


        public ICommand ResetCommand { get; private set; }



        public bool CanPrintFileScript
        {
            get
            {
                EnsureItemLoaded();
                return CanPrintFile();
            }
        }

        /// <summary>
        /// Marshals to the helper service's thread dispatcher when called from another thread, and
        /// returns the direct print result.
        /// </summary>
        public bool PrintFileScript()
        {
            if (Parent.Model.HelperService?.ThreadDispatcher?.CheckAccess() == false)
                return Parent.Model.HelperService.ThreadDispatcher.Invoke(() => this.PrintFile(true));
            else
                return PrintFile(true);
        }

        public virtual bool ScriptCanAssignFile => CanSelectFile();

        public void StopCheckoutScript() => StopCheckout();

        public bool CanStopCheckoutScript()
        {
            return HasCheckout;
        }

        /// <summary>
        /// Refreshes first so no stop is sent for a file that is not checked out, and refreshes
        /// again afterwards even when the stop failed.
        /// </summary>
        public void StopCheckout()
        {
            UpdateHasCheckout();
            if (!HasCheckout)
                return;
            try
            {
                Parent.Addon.Connection.StopCheckout(FileId);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error while stopping checkout: {0}", ex.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
            UpdateHasCheckout();
        }

        public bool HasCheckout { get; private set; }

        /// <summary>
        /// A null FileId or a failed query counts as no checkout. Then PropertyChanged is raised
        /// for every property.
        /// </summary>
        public void UpdateHasCheckout()
        {
            bool val = false;
            if (FileId != null)
            {
                try
                {
                    val = Parent.Addon.Connection.HasCheckout(FileId);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    val = false;
                }
            }
            HasCheckout = val;
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// Setting Item to null unhooks and disposes the current item. Errors are only logged, so
        /// base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                EntityPropertyList.RemoveHandler<MelnoTec.DMS.ClientPlugin.Base.MelveVoConnection, MelnoTec.DMS.App.Connect.ItemNotificationEventArgs>(Parent.Addon?.Connection, "ItemLockChanged", Connection_ItemLockChanged);
                Item = null;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            base.Dispose(disposing);
        }


    }
}
