/*
 * Turns commands from a file-system view into DMS operations: opening and editing, creating and
 * uploading files, scanning, deleting, versioning, archiving, exporting, downloading, dropping
 * locks, toggling favorites and notifications, and adding connections or packages. Most methods
 * first check the selection against IActionItem capabilities or credential sets and return without
 * a message when a check fails. They then confirm with message boxes or task dialogs and run the
 * server work inside a ProgressWrapper job. Where a dialog needs server data, such as versions,
 * locks or metadata, that data is fetched in a job first and then used on the calling thread. The
 * properties flag and its lock object are the only state shared between calls.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices;
using System.Threading;
using DevExpress.Xpf.Docking;
using Newtonsoft.Json.Linq;
using DevExpress.Xpf.Grid;
using TorroNix.SystemItems;
using TorroNix.Models;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.ClientPlugin.API;
using SimpleTaskResult = MelnoTec.Common.WPF.Models.SimpleTaskResult;
using SimpleTaskDialogModel = MelnoTec.Common.WPF.Models.SimpleTaskDialogModel;
using SimpleTaskDialog = MelnoTec.Common.WPF.SimpleTaskDialog;
using SimpleTaskButton = MelnoTec.Common.WPF.Models.SimpleTaskButton;
using SimpleTaskInfoButton = TorroNix.Models.SimpleTaskInfoButton;
using SimpleTaskLabel = MelnoTec.Common.WPF.Models.SimpleTaskLabel;
using MelnoTec.Scanning.ScanGui;
using MelnoTec.Scanning.ScanGui.Models;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.Common.WPF.Models;
using TorroNix.DatevExport;
using static MelnoTec.Common.ShellNewEntries;
using Progress = MelnoTec.SME.GUI.Progress;

namespace TorroNix
{
    /// <summary>
    /// Being static, the class also hosts the IFileSystemView extension methods below. Its only
    /// fields are the properties re-entry flag and the lock object that goes with it.
    /// </summary>
    static class FileSystemActions
    {
        #region FileDownloadInfo-Class
        /// <summary>
        /// Pairs a downloadable item with a relative subfolder. SaveAsWindowMutli recreates that
        /// subfolder under the chosen target and saves the item's content there under the item's
        /// name.
        /// </summary>
        public class FileDownloadInfo
        {
            /// <summary>
            /// Stays null when the string constructor gets a null or empty string, or when the id
            /// does not resolve to a FileItem.
            /// </summary>
            private BaseItem m_Item = null;
            private string m_Path;

            /// <summary>
            /// Leaves Item and Path null, so the caller must set Item before the object reaches
            /// SaveAsWindowMutli, which reads Item.Name and Item.Connection.
            /// </summary>
            public FileDownloadInfo()
            {
            }

            /// <summary>
            /// The format is "id|relative path", split at the first '|' only. A string without '|'
            /// gives an empty path. The item is null if the id does not resolve to a FileItem.
            /// </summary>
            public FileDownloadInfo(string s, SystemConnection connection)
            {
                // A null or empty string skips parsing entirely, so both properties stay null
                // rather than becoming empty.
                if (!string.IsNullOrEmpty(s))
                {
                    // With a count of 2, everything after the first '|' is kept as it is. For
                    // example, "42|docs/a" gives id "42" and path "docs/a", and "42|a|b" gives
                    // path "a|b".
                    var parts = s.Split(new[] { '|' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    Path = (parts.Length > 1 ? parts[1] : string.Empty);
                    // The connection is only used for this lookup, and no reference to it is kept.
                    // The item's own Connection is used later for downloading.
                    Item = connection.GetItem(parts[0]) as FileItem;
                }
            }

            /// <summary>
            /// Typed as BaseItem although the string constructor only ever stores a FileItem or
            /// null. The setter accepts any BaseItem.
            /// </summary>
            public BaseItem Item
            {
                get
                {
                    return m_Item;
                }
                set
                {
                    m_Item = value;
                }
            }

            /// <summary>
            /// Relative to the target folder. Null or empty means the file goes straight into the
            /// folder the user picked.
            /// </summary>
            public string Path
            {
                get
                {
                    return m_Path;
                }
                set
                {
                    m_Path = value;
                }
            }
        }
        #endregion

        #region ActionTypes-Enum
        /// <summary>
        /// In ProcessAction, Delete routes to ActionDelete, and None and EnterMod route to open or
        /// edit. Copy, Cut, Paste and DropLock cause nothing there.
        /// </summary>
        public enum ActionType
        {
            None,
            Delete, 
            Copy,
            Cut, 
            Paste, 
            /// <summary>
            /// Besides choosing edit or open in ProcessAction, this value is what makes the "blped"
            /// verb count as an edit trigger, and it is passed on as the flag to EditItem and
            /// OpenFile.
            /// </summary>
            EnterMod, 
            DropLock
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// A single selected file is returned, or the container when nothing is selected or
        /// onlyFileParent is set. Several selected files give false.
        /// </summary>
        public static bool GetSelectedItem(this IFileSystemView view, object sender, out BaseItem item, bool onlyFileParent = false)
        {
            // The out value is null on every false return, so callers must check the result before
            // using item.
            item = null;
            BaseItem baseItem;
            List<BaseItem> files;
            // This calls the view's own four-argument overload, and a false result from it is
            // passed straight through. baseItem holds the container and files holds the selected
            // files.
            if (!view.GetSelectedItem(sender, true, out baseItem, out files)) return false;

            // For example, with two selected files and onlyFileParent unset, neither branch
            // assigns anything and the method falls through to false. With onlyFileParent set, the
            // container is returned whatever is selected.
            if (files != null && files.Count > 0 && !onlyFileParent)
            {
                if (files.Count == 1)
                {
                    item = files[0];
                    return true;
                }
            }
            else
            {
                item = baseItem;
                return true;
            }

            // Reached only when more than one file is selected without onlyFileParent.
            return false;
        }

        /// <summary>
        /// Returns the selected files, or the container alone when no files are selected.
        /// </summary>
        public static bool GetSelectedItems(this IFileSystemView view, object sender, out List<BaseItem> items)
        {
            // Stays null when the view's selection lookup fails.
            items = null;
            BaseItem baseItem;
            List<BaseItem> files;
            if (!view.GetSelectedItem(sender, true, out baseItem, out files)) return false;

            // The selected file list is handed out as it is, not copied, so changes to it by the
            // caller affect the same list object.
            if (files != null && files.Count > 0)
                items = files;
            else
            {
                // When no files are selected, the result is a one-element list holding baseItem,
                // whatever its value, so callers can always index [0] after a true result.
                items = new List<BaseItem>();
                items.Add(baseItem);
            }

            return true;
        }
        #endregion

        #region Generic Actions
        #region Open/Edit
        /// <summary>
        /// This flag is set only while ActionShowProperties builds and shows its dialog, and it is
        /// cleared again in that method's finally block.
        /// </summary>
        private static bool m_inProperties = false;
        /// <summary>
        /// Used only by ActionShowProperties to serialize callers that come from different threads.
        /// </summary>
        private static object m_lockObj = new object();

        public static void ActionOpenFiles(IParentWindow pwin, List<BaseItem> items, bool openAs = false)
        {
            // The files are opened in a cancellable progress job. openAs is passed through to
            // BgJobs.OpenFiles unchanged.
            Progress.ProgressWrapper.RunJob(pwin, tr._("Dateien werden geöffnet..."), 
                (o) => BgJobs.OpenFiles(o, items, openAs), 
                Progress.ProgressWindow.Options.CancelAllowed);
        }

        public static void ActionEditFile(IParentWindow pwin, BaseItem item, bool openAs)
        {
            // Items that are not IActionItem, or that report CanEdit false, are skipped without
            // any message.
            IActionItem actionItem = item as IActionItem;
            if (actionItem == null || !actionItem.CanEdit) return;
            // openAs is forwarded here. ActionEditFiles, by contrast, always passes false in the
            // same position.
            CheckoutManager.EditItem(pwin, item, openAs);
        }

        /// <summary>
        /// All items must be editable. A single non-editable item cancels the whole edit.
        /// </summary>
        public static void ActionEditFiles(IParentWindow pwin, IEnumerable<BaseItem> items)
        {
            foreach (var item in items)
            {
                // The null-conditional turns a non-IActionItem into null, and null != true also
                // returns. An empty sequence passes the loop and still reaches EditItems.
                if ((item as IActionItem)?.CanEdit != true) return;
            }
            // One call handles all items together instead of one EditItem call per item.
            CheckoutManager.EditItems(pwin, items, false);
        }
        #endregion

        #region New Folder
        public static void ActionNewFolder(IParentWindow pwin, BaseItem parent, IFileSystemView view)
        {
            // Declared outside the try so that the dialog exists before the model is built around
            // it.
            PropertiesManagement.Views.PropertiesDialog dlg = null;

            try
            {
                dlg = new PropertiesManagement.Views.PropertiesDialog();
                // The model gets a WpfParentWindow over the new dialog, so its own prompts are
                // parented to the properties dialog. The using block disposes the model once Show
                // returns.
                using (var context = new PropertiesManagement.Models.EditPropertiesModel(new WpfParentWindow(dlg), parent, view))
                    PropertiesManagement.Views.PropertiesDialog.Show(pwin, dlg, context);
            }
            catch (Exception ex)
            {
                // Only the direct exception message is shown here. It is not unwrapped as in most
                // other handlers.
                Message.ErrorBox(pwin, ex.Message);
            }
        }
        #endregion

        #region New File
        public static void ActionNewFile(IFileSystemView view, BaseItem parent, Entry entry, IFSExtension fsExtension = null)
        {
            // The parent must be an action item that allows adding files. Otherwise the command
            // does nothing.
            if (!(parent is IActionItem) || !(parent as IActionItem).CanAddFiles) return;

            // The dialog edits a single value. Its result is read back later from
            // props[0].NewValue.
            var props = new List<QueryStringValuesProperties>();
            // The default name is this base text plus the template's extension. SelectionLength
            // covers only the base text, so typing replaces the name and keeps the extension. For
            // example, with ".docx" the base text's 10 characters are selected and ".docx" stays.
            string strDefName = tr._("Neue Datei");
            props.Add(
            new QueryStringValuesProperties
            {
                ValueName = tr._("Name"),
                ExistingValues = new string[0],
                Criteria = (s, existing) => UtilityFunctions.ValidFileSystemName(s),
                NewValue = strDefName + entry.Extension,
                SelectionStart = 0,
                SelectionLength = strDefName.Length,
            });

            // ExistingValues is empty and Criteria only checks that the name is valid for the file
            // system, so names that already exist in the folder are not rejected here.
            var dlg = new QueryStringDialog()
            {
                DialogTitle = tr._("Dokument erstellen"),
                Values = props.ToArray()
            };

            var win = view.Window;
            // HostDialog returns a nullable bool, and both null and false count as cancel.
            if (!win.HostDialog(dlg).GetValueOrDefault()) return;

            // The new file is built in a temp file, uploaded, and the temp file is then deleted,
            // even when the upload failed.
            string tempFile = Path.GetTempFileName();
            // The dialog writes the confirmed name back into the same QueryStringValuesProperties
            // object, which is why it is read from props after the dialog closes.
            string filename = props[0].NewValue;
            // The extension is appended if the user removed it.
            if (!filename.EndsWith(entry.Extension, StringComparison.CurrentCultureIgnoreCase))
                filename += entry.Extension;
            // A false return and an exception from CreateFile lead to the same error text. Only
            // the exception is also written to the log.
            try
            {
                if (!entry.CreateFile(tempFile))
                {
                    Message.ErrorBox(win, tr._("Die Datei {0} konnte nicht erstellt werden.", filename));
                    return;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(win, tr._("Die Datei {0} konnte nicht erstellt werden.", filename));
                return;
            }

            // If the default metadata cannot be loaded, the upload goes ahead with an empty field
            // set.
            var fields = new FieldData[] { };
            try
            {
                // The defaults depend on the target folder info and the final file name. The
                // extension's metadata for the parent id is included only when an extension is
                // given.
                fields = DMSConnection.GetDefaultMetadata(Helper.GetFolderInfo(parent), filename,
                    (fsExtension != null) ? fsExtension.GetMetadata(parent.Id) : null);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Standarddaten für Datei " + filename + " konnten nicht ermittelt werden", ex);
			}

            // The lambda takes the parent and file arguments explicitly. It is run inside the
            // progress job below with parent, tempFile and filename.
            Action<IProgressParentWindow, BaseItem, string, string> actUploadFile = (w, i, f, n) =>
            {
                // The returned id of the new document becomes the only entry in the view's
                // autoselect list. After that, the parent's cached children are refreshed.
                string newId = parent.Connection.UploadNewFile(w.Progress, i.Id, f, n, fields,
                        FileSystemEditOptions.DocSetData);
                view.AutoselectNodes?.Clear();
                view.AutoselectNodes?.Add(newId);
                parent.Connection.UpdateCache(i.Id);
            };

            try
            {
                // Upload failures reach the catch below, either directly or wrapped in a
                // ContainerException, as the checks there expect.
                Progress.ProgressWrapper.RunJob(win, tr._("Datei wird gesendet..."),
                    (o) => actUploadFile(o, parent, tempFile, filename), Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                // A lost session has already been handled elsewhere, so no error box is shown for
                // it.
                if (ex is DMSSessionLostException)
                    return;
                if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                    return;

                // ex.Unwrap() is used so the message shows the underlying cause rather than the
                // text of a wrapping exception.
                Message.Error(win, 34, ex, null, tr._("Die Datei wurde nicht hochgeladen.\nGrund: {0}", ex.Unwrap().Message));
            }

            try
            {
                // Deletion is attempted after a finished upload and after an upload error. A
                // failure to delete is reported but changes nothing else.
                System.IO.File.Delete(tempFile);
            }
            catch (Exception ex)
            {
                Message.Error(win, 35, ex, null, tr._("Temporäre Datei \"{0}\" konnte nicht gelöscht werden. Grund: {1}", tempFile, ex.Unwrap().Message));
            }
        }
        #endregion

        #region Add File
        public static void ActionAddFile(IFileSystemView view, BaseItem parent, IFSExtension fsExtension = null)
        {
            // Search result containers cannot take uploads, so the command does nothing for them.
            if (parent is SearchResultItem) return;

            // The Windows Forms dialog is used with the view's window as owner. Multiselect lets
            // the user upload several files in one job.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = tr._("Alle Dateien") + " (*.*)|*.*";
            dlg.Multiselect = true;

            DialogResult b = dlg.ShowDialog(view.Window);
            if (b != DialogResult.OK) return;
            // Guards against an OK result with no file names, which would otherwise start an empty
            // upload job.
            if (dlg.FileNames.Length == 0) return;

            // The autoselect list is cleared before the job is built, so only ids added by this
            // upload can end up selected.
            view.AutoselectNodes?.Clear();
            // One UploadFile is built per chosen path, in the order the dialog returned the paths.
            BgJobs.UploadFile[] files = new BgJobs.UploadFile[dlg.FileNames.Length];
            for (int i = 0; i < dlg.FileNames.Length; i++)
            {
                files[i] = new BgJobs.UploadFile();
                files[i].FullPath = dlg.FileNames[i];

                // Every entry is sent with DocSetData, the same option that ActionNewFile uses for
                // its upload.
                files[i].Options = FileSystemEditOptions.DocSetData;
                // The local size and timestamps are best effort. If the file is gone or cannot be
                // read, the fields keep their defaults and the upload still includes the entry.
                try
                {
                    FileInfo info = new FileInfo(dlg.FileNames[i]);
                    if (info.Exists)
                    {
                        files[i].Size = info.Length;
                        files[i].Created = info.CreationTime;
                        files[i].Modified = info.LastWriteTime;
                    }
                }
                catch (Exception)
                {
                }
            }

            // UploadFlags.None means the plain dialog upload never requests a new version or OCR,
            // unlike the scan upload.
            Progress.ProgressWrapper.RunJob(view.Window, tr.C_("Title of progress dialog", "Hochladen"), 
                (o) => BgJobs.UploadFiles(o, parent, files, BgJobs.UploadFlags.None, view.AutoselectNodes, fsExtension), 
                Progress.ProgressWindow.Options.CancelAllowed);
        }
        #endregion

        #region Scan File
        public static void ActionScanFile(IFileSystemView view, BaseItem parent, IFSExtension fsExtension = null)
        {
            // The scan window is never opened for a search result container.
            if (parent is SearchResultItem) return;
            ICredentialItem credItem = parent as ICredentialItem;
            // The AddFile right is required up front. Unlike most other checks in this class, a
            // missing right is reported to the user here.
            if (credItem == null || !credItem.Credentials.Contains(Credential.AddFile))
            {
                Message.ErrorBox(view.Window, tr._("Fehlende Berechtigungen um Dokument hochzuladen"));
                return;
            }

            // These flags only decide whether the dialog lets the user toggle these options. The
            // upload itself checks the Checkout right again on its own.
            bool createNewVersionIsEditable = true;
            bool doOcrIsEditable = true;
            if (credItem != null)
            {
                createNewVersionIsEditable = credItem.Credentials.Contains(Credential.Checkout);
                doOcrIsEditable = credItem.Credentials.Contains(Credential.AddFileoptions);
            }

            // Called by the scan source for each scanned file. The Checkout right is checked again
            // at upload time because the rights may have changed since the dialog flags were
            // computed. DoOcrNoVersion is always added, whatever the user chose.
            void UploadScannedFiles(BgJobs.UploadFile file, bool addVersion, bool doOcr)
            {
                var flags = BgJobs.UploadFlags.None;
                bool canCreateVersion = parent is ICredentialItem cItem && cItem.Credentials.Contains(Credential.Checkout);
                if (addVersion && canCreateVersion)
                    flags |= BgJobs.UploadFlags.CreateVersion;
                if (doOcr)
                    flags |= BgJobs.UploadFlags.DoOcr;
                flags |= BgJobs.UploadFlags.DoOcrNoVersion;

                view.AutoselectNodes?.Clear();
                // DocSetData is OR'ed in, so any options the scan source already set on the file
                // are kept.
                file.Options |= FileSystemEditOptions.DocSetData;
                // Each scanned file gets its own cancellable progress job with a one-element
                // array, so several scans produce several consecutive jobs.
                Progress.ProgressWrapper.RunJob(view.Window, tr._("{N#File|Files|0} senden..."),
                (o) => BgJobs.UploadFiles(o, parent, new BgJobs.UploadFile[] { file }, flags, view.AutoselectNodes, fsExtension),
                        Progress.ProgressWindow.Options.CancelAllowed);

                // The upload still goes through as a plain file when a new version was requested
                // but is not allowed. The user is told only after the job has finished.
                if (addVersion && !canCreateVersion)
                {
                    Logging.WriteError("Rechteproblem");
                    Message.ErrorBox(view.Window, tr._("Ein Scan konnte nicht als neue Version hochgeladen werden, da die dafür benötigten Rechte fehlen."));
                }
            }

            // The source model holds the upload callback, the two editability flags and the target
            // folder. Its UploadRequired and Canceled events are subscribed further down.
            IScanDataProvider sourceModel = new ScanFileSourceModel(
                                                UploadScannedFiles,
                                                createNewVersionIsEditable,
                                                doOcrIsEditable,
                                                parent);

            // If another scan preview is already open, that window is brought forward instead of a
            // second one being started. The freshly built source model is disposed because nothing
            // else will own it.
            if (!ScanWindowModel.CanCreateModelPreview())
            {
                ScanWindowModel.ShowCurrentScanWindow();
                sourceModel.Dispose();
                return;
            }

            // Only the extended-logging setting is read from the configuration. It is passed to
            // the scan window model together with the config path and the client language.
            bool extendedLogging = Singleton<ConfigManager, ConfigManager>.Instance.General.ExtendedLogging.Value;
            // The window is created before the model because Create needs it as its first
            // argument.
            var window = new ScanWindow();
            var ctx = ScanWindowModel.Create(
                window,
                sourceModel,
                view.Window,
                Helper.ConfigPath,
                Helper.GetLanguageSettings().ClientLanguage,
                extendedLogging,
                false);

            // Create returns null when the scan window cannot be set up. The source model is
            // disposed here because no handler has been attached yet that would clean it up.
            if (ctx == null)
            {
                window = null;
                sourceModel.Dispose();
                return;
            }

            // The data context is set only after Create has succeeded, so a failed setup never
            // binds a null model.
            window.DataContext = ctx;

            // Set by the UploadRequired handler. Once it is true, a later ClosingComplete from the
            // scan window no longer runs the closing cleanup, so an upload in progress keeps its
            // model alive.
            bool loggedOut = false;
            // Five handlers in all: two on the source model, one on the window model and two on
            // the connection of the target folder.
            EventHandler<EventArgs> cancelHandler = null;
            EventHandler<EventArgs> closingCompleteHandler = null;
            EventHandler<EventArgs> sourceChangedHandler = null;
            EventHandler<SessionLostEventArgs> sessionLostHandler = null;
            EventHandler<DMSItemNotificationEventArgs> itemNotificationHandler = null;

            // Each removal has its own try so that one failing unsubscribe cannot stop the others.
            // The handlers call this from several paths: close, session loss and folder deletion
            // or rights loss. It may therefore run more than once.
            void removeHandlers()
            {
                try
                {
                    WeakEventManager<ScanFileSourceModel, EventArgs>
                        .RemoveHandler(sourceModel as ScanFileSourceModel, nameof(ScanFileSourceModel.UploadRequired), cancelHandler);
                }
                catch (Exception ex) { Logging.WriteException(ex); }

                try
                {
                    WeakEventManager<ScanFileSourceModel, EventArgs>
                        .RemoveHandler(sourceModel as ScanFileSourceModel, nameof(ScanFileSourceModel.Canceled), closingCompleteHandler);
                }
                catch (Exception ex) { Logging.WriteException(ex); }

                try
                {
                    WeakEventManager<ScanWindowModel, EventArgs>
                        .RemoveHandler(ctx, nameof(ScanWindowModel.ClosingComplete), sourceChangedHandler);
                }
                catch (Exception ex) { Logging.WriteException(ex); }

                try
                {
                    WeakEventManager<SystemConnection, SessionLostEventArgs>
                        .RemoveHandler(parent.Connection, nameof(SystemConnection.SessionLost), sessionLostHandler);
                }
                catch (Exception ex) { Logging.WriteException(ex); }

                try
                {
                    WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>
                        .RemoveHandler(parent.Connection, nameof(SystemConnection.OnItemNotification), itemNotificationHandler);
                }
                catch (Exception ex) { Logging.WriteException(ex); }
            }

            // The handler fields are declared as null first and assigned here. This lets
            // removeHandlers, which is declared earlier, capture them and detach the exact
            // delegate instances that were registered below.
            cancelHandler = (s, e1) =>
            {
                loggedOut = true;
            };

            // Runs when the source is cancelled, or via sourceChangedHandler when the window
            // finishes closing. It disposes the source model and the window model and drops the
            // references, so that a later event finds them null.
            closingCompleteHandler = (s, e1) =>
            {
                // The main window is activated first. After that the handlers are detached and
                // both models are disposed.
                view.MainWindowActivate();

                removeHandlers();

                // Dispose failures are swallowed so that the remaining cleanup steps still run.
                try { (sourceModel as IDisposable)?.Dispose(); } catch { }
                sourceModel = null;

                try { ctx?.Dispose(); } catch { }
                ctx = null;

                window = null;
            };

            // If the session is lost, the scan window is closed without saving. The ctx null check
            // keeps this from running a second time after another handler has already torn the
            // window down.
            sessionLostHandler = (s, e1) =>
            {
                // Handlers are removed before the ctx check, so the connection stops calling into
                // this scan even when another path has already torn the window down.
                removeHandlers();

                if (ctx != null)
                {
                    // A null reason closes the window without a message, unlike the
                    // item-notification path, which passes its reason text.
                    try { ctx?.CloseAndDiscard(null); } catch { }
                    try { ctx?.Dispose(); } catch { }
                    try { (sourceModel as IDisposable)?.Dispose(); } catch { }

                    ctx = null;
                    window = null;
                    sourceModel = null;
                }
            };

            // Only notifications about the target folder count. If it is deleted, or its rights no
            // longer include AddFile, the scan window is closed with the reason as its message. If
            // several notifications arrive in one batch, the last matching one sets the reason.
            itemNotificationHandler = (s, e1) =>
            {
                // An empty reason after the loop means that no notification concerned the target
                // folder in a way that matters, and the scan stays open.
                string reason = string.Empty;

                foreach (var notif in e1.Notifications)
                {
                    switch (notif.Type)
                    {
                        case DMSItemNotification.NotificationType.Deleted:
                            // A deletion counts only when the notified id equals the target
                            // folder's id. Deletions of other items are ignored.
                            if (notif.ItemId == parent.Id)
                            {
                                reason = tr._("Der aktuelle Ordner wurde gelöscht.");
                            }
                            break;

                        case DMSItemNotification.NotificationType.RightsChanged:
                            if (notif.ItemId == parent.Id)
                            {
                                // The check reads the folder object's current Credentials at the
                                // moment the notification is handled, not the rights that were
                                // seen when the scan started.
                                ICredentialItem rightsItem = parent as ICredentialItem;
                                if (rightsItem == null || !rightsItem.Credentials.Contains(Credential.AddFile))
                                {
                                    reason = tr._("Ihre Rechte haben sich geändert. Sie können nicht mehr aktuellen Ordner scannen.");
                                }
                            }
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(reason))
                {
                    removeHandlers();

                    // The reason text is handed to CloseAndDiscard, and errors while closing are
                    // logged rather than shown.
                    try { ctx?.CloseAndDiscard(reason); } catch (Exception ex) { Logging.WriteException(ex); }
                    try { ctx.Dispose(); } catch { }
                    try { sourceModel.Dispose(); } catch { }

                    // After this, later events find ctx null, and sessionLostHandler's check skips
                    // its own teardown.
                    ctx = null;
                    window = null;
                    sourceModel = null;
                }
            };

            // A window close only tears down the scan when no upload was requested. If an upload
            // was requested, the cleanup is left to the Canceled event from the source model.
            sourceChangedHandler = (s, e1) =>
            {
                // The flag is read at the moment the window finishes closing. An UploadRequired
                // event that arrived earlier therefore suppresses this cleanup.
                if (!loggedOut)
                    closingCompleteHandler?.Invoke(s, e1);
            };

            // Weak subscriptions keep the long-lived connection from holding the scan window and
            // its models alive after they close. The handlers are still removed explicitly so that
            // no further callbacks reach disposed objects.
            WeakEventManager<ScanFileSourceModel, EventArgs>
                .AddHandler(sourceModel as ScanFileSourceModel, nameof(ScanFileSourceModel.UploadRequired), cancelHandler);
            WeakEventManager<ScanFileSourceModel, EventArgs>
                .AddHandler(sourceModel as ScanFileSourceModel, nameof(ScanFileSourceModel.Canceled), closingCompleteHandler);
            WeakEventManager<ScanWindowModel, EventArgs>
                .AddHandler(ctx, nameof(ScanWindowModel.ClosingComplete), sourceChangedHandler);
            WeakEventManager<SystemConnection, SessionLostEventArgs>
                .AddHandler(parent.Connection, nameof(SystemConnection.SessionLost), sessionLostHandler);
            WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>
                .AddHandler(parent.Connection, nameof(SystemConnection.OnItemNotification), itemNotificationHandler);

            // Show does not block, so the method returns at once. From here on, the scan is driven
            // only by the event handlers above.
            window.Show();
        }
        #endregion

        #region Metadata
        public static void ActionUpdateMetadata(IParentWindow pwin, List<BaseItem> items, IFSExtension fsExtension)
        {
            // A null or empty list ends the command before any job starts.
            if (items == null || items.Count == 0) return;
            // All items must share a parent because that single parent supplies the metadata
            // context.
            if (items.Any((BaseItem i) => (i.Parent != items.FirstOrDefault()?.Parent))) return;

            try
            {
                // The first item's parent is passed as the shared context. The job receives the
                // progress object rather than the window.
                Progress.ProgressWrapper.RunJob(pwin, tr._("Metadaten werden verarbeitet..."), 
                    (o) => BgJobs.UpdateMetadata(o.Progress, items, items.FirstOrDefault()?.Parent, fsExtension), 
                    Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown with the unwrapped reason. There is no special case
                // for a lost session here.
                Logging.WriteException(ex);
                Message.ErrorBox(pwin, tr._("Aktualisieren der Standarddaten wurde abgebrochen.\nGrund: {0}", ex.Unwrap().Message));
            }
        }
        #endregion

        #region Delete
        public static void ActionDelete(IParentWindow pwin, List<BaseItem> items)
        {
            // Nothing is asked or deleted for a null or empty list.
            if (items == null || items.Count == 0) return;
            // Only a single selection gets a type-specific question. Several items share one
            // generic question that names the count.
            if (items.Count == 1)
            {
                // Files are checked for an active local checkout, which must be ended before the
                // delete can start.
                if (items[0] is FileItem)
                {
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("Dokument \"{0}\" löschen?", items[0].Name)) != MessageBoxResult.Yes) return;

                    // A checked-out document must be checked in first. If stopping the checkout
                    // fails, the delete is cancelled.
                    Checkout co = CheckoutManager.FindCheckout(items[0]);
                    if (co != null)
                    {
                        if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("Das ausgecheckte Dokument \"{0}\" kann erst nach dem Auschecken gelöscht werden. Jetzt auschecken?", items[0].Name)) != MessageBoxResult.Yes) return;
                        try
                        {
                            // Stopping the checkout happens on the calling thread, before the
                            // delete job runs.
                            co.Stop(pwin, false);
                        }
                        catch (Exception ex)
                        {
                            Message.ErrorBox(pwin, tr._("Die Datei ist noch ausgecheckt.\nGrund: {0}", ex.Unwrap().Message));
                            return;
                        }
                    }
                }
                else if (items[0] is FolderItem)
                {
                    // For a folder, the question also warns that all of its contents are removed
                    // permanently.
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("Ordner \"{0}\" löschen?" +
                        "\nAlle enthaltenen Dokumente und Ordner werden unwiederruflich gelöscht.", items[0].Name)) != MessageBoxResult.Yes) return;
                }
                else
                {
                    // Used for items that are neither files nor folders.
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("\"{0}\" löschen?", items[0].Name)) != MessageBoxResult.Yes) return;
                }
            }
            else
            {
                if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("{0} Elemente löschen?" +
                    "\nFalls dabei Ordner gelöscht werden, so werden alle enthaltenen Dokumente und Ordner unwiederruflich gelöscht.", items.Count)) != MessageBoxResult.Yes) return;
            }

            // BackgroundAllowed, in addition to cancel, lets the user move the deletion to the
            // background. Exceptions from the job are not caught in this method.
            Progress.ProgressWrapper.RunJob(pwin, tr._("Elemente werden gelöscht..."), 
                (o) => BgJobs.RemoveItems(o, items), 
                Progress.ProgressWindow.Options.CancelAllowed | Progress.ProgressWindow.Options.BackgroundAllowed);
        }
        #endregion

        #region Destroy
        public static void ActionDestroy(IParentWindow pwin, List<BaseItem> items, string comment = null)
        {
            // As in ActionDelete, a null or empty list ends the command at once.
            if (items == null || items.Count == 0) return;
            if (items.Count == 1)
            {
                if (items[0] is FileItem)
                {
                    string part1 = tr._("Dokument \"{0}\" löschen?", items[0].Name);
                    // The file info is fetched directly on the calling thread, outside a progress
                    // job, to choose which warning to show.
                    var info = items[0].Connection.GetFile(items[0].Id);
                    var part2 = string.Empty;
                    // Archived files get an archive warning, and files with version history get a
                    // history warning. An archived file only shows the archive message.
                    if (info.Archived != null)
                    {
                        part2 = tr._("Eine archivierte Datei kann nicht mehr weiter bearbeitet werden.");
                    }
                    else if (new CKVersion(info.MaxVersion) != CKVersion.Zero)
                    {
                        part2 = tr._("Der gesamte Versionsverlauf der Datei wird gelöscht.");
                    }

                    // For example, an archived file whose MaxVersion is 3 gets part1 plus the
                    // archive line only, because the else-if never checks its history.
                    var text = string.IsNullOrWhiteSpace(part2) ? part1 :
                        string.Concat(part1, "\n", part2);
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, text) != MessageBoxResult.Yes) return;

                    // The same checkout handling as in ActionDelete. The question is asked only
                    // after the destroy has been confirmed.
                    Checkout co = CheckoutManager.FindCheckout(items[0]);
                    if (co != null)
                    {
                        if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("Das ausgecheckte Dokument \"{0}\" kann erst nach dem Auschecken gelöscht werden. Jetzt auschecken?", items[0].Name)) != MessageBoxResult.Yes) return;
                        try
                        {
                            co.Stop(pwin, false);
                        }
                        catch (Exception ex)
                        {
                            Message.ErrorBox(pwin, tr._("Die Datei ist noch ausgecheckt.\nGrund: {0}", ex.Unwrap().Message));
                            return;
                        }
                    }
                }
                else if (items[0] is FolderItem)
                {
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("Ordner \"{0}\" unwiederruflich löschen?" +
                        "\nAlle enthaltenen Dokumente und Ordner werden unwiederruflich gelöscht.",
                        items[0].Name)) != MessageBoxResult.Yes) return;
                }
                else
                {
                    if (Message.Question(pwin, MessageBoxImage.Exclamation, tr._("\"{0}\" löschen?",
                        items[0].Name)) != MessageBoxResult.Yes) return;
                }
            }
            else
            {
                bool hasVersionHistory = false;
                bool hasArchived = false;

                // Folders and other items are left out of the archive and history checks. Only
                // file items are looked up on the server.
                var files = items.OfType<FileItem>();
                if (files != null && files.Any())
                {
                    // All file ids are fetched in one call over the first file's connection, so
                    // the files are assumed to share that connection.
                    var infos = files.First().Connection.GetFiles(files.Select((f) => f.Id).ToArray());
                    // Version history counts only on files that are not archived.
                    hasVersionHistory = infos.Any((i) => i.Archived == null && new CKVersion(i.MaxVersion) != CKVersion.Zero);
                    hasArchived = infos.Any((i) => i.Archived != null);
                }

                var part1 = tr._("{0} Elemente löschen?" +
                    "\nFalls dabei Ordner gelöscht werden, so werden alle enthaltenen Dokumente und Ordner unwiederruflich gelöscht.", items.Count);
                var detailText = string.Empty;
                // For example, one archived file plus another unarchived file with history gives
                // both lines. Archived files alone give only the archive line.
                if (hasVersionHistory && hasArchived)
                {
                    detailText = tr._("Eine archivierte Datei kann nicht mehr weiter bearbeitet werden.\nDer gesamte Versionsverlauf der Dateien wird gelöscht.");
                }
                else if(hasVersionHistory)
                {
                    detailText = tr._("Der gesamte Versionsverlauf der Dateien wird gelöscht.");
                }
                else if(hasArchived)
                {
                    detailText = tr._("Eine archivierte Datei kann nicht mehr weiter bearbeitet werden.");
                }

                var finalText = string.IsNullOrWhiteSpace(detailText) ? part1 :
                    string.Concat(part1, "\n", detailText);
                if (Message.Question(pwin, MessageBoxImage.Exclamation, finalText) != MessageBoxResult.Yes) return;
            }

            // DestroyItems is used here, while ActionDelete uses RemoveItems. Both jobs allow
            // cancel and background.
            Progress.ProgressWrapper.RunJob(pwin, tr._("Elemente werden gelöscht..."), (o) => BgJobs.DestroyItems(o, items), Progress.ProgressWindow.Options.CancelAllowed | Progress.ProgressWindow.Options.BackgroundAllowed);
        }
        #endregion

        #region Compare
        public static void ActionCompareFiles(IParentWindow pwin, List<BaseItem> items)
        {
            // The items are passed unchecked, so it is up to BgJobs.CompareFiles to decide which
            // items it can compare.
            Progress.ProgressWrapper.RunJob(
                pwin,
                tr._("Dokumente werden verglichen..."),
                (o) => BgJobs.CompareFiles(o, items), Progress.ProgressWindow.Options.CancelAllowed);
        }
        #endregion

        #region Convert To PDF
        public static void ActionConvertToPdf(IFileSystemView view, List<BaseItem> items)
        {
            // The view is handed to the job along with the items.
            Progress.ProgressWrapper.RunJob(view.Window,
                tr._("Dokumente werden konvertiert..."),
                (o) => BgJobs.ConvertToPdf(o, view, items), ProgressWindow.Options.CancelAllowed);
        }
        #endregion

        #region Stop Checkout
        public static void ActionStopCheckouts(IParentWindow pwin, List<BaseItem> items)
        {
            // Collects the checkouts that exist. Items that cannot stop a checkout, or that have
            // none, are skipped without a message.
            List<Checkout> co = new List<Checkout>();
            foreach (var item in items)
            {
                IActionItem action = item as IActionItem;
                if (action != null && action.CanStopCheckout)
                {
                    Checkout c = CheckoutManager.FindCheckout(item);
                    if (c != null)
                        co.Add(c);
                }
            }
            try
            {
                // CloseCheckouts is called once for all collected checkouts. If none are found,
                // nothing runs and no message appears.
                if (co.Count > 0)
                    CheckoutManager.CloseCheckouts(pwin, co.ToArray());
            }
            catch (Exception ex)
            {
				// One error is shown for the whole batch, whichever checkout failed.
				Message.Error(pwin, 93, ex, null, tr._("Die Auschecken konnte nicht beendet werden."));
			}
        }
        #endregion

        #region Create Version
        public static void ActionCreateVersion(IParentWindow pwin, List<BaseItem> items, IFSExtension fsExtension = null)
        {
            // An empty list ends the command. A null list is not checked.
            if (items.Count == 0) return;

            string parentId = string.Empty;
            // The set removes duplicate file ids. For example, a file and one of its versions
            // share a FileId, so only one entry remains.
            HashSet<string> fileIds = new HashSet<string>();
            // Stays null when no extension is given, and it is then passed to NewVersionModel as
            // null.
            Dictionary<string, string> metadata = null;
            foreach (var item in items)
            {
                IActionItem action = item as IActionItem;
                // All items must be versionable and share one parent folder. A mixed selection
                // aborts the whole action without a message. The first item sets parentId.
                if (action == null || !action.CanCreateVersion || (!string.IsNullOrEmpty(parentId) && action.ParentId != parentId)) return;
                parentId = action.ParentId;
                fileIds.Add(action.FileId);
            }

            if (fsExtension != null)
            {
                try
                {
                    // The extension's metadata for the shared parent folder is fetched in a
                    // cancellable job. A lost session ends the command without a message.
                    Progress.ProgressWrapper.RunJob(pwin, tr._("Metadaten für neue Version werden ermittelt..."), (o) =>
                    {
                        metadata = fsExtension.GetMetadata(parentId);
                    }, Progress.ProgressWindow.Options.CancelAllowed);
                }
                catch (Exception ex)
                {
                    if (ex is DMSSessionLostException)
                        return;
                    if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                        return; 

                    Message.Error(pwin, 31, ex, null, tr._("Metadaten konnten nicht festgelegt werden.\nGrund: {0}", ex.Unwrap().Message));
                    return;
                }
            }

            // These locals are filled by actRetrieveMetaData inside the job and read afterwards on
            // the calling thread.
            EntryLock locks = null;
            Dictionary<string, EntryLock> altLocks = new Dictionary<string, EntryLock>();
            FolderInfo parentInfo = null;
            // Placeholder only. It is replaced by the GetFiles result, whose length need not match
            // fileIds.Count.
            FileDataInfo[] multiInfo = new FileDataInfo[fileIds.Count];
            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>();
            int failedLocks = 0;

            void actRetrieveMetaData()
            {
                // All server calls use the first item's connection. The checks above make sure all
                // items share one parent folder.
                parentInfo = items[0].Connection.GetFolder(parentId);
                multiInfo = items[0].Connection.GetFiles(fileIds.ToArray());
                // Only files with a non-zero MaxVersion are queried, as "id@version". For example,
                // id "A" with MaxVersion v gives "A@v".
                var matchingVersions = multiInfo
                    .Where((i) => !new CKVersion(i.MaxVersion).IsZero)
                    .Select((i) => i.Id + "@" + i.MaxVersion)
                    .ToArray();

                if (matchingVersions.Length > 0)
                {
                    // A null result leaves versions empty, and each VersionData is then built
                    // without a version record.
                    var verses = items[0].Connection.GetVersions(matchingVersions, true);
                    if (verses != null)
                    {
                        foreach (var v in verses)
                        {
                            // Only the highest version per file id is kept when the server returns
                            // several.
                            if (!versions.ContainsKey(v.Id) || (new CKVersion(v.Version).IsHigher(new CKVersion(versions[v.Id].Version))))
                                versions[v.Id] = v;
                        }
                    }
                }

                // A single lock is tried first for all files together. If it cannot be taken, each
                // file is locked on its own. Files that fail are counted in failedLocks, and the
                // locks that succeed are kept in altLocks so that the finally block can release
                // them.
                locks = items[0].Connection.AcquireLock(fileIds.ToArray(), true, false);
                // A null result from the bulk call is taken as the signal to fall back to locking
                // each file on its own.
                if (locks == null)
                {
                    foreach (var fId in fileIds)
                    {
                        var lck = items[0].Connection.AcquireLock(fId, true);
                        if (lck == null) failedLocks++;
                        else altLocks[fId] = lck;
                    }
                }
            }
            try
            {
                // Job exceptions reach the catch below. A lost session, direct or wrapped, ends
                // the command without a message.
                Progress.ProgressWrapper.RunJob(pwin, tr._("Dokumentinformationen werden ermittelt..."), (o) => actRetrieveMetaData(), Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                if (ex is DMSSessionLostException)
                    return;
                if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                    return;

                Message.Error(pwin, 31, ex, null, tr._("Dokument-Daten konnten nicht festgelegt werden.\nGrund: {0}", ex.Unwrap().Message));
                return;
            }

            try
            {
                // This only runs when the bulk lock failed and at least one file could not be
                // locked. Files with their own lock are kept. For each unlocked file the user may
                // skip it, skip all the rest via the checkbox, or cancel, which empties the list
                // and leaves nothing to process.
                if (locks == null && failedLocks > 0)
                {
                    // Set from the dialog's checkbox. Once true, the remaining unlocked files are
                    // skipped without further questions.
                    bool applyAll = false;
                    // Only files with their own lock are collected. It becomes the new multiInfo.
                    List<FileDataInfo> lockedFiles = new List<FileDataInfo>();

                    for (int i = 0; i < multiInfo.Length; i++)
                    {
                        // Files locked individually pass straight through without a question.
                        if (altLocks.ContainsKey(multiInfo[i].Id))
                        {
                            lockedFiles.Add(multiInfo[i]);
                            continue;
                        }

                        if (applyAll) continue;

                        // failedLocks counts the unlocked files still left. At 0 the dialog is
                        // showing the last one, so the "skip next time" checkbox is hidden. For
                        // example, with 3 failures the first dialog offers the checkbox for the 2
                        // that remain.
                        failedLocks--;

                        SimpleTaskDialogModel model = new SimpleTaskDialogModel(tr._("Nicht ausgecheckte Datei"));
                        // A server lock names its holder in the text. Without one, a shorter text
                        // says the file is checked out.
                        if (multiInfo[i].Lock != null)
                        {
                            model.AddControl(new SimpleTaskLabel
                            {
                                Text = tr._("Die Datei {0} ist bereits von {1} ausgecheckt worden.\nWollen Sie sie überspringen?",
                                    multiInfo[i].Name, multiInfo[i].Lock.LockedBy), 
                                Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                            });
                        }
                        else
                        {
                            model.AddControl(new SimpleTaskLabel
                            {
                                Text = tr._("Die Datei {0} ist derzeit ausgecheckt.\nWollen Sie sie überspringen?",
                                    multiInfo[i].Name), 
                                Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                            });
                        }
                        // The single button returns Ignore. Any result other than Cancel skips
                        // this file, because only Cancel is tested below.
                        model.AddControl(new SimpleTaskInfoButton
                        {
                            Text = tr._("Überspringen"), 
                            Description = tr._("Zeigt die Informationen des Dokuments an."),
                            Infos = Helper.GenFileDataHtml(multiInfo[i], items[0].Connection), 
                            Result = SimpleTaskResult.Ignore
                        });
                        if (failedLocks > 0)
                        {
                            model.CheckBoxText = tr.P_("Diesen Dialog ausblenden", "Beim nächsten mal überspringen.", failedLocks, failedLocks);
                            model.CheckBoxVisible = true;
                        }
                        else model.CheckBoxVisible = false;

                        var dlg = new SimpleTaskDialog() { DataContext = model };
                        pwin.HostDialog(dlg);
                        if (model.Result == SimpleTaskResult.Cancel)
                        {
                            // Cancel empties the list, so multiInfo becomes empty and nothing
                            // further is processed. The finally block still releases the locks
                            // taken.
                            lockedFiles.Clear();
                            break;
                        }
                        // The checkbox only matters while files remain. With failedLocks at 0 it
                        // is hidden, so nothing is left to skip.
                        applyAll = model.CheckBoxChecked;
                    }

                    // Files keep the order of the GetFiles result.
                    multiInfo = lockedFiles.ToArray();
                }

                // With no files left, the method goes straight to the finally block and releases
                // its locks.
                if (multiInfo.Length > 0)
                {
                    //check for checked out files
                    List<FileDataInfo> filteredMultiInfo = new List<FileDataInfo>();
                    // Null means ask. True means skip every later file that is in the same state,
                    // and false means include them without asking.
                    bool? action = default(bool?);

                    // Counts the files whose checkout is waiting for release or has local changes
                    // newer than its last sync. This total drives the same "remaining" checkbox
                    // logic as the lock prompt above.
                    int failedFiles = multiInfo.Count((i) =>
                    {
                        Checkout co = CheckoutManager.FindCheckout(items[0].Connection, i.Id);
                        return (co != null && (co.WaitsForFileRelease || co.LastUpdate < co.LastModificationTime));
                    });

                    for (int i = 0; i < multiInfo.Length; i++)
                    {
                        FileDataInfo info = multiInfo[i];
                        Checkout co = CheckoutManager.FindCheckout(items[0].Connection, info.Id);
                        // A file passes without a question when it has no checkout, or when its
                        // checkout is idle and up to date.
                        if (co == null || (!co.WaitsForFileRelease && co.LastUpdate >= co.LastModificationTime))
                        {
                            filteredMultiInfo.Add(info);
                        }
                        else if (action != null)
                        {
                            // For example, after the user picked Informationen with the checkbox
                            // set, action is false and every later file in the same state is added
                            // without a dialog.
                            if (!action.Value) filteredMultiInfo.Add(info);
                        }
                        else
                        {
                            SimpleTaskDialogModel model = new SimpleTaskDialogModel(tr._("Nicht ausgecheckte Datei"));
                            // A checkout waiting for file release gets a text about opening the
                            // file from the checkout folder. Local changes get a text about
                            // archiving it from there.
                            if (co.WaitsForFileRelease)
                            {
                                model.AddControl(new SimpleTaskLabel
                                {
                                    Text = tr._("Die Datei {0} ist bereits ausgecheckt worden.\nBitte öffnen Sie die Datei aus dem Auscheck-Ordner wenn Sie eine neue Version erstellen möchten.",
                                        info.Name), 
                                    Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                                });
                            }
                            else
                            {
                                model.AddControl(new SimpleTaskLabel
                                {
                                    Text = tr._("Die Datei {0} ist derzeit ausgecheckt.\nBitte archivieren Sie die Datei aus dem Auscheck-Ordner wenn Sie eine neue Version erstellen möchten.",
                                        info.Name), 
                                    Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                                });
                            }
                            // This button returns OK, which keeps the file in the version list,
                            // unlike the skip button.
                            model.AddControl(new SimpleTaskInfoButton
                            {
                                Text = tr._("Informationen"), 
                                Description = tr._("Zeigt die Informationen des Dokuments an."),
                                Infos = Helper.GenFileDataHtml(info, items[0].Connection), 
                                Result = SimpleTaskResult.OK
                            });
                            // Ignore leaves the file out. With the checkbox set, it also skips all
                            // later files in this state.
                            model.AddControl(new SimpleTaskButton
                            {
                                Text = tr._("Überspringen"), 
                                Description = tr._("Dieses Dokument nicht weiter bearbeiten."),
                                Result = SimpleTaskResult.Ignore
                            });

                            // As in the lock prompt, the counter is decremented before the dialog
                            // is shown, so the last dialog hides the checkbox.
                            failedFiles--;
                            if (failedFiles > 0)
                            {
                                model.CheckBoxText = tr.P_("Diesen Dialog ausblenden", "Beim nächsten mal überspringen.", failedFiles, failedFiles);
                                model.CheckBoxVisible = true;
                            }
                            else model.CheckBoxVisible = false;

                            var dlg = new SimpleTaskDialog() { DataContext = model };
                            pwin.HostDialog(dlg);
                            // Cancel empties the filtered list, so no version dialog follows. The
                            // locks are still released in finally.
                            if (model.Result == SimpleTaskResult.Cancel)
                            {
                                filteredMultiInfo.Clear();
                                break;
                            }
                            if (model.Result == SimpleTaskResult.OK)
                            {
                                if (model.CheckBoxChecked)
                                {
                                    action = false;
                                }
                                filteredMultiInfo.Add(info);
                            }
                            else if (model.CheckBoxChecked)
                            {
                                action = true;
                            }
                        }
                    }

                    // Document sets (files with GroupData) cannot be versioned alongside other
                    // files. When more than one file is left, every document set is removed, after
                    // a prompt or silently once "apply to all" is set. A single document set on
                    // its own is handled by the group preparation below.
                    if (filteredMultiInfo.Count > 1)
                    {
                        // Counted over the whole list before the loop, so the checkbox text shows
                        // how many document sets are still to come.
                        failedFiles = filteredMultiInfo.Where((i) => i.GroupData != null && i.GroupData.Length > 0).Count();

                        bool applyAll = false;
                        // Iterating over a copy lets the loop remove entries from
                        // filteredMultiInfo. Removing from a List while enumerating it directly
                        // would throw.
                        foreach (var finfo in filteredMultiInfo.ToArray())
                        {
                            if (finfo.GroupData != null && finfo.GroupData.Length > 0)
                            {
                                if (applyAll)
                                {
                                    filteredMultiInfo.Remove(finfo);
                                    continue;
                                }

                                SimpleTaskDialogModel model = new SimpleTaskDialogModel(tr._("Nicht ausgecheckte Datei"));
                                model.AddControl(new SimpleTaskLabel
                                {
                                    Text = tr._("Die Datei ist eine Dokumentenmappe und kann weder eigenständig versioniert noch ausgecheckt werden."),
                                    Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                                });
                                model.AddControl(new SimpleTaskInfoButton
                                {
                                    Text = tr._("Überspringen"), 
                                    Description = tr._("Zeigt die Informationen des Dokuments an."),
                                    Infos = Helper.GenFileDataHtml(finfo, items[0].Connection), 
                                    Result = SimpleTaskResult.Ignore
                                });

                                failedFiles--;
                                if (failedFiles > 0)
                                {
                                    model.CheckBoxText = tr.P_("Diesen Dialog ausblenden", "Beim nächsten mal überspringen.", failedFiles, failedFiles);
                                    model.CheckBoxVisible = true;
                                }
                                else model.CheckBoxVisible = false;

                                var dlg = new SimpleTaskDialog() { DataContext = model };
                                pwin.HostDialog(dlg);
                                if (model.Result == SimpleTaskResult.Cancel)
                                {
                                    filteredMultiInfo.Clear();
                                    break;
                                }
                                // Unless the user cancels, every prompted document set is removed.
                                // The dialog has no button that keeps it.
                                filteredMultiInfo.Remove(finfo);
                                applyAll = model.CheckBoxChecked;
                            }
                        }
                    }

                    List<NewVersionModel.VersionData> versionFiles = new List<NewVersionModel.VersionData>();
                    // Each remaining file is paired with its highest version record, or null, and
                    // with the shared parent folder.
                    versionFiles.AddRange(filteredMultiInfo.Select((i) =>
                    {
                        VersionInfo verse = null;
                        versions.TryGetValue(i.Id, out verse);
                        return new NewVersionModel.VersionData(i, verse, parentInfo);
                    }));

                    // A lone document set gets its sub-files prepared. Sub-files added to the
                    // group are locked and checked. Each one either keeps its current version or
                    // is added as a dependent file to version. Any failure stops the process with
                    // errorMsg.
                    if (filteredMultiInfo.Count == 1 && filteredMultiInfo[0].GroupData != null && filteredMultiInfo[0].GroupData.Length > 0)
                    {
                        // The single document set whose members are prepared next. Its GroupData
                        // entries are changed in place.
                        FileDataInfo groupFile = filteredMultiInfo[0];
                        Dictionary<string, FolderInfo> folders = new Dictionary<string, FolderInfo>();
                        string errorMsg = null;
                        // The folder cache starts with the shared parent, so members in that
                        // folder need no extra server call.
                        folders[parentInfo.Id] = parentInfo;

                        void actPrepareGroup()
                        {
                            // Any deleted sub-file stops the process. The loop returns on its
                            // first match, so only that file's name is reported.
                            foreach (var group in groupFile.GroupData.Where((g) => g.Deleted.HasValue))
                            {
                                errorMsg = tr._("Gelöschte Datei \"{0}\" kann nicht aktualisiert werden.", group.LastName);
                                return;
                            }

                            List<GroupData> lastVersionGroups = new List<GroupData>();
                            // AddGroup members are locked and checked one by one. The first
                            // failure ends the preparation with errorMsg set.
                            var gdata = groupFile.GroupData.Where((g) => (g.Flags & SubfileFlags.AddGroup) != 0).ToArray();
                            foreach (var group in gdata)
                            {
                                var entryLock = items[0].Connection.AcquireLock(group.SubfileId, true);
                                if (entryLock == null)
                                {
                                    FileDataInfo info = null;
                                    try
                                    {
                                        // A failing lookup is swallowed. It leaves info null,
                                        // which leads to the generic message with the member id.
                                        info = items[0].Connection.GetFiles(new string[] { group.SubfileId })[0];
                                    }
                                    catch { }

                                    if (info != null)
                                    {
                                        if (info.Lock != null)
                                        {
                                            errorMsg = tr._("Datei \"{0}\" ist von {1} ausgecheckt. Eine Dokumentenmappe kann erst weiter bearbeitet werden, wenn alle Dokumente eingecheckt sind.", info.Name, info.Lock.LockedBy);
                                            return;
                                        }
                                        else
                                        {
                                            errorMsg = tr._("Datei \"{0}\" ist aktuell ausgecheckt. Eine Dokumentenmappe kann erst weiter bearbeitet werden, wenn alle Dokumente eingecheckt sind.", info.Name);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        errorMsg = tr._("Die untergeordnete Datei ({0}) einer Dokumentenmappe konnte nicht gesperrt werden.", group.SubfileId);
                                        return;
                                    }
                                }
                                // Sub-file locks go into altLocks so that the finally block
                                // releases them along with the document locks.
                                altLocks[group.SubfileId] = entryLock;

                                // The member must resolve to a FileItem. Anything else stops the
                                // preparation.
                                var child = items[0].Connection.GetItem(group.SubfileId) as FileItem;
                                if (child == null)
                                {
                                    errorMsg = tr._("Die untergeordnete Datei {0} konnten nicht angefordert werden.", group.SubfileId);
                                    return;
                                }
                                // The info is refreshed so that OnLastVersion and CanCreateVersion
                                // reflect the server's current data.
                                child.UpdateInfo(false);

                                // Sub-files already on their latest version are recorded with
                                // their current version. Their AddGroup flag is cleared at the
                                // end, so they are no longer treated as added members.
                                if (child.OnLastVersion)
                                {
                                    group.LastName = child.Name;
                                    // The version is stored as a three-part string, the same
                                    // format used for checkout versions below.
                                    group.SubfileVersion = child.MaxVersion.ToString(3);
                                    lastVersionGroups.Add(group);
                                }
                                else if (child.CanCreateVersion)
                                {
                                    group.LastName = child.Name;
                                    // A sub-file that will get a new version is recorded at
                                    // version zero, and its target folder is looked up once and
                                    // cached in folders.
                                    group.SubfileVersion = CKVersion.Zero.ToString(3);

                                    FolderInfo parentIn = null;

                                    if (folders.ContainsKey(child.ParentId))
                                    {
                                        parentIn = folders[child.ParentId];
                                    }
                                    else
                                    {
                                        try
                                        {
                                            parentIn = items[0].Connection.GetFolder(child.ParentId);
                                            folders[child.ParentId] = parentIn;
                                        }
                                        catch (Exception ex)
                                        {
                                            errorMsg = tr._("Der Zielordner für neue Versionen von \"{0}\" konnte nicht angefordert werden.", child.Name) + ex.Message;
                                            return;
                                        }
                                    }
                                    // Dependent files carry no version record and use their own
                                    // parent folder, which can differ from the document set's
                                    // folder.
                                    versionFiles.Add(new NewVersionModel.VersionData(child.DataInfo, null, parentIn)
                                    {
                                        IsDepFile = true
                                    });
                                }
                                else
                                {
                                    // A member that is neither on its latest version nor allowed
                                    // to get a new one blocks the whole document set.
                                    errorMsg = tr._("Datei \"{0}\" kann nicht aktualisiert werden.", child.Name);
                                    return;
                                }
                            }

                            // Members that were not added as groups are not locked. Only their
                            // name is refreshed and, if flagged, their version.
                            var nestedGroupData = groupFile.GroupData.Where((g) => (g.Flags & SubfileFlags.AddGroup) == 0).ToArray();
                            foreach (var child in nestedGroupData)
                            {
                                FileDataInfo info = null;
                                try
                                {
                                    info = items[0].Connection.GetFiles(new string[] { child.SubfileId })[0];
                                }
                                catch (Exception ex)
                                {
                                    // Unlike the lookup in the AddGroup loop, a failure here is
                                    // reported with the underlying reason.
                                    errorMsg = tr._("Die untergeordnete Datei {0} konnten nicht angefordert werden.", child.SubfileId) + ex.Unwrap().Message;
                                    return;
                                }
                                child.LastName = info.Name;
                                // For nested members that allow downward updates, the server's
                                // MaxVersion is recorded and the flag is consumed, so that the
                                // update only happens once.
                                if ((child.Flags & SubfileFlags.AllowDownwardUpdate) != 0)
                                {
                                    child.SubfileVersion = info.MaxVersion;
                                    child.Flags &= ~SubfileFlags.AllowDownwardUpdate;
                                }
                            }

                            // If the document set is checked out locally, the names, and for
                            // non-added members the versions, come from the checkout's item data
                            // rather than the server. This way the new version reflects what is on
                            // disk.
                            if (CheckoutManager.Connections.ContainsKey(items[0].Connection) && CheckoutManager.Connections[items[0].Connection].CheckoutGroups.ContainsKey(groupFile.Id))
                            {
                                // The checkout's item list is matched by member id. Members
                                // without a checkout entry keep the server values set above.
                                var chkGroup = CheckoutManager.Connections[items[0].Connection].CheckoutGroups[groupFile.Id];
                                foreach (var group in groupFile.GroupData)
                                {
                                    var child = chkGroup.Items.FirstOrDefault((i) => i.Id == group.SubfileId);

                                    if (child != null)
                                    {
                                        if ((group.Flags & SubfileFlags.AddGroup) == 0)
                                        {
                                            group.SubfileVersion = child.Version.ToString(3);
                                        }

                                        group.LastName = child.FileName;
                                    }
                                }
                            }

                            // This runs last. During the checkout loop, these members still had
                            // AddGroup set, so the loop did not overwrite their versions with
                            // checkout data.
                            foreach (var child in lastVersionGroups)
                            {
                                child.Flags &= ~SubfileFlags.AddGroup;
                            }
                        }

                        try
                        {
                            // Lock failures and missing members arrive through errorMsg, while
                            // exceptions, including a lost session, arrive through the catch
                            // below.
                            Progress.ProgressWrapper.RunJob(pwin, tr._("Dokumentenmappe wird vorbereitet..."), (o) => actPrepareGroup(), Progress.ProgressWindow.Options.CancelAllowed);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DMSSessionLostException)
                                return;
                            if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                                return;

                            Message.Error(pwin, 31, ex, null, tr._("Die Dokumentenmappe konnte nicht vorbereitet werden.\nGrund: {0}", ex.Unwrap().Message));
                            return;
                        }

                        // Locks already taken for members are in altLocks, so the finally block
                        // releases them on this return as well.
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            Message.ErrorBox(pwin, errorMsg);
                            return;
                        }
                    }

                    if (versionFiles.Count > 0)
                    {
                        NewVersionDialog wnd = new NewVersionDialog();
                        // The dialog model gets all version entries, including dependent files,
                        // and the extension metadata, which may be null.
                        NewVersionModel ctx = new NewVersionModel(new WpfParentWindow(wnd), items[0].Connection, versionFiles, PDFConversionSource.Unrestricted, metadata);

                        // The display name is compared with the CreatedBy, ModifiedBy and
                        // ImportedBy fields below.
                        string accountName = items[0].Connection.ContentConnection.UserDisplayName;
                        // Keeping the original date is offered only if, for every file, the last
                        // change was made by this user directly. That means not on behalf of
                        // someone else and not overwritten by a later import. On the latest
                        // version, a missing version record or any import counts as not permitted.
                        Func<NewVersionModel.VersionData, bool> hasPermission = (f) =>
                        {
                            DateTime? time;
                            if (f.File.OnLastVersion)
                            {
                                if (f.LastVersion == null) return false;
                                if (!string.IsNullOrEmpty(f.LastVersion.CreatedOnBehalfOf)) return false;
                                time = f.LastVersion.Imported;
                                if (time != null) return false;
                                return f.LastVersion.CreatedBy == accountName;
                            }

                            time = f.File.Modified;
                            if (time != null)
                            {
                                time = f.File.Imported;
                                // Comparisons with a null DateTime? are false in C#. A file that
                                // was never imported therefore passes this check and goes on to
                                // the owner checks.
                                if (time > f.File.Modified) return false;
                                if (!string.IsNullOrEmpty(f.File.ModifiedOnBehalfOf)) return false;
                                return f.File.ModifiedBy == accountName;
                            }
                            else
                            {
                                time = f.File.Imported;
                                if (time > f.File.Created) return false;
                                if (!string.IsNullOrEmpty(f.File.CreatedOnBehalfOf)) return false;
                                return f.File.CreatedBy == accountName;
                            }
                        };
                        // Keeping the import date is offered only if every file was imported by
                        // this user directly, and no modification happened after the import.
                        Func<NewVersionModel.VersionData, bool> hasPermission2 = (f) =>
                        {
                            DateTime? time;
                            if (f.File.OnLastVersion)
                            {
                                if (f.LastVersion == null) return false;
                                time = f.LastVersion.Imported;
                                if (time == null) return false;
                                if (!string.IsNullOrEmpty(f.LastVersion.ImportedOnBehalfOf)) return false;
                                return f.LastVersion.ImportedBy == accountName;
                            }

                            time = f.File.Imported;
                            if (time == null) return false;
                            if (!string.IsNullOrEmpty(f.File.ImportedOnBehalfOf)) return false;

                            time = f.File.Modified;
                            if (time != null)
                            {
                                time = f.File.Imported;
                                // For example, imported at 10:00 and modified at 11:00 gives
                                // false. Modified at 9:00 keeps the import as the latest change.
                                if (time < f.File.Modified) return false;
                            }
                            return f.File.ImportedBy == accountName;
                        };

                        // Both options also need the C_DATE_MODIFY permission on the connection.
                        // All() is true for an empty list, but versionFiles is not empty at this
                        // point.
                        ctx.KeepDateAvailable = Helper.HasPermission(items[0].Connection.Configuration, "C_DATE_MODIFY") &&
                            (versionFiles.All(hasPermission));
                        ctx.ImportKeepDateAvailable = Helper.HasPermission(items[0].Connection.Configuration, "C_DATE_MODIFY") &&
                            (versionFiles.All(hasPermission2));
                        // A false or null validation result ends the command without showing the
                        // dialog. The locks are released in finally.
                        if (ctx?.ValidateInitialState() != true) return;
                        wnd.DataContext = ctx;
                        // The finally block runs only after HostDialog returns, so the locks are
                        // held at least until that point.
                        pwin.HostDialog(wnd);
                    }
                }
            }
            finally
            {
                // Locks are released on every exit path, including the early returns from
                // cancelled dialogs or group errors inside the try block.
                foreach (var lck in altLocks.Values)
                {
                    // Release(false) is used for individual, member and bulk locks alike.
                    lck?.Release(false);
                }
                locks?.Release(false);
            }
        }
        #endregion

        #region Archive Files
        public static void ActionArchiveFiles(IParentWindow pwin, List<BaseItem> items)
        {
            // An empty list ends the command.
            if (items.Count == 0) return;

            HashSet<string> fileIds = new HashSet<string>();
            // All lookups and locks use the first item's connection.
            SystemConnection directConn = items[0].Connection;
            foreach (var item in items)
            {
                IActionItem action = item as IActionItem;
                // Every item must be archivable, otherwise nothing happens. Duplicate file ids,
                // for example a file and one of its versions, are collapsed by the set.
                if (action == null || !action.CanArchive) return;
                fileIds.Add(action.FileId);
            }

            FileDataInfo[] multiInfo = new FileDataInfo[fileIds.Count];
            EntryLock locks = null;
            int failedLocks = 0;
            Dictionary<string, VersionInfo> versions = new Dictionary<string, VersionInfo>();
            Dictionary<string, EntryLock> altLocks = new Dictionary<string, EntryLock>();

            void actRetrieveMetaData()
            {
                // ToArray copies the result.
                multiInfo = directConn.GetFiles(fileIds.ToArray()).ToArray();
                // Unlike ActionCreateVersion, files are chosen here by OnLastVersion rather than
                // by a non-zero MaxVersion.
                var matchingVersions = multiInfo
                    .Where((i) => i.OnLastVersion)
                    .Select((i) => i.Id + "@" + i.MaxVersion)
                    .ToArray();

                // Version records are only needed to decide whether dates are read-only, and that
                // decision requires C_DATE_MODIFY. Without the permission, versions stays empty
                // and readOnly ends up false.
                if (Helper.HasPermission(directConn.Configuration, "C_DATE_MODIFY") &&
                    matchingVersions.Length > 0)
                {
                    // The false argument differs from the true that ActionCreateVersion passes to
                    // GetVersions.
                    var verses = directConn.GetVersions(matchingVersions, false);
                    versions = verses.ToDictionary((a) => a.Id);
                }

                // Same bulk-then-single locking as in ActionCreateVersion. Failures are counted,
                // and successful single locks go into altLocks.
                locks = directConn.AcquireLock(fileIds.ToArray(), true, false);
                if (locks == null)
                {
                    foreach (var fId in fileIds)
                    {
                        var lck = directConn.AcquireLock(fId, true);
                        if (lck == null) failedLocks++;
                        else altLocks[fId] = lck;
                    }
                }
            }
            try
            {
                // A lost session ends the command quietly. Other errors are shown with their
                // unwrapped reason.
                Progress.ProgressWrapper.RunJob(pwin, tr._("Dokumentinformationen werden ermittelt..."), (o) => actRetrieveMetaData(), Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                if (ex is DMSSessionLostException)
                    return;
                if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                    return;

                Message.Error(pwin, 32, ex, null, tr._("Dokument-Daten konnten nicht festgelegt werden.\nGrund: {0}", ex.Unwrap().Message));
                return;
            }

            // This follows the same skip and cancel flow as in ActionCreateVersion. Here, though,
            // the released locks are not wrapped in try/finally, so the release below only runs
            // when no exception escapes from the dialogs.
            if (locks == null && failedLocks > 0)
            {
                bool applyAll = false;
                List<FileDataInfo> lockedFiles = new List<FileDataInfo>();

                for (int i = 0; i < multiInfo.Length; i++)
                {
                    // Individually locked files pass through, and only unlocked files cause a
                    // dialog.
                    if (altLocks.ContainsKey(multiInfo[i].Id))
                    {
                        lockedFiles.Add(multiInfo[i]);
                        continue;
                    }

                    if (applyAll) continue;

                    failedLocks--;

                    SimpleTaskDialogModel model = new SimpleTaskDialogModel(tr._("Nicht ausgecheckte Datei"));
                    if (multiInfo[i].Lock != null)
                    {
                        model.AddControl(new SimpleTaskLabel
                        {
                            Text = tr._("Die Datei {0} ist bereits von {1} ausgecheckt worden.\nWollen Sie sie überspringen?",
                                multiInfo[i].Name, multiInfo[i].Lock.LockedBy), 
                            Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                        });
                    }
                    else
                    {
                        model.AddControl(new SimpleTaskLabel
                        {
                            Text = tr._("Die Datei {0} ist derzeit ausgecheckt.\nWollen Sie sie überspringen?",
                                multiInfo[i].Name), 
                            Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                        });
                    }
                    // The button's Result is Ignore, so choosing it skips the file. Only Cancel
                    // empties the list.
                    model.AddControl(new SimpleTaskInfoButton
                    {
                        Text = tr._("Informationen"), 
                        Description = tr._("Zeigt die Informationen des Dokuments an."),
                        Infos = Helper.GenFileDataHtml(multiInfo[i], directConn), 
                        Result = SimpleTaskResult.Ignore
                    });
                    if (failedLocks > 0)
                    {
                        model.CheckBoxText = tr.P_("Diesen Dialog ausblenden", "Beim nächsten mal überspringen.", failedLocks, failedLocks);
                        model.CheckBoxVisible = true;
                    }
                    else model.CheckBoxVisible = false;

                    var dlg = new SimpleTaskDialog() { DataContext = model };
                    pwin.HostDialog(dlg);
                    if (model.Result == SimpleTaskResult.Cancel)
                    {
                        lockedFiles.Clear();
                        break;
                    }
                    applyAll = model.CheckBoxChecked;
                }

                // If every file was skipped or the user cancelled, no archive dialog opens.
                if (lockedFiles.Count > 0)
                {
                    // Dates are shown read-only only when every file has a version record created
                    // directly by the current user, not on behalf of someone else.
                    bool readOnly = Helper.HasPermission(directConn.Configuration, "C_DATE_MODIFY") &&
                        lockedFiles.All((f) =>
                        {
                            VersionInfo verse;
                            if (!versions.TryGetValue(f.Id, out verse)) return false;
                            if (!string.IsNullOrEmpty(verse.CreatedOnBehalfOf)) return false;
                            return verse.CreatedBy == directConn.ContentConnection.UserDisplayName;
                        });
                    // Only files that hold their own lock are passed to the archive dialog.
                    var archiveDialog = new ArchiveFile(directConn, lockedFiles.ToArray(), readOnly);
                    archiveDialog.ValidateAndShow(pwin);
                }
            }
            else
            {
                // Reached when the bulk lock succeeded, or when every single lock succeeded, so
                // all files are passed on.
                bool readOnly = Helper.HasPermission(directConn.Configuration, "C_DATE_MODIFY") &&
                    multiInfo.All((f) =>
                    {
                        VersionInfo verse;
                        if (!versions.TryGetValue(f.Id, out verse)) return false;
                        if (!string.IsNullOrEmpty(verse.CreatedOnBehalfOf)) return false;
                        return verse.CreatedBy == directConn.ContentConnection.UserDisplayName;
                    });
                // ValidateAndShow is left to check the files before it opens.
                var archiveDialog = new ArchiveFile(directConn, multiInfo, readOnly);
                archiveDialog.ValidateAndShow(pwin);
            }

            // The single locks and the bulk lock are released after the archive dialog has
            // returned.
            foreach (var altL in altLocks)
            {
                altL.Value?.Release(false);
            }
            locks?.Release(false);
        }
        #endregion

        #region Datev Export
        public static void DatevExport(IFileSystemView view, List<BaseItem> items)
        {
            // An empty selection ends the command.
            if (!items.Any()) return;

            // Mixed connections end the command without a message.
            if (!Helper.AllEqual(items, (BaseItem a) => a.Connection)) return;

            try
            {
                // Items are locked for the whole export. All items must share one connection
                // because the lock and the exporter both use the first item's connection.
                using (items[0].Connection.AcquireLock(items.Select((BaseItem a) => a.Id).ToArray(), false, false))
                {
                    // The exporter is built on the same connection that holds the locks.
                    var datevExporter = new DatevExporter(items[0].Connection);

                    // False ends the export before any packing job runs. The using block then
                    // releases the lock.
                    if (!datevExporter.CheckExportedAt(view.Window, items))
                    {
                        return;
                    }

                    // The packing runs as a cancellable job, and the exporter keeps the result
                    // that SaveZip then writes.
                    Progress.ProgressWrapper.RunJob(view.Window, tr._("Dateien werden verpackt..."), o => BgJobs.DoDatevExport(o, items, datevExporter), ProgressWindow.Options.CancelAllowed);

                    // SaveZip reports its error text through zipPath when it fails. An empty value
                    // means the user cancelled, so no message is shown.
                    if (!datevExporter.SaveZip(view.Window, Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, out string zipPath))
                    {
                        if(!string.IsNullOrEmpty(zipPath))
                        {
                            Logging.WriteError(zipPath);
                            Message.ErrorBox(view.Window, tr._("Der Export der Dateien wurde abgebrochen.\nGrund: {0}", zipPath));
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from packing, is logged and shown. Leaving the
                // using block also releases the lock.
                Logging.WriteException(ex);
                Message.ErrorBox(view.Window, tr._("Der Export der Dateien wurde abgebrochen.\nGrund: {0}", ex.Unwrap().Message));
            }
        }
        #endregion

        #region Link
        public static void LinkItems(IFileSystemView view, BaseItem parent, List<BaseItem> items)
        {
            foreach (BaseItem item in items)
            {
                // Every item must allow linking. One item that does not ends the command without a
                // message.
                if ((item as IActionItem)?.CanLinkTo != true) return;
            }

            if (items.Count > 0)
            {
                // The new entries can be picked up through the view's autoselect list. The job
                // allows background and cancel.
                Progress.ProgressWrapper.RunJob(view.Window, tr.P_("{N#Element|Elemente|0} verknüpfen...", "Die Einträge wurden verknüpft.", items.Count),
                    (o) => BgJobs.LinkItems(o, parent, items, view.AutoselectNodes), Progress.ProgressWindow.Options.CancelAllowed | Progress.ProgressWindow.Options.BackgroundAllowed);
            }
        }
        #endregion

        #region Save As
        public static void SaveAs(IFileSystemView view, BaseItem item)
        {
            // The returned folder is not used by this command.
            SaveAsWindow(view.Window, item);
        }

        /// <summary>
        /// Each entry's relative Path is recreated under the chosen folder. The method returns the
        /// folder only if every download succeeded. The first failure stops the remaining downloads
        /// and returns null.
        /// </summary>
        public static string SaveAsWindowMutli(IParentWindow window, FileDownloadInfo[] items, string initPath = null)
        {
            if (items?.Any() == true)
            {
                // Dialogs must be shown on the UI thread, so a call from a worker is forwarded
                // there through Invoke.
                if (window?.InvokeRequired ?? false)
                    return window.Invoke(() => SaveAsWindowMutli(window, items, initPath));

                // The folder dialog is disposed by the using block once the path has been read.
                string path = string.Empty;
                using (FolderBrowserDialog fileDialog = new FolderBrowserDialog())
                {
                    fileDialog.ShowNewFolderButton = true;
                    // Starts in the given folder, or in the checkout folder when none is passed.
                    fileDialog.SelectedPath = initPath ?? CheckoutManager.CheckoutPath;
                    fileDialog.Description = tr._("Target folder for the download");
                    if (fileDialog.ShowDialog(window) != DialogResult.OK)
                        return null;
                    path = fileDialog.SelectedPath;
                }

                // Set inside the job when a download fails. It decides whether the path or null is
                // returned.
                bool errorThrowed = false;

                Action<IProgressParentWindow> actDownload = o =>
                {
                    foreach (var item in items)
                    {
                        try
                        {
                            string fPath = path;
                            // The entry's relative path is joined under the chosen folder, and
                            // missing folders are created first.
                            if (!string.IsNullOrEmpty(item.Path)) fPath = UtilityFunctions.PathCombine(fPath, item.Path);
                            if (!Directory.Exists(fPath))
                            {
                                Directory.CreateDirectory(fPath);
                            }
                            // The file name comes from the item itself. Two entries with the same
                            // name and path write to the same file.
                            fPath = UtilityFunctions.PathFileCombine(fPath, item.Item.Name);

                            // FileMode.Create overwrites an existing file without asking, unlike
                            // the single-file dialog, which prompts first.
                            using (Stream outp = new FileStream(fPath, FileMode.Create))
                                item.Item.Connection.ExtractToStream(o.Progress, item.Item, outp, false);
                        }
                        catch (Exception ex)
                        {
                            errorThrowed = true;
                            // The error is reported through the job's window so that it appears
                            // above the progress display.
                            Message.Error(o, 90, ex, null, tr._("Die Datei \"{0}\" konnte nicht heruntergeladen werden.\nGrund: {1}", item.Item.Name, ex.Unwrap().Message));
                            // The loop stops at the first failure. Files already written stay in
                            // place.
                            break;
                        }
                    }
                };
                // The download runs as a background job using the progress object for the window.
                Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(window), window, actDownload, false);

                if (!errorThrowed) return path;
            }
            return null;
        }

        public static string SaveAsWindow(IParentWindow window, BaseItem item, string initPath = null, bool askCheckout = true)
        {
            // Same marshalling as in SaveAsWindowMutli. The recursive call runs on the UI thread
            // and returns its result.
            if (window?.InvokeRequired ?? false)
                return window.Invoke(() => SaveAsWindow(window, item, initPath, askCheckout));

            // Only action items can be downloaded. Any other item returns null without a dialog.
            if (!(item is IActionItem action)) return null;

            // An item with dependent files is downloaded as a whole set into a folder. A single
            // file goes through a save dialog instead.
            if (action.HasFileDeps(false))
            {
                string path = string.Empty;
                using (FolderBrowserDialog fileDialog = new FolderBrowserDialog())
                {
                    fileDialog.ShowNewFolderButton = true;
                    fileDialog.Description = tr._("Target folder for the download");
                    // The initial folder falls back to the checkout folder, as in the multi-file
                    // download.
                    fileDialog.SelectedPath = initPath ?? CheckoutManager.CheckoutPath;
                    if (fileDialog.ShowDialog(window) != DialogResult.OK)
                        return null;
                    path = fileDialog.SelectedPath;
                }

                Action<IProgressParentWindow> actDownload = o =>
                {
                    try
                    {
                        // The whole set of dependent files is extracted into the chosen folder in
                        // one call.
                        action.GetDeps(false).ExtractTo(o, o.Progress, path, false, true);
                    }
                    catch (Exception ex)
                    {
                        Message.Error(o, 90, ex, null, tr._("Der Dokumentensatz \"{0}\" konnte nicht heruntergeladen werden.\nGrund: {1}", action.FileName, ex.Unwrap().Message));
                    }
                };
                Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(window), window, actDownload, false);

                // The folder is returned even when extraction fails, because the error is only
                // shown inside the job.
                return path;
            }
            else
            {
                string fileName = action.FileName;
                // A version item uses its name with the version, so the saved copy shows which
                // version it is.
                if (item is VersionItem version) fileName = version.FileNameWithVersion;

                string ext = Path.GetExtension(fileName);
                // The type name comes from the extension's registered description and is used only
                // for the dialog filter.
                string typeName = FileTypeNames.GetExtensionTypeName(fileName);
                Action<IProgressParentWindow> actDownload = o =>
                {
                    try
                    {
                        // The target name is removed from the temporary-file tracking before it is
                        // overwritten. Failures here are ignored.
                        try { CheckoutManager.TempFiles.Remove(fileName); } catch { }

                        using (FileStream fStream = new FileStream(fileName, FileMode.Create))
                            item.Connection.ExtractToStream(o.Progress, item, fStream, false);
                    }
                    catch (IOException ioEx)
                    {
                        Logging.WriteException(ioEx);
                        Message.ErrorBox(o, tr._("Die Datei {0} ist bereits durch ein anderes Programm bearbeitet: {1}", fileName, ioEx.Message));
                    }
                    catch (Exception ex)
                    {
                        Message.Error(o, 41, ex, null, tr._("Die Datei \"{0}\" konnte nicht heruntergeladen werden.\nGrund: {1}", item.Name, ex.Unwrap().Message));
                    }
                };

                System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
                string allTypeName = tr._("Alle Dateien") + " (*.*)|*.*";
                // For example, ext ".pdf" and type name "T" give the filter "T (*.pdf)|*.pdf|"
                // followed by the all-files entry. Without both values, only the all-files entry
                // is offered.
                if (!string.IsNullOrEmpty(ext) && !string.IsNullOrEmpty(typeName))
                    fileDialog.Filter = string.Format("{0} (*{1})|*{1}|{2}", typeName, ext, allTypeName);
                else
                    fileDialog.Filter = allTypeName;
                // The dialog asks before an existing file is overwritten.
                fileDialog.OverwritePrompt = true;
                fileDialog.FileName = fileName;
                fileDialog.RestoreDirectory = true;
                fileDialog.InitialDirectory = initPath ?? CheckoutManager.CheckoutPath;
                if (fileDialog.ShowDialog(window) == DialogResult.OK)
                {
                    // Reassigning fileName here also changes the path used by actDownload.
                    fileName = fileDialog.FileName;

                    string dir = Path.GetDirectoryName(fileName);

                    IActionItem actionItem = item as IActionItem;
                    // If the user agrees, the file is placed as a checkout and no download is
                    // started, so null is returned. Otherwise the download runs in the background,
                    // and the folder is returned before it finishes.
                    if (askCheckout && actionItem != null && actionItem.CanCheckout &&
                        Message.Question(window, tr._("Möchten Sie die Datei im Auscheck Ordner ablegen?")) == MessageBoxResult.Yes)
                    {
                        // The checkout is placed at the chosen path instead of a plain download.
                        CheckoutManager.CreateItemCheckout(window, item, fileName);
                        return null;
                    }
                    else
                    {
                        Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(window), window, actDownload, false);
                    }
                    return dir;
                }
            }
            return null;
        }
        #endregion

        #region Drop Locks
        public static void DropLock(IFileSystemView view, List<BaseItem> items)
        {
            // This returns early for an empty list.
            if (items?.Count <= 0) return;

            IEnumerable<ILockableItem> locks = null;

            try
            {
                // Cast throws InvalidCastException as soon as an item does not implement
                // ILockableItem. That ends the command quietly, while other errors are logged.
                locks = items.Cast<ILockableItem>().ToList();
            }
            catch (InvalidCastException) { return; }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return;
            }
            // Locks are only dropped when every item is locked and none is this client's own local
            // lock. A single item that does not match cancels the whole action.
            if (locks == null || !locks.Any() || locks.Any((l) => !l.Locked || (l.OwnLock && l.IsLocalLock))) return;

            // If every lock has the same owner, the prompt names that owner. If the owners differ,
            // the name is blanked and a generic question is asked instead.
            string singleLoginName = locks.First()?.LockInfo.LockedBy;

            if (!string.IsNullOrEmpty(singleLoginName))
            {
                // For example, locks held by "u1" and "u1" keep the name, while "u1" and "u2"
                // blank it.
                singleLoginName = locks.Any((l) => singleLoginName != l.LockInfo.LockedBy) ? string.Empty : singleLoginName;
            }

            if (!string.IsNullOrEmpty(singleLoginName))
            {
                if (Message.Question(view.Window, tr.P_("Die Datei ist bereits von {0} gesperrt.\nTrotzdem entfernen?",
                    "Die ausgewählten Dateien sind bereits von {0} gesperrt.\nTrotzdem entfernen?", items.Count, singleLoginName)) != MessageBoxResult.Yes) return;
            }
            else
            {
                if (Message.Question(view.Window, tr._("Die Sperrungen der ausgewählten Dateien aufheben?")) != MessageBoxResult.Yes) return;
            }

            var failedItems = new List<Tuple<BaseItem, Exception>>();
            // Runs inside the progress job and drops each lock with its own lock group.
            Action actDropLock = () =>
            {
                BaseItem item = null;
                foreach (var i in locks)
                {
                    // Each lockable item is also used as a BaseItem for its connection, id and
                    // name.
                    item = i as BaseItem;
                    try
                    {
                        item.Connection.DropItemLock(item.Id, i.LockInfo.LockGroup);
                    }
                    catch (Exception ex)
                    {
                        // A lost session is rethrown so that the progress job stops and the outer
                        // handler returns quietly. Other failures are collected per item and
                        // reported together afterwards.
                        if (ex is DMSSessionLostException)
                            throw;
                        if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                            throw;

                        Logging.WriteError("Sperrung für {0} wurde nicht entfernt" + item.Id + ":", ex);
                        // The failure is recorded with its item so the message below can name it.
                        failedItems.Add(Tuple.Create(item, ex));
                    }
                }
            };

            try
            {
                // A lost session is rethrown from inside the job and ends up in the catch below.
                Progress.ProgressWrapper.RunJob(view.Window, tr.P_("Sperrung wird aufgehoben...",
                    "Sperrungen werden aufgehoben...", items.Count), o => { actDropLock(); }, Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                if (ex is DMSSessionLostException)
                    return;
                if (ex is ContainerException cex && cex.InnerException is DMSSessionLostException)
                    return;

                // Reached only for errors that escape the per-item handling. The text depends on
                // how many items were selected.
                if (items.Count == 1)
                    Message.Error(view.Window, 40, ex, null, tr._("Die Sperrung für die Datei konnte nicht aufgehoben werden.\nGrund: {0}", ex.Unwrap().Message));
                else
                    Message.Error(view.Window, 40, ex, null, tr._("Die Sperrung für die Dateien konnte nicht aufgehoben werden.\nGrund: {0}", ex.Unwrap().Message));
                return;
            }

            if (failedItems.Count > 0)
            {
                // A single failure shows its own reason. With several items selected, it also
                // names the item, or its id if the name is null.
                if (failedItems.Count == 1)
                {
                    var pair = failedItems.First();
                    if (items.Count == 1)
                        Message.Error(view.Window, 40, pair.Item2, null, tr._("Die Sperrung für die Datei konnte nicht aufgehoben werden.\nGrund: {0}", pair.Item2.Unwrap().Message));
                    else
                        Message.Error(view.Window, 40, pair.Item2, null, tr._("Die Sperrung von {0} konnte nicht aufgehoben werden.\nGrund: {1}",
                            pair.Item1.Name ?? pair.Item1.Id, pair.Item2.Unwrap().Message));
                }
                else if (failedItems.Count <= 5)
                {
                    // With up to 5 failures the names are listed. Above that only the count is
                    // shown.
                    string names = string.Join("\n", failedItems.Select((a) => "\n- " + a.Item1.Name));
                    Message.Error(view.Window, 40, null, null, tr._("Dem aktuellen Benutzer fehlen die zum Aufheben der Sperrung der folgenden Dateien fehlen: {0}",
                        names));
                }
                else
                {
                    // More than five failures show only the count.
                    Message.Error(view.Window, 40, null, null, tr._("Dem aktuellen Benutzer fehlen die zum Aufheben der Sperrung von {0} Dateien fehlen.",
                        failedItems.Count));
                }
            }
        }
        #endregion
        #endregion

        #region Server Actions
        public static void ShowFieldManager(IFileSystemView view, BaseItem parent)
        {
            var wind = new TorroNix.FieldManagement.Views.FieldManagement();
            // The model opens in FieldManagement mode on the connection of the given item.
            var ctx = new TorroNix.FieldManagement.Models.FieldManagementModel(new WpfParentWindow(wind),
                    parent.Connection, TorroNix.FieldManagement.Models.FieldManagementModel.ManagementViewMode.FieldManagement);

            wind.DataContext = ctx;
            // The dialog is hosted on the view's window.
            view.Window.HostDialog(wind);
        }
        #endregion

        #region Folder Actions
        #region Menu Shortcut
        public static void CreateMenuShortcut(IFileSystemView view, BaseItem item)
        {
            try
            {
                // The base name is "DMS - " followed by the connection name, passed through
                // SaveUserFilename.
                string strLnk = "DMS - " + UtilityFunctions.SaveUserFilename(item.Connection.Name);

                // The .lnk file goes into the current user's desktop folder.
                string shortcutPath = UtilityFunctions.PathFileCombine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), strLnk + ".lnk");

                // The desktop name is tried bare first, then with the suffixes " (2)" to " (9)".
                // The counter starts at 1 and is raised before each retry, so the first suffixed
                // name is " (2)". When suffixNumber reaches 10, the user has had nine names taken and the
                // method gives up without writing anything.
                int suffixNumber = 1;
                while (System.IO.File.Exists(shortcutPath))
                {
                    suffixNumber++;
                    if (suffixNumber == 10)
                    {
                        Message.ErrorBox(view.Window, tr._("Desktop-Verknüpfung wurde nicht erstellt da bereits zu viele vorhanden sind."));
                        return;
                    }
                    shortcutPath = UtilityFunctions.PathFileCombine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), strLnk + string.Format(" ({0}).lnk", suffixNumber));
                }

                // The shell object is created late-bound from its class id, and the result is cast
                // to the interop WshShell type so that CreateShortcut and the IWshShortcut
                // properties can be used.
                WshShell shell = (WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                // The icon and target are the running executable, taken from the current process's
                // main module.
                shortcut.IconLocation = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                shortcut.TargetPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                shortcut.WorkingDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // Cloud connections are started by client id (as cloud://<client id>, the form the
                // -server reader takes) and servers by URI. The shortcut
                // relaunches this same executable with one of these arguments so that it
                // reconnects to the connection the item belongs to.
                if (item.Connection.IsCloudConnection)
                {
                    shortcut.Arguments = "-server cloud://" + item.Connection.ClientId;
                }
                else
                {
                    shortcut.Arguments = "-server " + item.Connection.Uri.ToString();
                }

                // Save writes the .lnk file, and only then is the success message shown. Errors in
                // any step reach the catch below.
                shortcut.Save();
                Message.Info(view.Window, tr._("Verknüpfung zum DMS-Server oder -Cloud wurde auf dem Desktop erstellt."));
            }
            catch (Exception ex)
            {
				Logging.WriteException(ex);
				Message.ErrorBox(view.Window, tr._("Desktop-Verknüpfung wurde nicht erstellt.\nGrund: {0}", ex.Unwrap().Message));
			}
        }
        #endregion
        #endregion

        #region Server/Cloud Actions
        #region Add Cloud
        public static void AddCloud(IFileSystemView view)
        {
            // A null result or a non-connection result from the add dialog leaves the view where
            // it is.
            if (MainActions.AddCloud(view.Window) is SystemConnection connection)
            {
                GotoPath goToParams = new GotoPath() { Server = connection };
                // The view navigates to the new connection.
                view.GotoPath(goToParams);
            }
        }
        #endregion

        #region Add Server
        public static void AddServer(IFileSystemView view)
        {
            // Same flow as AddCloud, but through the server dialog.
            if (MainActions.AddServer(view.Window) is SystemConnection connection)
            {
                GotoPath goToParams = new GotoPath() { Server = connection };
                view.GotoPath(goToParams);
            }
        }
        #endregion

        #region New PAC
        public static bool CreateNewPac(IFileSystemView view)
        {
            PACConnection pacCon = new PACConnection(Helper.AppId);

            // view may be null. A null window is then passed, and no navigation takes place.
            if (MainActions.CreatePacFile(view?.Window) is SystemConnection connection)
            {
                GotoPath goToParams = new GotoPath() { Server = connection };
                view?.GotoPath(goToParams);
                // True tells the caller that a package connection was created.
                return true;
            }

            return false;
        }
        #endregion
        #region Add PAC
        public static void AddPAC(IFileSystemView view)
        {
            // The start dialog gets the view itself and is hosted on its window.
            PACStartDialog dlg = new PACStartDialog(view);
            view.Window.HostDialog(dlg);
        }
        #endregion

        #region Open PAC File
        public static bool OpenPacFile(IFileSystemView view)
        {
            // Same pattern as CreateNewPac. It returns true only when a connection came back.
            if (MainActions.OpenPacFile(view?.Window) is SystemConnection connection)
            {
                GotoPath goToParams = new GotoPath() { Server = connection };
                view?.GotoPath(goToParams);
                return true;
            }

            return false;
        }
        #endregion
        #endregion

        #region File Actions
        #region Print
        public static void Print(IFileSystemView view, List<BaseItem> items)
        {
            var selItems = items;
            // Printing only runs if every item is an action item.
            if (!selItems.All((i) => i is IActionItem)) return;

            // The print job runs in the background with its progress window. An empty list passes
            // the check and starts an empty job.
            Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(view.Window), view.Window, 
                (o) => BgJobs.PrintFiles(o, selItems), false);
        }
        #endregion

        #region Make Favorite
        public static void ActionChangeFavorite(IFileSystemView view, List<BaseItem> items)
        {
            List<BaseItem> selItems = items;
            // If any selected item is already a favorite, add becomes false and the action removes
            // the favorite from all of them. Only when none are favorites are they all added.
            bool add = true;
            foreach (var item in selItems)
            {
                if (!(item is IActionItem action) || !action.CanBeFavorite) return;
                add &= !action.IsFavorite;
            }

            Action actChangeFavorites = () =>
            {
                foreach (var item in selItems)
                {
                    IActionItem action = item as IActionItem;
                    // Only items whose state differs are changed. For example, with A a favorite
                    // and B not, add is false and only A is removed.
                    if (action.IsFavorite != add)
                    {
                        if (add) item.Connection.AddFavorite(action.FileId);
                        else item.Connection.RemoveFavorite(action.FileId);
                    }
                }
            };

            try
            {
                // Each item is changed with its own server call. An exception stops the remaining
                // items.
                Progress.ProgressWrapper.RunJob(view.Window, tr._("Favoritenstatus wird geändert..."), (o) => { actChangeFavorites(); }, Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                // The inner exception is unwrapped once. AlreadyExists gets its own message, while
                // FileNotFound and AccessDenied are ignored without a message.
                if (ex is ContainerException) ex = ex.InnerException;
                if (ex is DMSSessionLostException) return;
                // After the unwrap above, only a direct DMSException is checked for its result
                // type.
                if (ex is DMSException) 
                {
                    var dmsex = (DMSException)ex;
                    if (dmsex.Type == RequestResultType.AlreadyExists)
                        Message.Error(view.Window, 42, dmsex, null, tr._("Die Datei ist bereits als Favorit vorhanden."));
                    else if (dmsex.Type != RequestResultType.FileNotFound && dmsex.Type != RequestResultType.AccessDenied)
                        Message.Error(view.Window, 42, dmsex, null, tr._("Die Datei konnte nicht bearbeitet werden.\nGrund: {0}", dmsex.Message));
                    return;
                }

                Message.Error(view.Window, 43, ex, null, tr._("Die Datei konnte nicht bearbeitet werden.\nGrund: {0}", ex.Unwrap().Message));
            }
        }
        #endregion

        #region Alert User
        public static void ActionToggleUserNotification(IFileSystemView view, List<BaseItem> items)
        {
            List<BaseItem> selItems = items;
            // The toggle works like favorites: notifications are enabled only if none of the items
            // has them yet, and otherwise they are disabled for all of them.
            bool enable = true;
            foreach (var item in selItems)
            {
                if (!(item is IActionItem action) || !action.CanAlertUserOnChange) return;
                enable &= !action.AlertUserOnChange;
            }

            Action actToggleUserNotification = () =>
            {
                foreach (var item in selItems)
                {
                    IActionItem action = item as IActionItem;
                    // For example, with A already notifying and B not, enable is false and only A
                    // is switched off.
                    if (action.AlertUserOnChange != enable)
                    {
                        if (enable) item.Connection.EnableFavoriteChangeNotifications(action.FileId);
                        else item.Connection.DisableFavoriteChangeNotifications(action.FileId);
                    }
                }
            };

            try
            {
                ProgressWrapper.RunJob(view.Window, tr._("Benutzerbenachrichtigung wird geändert..."), (o) => { actToggleUserNotification(); }, Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                // Only one level of ContainerException is unwrapped, as in ActionChangeFavorite.
                if (ex is ContainerException) ex = ex.InnerException;

                if (ex is DMSSessionLostException) return;
                if (ex is DMSException dmsex)
                {
                    // For this call the server's AlreadyExists result is shown as "not supported
                    // by the server".
                    if (dmsex.Type == RequestResultType.AlreadyExists)
                        Message.Error(view.Window, 107, dmsex, null, tr._("Benutzerbenachrichtigung wird nicht vom Server unterstützt."));
                    else if (dmsex.Type != RequestResultType.FileNotFound && dmsex.Type != RequestResultType.AccessDenied)
                        Message.Error(view.Window, 107, dmsex, null, tr._("Die Datei konnte nicht bearbeitet werden.\nGrund: {0}", dmsex.Message));
                    return;
                }

                // Any other exception gets the general message with its unwrapped reason.
                Message.Error(view.Window, 108, ex, null, tr._("Die Datei konnte nicht bearbeitet werden.\nGrund: {0}", ex.Unwrap().Message));
            }
        }
        #endregion
        #endregion

        #region Item Process Action (Double Click, Enter, etc.)
        public static void ProcessAction(IParentWindow pwin, ActionType type, List<BaseItem> items)
        {
            List<BaseItem> selItems = items;
            // A null list ends the command. An empty one passes, but none of the branches below do
            // anything with it.
            if (selItems == null) return;

            if (type == ActionType.Delete)
            {
                // Delete works on the whole selection.
                ActionDelete(pwin, selItems);
                return;
            }

            if (type == ActionType.None || type == ActionType.EnterMod)
            {
                // Open and edit need exactly one action item. Several selected items do nothing
                // here.
                if (selItems.Count == 1 && selItems[0] is IActionItem selItem)
                {
                    // The registered shell verbs for the file's name decide whether an edit or a
                    // plain open happens.
                    var assocVerbs = ShellExecuteVerbs.GetVerbsForFile(selItem.FileName);

                    if(selItems[0] is FileItem fileItem)
                    {
                        // Info is loaded on demand so that CanEdit and State reflect the server's
                        // data.
                        if(!fileItem.HasInfo) fileItem.UpdateInfo(false);
                        // For a file without edit rights whose type has an edit verb, the user is
                        // asked before an edit is started anyway. Open, archived and expired files
                        // skip the question.
                        if (!selItem.CanEdit && !Helper.PreferOpen(selItem.FileName))
                        {
                            if(assocVerbs.Contains("blpedit") || assocVerbs.Contains("blpfind") || 
                                (assocVerbs.Contains("blped") && type == ActionType.EnterMod))
                            {
                                // The question is asked only for states other than Open, Archived
                                // and Expired. A No ends the command, while the other states go on
                                // without a question.
                                if (fileItem.State != FileState.Open &&
                                    fileItem.State != FileState.Archived &&
                                    fileItem.State != FileState.Expired && 
                                    Message.Question(pwin, tr._("Für das Dokument \"{0}\" besteht auf dem Server aktuell kein Bearbeitungsrecht. Dokument trotzdem bearbeiten?", fileItem.Name)) != MessageBoxResult.Yes) return;
                            }
                        }
                    }

                    // An edit goes through a checkout only when the file type registers one of
                    // these verbs and opening is not preferred. Otherwise the file is opened if
                    // that is allowed.
                    if (selItem.CanEdit && 
                        (assocVerbs.Contains("blpedit") || assocVerbs.Contains("blpfind") ||
                        (assocVerbs.Contains("blped") && type == ActionType.EnterMod)) &&
                        !Helper.PreferOpen(selItem.FileName))
                    {
                        // The EnterMod flag is passed on to EditItem.
                        CheckoutManager.EditItem(pwin, selItems[0], type == ActionType.EnterMod);
                        return;
                    }

                    // The file is opened in a background job. EnterMod is passed as the job's
                    // flag.
                    if (selItem.CanOpen)
                    {
                        Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(pwin), pwin, 
                            (o) => BgJobs.OpenFile(o, selItems[0], type == ActionType.EnterMod), false);
                    }
                }
            }
        }
        #endregion

        #region Revert To Version
        public static void ActionRevertToVersion(IParentWindow pwin, BaseItem item)
        {
            IActionItem action = item as IActionItem;
            // The command does nothing for items that cannot be reverted to.
            if (action == null || !action.CanRevertTo) return;

            // Runs inside a progress job. Every dialog is therefore hosted through o, and any
            // failure ends in the catch at the end of the lambda.
            Action<IProgressParentWindow> actRTV = o =>
            {
                try
                {
                    bool cachedPermitted = false;
                    // The current document is looked up by FileId, even when the selected item is
                    // a version.
                    FileItem file = item.Connection.GetItem(action.FileId) as FileItem;
                    var info = item.Connection.GetFile(action.FileId);
                    if (file != null)
                    {
                        Checkout co = CheckoutManager.FindCheckout(file);

                        if (co != null)
                        {
                            // The historical-version text is used when the server's current info
                            // is not on the last version. Otherwise the text names the current
                            // document.
                            if (!info.OnLastVersion)
                            {
                                if (Message.Question(o, MessageBoxImage.Exclamation, tr._("Das historische Dokument \"{0}\" ist derzeit ausgecheckt.\nPersönliche Ergänzungen an dem historischen Dokument, die nicht im Dokument gespeichert wurden, gehen verloren.\nAlle Ergänzungen an dem aktuellen Dokument bleiben jedoch erhalten. Fortfahren?", file.Name)) != MessageBoxResult.Yes) return;
                            }
                            else if (Message.Question(o, MessageBoxImage.Exclamation, tr._("Das aktuelle Dokument \"{0}\" ist derzeit ausgecheckt.\nPersönliche Ergänzungen ausgecheckter Dokumente, die nicht im Dokument gespeichert wurden, gehen verloren.\nFortfahren?", file.Name)) != MessageBoxResult.Yes) return;

                            // An existing checkout is ended first, after the user has confirmed
                            // that unsaved personal changes will be lost. The confirmation itself
                            // also skips the later historical-version warning.
                            cachedPermitted = true;
                            try
                            {
                                // The checkout is stopped with the job window as owner. A failure
                                // leaves the file checked out, and nothing is reverted.
                                co.Stop(o, false);
                            }
                            catch (Exception ex)
                            {
                                Message.ErrorBox(o, tr._("Die Datei ist noch ausgecheckt.\nGrund: {0}", ex.Unwrap().Message));
                                return;
                            }
                        }
                    }

                    // Reverting a historical version that has no checkout needs confirmation,
                    // unless the user has suppressed the warning. The dialog is marshalled to the
                    // UI thread when the job runs on a worker.
                    if (!cachedPermitted && !info.OnLastVersion)
                    {
                        // The key is stored through Helper, so once the user ticks the box the
                        // warning stays off for later reverts.
                        string ckey = "FileModPassWarning";
                        if (!cachedPermitted && !info.OnLastVersion && !Helper.IsWarningIgnored(ckey))
                        {
                            Func<Tuple<bool, bool>> act = () =>
                            {
                                bool applyAll = false;
                                SimpleTaskDialogModel model = new SimpleTaskDialogModel(tr._("Datei auf ein historisches Dokument zurücksetzen"))
                                {
                                    CheckBoxVisible = true,
                                    CheckBoxText = tr._("Diese Meldung nicht mehr anzeigen?")
                                };
                                model.AddControl(new SimpleTaskLabel
                                {
                                    Text = tr._("Möchten Sie ein neues Dokument hochladen, das im Dokumenteninhalt und in \"Übernahme am\" und \"Benutzerspezifisches Ergänzungsfeld\" dem ausgewählten historischen Dokument \"{0}\" entspricht, im Übrigen aber den Inhalt des aktuellen Dokuments aufweist?",
                                        file.Name), 
                                    Description = tr._("Auf diese können keine neuen Versionen auf den gleichen Datensatz hochgeladen werden.")
                                });
                                // The current-document button returns No and the historical one
                                // returns Yes. Only Yes continues the revert.
                                model.AddControl(new SimpleTaskInfoButton
                                {
                                    Text = tr._("Aktuelles Dokument"), 
                                    Description = tr._("Zeigt Informationen zum aktuellen Dokument an."),
                                    Infos = Helper.GenButtonInfos(file, null), 
                                    Result = SimpleTaskResult.No
                                });
                                model.AddControl(new SimpleTaskInfoButton
                                {
                                    Text = tr._("Historisches Dokument"), 
                                    Description = tr._("Zeigt Informationen zum historischen Dokument an."),
                                    Infos = Helper.GenButtonInfos(item, null), 
                                    Result = SimpleTaskResult.Yes
                                });
                                var wind = new MelnoTec.Common.WPF.SimpleTaskDialog() { DataContext = model };
                                o.HostDialog(wind);
                                var cResult = model.Result == SimpleTaskResult.Yes;
                                applyAll = model.CheckBoxChecked;
                                return Tuple.Create(cResult, applyAll);
                            };
                            Tuple<bool, bool> archaction = default;
                            // The dialog is built and shown on the UI thread when the job runs on
                            // a worker.
                            if (o.InvokeRequired)
                                archaction = o.Invoke(act);
                            else
                                archaction = act.Invoke();
                            if (!archaction.Item1)
                                return;
                            // The checkbox is stored only after a Yes, because a No returns before
                            // this line.
                            if (archaction.Item2) Helper.AddWarningToIgnore(ckey);
                        }
                    }

                    // The revert is done while holding a lock on the file, and the lock is
                    // released when the using block ends.
                    using (item.Connection.AcquireLock(action.FileId, false))
                        item.Connection.RevertToVersion(action, FileSystemEditOptions.DocSetData);
                }
                catch (Exception ex)
                {
                    // Errors, including those from stopping the checkout, are shown on the job's
                    // window with the file name.
                    Message.ErrorBox(o, tr._("Das Dokument \"{0}\" konnte nicht auf ein altes Dokument zurückgesetzt werden.\nGrund:{1}", action.FileName, ex.Unwrap().Message));
                }
            };

            // The whole revert, including its dialogs, runs inside a single cancellable job.
            ProgressWrapper.RunJob(pwin, tr._("Datei wird überschrieben..."), actRTV, ProgressWindow.Options.CancelAllowed);
        }
        #endregion

        #region Properties
        public static void ActionShowProperties(IParentWindow pwin, BaseItem[] selItems, IFileSystemView view)
        {
            // m_inProperties blocks a second properties dialog while one is open, including
            // re-entry from the same UI thread, which the lock alone would not stop because it is
            // reentrant. The lock covers calls from other threads.
            if (m_inProperties) return;

            // The flag is set inside the lock, so a caller on another thread waits here until the
            // dialog has closed.
            lock (m_lockObj)
            {
                try
                {
                    m_inProperties = true;
                    PropertiesManagement.Views.PropertiesDialog dlg = new PropertiesManagement.Views.PropertiesDialog();
                    // The dialog is shown only when the model has been built without errors. The
                    // using block disposes the model afterwards.
                    using (var context = new PropertiesManagement.Models.EditPropertiesModel(new WpfParentWindow(dlg), pwin, selItems, view))
                        if (context?.ErrorOccured == false) PropertiesManagement.Views.PropertiesDialog.Show(pwin, dlg, context);
                }
                catch(Exception ex)
                {
                    Message.ErrorBox(pwin, ex.Unwrap().Message);
                }
                finally
                {
                    // Cleared whatever the outcome, so a failed dialog does not block the next
                    // properties request.
                    m_inProperties = false;
                }
            }
        }
        #endregion

        #region Save Pac JournalEntries
        public static void ActionSavePacJournal(IFileSystemView view, BaseItem parent)
        {
            // A disconnected package has no journal to save, so nothing happens.
            if (!parent.Connection.Connected) return;

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // JSON is offered first, and AddExtension with DefaultExt appends ".json" when the
            // user types no extension.
            dlg.Filter = tr._("Journal-Einträge") + " (json)|*.json" + "|" + tr._("Alle Dateien") + " (*.*)|*.*";
            dlg.ValidateNames = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.AddExtension = true;
            dlg.DefaultExt = ".json";
            dlg.OverwritePrompt = true;
            try
            {
                // A connection Uri that cannot be parsed leaves the dialog without a default
                // folder or name, because the catch is empty.
                Uri u = new Uri(parent.Connection.Uri);
                if (u.IsFile)
                {
                    // For local package files, the journal defaults to the package's folder and
                    // base name.
                    dlg.InitialDirectory = Path.GetDirectoryName(parent.Connection.Uri);
                    // For example, a package at D:\p\box.pac gives the folder D:\p and the name
                    // "Journal_box.json".
                    dlg.FileName = "Journal_" + Path.GetFileNameWithoutExtension(u.LocalPath) + ".json";
                }
                else
                {
                    // Remote connections use the connection name, made safe for a file name,
                    // because there is no local folder to start in.
                    dlg.FileName = "Journal_" + UtilityFunctions.SaveUserFilename(parent.Connection.Name) + ".json";
                }
            }
            catch { }

            // The WPF dialog returns a nullable bool, so only true continues.
            if (dlg.ShowDialog() != true) return;

            string fileName = dlg.FileName;
            ProcessStartInfo procInfo = null;

            try
            {
                // The journal is written by the connection into the chosen file inside a
                // cancellable job.
                Progress.ProgressWrapper.RunJob(view.Window, tr._("Journal wird gespeichert..."),
                    (o) => parent.Connection.SaveJournalEntries(fileName),
                    Progress.ProgressWindow.Options.CancelAllowed);
            }
            catch (Exception ex)
            {
                Message.Error(view.Window, 79, ex, null, tr._("{0} kann nicht geöffnet werden.\nGrund: {1}", Path.GetFileName(fileName), ex.Unwrap().Message));
                return;
            }

            // Opening is offered only after a successful save.
            if (Message.Question(view.Window, MessageBoxImage.Asterisk, tr._("Datei \"{0}\" wurde abgelegt.\nJetzt öffnen?", fileName)) != MessageBoxResult.Yes)
                return;

            procInfo = new ProcessStartInfo(fileName);
            // UseShellExecute opens the file with the program registered for its extension.
            procInfo.UseShellExecute = true;

            // The saved file is opened on a pool thread so that the UI does not wait for the
            // associated program.
            ThreadPool.QueueUserWorkItem((o) => {
                Process proc = new Process();
                try
                {
                    proc.StartInfo = procInfo;
                    proc.Start();
                }
                catch (Exception ex)
                {
                    // A failure to start the program is reported on the view's window.
                    Message.Error(view.Window, 20, ex, null, tr._("{0} kann nicht geöffnet werden.\nGrund: {1}", Path.GetFileName(fileName), ex.Unwrap().Message));
                }
            });
        }
        #endregion

        #region Data Export
        public static void DataExport(IFileSystemView view, BaseItem item)
        {
            // Only folders, servers and package items can be exported. Other items are ignored.
            if (!(item is FolderItem) && !(item is ServerItem) && !(item is PACItem)) return;

            // The dialog works on the content connection and the item id. The last argument marks
            // a package source.
            ExportDialog dlg = new ExportDialog(item.Connection.ContentConnection, item.Id, item is PACItem);
            view.Window.HostDialog(dlg);
        }
        #endregion

        #region Data Import
        public static void DataImport(IFileSystemView view, BaseItem parent)
        {
            // The import target is the item the command was started on.
            BaseItem root = parent;
            string path = string.Empty;
            string username = string.Empty;
            bool save = default;
            try
            {
                path = string.Empty;
                username = string.Empty;
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                // The filter is built from a single translated string.
                dialog.Filter = tr._("DMS Package" + tr._("Alle Dateien") + " (*.*)|*.*");
                dialog.Multiselect = false;
                dialog.ValidateNames = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;

                if (dialog.ShowDialog(view.Window) != DialogResult.OK)
                    return;

                // The chosen package path is used both for the login check and for the import
                // stream.
                path = dialog.FileName;
                // Login is retried until it succeeds. An invalid user prompts for credentials and
                // loops again. Cancelling the prompt, a closed package or any other error ends the
                // import. The first attempt uses an empty user name, so no "wrong user name" error
                // is shown for it.
                for (; ; )
                {
                    // The package connection is only used to check login rights and is disposed on
                    // each pass. The import itself reads the file as a raw stream below.
                    using var pacConn = new PACConnection(path, Path.GetFileNameWithoutExtension(path), Helper.AppId);
                    try
                    {
                        // The username is empty on the first pass and holds the entered name on
                        // later passes.
                        pacConn.Login(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, null, username,
                            null, LoginParameter.CheckForDatasources);
                    }
                    catch (DMSLoginException ex) when (ex.Type == LoginResultType.PackageIsClosed)
                    {
                        // A closed package denies the datasource import outright, without offering
                        // a login.
                        Message.ErrorBox(view.Window, tr._("Keine Berechtigung für Datasourcen-Import"));
                        return;
                    }
                    catch (DMSLoginException ex) when (ex.Type == LoginResultType.InvalidUser)
                    {
                        if (!string.IsNullOrEmpty(username))
                        {
                            Message.ErrorBox(view.Window, tr._("Der Benutzername wurde falsch eingegeben."));
                        }
                        // The login handler is created for this package connection and asks the
                        // user for credentials.
                        ILoginHandler loginHandler = LoginHandling.GetLoginHandler(view.Window, pacConn);

                        string server = string.Empty;
                        // The server value is passed by ref but not read afterwards. A false
                        // result ends the import.
                        if (!loginHandler.GetCredentials(GetCredentialsParams.CheckLocalPermission, ref server, out username, out save))
                            return;
                        // Goes on to the next pass. The using declaration disposes this pass's
                        // connection first.
                        continue;
                    }
                    catch (DMSLoginException ex)
                    {
                        Message.ErrorBox(view.Window, ex.Message);
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        Message.ErrorBox(view.Window, tr._("Datasource kann nicht importiert werden.\nGrund: {0}", ex.Unwrap().Message));
                        return;
                    }
                    // A successful login leaves the loop, which also disposes the check
                    // connection.
                    break;
                }

                // The package is opened only after the login check. The stream stays open until
                // the import job returns.
                using (Stream i = new FileStream(path, FileMode.Open))
                {
                    // The job gets the target root, the open stream and the name from the
                    // successful login.
                    object result = Progress.ProgressWrapper.RunJob<bool>(view.Window,
                    tr._("Datasourcen werden importiert..."), (o) =>
                        BgJobs.ImportDMSX(o, root, i, username), Progress.ProgressWindow.Options.CancelAllowed);

                    // RunJob returns an object. Success is reported only if the job actually
                    // returned true.
                    if (result is bool b && b)
                    {
                        Message.Info(view.Window, tr._("Datasourcen-Import erfolgreich."));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error from the dialog, the stream or the import job ends here, logged and
                // shown with its reason.
                Logging.WriteException(ex);
                Message.ErrorBox(view.Window, tr._("Datasource kann nicht importiert werden.\nGrund: {0}", ex.Unwrap().Message));
            }
        }
        #endregion


        #region Invite User
        public static void InviteUser(IFileSystemView view, BaseItem parent)
        {
            // Invitations work only on folders. Other items are ignored.
            FolderItem item = parent as FolderItem;
            if (item == null) return;

            try
            {
                // The dialog is built on the folder's connection, and its model on the folder
                // itself.
                var dlg = new Views.InviteUser(item.Connection);
                dlg.DataContext = new InviteUserModel(item);
                view.Window.HostDialog(dlg);
            }
            catch(Exception ex)
            {
				// Failures building or showing the dialog are logged and shown with the unwrapped
				// reason.
				Logging.WriteException(ex);
				Message.ErrorBox(view.Window, tr._("Kontakt kann nicht eingeladen werden.\nGrund: {0}", ex.Unwrap().Message));
			}
        }
        #endregion
    }
}
