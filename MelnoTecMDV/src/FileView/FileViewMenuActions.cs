/*
 * Builds the file view's context menu once per instance and, each time it is refreshed,
 * re-evaluates every entry against a ViewActions snapshot whose DefaultActions keys decide
 * visibility, enablement, highlight, check state and tooltip. EnsureItems creates the entries
 * lazily on first access to Items, PopupMenu or UpdateMenuActions. Each entry gets its predicates
 * from the FSContextMenuActionExt wrappers and a `() => helper` callback, so commands act on
 * whichever FileSystemViewHelper is current when they run. UpdateMenuActions can splice extra
 * IAction entries, converted recursively by ToContextMenuAction, into a copy of the base list. It
 * then refreshes every entry through UpdateItem and sets separator visibility from the entries
 * around them.
 */
using TorroNix.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorroNix.Properties;
using TorroNix.SystemItems;
using DevExpress.Xpf.Core;
using System;
using DevExpress.Xpf.Editors.Settings;
using MelnoTec.Common;
using MelnoTec.Common.Base;
using MelnoTec.Common.GUI;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Xpf.Bars;
using System.IO;
using System.Windows.Resources;

namespace TorroNix.FileView
{
    /// <summary>
    /// Owns one menu model per instance: the base list, an optional spliced copy of it, and a
    /// PopupMenu filled from the base list.
    /// </summary>
    class FileViewMenuActions
    {
        /// <summary>
        /// Static, so one small-size icon wrapper is shared by all instances.
        /// </summary>
        public static SystemIconWrapper IconWrapper = new SystemIconWrapper(MelnoTec.Common.IconSize.Small);

        /// <summary>
        /// Because of [ThreadStatic], each thread has its own dictionary. A field initializer would
        /// run only for the first thread, so creation is left to the getter, which builds
        /// Views.CommonResources on that thread's first access. UpdateItem reads the highlight
        /// DataTemplate from it.
        /// </summary>
        [ThreadStatic]
        static ResourceDictionary resources;
        public static ResourceDictionary Resources
        {
            get { return resources ?? (resources = new Views.CommonResources()); }
        }

        /// <summary>
        /// Nothing is built here; EnsureItems creates the menu on demand.
        /// </summary>
        public FileViewMenuActions()
        {
            initialized = false;
        }

        /// <summary>
        /// Base menu in display order, built once by EnsureItems; UpdateMenuActions only copies it
        /// and never changes it.
        /// </summary>
        List<BarItem> items = new List<BarItem>();
        /// <summary>
        /// Null unless the last UpdateMenuActions call brought additional actions. In that case it
        /// is a copy of items with those actions spliced in, and Items returns it instead of items.
        /// </summary>
        private List<BarItem> extendedItems;
        /// <summary>
        /// Anchor for spliced actions; when IndexOf does not find it in the copy and returns -1,
        /// extra actions are appended at the end instead.
        /// </summary>
        BarItem insertAfterItem;
        /// <summary>
        /// Guards EnsureItems so the entries and their command closures are created only once per
        /// instance.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Replaced on every FileSystemView assignment. The menu commands reach it through `()
        /// =&gt; helper` callbacks, so they see the replacement without the menu being rebuilt.
        /// </summary>
        FileSystemViewHelper helper;
        /// <summary>
        /// Kept separately so a helper created later still receives an extension that was set
        /// before it existed.
        /// </summary>
        IFSExtension fsExtension;
        /// <summary>
        /// Holds the base items only; entries spliced in by UpdateMenuActions appear in Items but
        /// are never added here.
        /// </summary>
        PopupMenu popupMenu;

        /// <summary>
        /// Builds all entries in display order. Each wrapper call adds one predicate or setting to
        /// an FSContextMenuAction, such as visibility, enablement, highlight, tooltip, check state
        /// or key. The Command variant decides what the handler receives: CommandItem passes one
        /// BaseItem and CommandItems a List&lt;BaseItem&gt;. Build* then turns the result into a
        /// DevExpress bar item. Passing `() =&gt; helper` instead of helper defers the lookup until
        /// the entry is evaluated or run.
        /// </summary>
        private void EnsureItems()
        {
            // Once set, later calls return at once, so Items, PopupMenu and UpdateMenuActions can
            // all call this freely.
            if (initialized) return;
            initialized = true;


            // The handler acts only on an IActionItem; for any other item nothing happens.
            // Navigation to its GotoPath is queued through a.Window.InvokeAsync rather than run
            // inside the click handler.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Open local server/cloud {0}"),null),
                (a,b)=>
                {
                    if (b is IActionItem actionItem)
                    {
                        a.Window.InvokeAsync(() => a.GotoPath(actionItem.GotoPath));
                    }
                }), "SelectedItem"), () => helper));
            // Open and Reconnect both call Connect(false, true) on the item's connection and are
            // both tied to the "SelectedItem" key; only their labels differ.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Open"),null),
                (IFileSystemView a, BaseItem b) => b.Connection.Connect(false,true)),
                "SelectedItem"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Reconnect to server/cloud {0}"), null),
                (IFileSystemView a, BaseItem b) => b.Connection.Connect(false,true)),
                "SelectedItem"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandParent(new FSContextMenuAction(tr._("Export change history as CSV journal")), FileSystemActions.ActionSavePacJournal),
                "SelectedParent"), () => helper));

            // Separators carry no predicate; UpdateMenuActions decides their visibility from the
            // entries around them.
            items.Add(new BarItemSeparator());

            // The three Add entries ignore the first argument, pass b.FileSystemView to their
            // FileSystemActions call, and are all tied to "SelectedParentCurrent".
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(new FSContextMenuAction(tr._("Add new server connection ...")),
                (a, b) => FileSystemActions.AddCloud(b.FileSystemView)),
                "SelectedParentCurrent"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(new FSContextMenuAction(tr._("Add new LAN connection ...")),
                (a, b) => FileSystemActions.AddServer(b.FileSystemView)),
                "SelectedParentCurrent"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(new FSContextMenuAction(tr._("Add local server/cloud connections ...")),
                (a, b) => FileSystemActions.AddPAC(b.FileSystemView)),
                "SelectedParentCurrent"), () => helper));

            items.Add(new BarItemSeparator());


            // Disconnect and Close make the same MainActions.DisconnectConnection call; only the
            // label differs.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Disconnect server/cloud {0}")),
                (a, b) => MainActions.DisconnectConnection(a.Window, b.Connection)),
                "SelectedConnection"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Close server/cloud connections {0}")),
                (a, b) => MainActions.DisconnectConnection(a.Window, b.Connection)),
                "SelectedConnection"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Remove server/cloud connections {0}")),
                (a, b) =>
                {
                    // The connection is removed from ConnectionManager only when
                    // DisconnectConnection returns true; on false it stays registered.
                    if (MainActions.DisconnectConnection(a.Window, b.Connection))
                        ConnectionManager.RemoveConnection(b.Connection);
                }),
                "SelectedConnection"), () => helper));


            items.Add(new BarItemSeparator());

            // fileMenu is reused below for the Send and Metadata submenus. Children go into
            // whichever submenu it holds at that point, so reordering these blocks changes where
            // entries land.
            BarSubItem fileMenu;
            items.Add(fileMenu = FSContextMenuActionExt.BuildMenu(FSContextMenuActionExt.VisibleAnd(new FSContextMenuAction(tr._("New")),
                "SelectedParentCurrent")));

            // Reads helper.FileSystemView at click time rather than using a, so FileSystemView
            // must already be set when this entry runs.
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.CommandParent(new FSContextMenuAction(tr._("New Folder")) {IconName = "CreateFolder"},
                (a, b) => FileSystemActions.ActionNewFolder(a.Window, b, helper.FileSystemView)),
                () => helper));


            // The separator and the shell-new entries are added only when ShellNewEntries has at
            // least one entry; with none, New holds only New Folder. The list is read only during
            // this one build.
            if (Singleton<ShellNewEntries, ShellNewEntries>.Instance.Entries.Count > 0)
            {
                fileMenu.Items.Add(new BarItemSeparator());
                foreach (var entry in Singleton<ShellNewEntries, ShellNewEntries>.Instance.Entries)
                {
                    // Each iteration's entry is captured by its own closure, since foreach
                    // variables are per iteration, so every button creates its own kind of file.
                    // The icon comes from the entry's extension, and the three-argument handler
                    // forwards the extra value e to ActionNewFile.
                    fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.CommandParent(new FSContextMenuAction(entry.Name)
                        {
                            Image= MainActions.IconWrapper.getSystemIconForExtension(entry.Extension),
                        },
                            (a, b, e) => FileSystemActions.ActionNewFile(a, b, entry, e)),
                        "SelectedParent"), () => helper));
                }
            }

            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(
                FSContextMenuActionExt.CommandParent(new FSContextMenuAction(tr._("Import file directly ...")),
                FileSystemActions.ActionAddFile),
                "SelectedParentIconName"),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(
                FSContextMenuActionExt.CommandParent(new FSContextMenuAction(tr._("Scan files into archive ...")),
                FileSystemActions.ActionScanFile),
                "SelectedParentCurrent"),
                () => helper));

            // The highlight predicates of Edit, Edit Offline Copy, Open and Open Read-Only are
            // mutually exclusive. Edit is marked when FileItemsBlocked is present and
            // FileItemsEditAllowed absent. The other three need the opposite and are then chosen
            // in order: FileItemsOpenAllowed gives Open, else FILEOPENOFFLINE gives Edit Offline
            // Copy, else FILEOPENOFFLINEREADONLY gives Open Read-Only. Example: {FileItemsBlocked,
            // FileItemsEditAllowed, FILEOPENOFFLINE} marks only Edit Offline Copy.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.Highlight(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(
                FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Edit ")),
                    (a, b) => FileSystemActions.ActionEditFiles(a.Window, b)),
                FSContextMenuActions.FolderItemsBlocked, FSContextMenuActions.FileItemsBlocked),
                FSContextMenuActions.FileItemsBlocked),
                a => a.DefaultActions.Contains(FSContextMenuActions.FileItemsBlocked) && !a.DefaultActions.Contains(FSContextMenuActions.FileItemsEditAllowed)), () => helper));
            // Works on one item and passes true as ActionEditFile's third argument; its visibility
            // hangs on the FILEOPENOFFLINE key alone.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.Highlight(FSContextMenuActionExt.VisibleAnd(
                FSContextMenuActionExt.CommandItem(new FSContextMenuAction(tr._("Edit Offline Copy")),
                    (a, b) => FileSystemActions.ActionEditFile(a.Window, b, true)),
                MelveVoConnection.FILEOPENOFFLINE),
                a => (!a.DefaultActions.Contains(FSContextMenuActions.FileItemsBlocked) || a.DefaultActions.Contains(FSContextMenuActions.FileItemsEditAllowed)) && !a.DefaultActions.Contains(FSContextMenuActions.FileItemsOpenAllowed) && a.DefaultActions.Contains(MelveVoConnection.FILEOPENOFFLINE)), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.Highlight(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(
                FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Open")),
                    (a, b) => FileSystemActions.ActionOpenFiles(a.Window, b)),
                FSContextMenuActions.FileItemsOpenAllowedWhenBlocked, FSContextMenuActions.FileItemsOpenAllowed), FSContextMenuActions.FileItemsOpenAllowed),
                a => (!a.DefaultActions.Contains(FSContextMenuActions.FileItemsBlocked) || a.DefaultActions.Contains(FSContextMenuActions.FileItemsEditAllowed)) && a.DefaultActions.Contains(FSContextMenuActions.FileItemsOpenAllowed)), () => helper));
            // Makes the same ActionOpenFiles call as Open but adds true as a third argument; its
            // visibility also takes the literal key "ConnectedWhenBlocked".
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.Highlight(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(
                FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Open Read-Only")),
                    (a, b) => FileSystemActions.ActionOpenFiles(a.Window, b, true)),
                "ConnectedWhenBlocked", MelveVoConnection.FILEOPENOFFLINEREADONLY), MelveVoConnection.FILEOPENOFFLINEREADONLY),
                a => (!a.DefaultActions.Contains(FSContextMenuActions.FileItemsBlocked) || a.DefaultActions.Contains(FSContextMenuActions.FileItemsEditAllowed)) && !a.DefaultActions.Contains(FSContextMenuActions.FileItemsOpenAllowed) && !a.DefaultActions.Contains(MelveVoConnection.FILEOPENOFFLINE) && a.DefaultActions.Contains(MelveVoConnection.FILEOPENOFFLINEREADONLY)), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Print")),
                FileSystemActions.Print), FSContextMenuActions.FolderItems, FSContextMenuActions.FileItems), FSContextMenuActions.FileItems),
                () => helper));
            // The fixed text is given for the disabled state. UpdateItem uses the disabled tooltip
            // only while IsEnabled is false and otherwise the normal one.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.DisabledToolTip(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Compare Versions and Files")),
                    FileSystemActions.ActionCompareFiles), FSContextMenuActions.NotFolderItems, FSContextMenuActions.FileItemsCompareAllowed), FSContextMenuActions.FileItemsCompareAllowed),
                    tr._("Allows to be compared only files which are managed by the server")),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Convert to PDF")),
                    FileSystemActions.ActionConvertToPdf), FSContextMenuActions.NotFolderItems, FSContextMenuActions.FileTaggedItems), FSContextMenuActions.FileTaggedItems),
                () => helper));
            // Enablement is decided case by case. With FolderItemsMailAllowed, the entry is
            // enabled only if FolderItemsOffline is also present; otherwise FileItemsMailAllowed
            // disables it; with neither key it is enabled. The tooltip follows the same order, so
            // {FolderItemsMailAllowed} alone gives a disabled entry with the folders message.
            // Because this uses ToolTip, UpdateItem falls back to the same text while disabled.
            // The command runs BgJobs.OcrFiles in a modal, cancelable progress window.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.ToolTip(FSContextMenuActionExt.Enabled(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Mail - Link To ...")),
                    (a, b) => ProgressWrapper.RunJob(a.Window, tr._("Recognizing text ..."), p => BgJobs.OcrFiles(p, b, false, false), ProgressWindow.Options.Modal | ProgressWindow.Options.Cancelable)),
                    FSContextMenuActions.FolderItemsMailAllowed, FSContextMenuActions.FileItemsMailAllowed), a =>
                    {
                        if (a.DefaultActions.Contains(FSContextMenuActions.FolderItemsMailAllowed)) return a.DefaultActions.Contains("FolderItemsOffline");
                        if (a.DefaultActions.Contains(FSContextMenuActions.FileItemsMailAllowed)) return false;
                        return true;
                    }), a =>
                    {
                        if (a.DefaultActions.Contains(FSContextMenuActions.FolderItemsMailAllowed)) return tr._("Available for folders only if locally present offline");
                        if (a.DefaultActions.Contains(FSContextMenuActions.FileItemsMailAllowed)) return tr._("Available for files only if locally present offline");
                        return null;
                    }),
                () => helper));
            // Visibility takes FileItemsVersioningSupport and FileItemsDamsSupport, while
            // enablement takes FileItemsDamsSupport only; the disabled tooltip covers an entry
            // that is shown but not enabled.
            items.Add(FSContextMenuActionExt.BuildButton(
                FSContextMenuActionExt.DisabledToolTip(
                    FSContextMenuActionExt.EnabledAnd(
                        FSContextMenuActionExt.VisibleOr(
                            FSContextMenuActionExt.CommandItem(
                                    new FSContextMenuAction(
                                            tr._("Revert to Previous Version ...")),
                                    FileSystemActions.ActionRevertToVersion),
                            FSContextMenuActions.FileItemsVersioningSupport,
                            FSContextMenuActions.FileItemsDamsSupport),
                        FSContextMenuActions.FileItemsDamsSupport),
                    tr._("Available for DAMS files only")),
                () => helper));

            // Cancel Checkout, and the export below it, list a literal cache key for visibility
            // beside the FSContextMenuActions key that also governs enablement.
            items.Add(FSContextMenuActionExt.BuildButton(
                FSContextMenuActionExt.EnabledAnd(
                    FSContextMenuActionExt.VisibleOr(
                        FSContextMenuActionExt.CommandItems(
                                new FSContextMenuAction(
                                        tr._("Cancel Checkout")),
                                FileSystemActions.ActionStopCheckouts),
                        "SelectedAndOfflineCache", FSContextMenuActions.FileItemsCheckoutPossible),
                    FSContextMenuActions.FileItemsCheckoutPossible),
                () => helper));

            items.Add(FSContextMenuActionExt.BuildButton(
                FSContextMenuActionExt.EnabledAnd(
                    FSContextMenuActionExt.VisibleOr(
                        FSContextMenuActionExt.CommandItems(
                                new FSContextMenuAction(
                                        tr._("Export Data as DATEV File ...")), FileSystemActions.DatevExport),
                        "SelectedOfflineCache", FSContextMenuActions.FileItemsDATEV),
                    FSContextMenuActions.FileItemsDATEV),
                () => helper));

            items.Add(new BarItemSeparator());

            items.Add(FSContextMenuActionExt.BuildButton(
                FSContextMenuActionExt.EnabledAnd(
                    FSContextMenuActionExt.VisibleOr(
                        FSContextMenuActionExt.CommandItems(
                                new FSContextMenuAction(
                                        tr._("Make New Version From Selected ...")),
                                FileSystemActions.ActionCreateVersion),
                        FSContextMenuActions.FileItems, FSContextMenuActions.FileItemsVersioningSupport),
                    FSContextMenuActions.FileItemsVersioningSupport),
                () => helper));

            // Archive uses the literal "OwnerIsUser" key for both visibility and enablement.
            items.Add(FSContextMenuActionExt.BuildButton(
                FSContextMenuActionExt.EnabledAnd(
                    FSContextMenuActionExt.VisibleOr(
                        FSContextMenuActionExt.CommandItems(
                                new FSContextMenuAction(
                                        tr._("Archive Files Skipping Versions ...")),
                                FileSystemActions.ActionArchiveFiles),
                        FSContextMenuActions.FileItems, "OwnerIsUser"),
                    "OwnerIsUser"),
                () => helper));

            items.Add(new BarItemSeparator());

            // The Send submenu lists the keys of all three children for itself; UpdateItem's
            // recursion evaluates each child separately.
            items.Add(fileMenu = FSContextMenuActionExt.BuildMenu(FSContextMenuActionExt.EnabledOr(FSContextMenuActionExt.VisibleOr(
                    new FSContextMenuAction(tr._("Send")),
                    "MailItems", "LinkItems", "MailAllowed", "LinkAllowed"),
                    "MailAllowed", "LinkAllowed")));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("As Attachment ...")),
                    (a, b) => ProgressWrapper.RunJob(a.Window, tr._("Preparing e-mail ..."), p => BgJobs.MailTo(p, b), ProgressWindow.Options.Cancelable)),
                    "MailItems", "MailAllowed"), "MailAllowed"),
                () => helper));
            // Links are built by MainActions.CreateLinks, and the mail-client detection result is
            // taken at click time.
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("As Link ...")),
                    (a, b) => ProgressWrapper.RunJob(a.Window, tr._("Preparing e-mail ..."), p => BgJobs.MailLinks(p, MainActions.CreateLinks(b, false, EMailClientDetection.IsOutlookDefaultMailClient(), true)), ProgressWindow.Options.Cancelable)),
                    "LinkItems", "LinkAllowed"), "LinkAllowed"),
                () => helper));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("Copy Link")),
                    (IFileSystemView a, List<BaseItem> b) => MainActions.CopyLinks(b)),
                    "LinkItems", "LinkAllowed"), "LinkAllowed"),
                () => helper));

            items.Add(new BarItemSeparator());

            // Copy, Cut and Paste call helper directly with the view a, reading helper without a
            // null check, so FileSystemView must be set. Copy and Cut differ only in the boolean
            // passed to ActionCopyData.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(
                    new FSContextMenuAction(tr._("Copy")),
                    (a, b) => helper.ActionCopyData(a, false, null, null)), "ClipboardItems"), "CopyAllowed"),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(
                    new FSContextMenuAction(tr._("Cut")),
                    (a, b) => helper.ActionCopyData(a, true, null, null)), "ClipboardItems"), "CutAllowed"),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Command(
                    new FSContextMenuAction(tr._("Paste")),
                    (a, b) => helper.ActionPaste(a)), "ClipboardItems"), "PasteAllowed"),
                () => helper));

            items.Add(new BarItemSeparator());

            // Tri-state check: IsFavorite gives true, else IsFavoritePartial gives null for the
            // partial state, else false. With both keys present, true wins. UpdateItem assigns the
            // result to BarCheckItem.IsChecked.
            items.Add(FSContextMenuActionExt.BuildCheck(FSContextMenuActionExt.CheckState(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                    new FSContextMenuAction(tr._("Favorite")),
                    FileSystemActions.ActionChangeFavorite), "FavoriteItems", "FavoriteAllowed"), "FavoriteAllowed"),
                a =>
                {
                    if (a.DefaultActions.Contains("IsFavorite")) return true;
                    if (a.DefaultActions.Contains("IsFavoritePartial")) return null;
                    return false;
                }),
                () => helper));
            // Uses the same tri-state pattern from IsNotified and IsNotifiedPartial; enablement
            // lists IsFavorite beside NotificationAllowed.
            items.Add(FSContextMenuActionExt.BuildCheck(FSContextMenuActionExt.CheckState(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                    new FSContextMenuAction(tr._("Notify on Changes")),
                    FileSystemActions.ActionToggleUserNotification), "NotificationItems", "NotificationAllowed"), "IsFavorite", "NotificationAllowed"),
                a =>
                {
                    if (a.DefaultActions.Contains("IsNotified")) return true;
                    if (a.DefaultActions.Contains("IsNotifiedPartial")) return null;
                    return false;
                }),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandChildItems(
                    new FSContextMenuAction(tr._("Link Items")),
                    FileSystemActions.LinkItems), "LinkTargetItems", "LinkTargetAllowed"), "LinkTargetAllowed"),
                () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                    new FSContextMenuAction(tr._("Delete")),
                    FileSystemActions.ActionDelete), "DeleteItems", "DeleteAllowed"), "DeleteAllowed"),
                () => helper));
            // Unlike Delete, this passes null as the third argument of ActionDestroy.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                    new FSContextMenuAction(tr._("Destroy Permanently ...")),
                    (a, b) => FileSystemActions.ActionDestroy(a, b, null)), "DestroyAllowed", "DestroyItems"), "DestroyAllowed"),
                () => helper));
            // Key attaches F2 to Rename; RenameSelectedElement receives the single selected item.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.Key(FSContextMenuActionExt.CommandItem(
                    new FSContextMenuAction(tr._("Rename")),
                    (a, b) => a.RenameSelectedElement(b)), "F2"), "RenameAllowed"),
                () => helper));

            // The Metadata submenu lists every visibility key its children use.
            items.Add(fileMenu = FSContextMenuActionExt.BuildMenu(FSContextMenuActionExt.VisibleOr(
                    new FSContextMenuAction(tr._("Metadata")),
                    "SaveAsFile", "SaveAsFolder", "CheckedOutItem", FSContextMenuActions.TaggedItems, FSContextMenuActions.FolderItemsMetadataFilter,
                    FSContextMenuActions.FolderItemsMetadataSet, FSContextMenuActions.SearchItems)));
            // The Save As handler is a method group that receives a single item.
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItem(
                    new FSContextMenuAction(tr._("Save As ...")),
                    FileSystemActions.SaveAs), "SaveAsFile", "SaveAsFolder"),
                () => helper));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                    new FSContextMenuAction(tr._("Update Checkout")),
                    (a, b) => CheckoutManager.UpdateCheckout(a.Window, b)), "CheckedOutItem"),
                () => helper));
            fileMenu.Items.Add(new BarItemSeparator());
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("Apply Existing")),
                    FileSystemActions.ActionUpdateMetadata), 
                    FSContextMenuActions.TaggedItems, FSContextMenuActions.FolderItemsMetadataSet),FSContextMenuActions.FolderItemsMetadataSet), 
                () => helper));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                    new FSContextMenuAction(tr._("Configure ...")),
                    (a, b) => FileSystemActions.DropLock(a, b)), 
                    FSContextMenuActions.FolderItemsMetadataFilter, FSContextMenuActions.SearchItems),FSContextMenuActions.SearchItems), 
                () => helper));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("Undo Last File Move")),
                    (a,b) => FileSystemActions.DropLock(a, b)), 
                    FSContextMenuActions.TaggedItems, FSContextMenuActions.SearchItems),FSContextMenuActions.SearchItems),
                () => helper));
            fileMenu.Items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(FSContextMenuActionExt.CommandItems(
                        new FSContextMenuAction(tr._("Revert File Moves")),
                    (a, b) => FileSystemActions.DropLock(a, b)), 
                    FSContextMenuActions.FolderItemsMetadataFilter, FSContextMenuActions.SearchItems), FSContextMenuActions.SearchItems), 
                () => helper));

            // The field manager, field export and field import entries all hang on
            // "SelectedAndOfflineCache".
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Manage Metadata Fields ...")),
                FileSystemActions.ShowFieldManager),"SelectedAndOfflineCache"), () => helper));
            // Without a connection, b.Connection?.Id is null, and string concatenation turns null
            // + "/Users" into "/Users".
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("User Administration ...")),
                (a, b) => Config.ConfigWindow.Show(a.Window, b.Connection?.Id + "/Users")),"SelectedConnectionAdmin"), () => helper));
            // The two Settings entries differ by key. This one opens the connection's page by its
            // Id, which may be null; the next opens the fixed "General" page under LocalSettings.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Settings ...")),
                (a, b) => Config.ConfigWindow.Show(a.Window, b.Connection?.Id)),"SelectedConnectionSettings"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Settings ...")),
                (a, b) => Config.ConfigWindow.Show(a.Window, "General")),"LocalSettings"), () => helper));

            items.Add(new BarItemSeparator());

            // Unlike Users and Settings, this dereferences b.Connection directly, so it expects a
            // connection on the item whenever ChangePasswordAllowed is present.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Change Password ...")),
                (a, b) => b.Connection.ChangePassword(a.Window)),"ChangePasswordAllowed"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Create Menu Shortcut")),
                FileSystemActions.CreateMenuShortcut),"ShortcutAllowed"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Invite User ...")),
                (a, b) => FileSystemActions.InviteUser(a, b)),"InviteAllowed"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Export Fields To File ...")),
                FileSystemActions.DataExport),"SelectedAndOfflineCache"), () => helper));
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.VisibleAnd(FSContextMenuActionExt.CommandItem(
                new FSContextMenuAction(tr._("Import Fields From File ...")),
                FileSystemActions.DataImport),"SelectedAndOfflineCache"), () => helper));

            items.Add(new BarItemSeparator());

            // Key attaches F9. The handler copies the list to an array and passes
            // helper.FileSystemView, so it also needs FileSystemView set.
            items.Add(FSContextMenuActionExt.BuildButton(FSContextMenuActionExt.EnabledAnd(FSContextMenuActionExt.VisibleOr(
                    FSContextMenuActionExt.Key(FSContextMenuActionExt.CommandItems(new FSContextMenuAction(tr._("Properties")), 
                        (a, b) => FileSystemActions.ActionShowProperties(a, b.ToArray(), helper.FileSystemView)), "F9"), 
                    FSContextMenuActions.FolderItems,FSContextMenuActions.FileItems), FSContextMenuActions.FileItems), 
                () => helper));

            // Created last so it receives the finished base list; later splices into extendedItems
            // are not copied in.
            popupMenu = new PopupMenu();
            foreach (var item in items)
                popupMenu.Items.Add(item);
        }

        /// <summary>
        /// Triggers the build, then returns the spliced copy from the last UpdateMenuActions call
        /// if there is one, otherwise the base list.
        /// </summary>
        public List<BarItem> Items
        {
            get
            {
                EnsureItems();
                return extendedItems ?? items;
            }
        }

        /// <summary>
        /// Triggers the build; the popup holds the base entries only.
        /// </summary>
        public PopupMenu PopupMenu
        {
            get
            {
                EnsureItems();
                return popupMenu;
            }
        }

        /// <summary>
        /// The getter returns null until a view has been set. A non-null view always gets a fresh
        /// FileSystemViewHelper that is handed the stored fsExtension, so FSExtension may be set
        /// before or after. Assigning null drops the helper.
        /// </summary>
        public IFileSystemView FileSystemView
        {
            get => helper?.FileSystemView; set
            {
                if (value != null)
                {
                    helper = new FileSystemViewHelper(value);
                    helper.FSExtension = fsExtension;
                }
                else helper = null;
            }
        }

        /// <summary>
        /// Write-only: stores the extension for helpers created later and pushes it into the
        /// current helper if there is one.
        /// </summary>
        public IFSExtension FSExtension
        {
            set
            {
                fsExtension = value;
                if (helper != null) helper.FSExtension = fsExtension;
            }
        }

        /// <summary>
        /// Converts an IAction tree into bar items. IsEnabled ignores the ViewActions argument and
        /// reads action.IsEnabled each time UpdateItem runs, so the action's current state is
        /// shown.
        /// </summary>
        public BarItem ToContextMenuAction(IAction action)
        {
            if (action.IsSeparator)
            {
                return new BarItemSeparator();
            }
            var item = new FSContextMenuAction(action.Name)
            {
                IsEnabled = _ => action.IsEnabled
            };

            // Errors from PerformAction are logged and shown in an error box over the view's
            // window, or with a null owner if the view is missing, using the unwrapped exception's
            // message. They do not propagate out of the handler.
            FSContextMenuActionExt.Command(item,
                (_, v) =>
                {
                    try
                    {
                        action.PerformAction();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        Message.ErrorBox(v.FileSystemView?.Window, ex.Unwrap().Message);
                    }
                });
            // For an IMenuAction, the icon is copied, and the highlight (IsDefault) and check
            // state (IsChecked) are read from it at update time. A checkable action returns here
            // as a check item, so its ChildActions are not turned into a submenu.
            if (action is IMenuAction ma)
            {
                item.IconName = ma.IconName;
                FSContextMenuActionExt.CheckState(FSContextMenuActionExt.Highlight(item, a => ma.IsDefault),
                    a => ma.IsChecked);
                if (ma.SupportsCheck)
                    return FSContextMenuActionExt.BuildCheck(item, () => helper);
            }
            // ChildActions?.Count() > 0 is false for null as well as for empty, since a null count
            // compared with 0 is false. Each child is converted by recursion, so nested child
            // actions become nested submenus; the submenu itself gets no helper callback.
            if (action.ChildActions?.Count()>0)
            {
                var childRes = FSContextMenuActionExt.BuildMenu(item);
                foreach (var act in action.ChildActions)
                    childRes.Items.Add(ToContextMenuAction(act));
                return childRes;
            }
            return FSContextMenuActionExt.BuildButton(item, () => helper);
        }

        /// <summary>
        /// Returns true exactly when at least one non-separator top-level entry ends up visible,
        /// because every time the group flag is set it is ORed into visible before being cleared or
        /// at the end.
        /// </summary>
        public bool UpdateMenuActions(ViewActions actions)
        {
            EnsureItems();

            // With additional actions, the base list is copied and each action is inserted after
            // the anchor in the given order. pos is pre-incremented, so A and B land at anchor+1
            // and anchor+2. With none, extendedItems is reset so Items falls back to the base
            // list.
            if (actions.AdditionalActions?.Count > 0)
            {
                extendedItems = items.ToList();
                int pos = extendedItems.IndexOf(insertAfterItem);
                foreach (var action in actions.AdditionalActions)
                {
                    if (pos >= 0)
                        extendedItems.Insert(++pos, ToContextMenuAction(action));
                    else
                        extendedItems.Add(ToContextMenuAction(action));
                }
            }
            else
                extendedItems = null;

            // separatorVisible records whether any entry since the last shown separator is
            // visible, and the next separator uses it to show the previous separator. At the first
            // separator it is not cleared, because separator is still null, so leading items count
            // toward the group after it. Trace [A shown, S1, B hidden, S2, C hidden]: A sets the
            // flag, S1 hides itself, S2 shows S1 and clears the flag, C leaves S2 hidden, and the
            // method returns true.
            bool visible = false;
            bool separatorVisible = false;
            BarItemSeparator separator = null;
            foreach (var item in Items)
            {
                if(item is BarItemSeparator)
                {
                    visible |= separatorVisible;
                    if (separatorVisible && separator != null)
                    {
                        separator.IsVisible = true;
                        separatorVisible = false;
                    }
                    separator = item as BarItemSeparator;
                    // Every separator starts hidden on each pass, so one shown by an earlier call
                    // is hidden again unless this pass shows it.
                    separator.IsVisible = false;
                    continue;
                } else
                {
                    UpdateItem(item, actions);
                    separatorVisible |= item.IsVisible;
                }
            }

            // Settles the last group after the loop: the final separator shows only if an entry
            // after it, or an unconsumed earlier flag, is visible.
            visible |= separatorVisible;
            if (separatorVisible && separator != null)
            {
                separator.IsVisible = true;
                separatorVisible = false;
            }

            return visible;
        }

        /// <summary>
        /// Applies an entry's predicates to its bar item; items whose Tag is not an
        /// FSContextMenuAction keep their properties. A missing visibility or enablement predicate
        /// counts as true, a missing highlight as false, and a missing check state as unchecked.
        /// </summary>
        private void UpdateItem(BarItem barItem,ViewActions actions)
        {
            // child as BarItem yields null for children that are not BarItems, and they stop here.
            if (barItem is null) return;
            if (barItem.Tag is FSContextMenuAction)
            {
                var action = barItem.Tag as FSContextMenuAction;
                barItem.IsVisible = action.IsVisible?.Invoke(actions) ?? true;
                barItem.IsEnabled = action.IsEnabled?.Invoke(actions) ?? true;
                // Enabled items show DoToolTip. Disabled items show DoDisabledToolTip, falling
                // back to DoToolTip when that delegate is null or returns null, because ?? binds
                // tighter than ?:.
                barItem.ToolTip = (barItem.IsEnabled ? action.DoToolTip?.Invoke(actions) : action.DoDisabledToolTip?.Invoke(actions) ?? action.DoToolTip?.Invoke(actions));
                // Highlighted entries get the OwnItemTemplateKey template from this thread's
                // Resources. Otherwise the template is set to null, which clears a highlight from
                // an earlier pass.
                barItem.ContentTemplate = ((action.DoHighlight?.Invoke(actions) ?? false) ? Resources[Views.CommonResources.OwnItemTemplateKey] as DataTemplate : null);
                if (barItem is BarCheckItem)
                {
                    ((BarCheckItem)barItem).IsChecked = action.DoCheckState == null ? false : action.DoCheckState(actions);
                }
            }

            // Submenus recurse into their children whether or not they carry an action, so nested
            // entries refresh in the same pass. Children's visibility does not affect the
            // parent's, and UpdateMenuActions' separator logic does not reach inside submenus.
            if (barItem is BarSubItem)
            {
                foreach (var child in ((BarSubItem)barItem).Items)
                    UpdateItem(child as BarItem, actions);
            }

        }


    }
}
