/*
 * Presents one ERP dialog field that holds a document link as a single view model over the
 * per-entity value models of every entity being edited, so one edit can apply to several entities
 * at once. Reload collects each EntityDocumentValueModel for this field into m_values and listens
 * to their changes; most Can predicates require every value model to agree, and actions either fan
 * out to all of them or act on the first one when HasEqualValues holds. Setting Value starts a
 * background lookup of the linked DMS item in m_getBaseItem, which the attachment getters and
 * StartDrag read later. New documents arrive through a file dialog, the DMS picker or drag and
 * drop, and are uploaded either as a temporary upload or directly into a root directory derived
 * from the entity. The resulting link becomes Value, and the parent's lock moves from the old link
 * to the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Field-level model that merges the document values of all edited entities; interactive
    /// commands and script commands are kept apart so each can use its own enable rules.
    /// </summary>
    internal class EntityDocumentPropertymodel: PrimitiveProperty<ERPEntityStringProperty, string>, Scripting.IDocumentValueModel
    {
        #region Members

        /// <summary>
        /// One value model per parent value that holds an EntityDocumentValueModel under
        /// Field.FieldName, rebuilt on every Reload; many members read it without a null check and
        /// rely on Reload having run in the constructor.
        /// </summary>
        private EntityDocumentValueModel[] m_values;
        /// <summary>
        /// Configuration of the first value model, or a default instance when there is none;
        /// CanSelectFile and the edit checks read IsReportTemplate from it.
        /// </summary>
        private DocumentConfig m_docConfig;
        /// <summary>
        /// Latest background lookup of the DMS item behind Value; it is replaced on every Value
        /// assignment, on Reload and after a drag disposes the item, so readers copy the reference
        /// first and then act on that one task.
        /// </summary>
        private Task<IDMSSystemItem> m_getBaseItem;
        /// <summary>
        /// Id last passed to StartDrag; m_dndIdBytes holds its encoded form, which is left empty
        /// when there is no id or when the encoded id is too long.
        /// </summary>
        private string m_dndId;
        private byte[] m_dndIdBytes;

        #endregion

        #region Constructor

        /// <summary>
        /// Name of the custom data format under which the drag id travels with the dragged item;
        /// DragEnter reads it back to recognise a drag that came from a given source.
        /// </summary>
        private static readonly string m_dndDataId = "{ab0b9c67-5db2-43ff-be2d-7f8ef84c006d}";
        /// <summary>
        /// Encoding used both to write and to read the drag id, so the two sides produce the same
        /// string.
        /// </summary>
        private static readonly string m_dndDataEncoding = "utf-8";
        /// <summary>
        /// Byte limit for the encoded drag id, checked when writing (longer ids are dropped) and
        /// when reading (larger payloads are ignored).
        /// </summary>
        private static readonly int m_dndDataMaxLength = 64;

        /// <summary>
        /// Builds every command once, then loads the values; the save command reuses CanOpenFile,
        /// so saving a local copy is enabled under the same conditions as opening.
        /// </summary>
        public EntityDocumentPropertymodel(Models.EntityPropertyList parent, ERPDialogField field) : base(parent, field, null, null)
        {
            this.SelectFileCommand = new DelegateCommand(new Action(this.SelectFile), new Func<bool>(this.CanSelectFile), null);
            this.UploadFileCommand = new DelegateCommand(new Action(this.UploadFile), new Func<bool>(this.CanUploadFile), null);
            this.ResetFileCommand = new DelegateCommand(new Action(this.ResetFile), new Func<bool>(this.CanResetFile), null);
            this.OpenFileCommand = new DelegateCommand(new Action(this.OpenFile), new Func<bool>(this.CanOpenFile), null);
            this.SaveFileCommand = new DelegateCommand(new Action(this.SaveFile), new Func<bool>(this.CanOpenFile), null);
            // PrintFile has an optional parameter and a bool result, so a lambda adapts it to
            // Action; the interactive command prints with direct left false.
            this.PrintFileCommand = new DelegateCommand(new Action(() => PrintFile()), new Func<bool>(this.CanPrintFile), null);
            this.EditFileCommand = new DelegateCommand(new Action(this.EditFile), new Func<bool>(this.CanEditFile), null);
            this.StopCheckoutCommand = new DelegateCommand(new Action(this.StopCheckout), new Func<bool>(this.CanStopCheckout), null);
            this.SendMailCommand = new DelegateCommand(new Action(() => this.SendMail()), new Func<bool>(this.CanSendMail), null);
            this.PrintBarcodeCommand = new DelegateCommand(new Action(this.PrintBarcode), new Func<bool>(this.CanPrintBarcode), null);
            // The interactive OCR command passes ask as true, while the script variant below
            // passes false.
            this.PerformOCRCommand = new DelegateCommand(new Action(() => this.PerformOCR(true)), new Func<bool>(this.CanPerformOCR), null);
            
            // Scripting
            this.ScriptOpenFileCommand = new DelegateCommand(new Action(this.OpenFile), new Func<bool>(this.ScriptCanOpenFile), null);
            this.ScriptEditFileCommand = new DelegateCommand(new Action(this.EditFile), new Func<bool>(this.ScriptCanEditFile), null);
            this.ResetCommand = new DelegateCommand(new Action(this.ResetFile), new Func<bool>(this.CanResetFile), null);
            this.ScriptPerformOcrCommand = new DelegateCommand(new Action(() => this.PerformOCR(false)), new Func<bool>(this.ScriptCanPerformOCR), null);
            
            // Runs last so that m_values and m_docConfig exist before any command queries its
            // predicate.
            this.Reload();
        }

        #endregion

        /// <summary>
        /// Raised after every Value assignment, including one that clears the value.
        /// </summary>
        public event EventHandler ValidationNeeded;

        public override string Value
        {
            set
            {
                // The base stores the value first; an empty value then clears the file state on
                // every value model, listeners are told to revalidate, and only then does the
                // lookup restart, so it reads the new value.
                base.Value = value;

                if (string.IsNullOrEmpty(value)) {
                    this.ResetFile();
                }

                this.ValidationNeeded?.Invoke(this, EventArgs.Empty);
                // The previous lookup is not awaited or cancelled, only replaced; readers that
                // copied the older task still finish with it.
                m_getBaseItem = Task.Run(() => this.GetBaseItem());
            }
        }
        /// <summary>
        /// Runs on a pool thread: it takes the id part of Value through GetLinkParts, fetches the
        /// item, forces a full load and then tells the UI thread that CanPrintFileScript and
        /// DisplayFileName may have changed. It returns null for an empty Value and for any
        /// exception, which is logged, so a completed task can still hold null.
        /// </summary>
        private async Task<IDMSSystemItem> GetBaseItem()
        {
            try {
                if (!string.IsNullOrEmpty(this.Value)) {
                    DMSHelper.GetLinkParts(this.Parent.Addon.Connection, this.Value, out _, out var id);
                    var baseItem = await Helper.MelveVo.GetItemAsync(id).ConfigureAwait(false);
                    baseItem.EnforceFullLoad();
                    // Posted with BeginInvoke because this code runs off the UI thread; when there
                    // is no helper service, the notification is skipped.
                    this.HelperService?.ThreadDispatcher.BeginInvoke(new Action(() => { RaisePropertiesChanged("CanPrintFileScript"); RaisePropertiesChanged("DisplayFileName"); }));
                    return baseItem;
                }
            } catch (Exception e) {
                Logging.WriteException(e);
            }
            return null;
        }

        /// <summary>
        /// Blocks the caller for at most one second while the lookup finishes; if it is still
        /// running after that, the result is null rather than a longer wait. A finished lookup
        /// turns the item's PDF attachment link into an id through LinkToId.
        /// </summary>
        public string PdfAttachmentId
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Value))
                {
                    var getBaseItem = m_getBaseItem;
                    // Copied into a local first, so a concurrent Value assignment cannot swap the
                    // task between the completion check and reading the result.
                    if (getBaseItem?.IsCompleted == false)
                    {
                        // Wait returns false on timeout; the IsCompleted check below decides
                        // whether the result is used.
                        getBaseItem.Wait(1000);
                    }
                    if (getBaseItem?.IsCompleted == true)
                    {
                        // Result can be null when the lookup failed or Value was empty, and the
                        // null-conditional call passes that null on to LinkToId.
                        return DMSHelper.LinkToId(this.Parent.Addon.Connection, getBaseItem.Result?.PdfAttachmentLink, this.Parent.Addon.ERPConnection);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Same one-second wait as PdfAttachmentId, but for the attachment of the requested type.
        /// </summary>
        public string GetAdditionalAttachmentId(AttachmentType type)
        {
            if (!string.IsNullOrEmpty(this.Value))
            {
                var getBaseItem = m_getBaseItem;
                if (getBaseItem?.IsCompleted == false)
                {
                    getBaseItem.Wait(1000);
                }
                if (getBaseItem?.IsCompleted == true)
                {
                    return DMSHelper.LinkToId(this.Parent.Addon.Connection, getBaseItem.Result?.GetAttachmentLink(type), this.Parent.Addon.ERPConnection);
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a drag only if the lookup has already finished and the item can be opened; unlike
        /// the attachment getters it never waits, so a drag begun right after Value changed does
        /// nothing. The drag itself is posted to the UI thread.
        /// </summary>
        public void StartDrag(string dndId = null)
        {
            if (!string.IsNullOrEmpty(this.Value))
            {
                if (m_getBaseItem?.IsCompleted == true)
                {
                    var getBaseItem = m_getBaseItem;
                    var baseItem = getBaseItem.Result;
                    if (baseItem != null && baseItem.CanOpen)
                    {
                        // The id and its bytes are stored before posting, and the posted action
                        // reads the fields when it runs.
                        UpdateDragDropId(dndId);
                        this.HelperService.ThreadDispatcher.BeginInvoke(new Action(() =>
                        {
                            // With no id a plain drag starts; otherwise the encoded id is attached
                            // under m_dndDataId so that DragEnter on the source can recognise its
                            // own item.
                            if (string.IsNullOrEmpty(m_dndId)) {
                                Helper.MelveVo.StartDragAndDrop(this.HelperService, true, new[] { baseItem });
                            }
                            else {
                                Helper.MelveVo.StartDragAndDrop(this.HelperService, true, new Dictionary<string, byte[]> { { m_dndDataId, m_dndIdBytes } }, new[] { baseItem });
                            }

                            // The item is disposed after the drag call returns. This also disposes
                            // the instance held in the completed m_getBaseItem task, so the lookup
                            // is started again for later readers.
                            if (baseItem is IDisposable disposable) {
                                disposable.Dispose();
                                // The lookup restarts only if no other assignment has replaced the
                                // task in the meantime, so a newer lookup is never overwritten by
                                // this one.
                                if (ReferenceEquals(m_getBaseItem, getBaseItem)) {
                                    m_getBaseItem = Task.Run(() => this.GetBaseItem());
                                }
                            }
                        }));                        
                    }
                }
            }
        }

        /// <summary>
        /// True when any of the create, select, upload, reset, open, edit, mail, barcode, update or
        /// version actions could run; print, OCR and stop checkout are not part of it.
        /// UpdateReadOnly re-raises it because most of these predicates depend on IsReadOnly.
        /// </summary>
        public bool HasAction { get => CanCreateFile || CanSelectFile() || CanUploadFile() || CanResetFile() || CanOpenFile() || CanEditFile() || CanSendMail() || CanPrintBarcode() || CanUpdateFile || CanCreateVersion; }

        /// <summary>
        /// Acts only when all entities hold the same document, letting the first value model stand
        /// for all of them; checkout state is refreshed afterwards so HasCheckout and
        /// CanStopCheckoutScript re-raise.
        /// </summary>
        public void EditFile()
        {
            this.ClosePopup();
            if(this.HasEqualValues)
            {
                this.m_values.FirstOrDefault()?.EditFile();
            }
            this.UpdateHasCheckout();
        }

        /// <summary>
        /// Unlike EditFile this ignores HasEqualValues and ends the checkout on every value model.
        /// </summary>
        public void StopCheckout()
        {
            this.ClosePopup();
            foreach (var entityDocumentValueModel in this.m_values)
            {
                entityDocumentValueModel.StopCheckout();
            }
        }

        /// <summary>
        /// Detaches the old value models before the base reload, rebuilds m_values and m_docConfig,
        /// reattaches, refreshes checkout state and restarts the lookup; detaching first keeps
        /// models that survive the reload from being subscribed twice.
        /// </summary>
        public override void Reload()
        {
            if (this.m_values != null)
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values) {
                    // PropertyChangedEventManager holds weak subscriptions, and the empty property
                    // name covers every property of the value model.
                    PropertyChangedEventManager.RemoveHandler(entityDocumentValueModel, this.ValuePropertyChanged, string.Empty);
                }
            }
            base.Reload();
            // Values that hold another type under this field name are dropped by OfType; when none
            // remain, the result is an empty array, never null.
            this.m_values = (from c in this.Parent.Values.Select(c => c.Values[Field.FieldName]).OfType<EntityDocumentValueModel>()
                                 select c).ToArray<EntityDocumentValueModel>();
            // With no value models, a default DocumentConfig is used so IsReportTemplate can still
            // be read.
            this.m_docConfig = this.m_values.FirstOrDefault()?.DocumentConfig ?? new DocumentConfig();
            if (this.m_values != null)
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel2 in this.m_values) {
                    PropertyChangedEventManager.AddHandler(entityDocumentValueModel2, this.ValuePropertyChanged, string.Empty);
                }
            }
            this.UpdateHasCheckout();
            this.RaisePropertyChanged();
            // Restarted here as well because Reload can change Value without going through the
            // setter.
            this.m_getBaseItem = Task.Run(() => this.GetBaseItem());
        }

        public override void UpdateReadOnly()
        {
            base.UpdateReadOnly();
            this.RaisePropertyChanged("HasAction");
        }

        /// <summary>
        /// Any change in any value model is forwarded as a property change on this field model, so
        /// bound views re-read the merged state.
        /// </summary>
        private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged();
        }

        /// <summary>
        /// Downloads the first value model's file to a local path the user picks, and only when all
        /// entities hold the same document and a FileId exists; otherwise it silently does nothing.
        /// The starting folder is remembered per connection URI under the key
        /// "&lt;SourceId&gt;_SaveDialogPath", and any error is logged and shown.
        /// </summary>
        private void SaveFile()
        {
            this.ClosePopup();
            try
            {
                if (this.HasEqualValues)
                {
                    if (((this.m_values != null) ? this.m_values.FirstOrDefault<EntityDocumentValueModel>() : null)?.FileId != null)
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.FileName = this.FileName;
                        saveFileDialog.Filter = tr._("All files") + "|*.*";
                        string connectionUri = this.Parent.Addon.Connection.URI.ToString();
                        string key = this.Parent.Model.SourceId.ToString() + "_SaveDialogPath";
                        string saveFolder = ConfigHelper.GetConfiguration(connectionUri, key);
                        saveFileDialog.InitialDirectory = saveFolder;
                        bool? dialogResult = saveFileDialog.ShowDialog();
                        if (dialogResult.GetValueOrDefault())
                        {
                            using (FileStream fileStream = File.Create(saveFileDialog.FileName))
                            {
                                // Asks the connection for the file info of that single FileId;
                                // null means the server did not return it.
                                FileDataInfo fileDataInfo = (from c in this.Parent.Addon.Connection.GetFiles(new string[]
                                    {
                                        this.m_values.FirstOrDefault<EntityDocumentValueModel>().FileId
                                    })
                                    select c).FirstOrDefault<FileDataInfo>();
                                if (fileDataInfo == null)
                                {
                                    this.HelperService.ShowMessage(tr._("Die Datei konnte nicht gefunden werden."), tr._("Information"), MessageButton.OK, MessageIcon.Hand);
                                    return;
                                }
                                else
                                {
                                    this.Parent.Addon.Connection.DownloadToStream(fileDataInfo, fileStream);
                                    saveFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                                    // The folder is stored only after a successful download, so a
                                    // cancelled or failed save keeps the previously remembered
                                    // folder.
                                    ConfigHelper.SetConfiguration(connectionUri, key, saveFolder);
                                }
                            }
                            // Shown after the using block has closed the file, so the saved data
                            // is complete on disk by then.
                            this.HelperService.ShowMessage(tr._("Die Datei wurde erfolgreich gespeichert."), tr._("Information"), MessageButton.OK, MessageIcon.Asterisk);
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                this.HelperService.ShowMessage(string.Format(tr._("Beim Speichern der Datei ist ein Fehler aufgetreten.{0}{0}Das Speichern der Datei wurde abgebrochen."), ex.Unwrap().Message), tr._("Fehler"), MessageButton.OK, MessageIcon.Hand);
            }
        }

        /// <summary>
        /// Opens through the first value model only when all entities share the document; with
        /// differing values nothing happens.
        /// </summary>
        public void OpenFile()
        {
            this.ClosePopup();
            if(this.HasEqualValues)
            {
                this.m_values.FirstOrDefault()?.OpenFile();
                    
            }
        }

        /// <summary>
        /// Prints through the first value model when the values agree and CanPrintFile allows it,
        /// returning that model's result, or false if there is none; direct is passed through
        /// unchanged.
        /// </summary>
        public bool PrintFile(bool direct = false)
        {
            this.ClosePopup();
            try {
                if (this.HasEqualValues && CanPrintFile()) {
                    return this.m_values.FirstOrDefault()?.PrintFile(direct) ?? false;
                }
            } catch (Exception e) {
                Logging.WriteException(e);
                this.HelperService.Show(string.Format(tr._("Beim Drucken der Datei ist ein Fehler aufgetreten.{0}{0}Das Drucken der Datei wurde abgebrochen."), e.Unwrap().Message), tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return true;
        }

        /// <summary>
        /// Taken from the parent's model on each access; used for messages, hosted dialogs and
        /// UI-thread dispatching.
        /// </summary>
        protected ISMEHelperService HelperService => this.Parent.Model.HelperService;

        /// <summary>
        /// Resolved through GetService on every access, and UploadFile reads it twice, once for
        /// ShowDialog and once for File.
        /// </summary>
        private IOpenFileDialogService OpenFileDialog => this.GetService<IOpenFileDialogService>();

        /// <summary>
        /// Sets the drop effect. A drop is refused when MultiEditDocuments is configured and more
        /// than one entity is edited (the same rule that makes GetRootDir throw), when the field is
        /// read-only, or when the drag carries the given id. Otherwise Copy is allowed only for
        /// exactly one file, looking at FileContents, then FileGroupDescriptorW, then FileDrop; for
        /// example, two files in FileDrop give None.
        /// </summary>
        public void DragEnter(DragEventArgs e, string id = null)
        {
            if(!string.IsNullOrEmpty(this.Field.Config.GetStringValue("MultiEditDocuments", null)) && this.Parent.Values.Length > 1)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if(!this.IsReadOnly)
            {
                // GetDragDropId returns null when the custom format is missing, so an ordinary
                // file drag never matches a non-empty id.
                if (!string.IsNullOrEmpty(id) && string.Equals(id, GetDragDropId(e.Data)))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                // Wraps the drag data so virtual-file formats can be read as OutlookDataFile
                // arrays.
                var outlookData = new OutlookDataObjectWpf(e.Data);
                string[] filenames = null;
                if (e.Data.GetDataPresent("FileContents"))
                {
                    var outlookFiles = (OutlookDataFile[])outlookData.GetData("FileContents");
                    filenames = outlookFiles?.Select(a => a.FileName).ToArray();
                } else if (e.Data.GetDataPresent("FileGroupDescriptorW"))
                {
                    var outlookFiles = (OutlookDataFile[])outlookData.GetData("FileGroupDescriptorW");
                    filenames = outlookFiles?.Select(a => a.FileName).ToArray();
                } else if (e.Data.GetDataPresent(DataFormats.FileDrop)) { 
                    filenames = (string[])e.Data.GetData(DataFormats.FileDrop); 
                }
                if(filenames != null && filenames.Length == 1)
                {
                    e.Effects = DragDropEffects.Copy;
                    return;
                }
            }
            e.Effects = DragDropEffects.None;
        }

        #region POPUP

        /// <summary>
        /// Stored through the base GetValue/SetValue pair; most actions call ClosePopup before
        /// doing their work.
        /// </summary>
        public bool IsPopupOpen
        {
            get => GetValue<bool>(nameof(IsPopupOpen));
            set => SetValue(value, nameof(IsPopupOpen));
        }

        protected void ClosePopup()
        {
            this.IsPopupOpen = false;
        }

        #endregion

        #region VALIDATE
        /// <summary>
        /// A mandatory field fails only when the merged Value is empty and not every value model
        /// reports IsSet; with several entities that each hold their own file, the merged Value can
        /// be empty and the check still passes. A null m_values counts as not set. The result is
        /// also stored in HasValidationError and ValidationErrorMessage.
        /// </summary>
        public override bool Validate(out string message)
        {
            message = string.Empty;
            bool isValid = true;
            if (this.IsMandatory && string.IsNullOrEmpty(this.Value))
            {
                if (!(this.m_values?.All(a => a.IsSet) ?? false))
                {
                    message = tr.P_("Das Feld '{1}' ist ein Pflichtfeld.", "Die folgenden Felder sind Pflichtfelder:\n\t{1}", m_values?.Count() ?? 1, this.DisplayName);
                    isValid = false;
                }
            }
            this.HasValidationError = !isValid;
            this.ValidationErrorMessage = message;
            return isValid;
        }
        #endregion

        #region DRAG AND DROP

        /// <summary>
        /// Does nothing when the id is unchanged. Otherwise it encodes the new id, and if the
        /// result exceeds m_dndDataMaxLength it logs this and keeps empty bytes while m_dndId still
        /// keeps the id; for example, a 70-byte encoded id leaves m_dndIdBytes empty. A null or
        /// empty id also gives empty bytes.
        /// </summary>
        private void UpdateDragDropId(string newId)
        {
            if (string.Equals(m_dndId, newId))
            {
                return;
            }

            var dndIdBytes = new byte[] {};
            if (!string.IsNullOrEmpty(newId))
            {
                dndIdBytes = Encoding.GetEncoding(m_dndDataEncoding).GetBytes(newId.ToCharArray());
                if(dndIdBytes.Length > m_dndDataMaxLength)
                {
                    Logging.WriteDebug("EntityDocumentPropertymodel.UpdateDragDropId: Can not use custom drag&drop format! Data too long. Max length is {0}", m_dndDataMaxLength);
                    dndIdBytes = new byte[] { };
                }
            }
            m_dndId = newId;
            m_dndIdBytes = dndIdBytes;
        }

        /// <summary>
        /// Reads the payload into a fixed buffer of m_dndDataMaxLength bytes and trims the trailing
        /// zero bytes, so a shorter id comes back without padding; payloads that are too long or
        /// are not a MemoryStream give null.
        /// </summary>
        private string GetDragDropId(IDataObject data)
        {
            if (data.GetDataPresent(m_dndDataId)) {
                MemoryStream ms = data.GetData(m_dndDataId) as MemoryStream;
                // The lifted comparison is false when ms is null, so a payload of another type
                // falls through to null.
                if (ms?.Length <= m_dndDataMaxLength) {
                    var result = new byte[m_dndDataMaxLength];
                    ms.Read(result, 0, m_dndDataMaxLength);
                    return Encoding.GetEncoding(m_dndDataEncoding).GetString(result).Trim('\0');
                }
            }
            return null;
        }

        #endregion

        #region DROP

        /// <summary>
        /// Accepts a single file, either as a virtual file (FileGroupDescriptorW is preferred over
        /// FileGroupDescriptor) or as a single path from FileDrop, and wraps it in a stream
        /// provider. A failure to build the provider is logged and the drop is ignored; more than
        /// one file also does nothing. The upload then takes the same two paths as
        /// UploadFileInternal, and on success Value and the lock move to the new link.
        /// </summary>
        public void Drop(DragEventArgs e)
        {
            IStreamProvider stream = null;
            var formats = new[] { "FileGroupDescriptorW", "FileGroupDescriptor" };
            string format = string.Empty;
            foreach (var t in formats)
            {
                if (!e.Data.GetDataPresent(t)) continue;
                format = t;
                break;
            }
            if (!string.IsNullOrWhiteSpace(format))
            {
                var outlookData = new OutlookDataObjectWpf(e.Data);
                var outlookFiles = (OutlookDataFile[])outlookData.GetData(format);
                if (outlookFiles != null && outlookFiles.Length == 1)
                {
                    try
                    {
                        // Index 0 selects the first and only virtual file in the drop.
                        stream = new OutlookStreamProvider(outlookData, 0, outlookFiles.FirstOrDefault());
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (filenames != null && filenames.Length == 1 && !string.IsNullOrWhiteSpace(filenames[0]))
                {
                    try
                    {
                        stream = new FileStreamProvider(filenames[0]);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            if (stream != null)
            {
                var uploadFileName = stream.Filename;
                using (var str = stream.GetStream())
                {
                    bool success = false;
                    string targetId = string.Empty;
                    string oldValue = this.Value;
                    // Temporary-upload path: only the bare file name goes to the server, and the
                    // link is built from the returned upload id and that name.
                    if (DMSUploadHelper.IsTempUploadSupported(this.Parent.Addon.Connection))
                    {
                        string uploadName = Path.GetFileName(uploadFileName);
                        success = DMSUploadHelper.UploadFromStream(str, uploadName, this.Parent.Addon.Connection, out string uploadId);
                        IsTempFile = true;
                        targetId = DMSHelper.CreateDMSLink(this.Parent.Addon.Connection, uploadId, uploadName, false);
                    }
                    else
                    {
                        string rootDir;
                        try
                        {
                            // Can throw under the multi-edit rule; the catch below shows the error
                            // and aborts before anything is uploaded.
                            rootDir = this.GetRootDir();
                        }
                        catch (Exception ex)
                        {
                            ex = ex.Unwrap();
                            this.HelperService.ShowMessage(string.Format(tr._("An error occured during drag & drop upload.{0}{0}{1}"), Environment.NewLine, ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Hand);
                            return;
                        }
                        // A configured UploadFilenameTemplate supplies the name; when none
                        // results, showDialog is passed as true and the dropped file's own name is
                        // used as the proposal.
                        var initName = this.GetInitFilename(Path.GetFileNameWithoutExtension(uploadFileName), Path.GetExtension(uploadFileName));

                        var showDialog = string.IsNullOrEmpty(initName);
                        string uploadName = string.IsNullOrEmpty(initName) ? Path.GetFileName(uploadFileName) : initName;

                        // uploadName is passed by ref, and the link below is built from the name
                        // the helper returns.
                        success = DMSUploadHelper.UploadFromStreamDirect(this.Parent.Model.HelperService, str, rootDir, ref uploadName, null, this.Parent.Addon.Connection, showDialog, false, out string uploadId);
                        targetId = DMSHelper.CreateDMSLink(this.Parent.Addon.Connection, uploadId, uploadName, false);
                        IsTempFile = false;
                    }
                    if (success)
                    {
                        try
                        {
                            // Setting Value runs the whole setter chain, including the validation
                            // event and a new lookup; if that or the lock switch throws, Value is
                            // restored to the old link and the error is shown.
                            this.Value = targetId;
                            this.Parent.LockDict.SwitchLock(oldValue, this.Value);
                        }
                        catch (Exception ex)
                        {
                            ex = ex.Unwrap();
                            this.Value = oldValue;
                            this.HelperService.ShowMessage(string.Format(tr._("An error occured during copy file item.{0}{0}{1}"), Environment.NewLine, ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Hand);
                        }
                    }
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// When all values agree, only the first value model's tooltip is returned and the checks
        /// below are skipped; otherwise the first of the locked, lock-error and checkout messages
        /// applies, or null when none does.
        /// </summary>
        public string ErrorTooltip
        {
            get
            {
                if (this.HasEqualValues)
                {
                    return this.m_values.FirstOrDefault()?.ErrorTooltip;
                }

                if (this.IsLocked)
                {
                    return tr._("Die Datei ist bereits in Verwendung.");
                }

                if (this.IsLockError)
                {
                    return tr._("Die Datei konnte nicht verwendet werden.");
                }

                if (HasCheckout)
                {
                    return tr._("Die Datei wird gerade bearbeitet. Eine Bearbeitung der ERP-Daten ist erst nach Abschluss der Bearbeitung im DMS möglich.");
                }

                return null;
            }
        }

        /// <summary>
        /// Any-semantics: one locked entity is enough to mark the whole field locked, which
        /// IsReadOnly then picks up.
        /// </summary>
        public bool IsLocked => this.m_values.Any(a => a.IsLocked);

        public bool IsLockError => this.m_values.Any(a => a.IsLockError);

        public bool IsError => this.m_values.Any(a => a.IsError);

        /// <summary>
        /// Before Reload has set m_values only the base rule applies, which keeps the lock checks
        /// from running on a null array.
        /// </summary>
        public override bool IsReadOnly => this.m_values == null ? base.IsReadOnly : (base.IsReadOnly || this.IsLocked || this.IsLockError);

        public DelegateCommand OpenFileCommand { get; private set; }
        
        public DelegateCommand SaveFileCommand { get; private set; }

        public DelegateCommand PrintFileCommand { get; private set; }
        
        public DelegateCommand EditFileCommand { get; private set; }

        public DelegateCommand StopCheckoutCommand { get; private set; }
        
        /// <summary>
        /// True if any entity has a checkout, while CanStopCheckout requires all of them to have
        /// one.
        /// </summary>
        public bool HasCheckout => this.m_values.Any(a => a.HasCheckout);

        /// <summary>
        /// Asks each value model to refresh its checkout state, then raises both dependent
        /// properties in one call.
        /// </summary>
        private void UpdateHasCheckout()
        {
            foreach (var entityDocumentValueModel in this.m_values)
            {
                entityDocumentValueModel.UpdateHasCheckout();
            }
            RaisePropertiesChanged(nameof(HasCheckout), nameof(CanStopCheckoutScript));
        }

        public DelegateCommand SendMailCommand { get; private set; }

        public DelegateCommand PrintBarcodeCommand { get; private set; }

        public DelegateCommand PerformOCRCommand { get; private set; }

        public DelegateCommand SelectFileCommand { get; private set; }

        public DelegateCommand UploadFileCommand { get; private set; }

        public DelegateCommand ResetFileCommand { get; private set; }

        public ICommand ScriptOpenFileCommand { get; private set; }

        public ICommand ScriptEditFileCommand { get; private set; }

        public ICommand ResetCommand { get; private set; }

        public ICommand ScriptPerformOcrCommand { get; private set; }

        public ICommand ScriptSendMailCommand { get; private set; }

        /// <summary>
        /// Virtual, and SendMail and CanSendMail return false here, so mail only works in a derived
        /// type that overrides them.
        /// </summary>
        public virtual bool CanSendMailScript
        {
            get
            {
                return CanSendMail();
            }
        }

        public bool SendMailScript()
        {
            return SendMail();
        }

        /// <summary>
        /// Same conditions as CanPrintFile, but it uses each value model's script predicate and
        /// tolerates a null m_values; GetBaseItem re-raises it once the lookup finishes.
        /// </summary>
        public bool CanPrintFileScript
        {
            get
            {

                return !this.IsError && !string.IsNullOrEmpty(this.Value) && !this.IsError && !this.CreateFile &&
                       this.m_values?.All(a => a.CanPrintFileScript) != false;
            }
        }

        /// <summary>
        /// Prints directly; a call from another thread is marshalled with a synchronous Invoke so
        /// the bool result still reaches the caller.
        /// </summary>
        public bool PrintFileScript()
        {
            return this.Parent.Model.HelperService?.ThreadDispatcher?.CheckAccess() == false ? this.Parent.Model.HelperService.ThreadDispatcher.Invoke(() => PrintFile(true)) : PrintFile(true);
        }

        /// <summary>
        /// Empty rather than null when the entities hold different documents.
        /// </summary>
        public string FileName
        {
            get
            {
                if (this.HasEqualValues == false)
                {
                    return string.Empty;
                }
                else
                {
                    return this.m_values.FirstOrDefault()?.FileName;
                }
            }
        }

        /// <summary>
        /// A temporary file shows only a fixed label. Otherwise FileName gets a note chosen from
        /// UpdateFile, CreateFile and CreateVersion, checked in order so the first match wins; for
        /// example, UpdateFile true with CreateVersion false takes the first branch, while
        /// CreateVersion alone reaches the last one.
        /// </summary>
        public string DisplayFileName
        {
            get
            {
                if (IsTempFile)
                {
                    return tr._("Neue Datei");
                }
                var value = this.FileName;
                if (this.UpdateFile && !this.CreateVersion)
                {
                    value += "  (" + tr._("A new Version will be stored");
                }
                else if (this.UpdateFile && this.CreateVersion)
                {
                    value += "  (" + tr._("A new Version will be stored without version history");
                }
                else if (this.CreateFile && !this.CreateVersion)
                {
                    value += "  (" + tr._("Neue Datei");
                }
                else if (this.CreateFile && this.CreateVersion)
                {
                    value += "  (" + tr._("A new version without version history will be stored");
                }
                else if (this.CreateVersion)
                {
                    value += "  (" + tr._("ohne Bearbeitung");
                }
                return value;
            }
        }

        /// <summary>
        /// Clears the file on every value model and reports the change to the parent; the Value
        /// setter calls this whenever the value becomes empty.
        /// </summary>
        private void ResetFile()
        {
            this.ClosePopup();
            foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
            {
                entityDocumentValueModel.ResetFile();
            }
            this.Parent.PropertyValueChanged(this);
        }

        public virtual bool SendMail()
        {
            return false;
        }

        /// <summary>
        /// Returns silently when the model has no scan profiles. Otherwise it keeps the barcode
        /// profiles that have an active config for this field, takes the RefPath of the first value
        /// model (0 when there is none) and the first entity, and hosts the print dialog; errors
        /// are logged and shown.
        /// </summary>
        private void PrintBarcode()
        {
            try
            {
                this.ClosePopup();
                if(this.Parent?.Model?.ScanProfiles?.Any() != true)
                {
                    return;
                }

                var aProfiles = this.Parent.Model.ScanProfiles?.Where(sp => sp.IsBarcodeProfile && sp.Configs.Any(sc => sc.IsActive && sc.Field.FieldName == this.Field.FieldName)).ToArray();
                int refPath = this.m_values.FirstOrDefault()?.RefPath ?? 0;

                var model = new MelnoTec.DMS.ClientPlugin.ERP.Models.PrintBarcodeModel(this.Parent.Addon, aProfiles, refPath, false, this.Parent.Model.Entities.FirstOrDefault<ERPEntity>(), this.Field.FieldName);

                var dlg = new PrintBarcodeDlg { DataContext = model };
                this.HelperService.HostDialog(dlg);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                this.HelperService.ShowMessage(e.Message, tr._("Fehler"), MessageButton.OK, MessageIcon.Hand);
            }
        }

        /// <summary>
        /// Runs OCR on each value model in turn, with ask forwarded; an exception stops the loop,
        /// so later value models are not processed, and the error is logged and shown.
        /// </summary>
        public void PerformOCR(bool ask)
        {
            this.ClosePopup();

            try
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
                {
                    entityDocumentValueModel.PerformOCR(ask);
                }
            }
            catch (Exception e)
            {
                e = e.Unwrap();
                Logging.WriteException(e);
                this.HelperService.Show(string.Format(tr._("Beim Speichern der Datei ist ein Fehler aufgetreten.{0}{0}Das Speichern der Datei wurde abgebrochen."), ExceptionExtensions.Unwrap(e).Message), tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        #region upload

        /// <summary>
        /// Works out the folder link where the DMS picker opens, returning empty when GetRootDir
        /// throws. It starts from the root directory; if the upload name template contains a
        /// separator, the directory part is resolved or created under the root (or "/" when there
        /// is no root) and its link is used instead. For example, "Invoices/A/doc.pdf" keeps
        /// "Invoices/A/", while a name with no separator becomes null before the directory call.
        /// </summary>
        private string GetInitLink() {
            var initLink = string.Empty;
            string rootDir = null;
            try {
                rootDir = this.GetRootDir();
            }
            catch {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(rootDir)) {
                initLink = DMSLinkHelper.CreateLink(this.Parent.Addon.Connection, rootDir);
            }

            // Empty name and extension are passed, so only the template's own text is left to
            // inspect for a folder part.
            var initName = this.GetInitFilename(string.Empty, string.Empty);

            if (!string.IsNullOrEmpty(initName)) {
              
                if (initName.Contains("/") || initName.Contains("\\")) {
                    if (!initName.EndsWith("\\") && !initName.EndsWith("/")) {
                        var temp = initName.Split('/', '\\').LastOrDefault();
                        // LastIndexOf finds the final occurrence of the last segment, so the
                        // substring ends just before the file part and keeps the trailing
                        // separator.
                        var index = initName.LastIndexOf(temp);
                        initName = initName.Substring(0, index);
                    }
                } else {
                    initName = null;
                }
                if (string.IsNullOrEmpty(rootDir) && !string.IsNullOrEmpty(initName)) {
                    rootDir = "/";
                }

                // Still called when initName became null, with the root and no subpath.
                var id = DMSUploadHelper.GetOrCreateDirectory(this.Parent.Addon.Connection, rootDir, initName);
                if (!string.IsNullOrEmpty(id)) {
                    initLink = DMSLinkHelper.CreateLink(
                        this.Parent.Addon.Connection, id);
                }
            }
            // Falls back to the root directory when resolving the subdirectory gave no id.
            if (string.IsNullOrEmpty(initLink) && !string.IsNullOrEmpty(rootDir)) {
                initLink = DMSLinkHelper.CreateLink(this.Parent.Addon.Connection, rootDir);
            }
            return initLink;
        }
        /// <summary>
        /// Lets the user pick a file through the dialog service and hands its name and read stream
        /// to UploadFileInternal; the stream is closed after the upload, and any error is logged
        /// and shown.
        /// </summary>
        private void UploadFile()
        {
            try
            {
                this.ClosePopup();
                if(OpenFileDialog.ShowDialog())
                {
                    var item = OpenFileDialog.File;
                    using (var stream = item.OpenRead())
                    {
                        this.UploadFileInternal(item.Name, stream);
                    }
                }
            }
            catch (Exception e)
            {
                e = e.Unwrap();
                Logging.WriteException(e);
                this.HelperService.Show(string.Format(tr._("An error occured during upload.{0}{0}{1}"), Environment.NewLine, e.Message), tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #region Uploads

        /// <summary>
        /// Uploads a stream and points the field at the result; silent suppresses the naming
        /// dialog. On the temporary path targetId holds the server id and uploadId becomes the
        /// link; on the direct path uploadId first holds the server id and is then replaced by the
        /// link. A failed upload leaves Value unchanged without a message from this method.
        /// </summary>
        public void UploadFileInternal(string uploadFileName, Stream str, bool silent = false)
        {
            var oldValue = this.Value;
            string targetId;
            var success = false;
            string uploadId = null;
            if (DMSUploadHelper.IsTempUploadSupported(this.Parent.Addon.Connection)) {
                success = DMSUploadHelper.UploadFromStream(str, uploadFileName, this.Parent.Addon.Connection,out targetId);
                if (success) {
                    uploadId = DMSHelper.CreateDMSLink(this.Parent.Addon.Connection, targetId, uploadFileName, false);
                    IsTempFile = true;
                }
            }
            else
            {
                string rootDir;
                try {
                    rootDir = this.GetRootDir();
                } catch (Exception ex) {
                    ex = ex.Unwrap();
                    this.HelperService.ShowMessage(string.Format(tr._("An error occured during upload.{0}{0}{1}"), Environment.NewLine, ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Hand);
                    return;
                }
                var initName = this.GetInitFilename(Path.GetFileNameWithoutExtension(uploadFileName), Path.GetExtension(uploadFileName));
                // The naming dialog appears only when not silent and no template name exists.
                var showDialog = silent == false && string.IsNullOrEmpty(initName);
                string uploadName = string.IsNullOrEmpty(initName) ? uploadFileName : initName;
                // A template ending in a separator names only a folder, so the original name is
                // appended; for example, "Docs/" with "scan.pdf" becomes "Docs/scan.pdf".
                if (uploadName.EndsWith("\\")||uploadName.EndsWith("/")) {
                    uploadName += uploadFileName;
                }

                success = DMSUploadHelper.UploadFromStreamDirect(this.Parent.Model.HelperService, str, rootDir,
                    ref uploadName, null,
                    this.Parent.Addon.Connection, showDialog,silent,
                    out uploadId);
                if (success) {
                    uploadId= DMSHelper.CreateDMSLink(this.Parent.Addon.Connection, uploadId, uploadName, false);
                    this.IsTempFile = false;
                }
            }
                if (success)
                {
                    try
                    {
                        this.Value = uploadId;
                        this.Parent.LockDict.SwitchLock(oldValue, this.Value);
                        // The chained assignment sets UpdateFile and then CreateVersion to false,
                        // each fanning out to every value model and closing the popup.
                        this.CreateVersion = this.UpdateFile = false;
                    }
                    catch (Exception ex)
                    {
                        ex = ex.Unwrap();
                        this.Value = oldValue;
                        this.HelperService.ShowMessage(string.Format(tr._("An error occured during upload.{0}{0}{1}"), Environment.NewLine, ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Hand);
                    }
                }
        }

        /// <summary>
        /// Only in single-value mode: takes the first entity from ApplyChanges(true), asks the ERP
        /// connection for the field config at the first value model's RefPath, reads
        /// UploadFilenameTemplate and postprocesses it with the given name and extension. It
        /// returns null with several values, and also after an error, which is shown and logged.
        /// </summary>
        protected string GetInitFilename(string originalFilename, string extension)
        {
            try
            {
                if (HasMultipleValues == false)
                {
                    var model = this.Parent.ApplyChanges(true).FirstOrDefault<ERPEntity>();
                    var refPath = this.m_values.FirstOrDefault().RefPath;
                    var config = this.Parent.Addon.ERPConnection.UpdateDialogFieldConfig(refPath, this.Field.FieldName, model);
                    var fileNameTemplate = config.GetStringValue("UploadFilenameTemplate", null);

                    return Helper.PostprocessFilenameTemplate(fileNameTemplate, originalFilename, extension);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                var unwrappedException = e.Unwrap();
                this.HelperService.Show(tr._("Beim Verarbeiten eines Vorgabenamens ist ein Fehler aufgetreten."), tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand);
                Logging.WriteException(unwrappedException);
                return null;
            }
        }

        /// <summary>
        /// Throws when MultiEditDocuments is configured and more than one entity is edited; every
        /// caller catches this and shows or ignores it. Otherwise it resolves the root directory id
        /// from the current entity and the first value model's RefPath.
        /// </summary>
        protected string GetRootDir()
        {
            if(!string.IsNullOrEmpty(this.Field.Config.GetStringValue("MultiEditDocuments", null)) && this.Parent.Values.Length > 1)
            {
                throw new Exception(tr._("This additional filestorage is only available in single editmode"));
            }

            var model = this.Parent.ApplyChanges(true).FirstOrDefault<ERPEntity>();
            var refPath = this.m_values.FirstOrDefault().RefPath;
            return ERPItemHelper.GetRootDirId(this.Parent.Addon, this.Parent.Model.DialogConfig, refPath, this.Field.FieldName, model);
        }

        #endregion

        /// <summary>
        /// Checks that the link splits into an id and resolves to an existing file, throwing a
        /// message otherwise, and then passes only the id to every value model; Value itself is not
        /// assigned here.
        /// </summary>
        public void SetFile(string link) {
            DMSHelper.SplitDMSLink(this.Parent.Addon.Connection, link, out var id, out _);
            if (id == null) {
                throw new Exception(tr._("Das Dokument konnte nich zugeordnet werden, da die Dokumentreferenz nicht in einem erwarteten Format ist."));
            }
            var file = DMSHelper.GetFileFromDMSLink(this.Parent.Addon.Connection, link);
            if (file == null) {
                throw new Exception(string.Format(tr._("Das Dokument konnte nich zugeordnet werden, da ein Dokument mit folgender Dokumentreferenz nicht gefunden wurde: {0}."), link));
            }
            link = id;
            foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
            {
                entityDocumentValueModel.SetFile(link);
            }
        }

        /// <summary>
        /// Needs a ConnectionLink; it opens the DMS picker for a single file without versions at
        /// the folder from GetInitLink. The new Value is the file name and the id joined by "|",
        /// for example "a.pdf|42"; if assigning it or switching the lock throws, the old value is
        /// restored.
        /// </summary>
        public void SelectFile()
        {
            this.ClosePopup();

            if(this.Parent.Addon.Connection.ConnectionLink != null)
            {
                string oldValue = this.Value;
                var initLink = GetInitLink();

                var openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest
                {
                    MultiSelection = false,
                    HideFileVersions = true,
                    RootConnection = this.Parent.Addon.Connection.URI.ToString(),
                    InitialDirectory = initLink,
                    ParentWindow = Parent.Model.HelperService
                });

                if (openFileResult.SelectedFiles?.Length > 0)
                {
                    var selectedFile = openFileResult.SelectedFiles[0];
                    try
                    {
                        var newValue = selectedFile.FileLink;
                        DMSHelper.SplitDMSLink(this.Parent.Addon.Connection, newValue, out var id, out _);
                        this.Value = selectedFile.FileName + "|" + id;
                        this.Parent.LockDict.SwitchLock(oldValue, this.Value);
                        this.CreateVersion = this.UpdateFile = false;
                        this.IsTempFile = false;
                    }
                    catch (Exception ex)
                    {
                        ex = ex.Unwrap();
                        this.Value = oldValue;
                        this.HelperService.ShowMessage(string.Format(tr._("An error occured during selecting file.{0}{0}{1}"), Environment.NewLine, ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Hand);
                    }
                }
            }
        }



        public bool IsTempFile
        {
            // All-semantics: with an empty m_values this is true, so DisplayFileName would show
            // the new-file label.
            get => this.m_values.All(a=> a.IsTempFile );
            set
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
                {
                    entityDocumentValueModel.IsTempFile = value;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike UpdateFile and CreateFile, the getter tolerates a null m_values and reports
        /// false.
        /// </summary>
        public bool CreateVersion
        {
            get
            {
                return this.m_values?.All<EntityDocumentValueModel>((EntityDocumentValueModel a) => a.CreateVersion) ?? false;
            }
            set
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
                {
                    entityDocumentValueModel.CreateVersion = value;
                }
                this.ClosePopup();
                this.RaisePropertyChanged();
            }
        }

        public bool UpdateFile
        {
            get
            {
                return this.m_values.All(a => a.UpdateFile);
            }
            set
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
                {
                    entityDocumentValueModel.UpdateFile = value;
                }
                this.ClosePopup();
                this.RaisePropertyChanged();
            }
        }

        public bool CreateFile
        {
            get
            {
                return this.m_values.All(a => a.CreateFile);
            }
            set
            {
                foreach (EntityDocumentValueModel entityDocumentValueModel in this.m_values)
                {
                    entityDocumentValueModel.CreateFile = value;
                }
                this.ClosePopup();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when any entity has unsaved document changes.
        /// </summary>
        public override bool HasChanges => this.m_values.Any(a => a.HasChanges);

        public virtual bool CanSelectFile()
        {
            // Selecting needs a writable field, a live connection with a ConnectionLink, and a
            // document that is not a report template.
            return !this.IsReadOnly && this.IsConnected() && this.Parent.Addon.Connection.ConnectionLink != null && !this.m_docConfig.IsReportTemplate;
        }

        public bool CanResetFile()
        {
            return !this.IsReadOnly && !string.IsNullOrEmpty(this.Value);
        }

        public bool ScriptCanOpenFile()
        {
            // The script form of CanOpenFile; the only difference is that each value model is
            // asked through ScriptCanOpenFile.
            return !this.IsError && !string.IsNullOrEmpty(this.Value) && !this.IsError && !this.CreateFile && this.m_values.All(a => a.ScriptCanOpenFile());
        }

        public bool CanOpenFile()
        {
            // Opening needs a set value, no error, no pending new file, and agreement from every
            // value model.
            return !this.IsError && !string.IsNullOrEmpty(this.Value) && !this.IsError && !this.CreateFile && this.m_values.All(a => a.CanOpenFile());
        }

        public bool CanPrintFile()
        {
            return !this.IsError && !string.IsNullOrEmpty(this.Value) && !this.IsError && !this.CreateFile && this.m_values.All(a => a.CanPrintFile());
        }

        

        public virtual bool CanCreateFile
        {
            get
            {
                // Creating is limited to a single value, so it is off whenever the entities hold
                // different documents.
                return !this.IsReadOnly && !this.HasMultipleValues && this.m_values.All(a => a.CanCreateFile);
            }
        }

        public virtual bool ScriptCanCreateFile
        {
            get
            {
                // The script variants use IsReadOnlyScript in place of IsReadOnly and ask each
                // value model for its script predicate.
                return !this.IsReadOnlyScript && !this.HasMultipleValues && this.m_values.All(a => a.ScriptCanCreateFile);
            }
        }

        public virtual bool CanUpdateFile
        {
            get
            {
                return !this.IsReadOnly && this.m_values.All(a => a.CanUpdateFile);
            }
        }

        public virtual bool ScriptCanUpdateFile
        {
            get
            {
                return !this.IsReadOnlyScript && this.m_values.All(a => a.ScriptCanUpdateFile);
            }
        }

        public virtual bool CanCreateVersion
        {
            get
            {
                return !this.IsReadOnly && this.m_values.All(a => a.CanCreateVersion);
            }
        }

        public virtual bool ScriptCanCreateVersion
        {
            get
            {
                return !this.IsReadOnlyScript && this.m_values.All(a => a.ScriptCanCreateVersion);
            }
        }

        public virtual bool ScriptCanAssignFile
        {
            get
            {
                // Assigning a file from a script follows the same rule as interactive selection.
                return this.CanSelectFile();
            }
        }

        public virtual bool CanSendMail()
        {
            return false;
        }

        public virtual bool CanPrintBarcode()
        {
            return !this.IsReadOnly && !this.HasMultipleValues && this.m_values.All(a => a.CanPrintBarcode() );
        }

        public virtual bool CanPerformOCR()
        {
            return (!this.IsReadOnly && this.m_values.All(a => a.CanPerformOCR()));
        }

        public virtual bool ScriptCanPerformOCR()
        {
            return (!this.IsReadOnlyScript && this.m_values.All(a => a.ScriptCanPerformOCR()));
        }

        public virtual bool CanUploadFile()
        {
            return !this.IsReadOnly && this.m_values.All(a => a.CanUploadFile());
        }

        public virtual bool ScriptCanEditFile()
        {
            return this.HasEqualValues && !this.IsReadOnly && !this.IsError && !this.IsLocked && !string.IsNullOrEmpty(this.Value) && !this.m_docConfig.IsReportTemplate && !CreateFile && this.m_values.All(a => a.ScriptCanEditFile());
        }

        /// <summary>
        /// The strictest check: equal values, writable, no error, not locked, value set, not a
        /// report template, not in create mode, and every value model allows it.
        /// </summary>
        public virtual bool CanEditFile()
        {
            return this.HasEqualValues && !this.IsReadOnly && !this.IsError && !this.IsLocked && !string.IsNullOrEmpty(this.Value) && !this.m_docConfig.IsReportTemplate && !CreateFile && this.m_values.All(a => a.CanEditFile());
        }

        public virtual bool CanStopCheckout()
        {
            // The Any guard matters because All on an empty array would be true, which would
            // enable stopping with no value models at all.
            return this.m_values?.Any()== true && this.m_values.All(a => a.HasCheckout);
        }

        public void StopCheckoutScript()
        {
            StopCheckout();
        }

        public bool CanStopCheckoutScript()
        {
            // Looser than CanStopCheckout: one entity with a checkout is enough.
            return HasCheckout;
        }

        protected bool IsConnected()
        {
            // A null connection compares unequal to Connected, so this yields false instead of
            // throwing.
            return this.Parent.Addon.Connection?.Status == ConnectionStatus.Connected;
        }

        #endregion

    }
}
