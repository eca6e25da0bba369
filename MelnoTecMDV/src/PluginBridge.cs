/*
 * Exposes host services to callers through IMelveVo and IConnectionLink, mostly by forwarding to
 * the window manager, connection manager, plugin manager and configuration singletons. The dialog
 * methods (open, save, scan import, field selection) build a closure, run it on the parent
 * window's thread when that window requires invoking, and turn the user's choice into a result
 * object. Connection access works through handles: ConnectionCreateHandle registers a
 * ConnectionDispatch in a shared dictionary. ConnectionAction and ConnectionDestroyHandle then
 * look that handle up, so they only succeed after a matching create and before the destroy. A
 * static DatevConnect instance is created lazily on first access and then reused.
 */
using TorroNix.DatevExport;
using TorroNix.HomeView.Views;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Config;
using TorroNix.FieldManagement.Models;
using TorroNix.FieldManagement.Views;
using TorroNix.FileView.Models;
using TorroNix.IPC;
using TorroNix.Notifications;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.App.Connect;
using Credential = MelnoTec.DMS.Connection.Types.Credential;
using MelnoTec.SME.GUI.Progress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace TorroNix
{
    // ReSharper disable once InconsistentNaming
    internal class PluginBridge : Singleton<PluginBridge>, IMelveVo, IConnectionLink
    {
        /// <summary>
        /// Maps each handle string from ConnectionCreateHandle to its dispatch. Every read and
        /// write locks the dictionary itself, so concurrent create, action and destroy calls never
        /// modify it at the same time.
        /// </summary>
        readonly Dictionary<string, ConnectionDispatch> connectionDispatches = new Dictionary<string, ConnectionDispatch>();
        public PluginBridge()
        {

        }

        public string AppId => Helper.AppId;

        public void BringWindowToFront()
        {
            MainService.BringWindowToFront();
        }

        /// <summary>
        /// Asks every open DMS window to refresh its actions; a null window list from GetDMSWindows
        /// is treated as an empty one.
        /// </summary>
        public void UpdateActions()
        {
            var windows = Singleton<WindowManager>.Instance.GetDMSWindows();
            foreach (var window in windows ?? [])
            {
                window.OnUpdateActions();
            }
        }

        public void GotoLink(string link, LinkOpenType type = LinkOpenType.Default)
        {
            var capturedLink = link;
            var capturedType = type;

            // Reuses a DMS window or starts one; if none is returned, the link is dropped
            // silently. Activation and navigation run through Window.Invoke so both happen on that
            // window's thread.
            var window = Singleton<WindowManager>.Instance.GetOrStartDMSWindow(null);
            window?.Window.Invoke(() =>
            {
                window.Window.Activate();
                window.GotoLink(capturedLink, capturedType, false);
            });
        }

        /// <summary>
        /// Resolves the link asynchronously and wraps a found item in SystemItemWrapper, while a
        /// null resolution stays null.
        /// </summary>
        public Task<IDMSSystemItem> GetItemAsync(string link)
        {
            try
            {
                // If the resolve task faults, reading v.Result inside the continuation rethrows,
                // so the returned task faults as well.
                return PluginAPIHelpers.ResolveLink(link).ContinueWith(v => v.Result != null ? new SystemItemWrapper(v.Result) : (IDMSSystemItem)null);
            }
            catch (Exception ex)
            {
                // A synchronous throw from ResolveLink is turned into a faulted task, so callers
                // observe every failure through the returned task rather than as an immediate
                // exception.
                var tcs = new TaskCompletionSource<IDMSSystemItem>();
                tcs.SetException(ex);
                return tcs.Task;
            }
        }

        public string GetConfigPath()
        {
            return Helper.ConfigPath;
        }
        
        public string GetExecutablePath()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        public event EventHandler ResetConfig;

        public void InvokeResetConfig()
        {
            // Raised synchronously on the caller's thread; with no subscribers the call does
            // nothing.
            ResetConfig?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RefreshRequested;
        public void RequestRefresh()
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        public bool EnsureHasWebView(string parentId)
        {
            var windows = Singleton<WindowManager>.Instance.GetWindows(parentId);

            // Prefers the window whose Id equals parentId, falls back to the first window
            // returned, and passes null to Helper.EnsureHasWebView when there is none.
            var window = windows.FirstOrDefault(a => a.Id == parentId) ?? windows.FirstOrDefault();
            return Helper.EnsureHasWebView(window);
        }

        /// <summary>
        /// Any null from the closure (dialog closed, empty selection, unsupported item, missing
        /// read permission or an error) is turned into a result with Cancelled set, so this method
        /// never returns null.
        /// </summary>
        public OpenFileResult OpenFile(OpenFileRequest request)
        {
            var func = new Func<OpenFileResult>(() =>
            {
                // Wraps the caller's window for error boxes; with no parent window the boxes get a
                // null owner.
                var hostWindow = request.ParentWindow != null ? new ExtParentWindow(request.ParentWindow) : null;
                OpenFileDialogModel vm = null;

                try
                {
                    SystemConnection rootConn = null;

                    // The root connection is optional. A malformed URI or a failed lookup is only
                    // logged, and the dialog then opens with a null root connection instead of
                    // aborting.
                    if (!string.IsNullOrEmpty(request.RootConnection))
                    {
                        try
                        {
                            string path;
                            rootConn = ConnectionManager.ConnectionForUri(new Uri(request.RootConnection), out path);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                    var win = new FileDialog("Datei wählen");

                    // The model is disposed when the using block is left, which includes every
                    // early return below.
                    using (vm = new OpenFileDialogModel(win.Window, rootConn, request.SelectFolder, request.HideFileVersions) { MultiSelection = request.MultiSelection })
                    {
                        if (request.AllowedExtensions != null)
                        {
                            vm.AllowedExtensions = request.AllowedExtensions;
                        }

                        if (!string.IsNullOrEmpty(request.InitialDirectory))
                        {
                            vm.GotoLink(request.InitialDirectory, true);
                        }

                        // A dialog closed without a result gives null, which GetValueOrDefault
                        // treats as false. A confirmed dialog with nothing selected is also
                        // treated as a cancel.
                        if (!FileDialog.Show(request.ParentWindow, win, vm).GetValueOrDefault() ||
                            !vm.SelItems.Any())
                        {
                            // Datei wurde nicht ausgewählt.
                            return null;
                        }

                        var result = new OpenFileResult();
                        var selectedFiles = new List<SelectedFile>();
                        // The selection is accepted all or nothing: one item that is not an
                        // IActionItem, or one unreadable item, discards the whole selection.
                        foreach (var it in vm.SelItems)
                        {
                            if (!(it is IActionItem))
                            {
                                // Invalid type selected.
                                return null;
                            }

                            var item = (IActionItem)it;
                            var file = it as FileItem;

                            // Update file info from server
                            if (file != null)
                            {
                                // The refresh runs before CanOpen is read, so the permission check
                                // uses the refreshed file info.
                                file.UpdateInfo(false);
                                if (!item.CanOpen)
                                {
                                    // No read access on file
                                    Message.ErrorBox(hostWindow, tr._("Keine Leseberechtigung für \"{0}\".", it.Name));
                                    return null;
                                }
                            }
                            else if (it is ICredentialItem credItem && !credItem.Credentials.Contains(Credential.Read))
                            {
                                Message.ErrorBox(hostWindow, tr._("Keine Leseberechtigung für \"{0}\".", it.Name));
                                return null;
                            }

                            var selectedFile = new SelectedFile();
                            selectedFile.FileId = item.FileId;
                            selectedFile.FileName = item.FileName;
                            selectedFile.FileSize = item.Size;
                            selectedFile.FileLink = MainActions.ToMelveVoURL(it, true);
                            selectedFiles.Add(selectedFile);
                        }

                        result.SelectedFiles = selectedFiles.ToArray();

                        // The server URI and parent directory come from the first selected item
                        // only. If the selection spans several folders, only the first item's
                        // parent is reported.
                        var first = vm.SelItems.First();

                        // Cloud connections are reported as "#cloud_" followed by the client id,
                        // so a ClientId of 42 gives "#cloud_42"; other connections report their
                        // Uri.
                        if (first.Connection.IsCloudConnection)
                        {
                            result.ServerURI = "#cloud_" + vm.SelItems.First().Connection.ClientId;
                        }
                        else
                        {
                            result.ServerURI = vm.SelItems.First().Connection.Uri;
                        }
                        // When the parent is not an action item, the fixed id "(MyDMS)" is
                        // returned and the link points to the connection's RootItem.
                        if (first.Parent is IActionItem)
                        {
                            result.ParentDirectoryId = first.Parent.Id;
                            result.ParentDirectoryLink = MainActions.ToMelveVoURL(first.Parent, true);
                        }
                        else
                        {
                            result.ParentDirectoryId = "(MyDMS)";
                            result.ParentDirectoryLink = MainActions.ToMelveVoURL(first.Connection.RootItem, true);
                        }
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and shown with the unwrapped inner message; the closure
                    // then returns null, which the caller reports as cancelled.
                    Logging.WriteException(ex);
                    Message.ErrorBox(hostWindow, tr._("Ein Fehler ist aufgetreten: \n{0}", ex.Unwrap().Message));
                }

                return null;
            });

            OpenFileResult result = null;

            // With no parent window, the null-conditional yields null, ?? makes it false, and the
            // closure runs on the current thread.
            if (request.ParentWindow?.InvokeRequired ?? false)
            {
                result = request.ParentWindow.Invoke(func);
            }
            else
            {
                result = func();
            }

            if (result == null)
            {
                result = new OpenFileResult { Cancelled = true };
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as OpenFile, with two differences: the dialog is shown over the
        /// wrapped hostWindow, and the model starts with the requested file name and with versions
        /// and archive hidden.
        /// </summary>
        public SaveFileResult SaveFile(SaveFileRequest request)
        {
            var func = new Func<SaveFileResult>(() =>
            {
                var hostWindow = request.ParentWindow != null ? new ExtParentWindow(request.ParentWindow) : null;
                try
                {
                    SystemConnection rootConn = null;

                    if (!string.IsNullOrEmpty(request.RootConnection))
                    {
                        try
                        {
                            string path;
                            // As in OpenFile, a failed root connection lookup is only logged, and
                            // the dialog continues with a null root.
                            rootConn = ConnectionManager.ConnectionForUri(new Uri(request.RootConnection), out path);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                    var win = new FileDialog("Datei wählen");
                    using (var vm = new SaveAsFileDialogModel(win.Window, rootConn) { ShowVersionAndArchive = false, FileName = request.InitialFilename })
                    {
                        if (request.AllowedExtensions != null)
                        {
                            vm.AllowedExtensions = request.AllowedExtensions;
                        }

                        if (!string.IsNullOrEmpty(request.InitialDirectory))
                        {
                            vm.GotoLink(request.InitialDirectory, true);
                        }

                        // Cancelled when the dialog is not confirmed or the file name was cleared.
                        if (!FileDialog.Show(hostWindow, win, vm).GetValueOrDefault()
                            || string.IsNullOrEmpty(vm.FileName))
                        {
                            // Datei wurde nicht ausgewählt.
                            return null;
                        }

                        var result = new SaveFileResult();

                        result.Filename = vm.FileName;
                        // The server URI follows the same cloud and non-cloud rule as OpenFile,
                        // but is based on the chosen destination item.
                        if (vm.DestItem.Connection.IsCloudConnection)
                        {
                            result.ServerURI = "#cloud_" + vm.DestItem.Connection.ClientId;
                        }
                        else
                        {
                            result.ServerURI = vm.DestItem.Connection.Uri;
                        }
                        // A destination that is not an action item is reported as "(MyDMS)" with a
                        // link to its connection's root item.
                        if (vm.DestItem is IActionItem)
                        {
                            result.ParentDirectoryId = vm.DestItem.Id;
                            result.ParentDirectoryLink = MainActions.ToMelveVoURL(vm.DestItem, true);
                        }
                        else
                        {
                            result.ParentDirectoryId = "(MyDMS)";
                            result.ParentDirectoryLink = MainActions.ToMelveVoURL(vm.DestItem.Connection.RootItem, true);
                        }
                        // When the model holds an UpdateItem, its id and link are added to the
                        // result; otherwise the ExistingFile fields stay unset.
                        if (vm.UpdateItem != null && vm.UpdateItem != null)
                        {
                            result.ExistingFileId = vm.UpdateItem.Id;
                            result.ExistingFileLink = MainActions.ToMelveVoURL(vm.UpdateItem, true);
                        }
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(hostWindow, tr._("Ein Fehler ist aufgetreten: \n{0}", ex.Unwrap().Message));
                }

                return null;
            });

            SaveFileResult result = null;

            if (request.ParentWindow?.InvokeRequired ?? false)
            {
                result = request.ParentWindow.Invoke(func);
            }
            else
            {
                result = func();
            }

            if (result == null)
            {
                // A null result from the closure becomes a cancelled result, so callers never
                // receive null.
                result = new SaveFileResult { Cancelled = true };
            }

            return result;
        }

        /// <summary>
        /// Unlike the other dialog methods, this one returns null rather than a cancelled object
        /// when the import fails or yields no result.
        /// </summary>
        public IScanImportResult ScanImport(ScanImportRequest request)
        {
            var func = new Func<IScanImportResult>(() =>
            {
                // Logs the action name, the parent window id and the file name before any work
                // starts.
                Logging.WriteInfo("ClientPlugin.ScanImport '{0}' for '{1}' with '{2}'", request.ActionDisplayName, request.ParentWindow.Id, request.FileName);

                SystemConnection rootConn = null;

                if (!string.IsNullOrEmpty(request.RootConnection))
                {
                    try
                    {
                        string path;
                        // Same optional root lookup as the dialogs: failures are logged and
                        // rootConn stays null.
                        rootConn = ConnectionManager.ConnectionForUri(new Uri(request.RootConnection), out path);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                ScanImportResult result = null;
                try
                {
                    // Runs the import inside a progress job titled for file processing. The
                    // AutoClose option is passed so the progress window can close itself when the
                    // job ends.
                    ProgressWrapper.RunJob(request.ParentWindow, tr._("Datei wird verarbeitet"), progress =>
                    {
                        void UpdateProgress(object sender, BackgroundProgressEventArgs ev)
                        {
                            // Forwards progress, status and an optional RemainingTime parameter;
                            // when Parameters is null, the null-conditional chain passes null.
                            progress.Progress.Status(ev.Progress, ev.Status, ev.Parameters?.FirstOrDefault(a => a.Key == "RemainingTime").Value);
                        }

                        // The file stream stays open until the import task has completed, because
                        // the wait happens inside the using block.
                        using (var fileStream = File.OpenRead(request.FileName))
                        {
                            var action = rootConn.ContentConnection.ScanImport(fileStream, request.ScanRefName);
                            // The handler is attached before the wait starts, so updates raised
                            // while the import runs reach the progress window.
                            action.Progress += UpdateProgress;
                            // Blocks the job delegate until the import finishes and stores the
                            // outcome in the captured result variable. Failures arrive wrapped,
                            // which is why the catch unwraps the message.
                            result = Task.Run(async () => await action).Result;
                        }

                    }, ProgressWindow.Options.AutoClose);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    // Errors are reported through the parent window's own ShowMessage instead of
                    // Message.ErrorBox.
                    request.ParentWindow.ShowMessage(tr._("Scan Import Plugin: Ein Fehler ist aufgetreten\n") + ex.Unwrap().Message, tr._("Scan Import Plugin"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }

                // A non-null result is wrapped for the caller; otherwise null is returned.
                return result == null ? null : new ScanImportResultWrapper(result);
            });

            IScanImportResult result = null;

            if (request.ParentWindow?.InvokeRequired ?? false)
            {
                result = request.ParentWindow.Invoke(func);
            }
            else
            {
                result = func();
            }

            return result;
        }

        /// <summary>
        /// Shows the field management view for one connection and returns the chosen fields. Every
        /// non-success path ends in a cancelled result.
        /// </summary>
        public SelectFieldsResult SelectFields(SelectFieldsRequest request)
        {
            var func = new Func<SelectFieldsResult>(() =>
            {
                var hostWindow = request.ParentWindow != null ? new ExtParentWindow(request.ParentWindow) : null;
                try
                {
                    SystemConnection rootConn = null;

                    // A connection is required. Without one, an error box is shown and a cancelled
                    // result is returned at once.
                    if (!string.IsNullOrEmpty(request.Connection))
                    {
                        // Unlike the file dialogs, a lookup failure here is not caught locally; it
                        // falls through to the outer catch, which shows an error and ends as
                        // cancelled.
                        rootConn = ConnectionManager.ConnectionForUri(new Uri(request.Connection), out _);
                    }
                    else
                    {
                        Message.ErrorBox(hostWindow, tr._("Ungültige Verbindung"));

                        return new SelectFieldsResult
                        {
                            Cancelled = true,
                        };
                    }

                    var notedField = new FieldManagement.Views.FieldManagement();
                    var mode = request.MultiSelection ? FieldManagementModel.ManagementViewMode.MultiSelection : FieldManagementModel.ManagementViewMode.SingleSelection;
                    // The model gets the view itself as its parent window. Fields the caller
                    // already selected are blocked from selection, and null is treated as an empty
                    // list.
                    var model = new FieldManagementModel(new WpfParentWindow(notedField), rootConn, mode) { BlockedForSelection = request.SelectedFields ?? [] };
                    notedField.DataContext = model;
                    hostWindow.HostDialog(notedField);

                    // SelectedResult is read after HostDialog returns, so it reflects how the view
                    // was closed.
                    if (model.SelectedResult)
                    {
                        var result = new SelectFieldsResult();

                        // Even in single-selection mode the count is checked again; more than one
                        // item produces a warning and a cancelled result instead of a partial one.
                        if (!request.MultiSelection && model.SelectedItems.Count > 1)
                        {
                            Message.Warning(hostWindow, tr._("Nur ein Eintrag kann ausgewählt werden."));
                            result.Cancelled = true;
                        }
                        else
                        {
                            result.Cancelled = false;
                            result.SelectedFields = model.SelectedItems.ToArray();
                        }

                        return result;
                    }
                    else
                    {
                        return new SelectFieldsResult
                        {
                            Cancelled = true,
                        };
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(hostWindow, tr._("Ein Fehler ist aufgetreten: \n{0}", ex.Unwrap().Message));
                }

                return null;
            });

            SelectFieldsResult result = null;

            if (request.ParentWindow?.InvokeRequired ?? false)
            {
                result = request.ParentWindow.Invoke(func);
            }
            else
            {
                result = func();
            }

            if (result == null)
            {
                result = new SelectFieldsResult { Cancelled = true };
            }

            return result;
        }

        /// <summary>
        /// Only connection API version 2 is accepted; any other version gets an ArgumentException
        /// type and no handle.
        /// </summary>
        public ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request)
        {
            // Check for supported interface API
            if (request.ConnectionAPI < 2 || request.ConnectionAPI > 2)
            {
                return new ConnectionCreateHandleResult
                {
                    Exception = new SerializedException { Type = nameof(ArgumentException) }
                };
            }

            // At least one of a well-formed URI or a non-blank id is required. Only when both are
            // invalid is a ListenError with UnknownConnectionURI returned.
            bool isValidUri = true;
            if (!Uri.IsWellFormedUriString(request.ConnectionURI, UriKind.RelativeOrAbsolute))
            {
                isValidUri = false;
            }

            bool isValidId = true;
            if (string.IsNullOrWhiteSpace(request.ConnectionId))
            {
                isValidId = false;
            }

            if (!isValidUri && !isValidId)
            {
                return new ConnectionCreateHandleResult
                {
                    Exception = new SerializedException
                    {
                        Type = nameof(ConnectionException),
                        SerializedParameters = SerializeConnectionException(
                            ExceptionErrorType.ListenError,
                            (long)ConnectionError.UnknownConnectionURI,
                            tr._("Keine gültige Verbindungs-URI oder ID angegeben"))
                    }
                };
            }

            var result = new ConnectionCreateHandleResult();
            try
            {
                string path = null;
                SystemConnection conn = null;
                // The id is tried first, and the URI is only a fallback. For example, an unknown
                // id with a valid URI still connects through the URI.
                if (isValidId)
                {
                    conn = ConnectionManager.ConnectionForId(request.ConnectionId);
                }

                if (conn == null && isValidUri)
                {
                    conn = ConnectionManager.ConnectionForUri(new Uri(request.ConnectionURI), out path);
                }

                // When neither lookup finds a connection, the result carries neither a handle nor
                // an exception.
                if (conn != null)
                {
                    // The dispatch's Handle becomes the dictionary key; assigning through the
                    // indexer replaces any entry already stored under the same handle.
                    var disp = new ConnectionDispatch(this, conn, request.CallbackHandler);
                    result.ConnectionHandle = disp.Handle;
                    lock (connectionDispatches)
                    {
                        connectionDispatches[disp.Handle] = disp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are reported as a ConnectionError with UnknownConnectionURI and
                // carry the exception text.
                Logging.WriteException(ex);
                result.Exception = new SerializedException
                {
                    Type = nameof(ConnectionException),
                    SerializedParameters = SerializeConnectionException(
                        ExceptionErrorType.ConnectionError,
                        (long)ConnectionError.UnknownConnectionURI,
                        ex.Message)
                };
            }

            return result;
        }

        /// <summary>
        /// Fails silently for an unsupported API version or an unknown handle.
        /// </summary>
        public void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request)
        {
            // Check for supported interface API
            if (request.ConnectionAPI < 2 || request.ConnectionAPI > 2)
            {
                return;
            }

            try
            {
                lock (connectionDispatches)
                {
                    // The entry is removed before it is disposed, and the caller's KeepConnected
                    // choice is set on the dispatch before Dispose runs. All of this happens under
                    // the lock.
                    if (connectionDispatches.ContainsKey(request.ConnectionHandle))
                    {
                        var disp = connectionDispatches[request.ConnectionHandle];
                        connectionDispatches.Remove(request.ConnectionHandle);
                        disp.KeepConnected = request.KeepConnected;
                        disp.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Requires a handle from an earlier ConnectionCreateHandle that has not been destroyed
        /// yet.
        /// </summary>
        public ConnectionActionResult ConnectionAction(ConnectionActionRequest request)
        {
            // Check for supported interface API
            if (request.ConnectionAPI < 2 || request.ConnectionAPI > 2)
            {
                return new ConnectionActionResult { Exception = new SerializedException { Type = nameof(ArgumentException) } };
            }

            ConnectionDispatch disp;
            lock (connectionDispatches)
            {
                if (!connectionDispatches.ContainsKey(request.ConnectionHandle))
                {
                    // An unknown or already destroyed handle is reported as a ConnectionError with
                    // the NotAutenticated code.
                    return new ConnectionActionResult
                    {
                        Exception = new SerializedException
                        {
                            Type = nameof(ConnectionException),
                            SerializedParameters = SerializeConnectionException(
                                ExceptionErrorType.ConnectionError,
                                (long)ConnectionError.NotAutenticated,
                                tr._("Verbindunghandle existiert nicht"))
                        }
                    };
                }

                disp = connectionDispatches[request.ConnectionHandle];
            }

            // The action runs outside the lock, so a long action does not block create, destroy or
            // other actions.
            return disp.ConnectionAction(request);
        }

        private string[] SerializeConnectionException(params object[] args)
        {
            // Serializes each argument in order through ConnectAPI.Serialize; callers pass the
            // error type, the numeric error code as a long, and the message.
            return args.Select(a => ConnectAPI.Serialize(a)).ToArray();
        }

        public IPreviewController GetPreviewController(IParentWindow parentWindow)
        {
            // Wraps the caller's window before asking the plugin manager for a preview controller.
            return Singleton<PluginManager>.Instance.GetPreviewController(new ExtParentWindow(parentWindow));
        }

        public bool HasPreviewSupport()
        {
            // True as soon as at least one preview plugin is registered.
            return Singleton<PluginManager>.Instance.PreviewPlugins.Any();
        }

        public void WakeNotifictionManager()
        {
            Singleton<PushNotificationManager>.Instance.WakeUp();
        }

        public IParentWindow GetAppWindow()
        {
            return Singleton<WindowManager>.Instance.GetAppWindow();
        }

        public IParentWindow GetOrStartDMSWindow()
        {
            var window = Singleton<WindowManager>.Instance.GetOrStartDMSWindow(null);
            return window?.Window;
        }

        public Task<IParentWindowEx> ShowAppWindowAsync(string parentId, Func<IAppParentWindow, IAppWindow> createWindow)
        {
            return Singleton<WindowManager>.Instance.ShowAppWindowAsync(parentId, createWindow);
        }

        public IParentWindowEx ShowAppWindow(string parentId, Func<IAppParentWindow, IAppWindow> createWindow)
        {
            return Singleton<WindowManager>.Instance.ShowAppWindow(parentId, createWindow);
        }
        
        public void OpenConfiguration(string parentId, string path)
        {
            ConfigWindow.Show(parentId, path);
        }

        public IEnumerable<IParentWindowEx> GetWindows(string parentId)
        {
            // Windows wrapped in ExtParentWindowEx are returned as their inner Parent; all others
            // are returned as they are.
            return Singleton<WindowManager>.Instance.GetWindows(parentId).Select(a => a is ExtParentWindowEx b ? b.Parent : a);
        }

        public IPhoneManager PhoneManager => TorroNix.PhoneManager.Instance;

        public Control CreateMenuPreviewControl()
        {
            return new MenuPreviewControl();
        }

        public void AddTempFile(string filename)
        {
            // The Contains check keeps each file name in Program.TempFiles at most once.
            if (!Program.TempFiles.Contains(filename))
            {
                Program.TempFiles.Add(filename);
            }
        }

        public string GenerateActionLink(string connectionId, byte[] data, string owner)
        {
            var conn = ConnectionManager.ConnectionForId(connectionId);
            if (conn != null)
            {
                return ActionLink.CreateLink(conn, data, owner);
            }
            // An unknown connection id throws an ArgumentException naming the connectionId
            // parameter, instead of returning null.
            throw new ArgumentException(tr._("Verbindung nicht gefunden"), "connectionId");
        }

        public void OnConfigurationChanged(string connectionId)
        {
            var conn = ConnectionManager.ConnectionForId(connectionId);
            // An unknown connection id is ignored.
            conn?.ConfigurationChanged();
        }

        public void StartDragAndDrop(IParentWindow parent, bool notMove, params IDMSSystemItem[] items)
        {
            // Forwards to the full overload with no additional drag data.
            StartDragAndDrop(parent, notMove, null, items);
        }

        public void StartDragAndDrop(IParentWindow parent, bool notMove, Dictionary<string, byte[]> additionalData, params IDMSSystemItem[] items)
        {
            var baseItems = new List<BaseItem>();
            // Only SystemItemWrapper items contribute their underlying BaseItem; other
            // implementations are skipped. If no items remain, no drag is started.
            foreach (var it in items.OfType<SystemItemWrapper>())
            {
                baseItems.Add(it.Item);
            }

            if (baseItems.Any())
            {
                FileSystemDragDrop.StartDrag(new ParentWindowDragDropView(parent), null, baseItems, null, null, notMove, additionalData);
            }
        }

        public bool UseExtendedLogging => Singleton<ConfigManager>.Instance.General.ExtendedLogging.Value;

        public string ClientLanguage => Helper.GetLanguageSettings().ClientLanguage;

        /// <summary>
        /// Static, so one instance is shared by every PluginBridge for the whole process.
        /// </summary>
        private static IDatevConnect datevConnect;

        public IDatevConnect DatevConnect
        {
            get
            {
                // Created on first access from the token safe singleton, a message handler
                // factory, a translation helper and the sandbox flag; later reads return the
                // stored instance.
                if (datevConnect == null)
                {
                    var datevConnectNew = new DatevConnect(
                        Singleton<TokenSafe>.Instance,
                        new MessageHandlerFactory(),
                        new TranslationHelper(),
                        DatevOnlineHelper.UseSandbox);

                    datevConnect = datevConnectNew;
                    return datevConnectNew;
                }

                return datevConnect;
            }
        }

        public bool AskForSecondFactor(IParentWindow parent, string connectionId, out string secondFactor)
        {
            var conn = ConnectionManager.ConnectionForId(connectionId);
            // The connection is passed on even when the id is unknown and the lookup returned
            // null.
            return AskTwoFactor.GetSecondFactor(parent, conn, out secondFactor);
        }

        public IMailConfiguration[] GetMailConfigurations(string connectionId)
        {
            var conn = ConnectionManager.ConnectionForId(connectionId);
            // A missing connection, mail configuration or SMTP list yields an empty array. Entries
            // that are null or have an empty Name are dropped, and each remaining entry is
            // wrapped.
            var mailConfigurations = conn?.MailConfiguration?.SmtpConnectionConfigurations?.Where(v => v != null && !string.IsNullOrEmpty(v.Name)).Select(t => new MailConfigurationWrapper(t)).ToArray();
            return mailConfigurations ?? [];
        }
    }
}
