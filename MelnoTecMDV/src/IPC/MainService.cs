using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.SystemItems;

namespace TorroNix.IPC
{
    /// <summary>
    /// What the client does for the programs talking to it (the Office add-in, plug-ins): bring its
    /// windows to the front, open links, save documents into the DMS, run action links, look up phone
    /// numbers. The requests arrive on IPC threads; the work runs on the UI thread.
    /// </summary>
    internal static class MainService
    {
        private static IParentWindow DmsWindow() => WindowManager.Instance.GetOrStartDMSWindow()?.Window;

        /// <summary>The client's window comes to the front (restored when minimized).</summary>
        public static void BringWindowToFront()
        {
            var window = WindowManager.Instance.GetAppWindow() as IParentWindowEx;
            if (window == null)
                return;
            window.InvokeAsync(() =>
            {
                window.Activate();
                BringToFront(window.Handle);
            });
        }

        /// <summary>The window comes to the front even when Windows refuses to activate it.</summary>
        public static void BringWindowToFrontSingle(IParentWindow window) => BringToFront(window?.Handle ?? IntPtr.Zero);

        private static void BringToFront(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return;
            if (Win32.IsIconic(handle))
                Win32.ShowWindow(handle, (uint)Win32.ShowCommands.SW_RESTORE);
            Win32.SetForegroundWindow(handle);
        }

        /// <summary>An edited document (a checkout's local file) was closed in its program.</summary>
        public static void DocumentClosed(string filePath, bool stopAfterUpdate)
        {
            var pwin = DmsWindow();
            if (pwin == null)
                return;
            pwin.InvokeAsync(() => CheckoutManager.DocumentClosed(filePath, pwin, stopAfterUpdate));
        }

        /// <summary>Opens the link in the DMS window (go to it, open or edit the file).</summary>
        public static void GotoLink(string link, OpenType action)
        {
            var window = WindowManager.Instance.GetOrStartDMSWindow();
            if (window == null)
                return;
            window.Window.InvokeAsync(() =>
            {
                window.Window.Activate();
                window.GotoLink(link, ToLinkOpenType(action));
            });
        }

        private static LinkOpenType ToLinkOpenType(OpenType type)
        {
            switch (type)
            {
                case OpenType.Goto: return LinkOpenType.Goto;
                case OpenType.Open: return LinkOpenType.Open;
                case OpenType.Edit: return LinkOpenType.Edit;
                default: return LinkOpenType.Default;
            }
        }

        /// <summary>
        /// Runs an action link (the client's own "save to folder" or a plug-in's action) on the files;
        /// gives the links of what was stored.
        /// </summary>
        public static PerformFileActionResult PerformFileAction(string actionLink, MainFileData[] fileData)
        {
            ActionLink.SplitLink(actionLink, out Uri host, out string owner, out byte[] data);
            var connection = ConnectionManager.ConnectionForUri(host, out _);
            if (connection == null)
                throw new RequestException(RequestResultType.InvalidAction, -1, tr._("The action's connection is unknown."));
            var pwin = DmsWindow();
            if (!connection.Connected && !(pwin?.Invoke(() => connection.Connect(pwin, false, false, false)) ?? false))
                throw new RequestException(RequestResultType.UserCancel, -1, tr._("The connection could not be opened."));

            IExtAction action;
            if (owner == ActionLink.CoreOwner || owner == ActionLink.CoreOwnerLegacy)
                action = ActionLink.ResolveLocalAction(connection, data);
            else
                action = connection.Plugins.FirstOrDefault(a => a.Name == owner)?.Addon.ResolveExtAction(data)
                    ?? throw new RequestException(RequestResultType.InvalidAction, -1, tr._("ActionLink '{0}' is not supported.", owner));

            var files = (fileData ?? new MainFileData[0]).Select(ToExtData).ToArray();
            var results = action.PerformFileAction(pwin, files) ?? new IExtActionMainFileDataReturn[0];
            return new PerformFileActionResult
            {
                Type = RequestResultType.Ok,
                FileLinks = results.Select(r => new MainFileDataReturn
                {
                    SourceId = r.SourceId,
                    FileLink = r.FileLink,
                    CheckoutFile = fileData?.Any(a => a.CreateCheckout && a.SourceId == r.SourceId) == true ? CreateCheckout(pwin, connection, r.FileId) : null,
                    SubFiles = r.SubFiles?.Select(s => new FileDataReturn { SourceId = s.SourceId, FileLink = s.FileLink }).ToArray(),
                }).ToArray(),
            };
        }

        private static IExtActionMainFileData ToExtData(MainFileData data) => new ExtActionMainFileData
        {
            SourceId = data.SourceId,
            SourceFile = data.SourceFile,
            FileName = data.FileName,
            FieldData = data.FieldData?.Where(a => a?.Key != null).GroupBy(a => a.Key).ToDictionary(a => a.Key, a => a.Last().Value) ?? new Dictionary<string, string>(),
            SubFiles = data.SubFiles?.Select(s => (IExtActionFileData)new ExtActionFileData { SourceId = s.SourceId, SourceFile = s.SourceFile, FileName = s.FileName }).ToArray() ?? new IExtActionFileData[0],
        };

        /// <summary>
        /// Stores a document in the DMS where the user chooses (a new file or a new version of a file
        /// chosen there); with createCheckout the document stays checked out for further editing.
        /// </summary>
        public static SaveFileAsResult SaveFileAs(string sourceFile, string fileName, bool createCheckout)
        {
            var pwin = DmsWindow();
            var connection = SystemConnection.Connections.FirstOrDefault(a => a.Connected)
                ?? throw new RequestException(RequestResultType.InstanceNotReady, -1, tr._("No connection is open."));
            return pwin.Invoke(() =>
            {
                var action = new FolderSaveAction(connection.RootItem) { ShowDestinationDialog = true };
                var stored = action.PerformFileAction(pwin, new IExtActionMainFileData[]
                {
                    new ExtActionMainFileData { SourceId = "0", SourceFile = sourceFile, FileName = fileName, FieldData = new Dictionary<string, string>(), SubFiles = new IExtActionFileData[0] },
                })?.FirstOrDefault();
                if (stored?.FileLink == null)
                    return new SaveFileAsResult { Type = RequestResultType.UserCancel };
                var result = new SaveFileAsResult { Type = RequestResultType.Ok, FileLink = stored.FileLink };
                if (createCheckout)
                    result.CheckoutPath = CreateCheckout(pwin, connection, stored.FileId);
                return result;
            });
        }

        /// <summary>
        /// Checks the stored file out as the client's own edits do: its own local file in the checkout
        /// folder (the caller's file is a temporary copy), known to this session, so that closing it in
        /// its program is reported back. Gives the local file, or null.
        /// </summary>
        private static string CreateCheckout(IParentWindow pwin, SystemConnection connection, string fileId)
        {
            var item = string.IsNullOrEmpty(fileId) ? null : connection.GetItem(fileId);
            var checkout = item == null ? null : CheckoutManager.CreateCheckout(pwin, Singleton<DummyProgressStatus>.Instance, item, null, false);
            if (checkout != null)
                checkout.FromThisSession = true;
            return checkout?.LocalFile;
        }

        /// <summary>
        /// Asks the plug-ins of the connections (the given ones, else those that look up phone numbers)
        /// who the number belongs to.
        /// </summary>
        public static LookupPhoneNumberResult LookupPhoneNumber(string[] connectionUris, string phoneNumber)
        {
            var connections = SystemConnection.Connections.Where(a => a.Connected
                && (connectionUris?.Length > 0 ? connectionUris.Contains(a.ConnectionUri.ToString()) : a.DoPhoneLookup)).ToArray();
            var results = new List<PhoneServerLookupResult>();
            foreach (var connection in connections)
            {
                var found = new List<PhoneLookupResult>();
                foreach (var plugin in connection.Plugins)
                {
                    try
                    {
                        foreach (var hit in plugin.Addon.LookupPhoneNumber(phoneNumber) ?? Enumerable.Empty<IPhoneLookupResult>())
                        {
                            found.Add(new PhoneLookupResult
                            {
                                ResultGroup = hit.ResultGroup,
                                DisplayText = hit.DisplayText,
                                Actions = hit.Actions?.Select((a, i) => new PhoneLookupAction { DisplayName = a.DisplayName, ActionLink = a.Link, IsDefault = i == 0 }).ToArray(),
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                if (found.Count > 0)
                    results.Add(new PhoneServerLookupResult { ConnectionUri = connection.ConnectionUri.ToString(), Results = found.ToArray() });
            }
            return new LookupPhoneNumberResult { Type = RequestResultType.Ok, Results = results.ToArray() };
        }
    }
}
