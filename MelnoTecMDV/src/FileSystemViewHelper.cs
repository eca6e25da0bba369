/*
 * Works out which action ids a file system view offers for its current selection, decides whether
 * cut, copy and paste are allowed, and carries out cut and copy onto the Windows clipboard and
 * paste from it. AllowedActions builds a ViewActions list of string ids and calls CanCutCopyData
 * and CanPasteData to decide on the copy, cut and paste ids. ActionCopyData fills the static
 * clipboard state (_copyAndPasteList, _isCutAndPaste, _clipboardGuid), and that state is shared by
 * every instance. CanPasteData and PasteData read it later, and PasteData, ClipboardChanged and
 * CleanupConnection clear it. Internal data is recognised by a clipboard format whose name is a
 * fixed prefix plus the guid of the latest copy.
 */
using TorroNix.Models;
using TorroNix.FileView;
using TorroNix.FileView.Models;
using TorroNix.PropertiesManagement.Models;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Clipboard = System.Windows.Forms.Clipboard;
using DataFormats = System.Windows.Forms.DataFormats;

namespace TorroNix
{
    /// <summary>
    /// Defines file system view helper.
    /// </summary>
    internal class FileSystemViewHelper
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fsView"></param>
        public FileSystemViewHelper(IFileSystemView fsView)
        {
            // Every selection lookup, error box and progress job in this class goes through this
            // view, so it must be set before any other member is used.
            _fileSystemView = fsView;
        }

        /// <summary>
        /// Per-instance cache of toolbar actions keyed by id. It is filled lazily by
        /// GetOrCreateToolbarAction, and nothing in this class removes entries.
        /// </summary>
        private Dictionary<string, IToolbarAction> _toolbarActions = new Dictionary<string, IToolbarAction>();

        /// <summary>
        /// Prefix of the private clipboard format name. The full name is this prefix followed by
        /// _clipboardGuid. The same static string instance also serves as the lock object in
        /// ClipboardChanged and CleanupConnection.
        /// </summary>
        private static string _guidName = "MelveVo_Clipboardformat_GUID_";
        /// <summary>
        /// A new guid is made on every ActionCopyData call, so a data object left from an earlier
        /// copy carries a different format name and is no longer treated as internal data.
        /// </summary>
        private static Guid _clipboardGuid = Guid.NewGuid();
        /// <summary>
        /// True when the last internal clipboard action was a cut. CanPasteData, PasteData and
        /// IsCopyAndPasteCut read it together with _copyAndPasteList.
        /// </summary>
        private static bool _isCutAndPaste = false;
        /// <summary>
        /// Items of the last internal cut or copy, shared by all helper instances because it is
        /// static. Null means no internal copy is pending; PasteData after a cut, ClipboardChanged
        /// and CleanupConnection reset it to null.
        /// </summary>
        private static BaseItem[] _copyAndPasteList = null;

        /// <summary>
        /// Handle to file system view (search).
        /// </summary>
        public IFileSystemView FileSystemView
        {
          get { return _fileSystemView; }
        }
        /// <summary>
        /// Set only in the constructor; the class never replaces it.
        /// </summary>
        private IFileSystemView _fileSystemView;

        #region Models

        /// <summary>
        /// Handle to file system extension interface on current view model.
        /// </summary>
        public IFSExtension FSExtension { get; set; }

        #endregion

        #region Actions

        /// <summary>
        /// Get allowed actions on current selection.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="flags">Flags for <see cref="AllowedActionFlags"/>.</param>
        /// <returns>View actions.</returns>
        public ViewActions AllowedActions(object sender, AllowedActionFlags flags = AllowedActionFlags.None)
        {
            // The result is built up as a list of string ids in DefaultActions. Early returns hand
            // back whatever ids were added up to that point, so the order of the blocks below
            // decides what each early-exit case shows.
            ViewActions actions = new ViewActions();

            // Both are filled by GetSelectedItem: selectedItem is the single item the view reports
            // as current, and selectedItems is the list selection, which may be null or empty.
            BaseItem selectedItem;
            List<BaseItem> selectedItems;
            // Inverted flag: true when the caller did not pass HasRootConnection. Connection
            // management ids (add, modify, login, logout, createSection) are only offered in that
            // case.
            bool noRootConnection = !flags.HasFlag(AllowedActionFlags.HasRootConnection);
            bool forFolderView = flags.HasFlag(AllowedActionFlags.ForFolderView);
            bool forToolbar = flags.HasFlag(AllowedActionFlags.ForToolbar);
            bool forFolderViewFreeArea = flags.HasFlag(AllowedActionFlags.ForFolderViewFreeArea);

            // Update available?
            if (!Helper.UpdateCheckDisabled && Singleton<UpdateHandling, UpdateHandling>.Instance.UpdateAvailable)
            {
                // Ids added before the Clear further down survive only through the early returns
                // for the free area and for a failed selection lookup; otherwise they are dropped
                // and re-added after the Clear.
                actions.DefaultActions.Add("checkForUpdates");
            }

            // Not a licensed machine?
            if (!ConnectionManager.IsLicensedMachine)
            {
                actions.DefaultActions.Add("activateProduct");
            }

            // Free area context menu
            if (forFolderView && noRootConnection)
            {
                // Each kind of new connection is offered only when Helper allows that kind, so
                // with none allowed the free-area menu may hold only the update and activation
                // ids.
                if (Helper.CustomServersAllowed)
                {
                    actions.DefaultActions.Add("addConnection");
                }

                if (Helper.PACAllowed)
                {
                    actions.DefaultActions.Add("addPAC");
                }

                if (Helper.CustomCloudAllowed)
                {
                    actions.DefaultActions.Add("addCloud");
                }

                if (forFolderViewFreeArea)
                {
                    // A click on the free area of the folder view ends here, without looking up
                    // the selection or asking plugins.
                    return actions;
                }
            }

            // Default actions on selected items (some might disabled elsewhere)
            if (!FileSystemView.GetSelectedItem(sender, false, out selectedItem, out selectedItems))
            {
                // When GetSelectedItem fails (for example with several roots selected), only the
                // update, activation and free-area ids added so far are returned.
                return actions;  // Multiple roots selected
            }

            if (selectedItems != null && selectedItems.Count > 0 && !forFolderView)
            {
                // Loads full item information before the item flags are read below. The connection
                // of the first item is used for the whole list, and folder-view calls skip this
                // step.
                FileViewModel.UpdateToFullInfo(selectedItems[0].Connection, selectedItems);
            }

            if (selectedItem != null)
            {
                // Plugin actions are merged into the same ViewActions object before the default
                // ids are rebuilt, so the Clear below affects only DefaultActions.
                ActionHelpers.UpdatePluginActions(FileSystemView.Window,actions, selectedItem, selectedItems, FileSystemView.FocussedElement);
            }

            // Clear all default actions. They have to be enlisted separately below.
            actions.DefaultActions.Clear();

            // Same conditions as at the top of the method; these ids must be added again because
            // the Clear above removed them.
            if (!Helper.UpdateCheckDisabled && Singleton<UpdateHandling, UpdateHandling>.Instance.UpdateAvailable)
            {
                actions.DefaultActions.Add("checkForUpdates");
            }

            if (!ConnectionManager.IsLicensedMachine)
            {
                actions.DefaultActions.Add("activateProduct");
            }

            // Don't show up in context menu of single selected item
            if (forToolbar && noRootConnection)
            {
                // Toolbar variant of the add-connection ids, again one per kind that Helper
                // allows.
                if (Helper.CustomServersAllowed)
                {
                    actions.DefaultActions.Add("addConnection");
                }

                if (Helper.PACAllowed)
                {
                    actions.DefaultActions.Add("addPAC");
                }

                if (Helper.CustomCloudAllowed)
                {
                    actions.DefaultActions.Add("addCloud");
                }
            }

            // Plugin items get their own open action. The paste, copy and cut block further down
            // skips them.
            if (selectedItem is PluginItem)
            {
                actions.DefaultActions.Add("openCustomPlugin");
            }

            if (noRootConnection && forToolbar && selectedItem != null)
            {
                // Toolbar path for a selected root: server connections get login or logout and
                // properties, while other connections take the PAC branch.
                if (selectedItem.Connection.IsServerConnection)
                {
                    // Add sections (Server)
                    if (!selectedItem.Connection.ReadOnly && FileSystemView.FocussedElement == ItemVisibility.Favorites)
                    {
                        // createSection needs a writable connection and the Favorites view. Cloud
                        // items need the custom-cloud permission, and other server items need the
                        // custom-server permission.
                        if ((Helper.CustomCloudAllowed && selectedItem is CloudItem) ||
                            (Helper.CustomServersAllowed && selectedItem is ServerItem && !(selectedItem is CloudItem)))
                        {
                            actions.DefaultActions.Add("createSection");
                        }
                    }

                    // Exactly one of login and logout is shown, chosen by the current Connected
                    // state.
                    if (selectedItem.Connection.Connected)
                        actions.DefaultActions.Add("logout");
                    else
                        actions.DefaultActions.Add("login");
                    actions.DefaultActions.Add("serverProperties");
                }
                else  // PAC
                {
                    // logoutPAC is added whether or not the PAC is connected; login2PAC only when
                    // it is.
                    actions.DefaultActions.Add("logoutPAC");
                    if (selectedItem.Connection.Connected)
                        actions.DefaultActions.Add("login2PAC");

                    // Add sections (PAC)
                    if (FileSystemView.FocussedElement == ItemVisibility.Favorites && selectedItem is PACItem)
                    {
                        actions.DefaultActions.Add("createSection");
                    }
                }
            }
            else if (selectedItem is ServerItem && !selectedItem.Connection.Connected && noRootConnection)
            {
                actions.DefaultActions.Add("login");
                // The condition passes when custom servers are allowed at all, or, for a cloud
                // item, when custom cloud is allowed; a read-only connection still blocks the two
                // ids.
                if ((selectedItem is CloudItem && Helper.CustomCloudAllowed) ||
                    (Helper.CustomServersAllowed))
                {
                    if (!selectedItem.Connection.ReadOnly)
                    {
                        actions.DefaultActions.Add("modifyConnection");
                        actions.DefaultActions.Add("createSection");
                    }
                }
                return actions;  // Server not connected, stop here.
            }

            // Disconnected PAC: only modify and createSection, and only with PAC permission; the
            // return stops all later checks.
            if (selectedItem is PACItem && !selectedItem.Connection.Connected && noRootConnection)
            {
                if (Helper.PACAllowed)
                {
                    actions.DefaultActions.Add("modifyPAC");
                    actions.DefaultActions.Add("createSection");
                }
                return actions;  // PAC not connected, stop here.
            }

            // Folder-view actions for a server root are driven by the connection configuration's
            // permission entries, checked through Helper.HasPermission.
            if (selectedItem is ServerItem && forFolderView)
            {
                ConnectionConfiguration config = selectedItem.Connection.Configuration;

                // Search
                if (Helper.HasPermission(config, DMSConnection.SEARCH_CATALOG))
                {
                    actions.DefaultActions.Add("search");
                }

                // Restore server
                if (!Helper.HasPermission(config, DMSConnection.PERMISSION_SECRET_SERVICES) &&
                    Helper.HasPermission(config, DMSConnection.PERMISSION_SET) &&
                    Helper.HasPermission(config, DMSConnection.BACKUPS))
                    actions.DefaultActions.Add("restoreServer");

                // Backup server, properties
                actions.DefaultActions.Add("backup");
                // Backup, properties and resource monitoring are added for every server root in
                // the folder view, with no permission check.
                actions.DefaultActions.Add("properties");
                actions.DefaultActions.Add("resourceMonitoring");
                // The devices action needs either plugin authoring or device management
                // permission.
                if (Helper.HasPermission(config, DMSConnection.DMS_PLUGIN_AUTHORING) || Helper.HasPermission(config, DMSConnection.DEVICE_MANAGEMENT))
                    actions.DefaultActions.Add("devices");

                // More server actions (Server)
                if ((selectedItem is CloudItem && Helper.CustomCloudAllowed ||
                     Helper.CustomServersAllowed))
                {
                    // Modify and createSection also need a writable connection and no root
                    // connection, even when the custom-connection permission passes.
                    if (!selectedItem.Connection.ReadOnly && noRootConnection)
                    {
                        actions.DefaultActions.Add("modifyConnection");
                        actions.DefaultActions.Add("createSection");
                    }
                }

                if (selectedItem.Connection.Connected)
                {
                    if (noRootConnection)
                        actions.DefaultActions.Add("logout");
                    // Export needs both the download-language permission on the connection and the
                    // Read credential on the server item itself.
                    if (Helper.HasPermission(
                           selectedItem.Connection.Configuration,
                           DMSConnection.ALLOW_DOWNLOAD_LANGUAGE_FILES) &&
                        (selectedItem as ServerItem).Credentials.Contains(Credential.Read))
                        actions.DefaultActions.Add("exportLanguages");
                    if (Helper.HasPermission(
                           selectedItem.Connection.Configuration,
                           DMSConnection.ALLOW_UPLOAD_LANGUAGE_FILES) &&
                        (selectedItem as ServerItem).Credentials.Contains(Credential.CreateVersion))
                    {
                        // The null-conditional makes a non-action item count as not in
                        // version-create mode; import is hidden only when CreateVersionCreate is
                        // true.
                        if ((selectedItem as IActionItem)?.CreateVersionCreate != true)
                        {
                            actions.DefaultActions.Add("importLanguages");
                        }
                    }
                }
            }

            if (selectedItem is PACItem && forFolderView)
            {
                // PAC roots in the folder view: search and plugin authoring depend on permissions,
                // and the PAC management ids depend on Helper.PACAllowed.
                ConnectionConfiguration config = selectedItem.Connection.Configuration;

                // Search
                if (Helper.HasPermission(config, DMSConnection.SEARCH_CATALOG))
                {
                    actions.DefaultActions.Add("search");
                }

                if (Helper.HasPermission(config, DMSConnection.DMS_PLUGIN_AUTHORING))
                {
                    actions.DefaultActions.Add("thisPAC");
                }

                // PAC
                if (Helper.PACAllowed)
                {
                    actions.DefaultActions.Add("modifyPAC");
                    actions.DefaultActions.Add("backupPAC");
                    // The journal id appears only when the connection reports journal entries.
                    if (selectedItem.Connection.HasJournalEntries)
                    {
                        actions.DefaultActions.Add("showJournal");
                    }
                    actions.DefaultActions.Add("restorePAC");
                    actions.DefaultActions.Add("login2PAC");
                    if (noRootConnection)
                    {
                        actions.DefaultActions.Add("createSection");
                    }
                    actions.DefaultActions.Add("deletePAC");
                }

                // Unlike the server branch, PAC export is added without a permission or credential
                // check.
                actions.DefaultActions.Add("exportLanguages");

                // Properties
                actions.DefaultActions.Add("properties");
            }

            if (selectedItem is FolderItem && forFolderView)
            {
                // Folder actions in the folder view: lock removal, language files and cloud
                // version restore.
                FolderItem fi = (FolderItem)selectedItem;

                if (fi.CanDropLock)
                {
                    actions.DefaultActions.Add("removeLock");
                }

                // Export languages
                if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_DOWNLOAD_LANGUAGE_FILES) &&
                    fi.Credentials.Contains(Credential.Read))
                    actions.DefaultActions.Add("exportLanguages");

                // Import languages
                if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_UPLOAD_LANGUAGE_FILES) &&
                    fi.Credentials.Contains(Credential.CreateVersion) &&
                    !fi.CreateVersionCreate)
                    actions.DefaultActions.Add("importLanguages");

                // Restore version (Cloud)
                if (fi.Connection.IsCloudConnection && fi.Credentials.Contains(Credential.CheckinExisting) &&
                    Helper.HasPermission(fi.Connection.Configuration, DMSConnection.BACKUPS) &&
                    Helper.HasPermission(fi.Connection.Configuration, DMSConnection.PERMISSION_SET) &&
                    !Helper.HasPermission(fi.Connection.Configuration, DMSConnection.PERMISSION_SECRET_SERVICES))
                    actions.DefaultActions.Add("restoreVersionCloud");
            }

            // Null when the current item does not implement ICredentialItem; the create-folder
            // block below tests it for null before use.
            ICredentialItem credentialItem = selectedItem as ICredentialItem;
            // Folders with the CreateVersion credential get the three replace ids; servers with it
            // get the version drop and CS replace ids instead.
            if (selectedItem is FolderItem && credentialItem.Credentials.Contains(Credential.CreateVersion))
            {
                // Replace
                actions.DefaultActions.Add("replace");
                actions.DefaultActions.Add("replaceMultiple");
                actions.DefaultActions.Add("replaceDatev");
            }
            else if (selectedItem is ServerItem && credentialItem.Credentials.Contains(Credential.CreateVersion))
            {
                // Drop version
                actions.DefaultActions.Add("dropVersion");
                actions.DefaultActions.Add("replaceCSDatev");
                // A server with no list selection also gets the language ids here, because the
                // single-item block further down needs a list selection.
                if (selectedItems == null || selectedItems.Count == 0)
                {
                    if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_DOWNLOAD_LANGUAGE_FILES) &&
                        credentialItem.Credentials.Contains(Credential.Read))
                        actions.DefaultActions.Add("exportLanguages");

                    if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_UPLOAD_LANGUAGE_FILES))
                    {
                        if ((selectedItem as IActionItem)?.CreateVersionCreate != true)
                            actions.DefaultActions.Add("importLanguages");
                    }
                }
            }

            // Paste, copy and cut are withheld when any selected item or the current item is a
            // plugin item.
            if (selectedItems == null || !selectedItems.Any(item => item is PluginItem))
            {
                if (!(selectedItem is PluginItem))
                {
                    // Plain paste is always offered here; only pasteSpecial depends on the
                    // clipboard content passing CanPasteData.
                    actions.DefaultActions.Add("paste");

                    try
                    {
                        // Clipboard access can throw; the exception is logged and only
                        // pasteSpecial is skipped, the method goes on.
                        if (CanPasteData(sender, SafeClipboard.GetDataObject(), false))
                            actions.DefaultActions.Add("pasteSpecial");
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }

                    // Each call looks up the selection again and runs CanCutCopyData without error
                    // boxes, so the ids show exactly when a real cut or copy would be accepted.
                    if (CanCutCopyData(sender, false, false, forFolderView)) actions.DefaultActions.Add("copy");
                    if (CanCutCopyData(sender, true, false, forFolderView)) actions.DefaultActions.Add("cut");
                }
            }

            // Either there is no list selection or the call is for the folder view: actions come
            // from the single current item. Otherwise the else branch aggregates over the whole
            // list.
            if ((selectedItems == null || selectedItems.Count == 0) || forFolderView)
            {
                if (!(selectedItem is VirtualFolderItem))
                {
                    // Create new folder on server/pac.
                    if (credentialItem != null &&
                        credentialItem.Credentials.Contains(Credential.CreateVersion) &&
                        selectedItem.Connection.Connected)
                    {
                        actions.DefaultActions.Add("createFolder");
                        // The cast-then-is test is only a null check for the IActionItem cast.
                        if ((selectedItem as IActionItem) is IActionItem &&
                            (selectedItem as IActionItem).CanAddFiles)
                        {
                            actions.DefaultActions.Add("uploadFilesToFolder");
                            actions.DefaultActions.Add("uploadOutlookMails");
                            // Flat upload is hidden while the item is in version-create mode, the
                            // same rule used for language import.
                            if ((selectedItem as IActionItem)?.CreateVersionCreate != true)
                            {
                                actions.DefaultActions.Add("uploadFilesFlat");
                            }
                        }
                    }

                    // In the Favorites view each flag of the action item maps to one id, and
                    // refresh is always added.
                    if (FileSystemView.FocussedElement == ItemVisibility.Favorites && selectedItem is IActionItem)
                    {
                        var obj = selectedItem as IActionItem;

                        if (obj.CanDelete) actions.DefaultActions.Add("delete");
                        if (obj.CanDestroy) actions.DefaultActions.Add("destroy");
                        if (obj.CanBeFavorite) actions.DefaultActions.Add("makeFavorite");
                        if (obj.IsFavorite) actions.DefaultActions.Add("removeFavorite");
                        if (obj.CanAlertUserOnChange) actions.DefaultActions.Add("alertUserOnChange");
                        if (obj.AlertUserOnChange) actions.DefaultActions.Add("doNotAlertUserOnChange");
                        if (obj.CanRename) actions.DefaultActions.Add("rename");
                        actions.DefaultActions.Add("refresh");
                    }
                }
                // Properties for any of the four container kinds, including virtual folders, which
                // are excluded from the create and edit ids above.
                if (selectedItem is FolderItem || selectedItem is PACItem || selectedItem is ServerItem || selectedItem is VirtualFolderItem)
                {
                    actions.DefaultActions.Add("properties");
                }

                // Language files of folder
                if (selectedItem is FolderItem)
                {
                    if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_DOWNLOAD_LANGUAGE_FILES) &&
                        (selectedItem as FolderItem).Credentials.Contains(Credential.Read))
                        actions.DefaultActions.Add("exportLanguages");

                    if (Helper.HasPermission(selectedItem.Connection.Configuration, DMSConnection.ALLOW_UPLOAD_LANGUAGE_FILES) &&
                        (selectedItem as FolderItem).Credentials.Contains(Credential.CreateVersion))
                    {
                        if ((selectedItem as IActionItem)?.CreateVersionCreate != true)
                            actions.DefaultActions.Add("importLanguages");
                    }
                }
            }

            else
            {
                // Multi-Selection

                bool canDelete = !(selectedItem is VirtualFolderItem);
                bool hasDeleteSelection = false;
                bool canDestroy = !(selectedItem is VirtualFolderItem);
                bool hasDestroySelection = false;
                bool canCreateVersion = true;
                bool hasCreateVersionSelection = false;
                bool canArchive = true;
                bool hasArchiveSelection = false;
                bool canCheckout = true;
                bool hasCheckoutSelection = false;
                bool canStopCheckout = true;
                bool hasStopCheckoutSelection = false;
                bool canOpenSelection = true;
                bool hasOpenSelection = false;
                bool canRefresh = true;
                bool canBeFavoriteSelection = true;
                bool hasBeFavoriteSelection = false;
                bool canEditPropertiesSelection = true;
                bool hasEditPropertiesSelection = false;
                bool canOpenSelectionWithOpenLink = true;
                bool hasOpenLinkSelection = false;
                bool canPrintSelection = true;
                bool hasPrintSelection = false;
                bool canEditSelection = true;
                bool hasEditSelection = false;
                bool canEditMainSelection = true;
                bool hasEditMainSelection = false;
                bool canEditMessageSelection = true;
                bool hasMessageSelection = false;
                bool canLinkToSelection = true;
                bool hasLinkToSelection = false;
                bool canDatevSelection = true;
                bool hasDatevSelection = false;
                bool canAlertUserOnChangeSelection = true;
                bool hasAlertUserOnChangeSelection = false;
                // Lock flags: a droppable folder lock clears the file-only flag, a droppable file
                // lock clears the folder-only flag, and any item without a droppable lock clears
                // all three.
                bool allFileLocksDroppable = true;
                bool allFolderLocksDroppable = true;
                bool allLocksDroppable = true;
                bool hasFileLockSelection = false;
                bool hasFolderLockSelection = false;
                bool hasCheckinParentSelection = false;
                bool preferOpenForFileExtAny = false;
                // Both start true, and an item of the other kind clears each one; a non-action
                // item clears both.
                bool onlyFilesSelected = true;
                bool onlyFoldersSelected = true;
                // These counts are later compared with selectedItems.Count to tell all-favorite or
                // all-alert selections from partly marked ones.
                int numFavoritesSelection = 0;
                int numUseAlertSelection = 0;

                // parentID stays set only while every action item has the same ParentId as the
                // first item; it is null when the first item is not an action item. Updating
                // checkouts, stopping checkouts in create-version folders, multiple upload and
                // mail archiving need it.
                string parentID = null;
                if (selectedItems[0] is IActionItem)
                    parentID = (selectedItems[0] as IActionItem).ParentId;

                foreach (BaseItem item in selectedItems)
                {
                    // Any item rejected by the properties model blocks the common properties id,
                    // whatever its read rights.
                    if (!EditPropertiesModel.ValidPropertiesObject(item))
                    {
                        canEditPropertiesSelection = false;
                    }

                    // Example: one file and one folder, both with droppable locks, clear the
                    // file-only and folder-only flags but keep allLocksDroppable, so
                    // removeAllLocks is added later.
                    ILockableItem lockableItem = item as ILockableItem;
                    if (lockableItem != null && lockableItem.CanDropLock)
                    {
                        if (item is FolderItem)
                        {
                            hasFolderLockSelection = true;
                            allFileLocksDroppable = false;
                        }
                        else
                        {
                            hasFileLockSelection = true;
                            allFolderLocksDroppable = false;
                        }
                    }
                    else
                    {
                        allFileLocksDroppable = false;
                        allFolderLocksDroppable = false;
                        allLocksDroppable = false;
                    }

                    IActionItem actionItem = item as IActionItem;
                    if (actionItem != null)
                    {
                        // Folders and folder links count as folders; every other action item
                        // counts as a file.
                        if (item is FolderItem || item is FolderLinkItem)
                        {
                            onlyFilesSelected = false;
                        }
                        else
                        {
                            onlyFoldersSelected = false;
                        }

                        // Once reset to null it stays null, because no later ParentId is compared
                        // against null.
                        if (parentID != actionItem.ParentId)
                            parentID = null;

                        // MIME type
                        if (Helper.PreferOpen(actionItem.FileName))
                        {
                            preferOpenForFileExtAny = true;
                        }

                        if (!actionItem.CanReadInfo) canEditPropertiesSelection = false;
                        else hasEditPropertiesSelection = true;
                        if (!actionItem.CanCreateVersion) canCreateVersion = false;
                        else hasCreateVersionSelection = true;
                        if (!actionItem.CanArchive) canArchive = false;
                        else hasArchiveSelection = true;
                        if (!actionItem.CanDelete) canDelete = false;
                        else
                        {
                            if (!(selectedItem is VirtualFolderItem)) hasDeleteSelection = true;
                        }
                        if (!actionItem.CanDestroy) canDestroy = false;
                        else
                        {
                            if (!(selectedItem is VirtualFolderItem)) hasDestroySelection = true;
                        }
                        if (!actionItem.CanCheckout) canCheckout = false;
                        else hasCheckoutSelection = true;
                        if (!actionItem.CanStopCheckout) canStopCheckout = false;
                        else
                        {
                            // Stopping a checkout under a parent that is in create-version checkin
                            // mode is counted separately; the plain stopCheckout id then needs a
                            // common parent.
                            if ((item.Parent as IActionItem)?.CreateVersionCheckin == true) hasCheckinParentSelection = true;
                            else hasStopCheckoutSelection = true;
                        }
                        if (!actionItem.CanOpen) canOpenSelection = false;
                        else hasOpenSelection = true;
                        if (!actionItem.CanLinkTo) canLinkToSelection = false;
                        else
                        {
                            // linkToAny needs an item whose parent accepts files; CanLinkTo alone
                            // only keeps the all-items flag.
                            if ((item.Parent as IActionItem)?.CanAddFiles == true) hasLinkToSelection = true;
                        }
                        if (!actionItem.CanBeFavorite) canBeFavoriteSelection = false;
                        else hasBeFavoriteSelection = true;
                        if (actionItem.IsFavorite)
                        {
                            ++numFavoritesSelection;
                        }
                        if (!actionItem.CanAlertUserOnChange) canAlertUserOnChangeSelection = false;
                        else
                        {
                            hasAlertUserOnChangeSelection = true;
                        }
                        if (actionItem.AlertUserOnChange)
                        {
                            ++numUseAlertSelection;
                        }
                        // The && skips the check once the flag is false, and each later item then
                        // takes the else branch and sets hasOpenLinkSelection. The check uses the
                        // current item's folder, not the list item's.
                        if (canOpenSelectionWithOpenLink && !CanOpenSelectionWithOpenLink(actionItem, selectedItem))
                            canOpenSelectionWithOpenLink = false;
                        else
                            hasOpenLinkSelection = true;
                        if (!actionItem.CanDatevExport)
                        {
                            canDatevSelection = false;
                        }
                        else
                        {
                            hasDatevSelection = true;
                        }
                        // Shell verbs are read from the file name. Print needs the print verb;
                        // edit needs edit, editmain or edit_local; editmain also needs CanEdit and
                        // the edit or editmain verb.
                        if (actionItem.CanOpen)
                        {
                            HashSet<string> verbs = ShellExecuteVerbs.GetVerbsForFile(actionItem.FileName);
                            if (!verbs.Contains("print")) canPrintSelection = false;
                            else hasPrintSelection = true;
                            if (!verbs.Contains("edit") &&
                                !verbs.Contains("editmain") &&
                                !verbs.Contains("edit_local"))
                                canEditSelection = false;
                            else
                                hasEditSelection = true;
                            if (actionItem.CanEdit)
                            {
                                if (!verbs.Contains("edit") &&
                                    !verbs.Contains("editmain"))
                                    canEditMainSelection = false;
                                else
                                    hasEditMainSelection = true;
                            }
                            else
                                canEditMainSelection = false;
                        }
                        else
                        {
                            canPrintSelection = false;
                            canEditSelection = false;
                            canEditMainSelection = false;
                        }

                        // Attachments never allow message editing. Other items are checked for a
                        // .msg extension, compared case-insensitively, which both marks a mail
                        // selection and, with CanEdit, keeps message editing possible.
                        if (actionItem is FileAttachmentItemBase)
                        {
                            canEditMessageSelection = false;
                        }
                        else if (!string.IsNullOrEmpty(actionItem.FileName))
                        {
                            if (Path.GetExtension(actionItem.FileName).Equals(".msg", StringComparison.CurrentCultureIgnoreCase))
                            {
                                hasMessageSelection = true;
                            }

                            if (!actionItem.CanEdit ||
                                !Path.GetExtension(actionItem.FileName).Equals(".msg", StringComparison.CurrentCultureIgnoreCase))
                                canEditMessageSelection = false;
                        }
                        else
                        {
                            canEditMessageSelection = false;
                        }
                    }
                    else
                    {
                        canCreateVersion = false;
                        canArchive = false;
                        canDelete = false;
                        canCheckout = false;
                        canStopCheckout = false;
                        canOpenSelection = false;
                        canBeFavoriteSelection = false;
                        canRefresh = false;
                        canOpenSelectionWithOpenLink = false;
                        canEditSelection = false;
                        canDatevSelection = false;
                        canPrintSelection = false;
                        canEditMessageSelection = false;
                        canLinkToSelection = false;
                        canDestroy = false;
                        canAlertUserOnChangeSelection = false;
                        allFileLocksDroppable = false;
                        allFolderLocksDroppable = false;
                        allLocksDroppable = false;
                        onlyFilesSelected = false;
                        onlyFoldersSelected = false;
                        break;
                    }
                }

                // Actions available for parts of a file selection
                if (onlyFilesSelected)
                {
                    if (hasDeleteSelection)
                    {
                        actions.DefaultActions.Add("deleteAny");
                    }

                    if (hasArchiveSelection)
                    {
                        actions.DefaultActions.Add("archiveAny");
                    }

                    if (hasCreateVersionSelection)
                    {
                        actions.DefaultActions.Add("createVersionAny");
                    }

                    if (hasCheckoutSelection)
                    {
                        actions.DefaultActions.Add("checkoutAny");
                    }

                    if (hasStopCheckoutSelection)
                    {
                        actions.DefaultActions.Add("stopCheckoutAny");
                    }

                    if (hasOpenSelection)
                    {
                        actions.DefaultActions.Add("openAny");
                    }

                    if (hasLinkToSelection)
                    {
                        actions.DefaultActions.Add("linkToAny");
                    }

                    if (hasBeFavoriteSelection)
                    {
                        actions.DefaultActions.Add("makeFavoriteAny");
                    }

                    if (hasAlertUserOnChangeSelection)
                    {
                        actions.DefaultActions.Add("alertUserOnChangeAny");
                    }

                    if (hasDestroySelection)
                    {
                        actions.DefaultActions.Add("destroyAny");
                    }

                    if (hasPrintSelection)
                    {
                        actions.DefaultActions.Add("printAny");
                    }

                    if (hasEditSelection)
                    {
                        actions.DefaultActions.Add("shellEdit");
                    }

                    if (hasEditMainSelection)
                    {
                        actions.DefaultActions.Add("editmainAny");
                    }

                    if (hasDatevSelection)
                    {
                        actions.DefaultActions.Add("datevAny");
                    }

                    if (hasEditPropertiesSelection)
                    {
                        actions.DefaultActions.Add("propertiesAny");
                    }

                    if (hasOpenLinkSelection)
                    {
                        actions.DefaultActions.Add("shellOpenAny");
                    }

                    if (hasFileLockSelection)
                    {
                        actions.DefaultActions.Add("removeFileLockAny");
                    }
                }
                else if (onlyFoldersSelected)
                {
                    if (hasFolderLockSelection)
                    {
                        actions.DefaultActions.Add("removeFolderLockAny");
                    }
                }
                else if (hasFolderLockSelection || hasFileLockSelection)
                {
                    actions.DefaultActions.Add("removeLockAny");
                }

                if (canDelete)
                {
                    actions.DefaultActions.Add("delete");
                }
                if (canArchive)
                {
                    actions.DefaultActions.Add("archive");
                }
                // updateCheckout needs every item to allow a new version and all items to share
                // one parent.
                if (canCreateVersion && parentID != null)
                {
                    actions.DefaultActions.Add("updateCheckout");
                }
                if (canCheckout)
                {
                    actions.DefaultActions.Add("checkout");
                }
                if (canStopCheckout)
                {
                    // When one of the items sits under a checkin-mode parent, stopCheckout is
                    // still offered if all items share a parent.
                    if (!hasCheckinParentSelection || parentID != null)
                    {
                        actions.DefaultActions.Add("stopCheckout");
                    }
                }
                if (canOpenSelection)
                {
                    actions.DefaultActions.Add("open");
                }
                if (canRefresh)
                {
                    actions.DefaultActions.Add("refresh");
                }
                // multipleUpload needs every item to allow linking, a common parent, and a current
                // item that accepts files.
                if (canLinkToSelection && parentID != null && selectedItem is IActionItem && (selectedItem as IActionItem).CanAddFiles)
                {
                    actions.DefaultActions.Add("multipleUpload");
                }

                // Example: three favoritable items of which one is a favorite give makeFavorite
                // plus idAllFavoritesToBeRemoved; with all three favorites, removeFavorite is
                // added instead.
                if (canBeFavoriteSelection)
                {
                    actions.DefaultActions.Add("makeFavorite");
                    if (numFavoritesSelection > 0)
                    {
                        if (numFavoritesSelection == selectedItems.Count)
                        {
                            actions.DefaultActions.Add("removeFavorite");
                        }
                        else
                        {
                            actions.DefaultActions.Add("idAllFavoritesToBeRemoved");
                        }
                    }
                }

                if (canAlertUserOnChangeSelection)
                {
                    actions.DefaultActions.Add("alertUserOnChange");
                    // All items alerting gives doNotAlertUserOnChange; some but not all gives
                    // idAllAlertsToBeRemoved; none gives only alertUserOnChange.
                    if (numUseAlertSelection == selectedItems.Count)
                    {
                        actions.DefaultActions.Add("doNotAlertUserOnChange");
                    }
                    else if (numUseAlertSelection > 0)
                    {
                        actions.DefaultActions.Add("idAllAlertsToBeRemoved");
                    }
                }

                if (canDestroy)
                {
                    actions.DefaultActions.Add("destroy");
                }
                if (canPrintSelection)
                {
                    actions.DefaultActions.Add("print");
                }
                if (canEditSelection)
                {
                    actions.DefaultActions.Add("edit");
                }
                if (canEditMainSelection)
                {
                    actions.DefaultActions.Add("editmain");
                }
                if (canDatevSelection)
                {
                    actions.DefaultActions.Add("datevProperties");
                }
                if (canEditPropertiesSelection)
                {
                    actions.DefaultActions.Add("properties");
                }
                if (canOpenSelectionWithOpenLink)
                {
                    actions.DefaultActions.Add("shellOpen");
                }

                // Mail files
                if (hasMessageSelection && onlyFilesSelected)
                {
                    // The emailArchive permission is looked up on the first item's connection for
                    // the whole selection; archiving also needs all items to be editable .msg
                    // files with a common parent.
                    if (Helper.HasPermission(selectedItems.First().Connection.Configuration, "emailArchive"))
                    {
                        actions.DefaultActions.Add("downloadEmailAttachments");
                        if (canEditMessageSelection && parentID != null)
                        {
                            actions.DefaultActions.Add("emailArchive");
                        }
                    }

                    if (!selectedItems.First().Connection.IsCloudConnection || !selectedItems.First().Connection.IsServerConnection)
                    {
                        actions.DefaultActions.Add("openInOutlook");
                    }
                }

                if (preferOpenForFileExtAny)
                {
                    actions.DefaultActions.Add("externalConnect");
                }

                // Only one lock id is added, in this order: all file locks, then all folder locks,
                // then a mix of droppable locks.
                if (allFileLocksDroppable)
                {
                    actions.DefaultActions.Add("removeFileLock");
                }
                else if (allFolderLocksDroppable)
                {
                    actions.DefaultActions.Add("removeLock");
                }
                else if (allLocksDroppable)
                {
                    actions.DefaultActions.Add("removeAllLocks");
                }
            }

            // Single file actions
            if (selectedItems != null && selectedItems.Count == 1 && !(selectedItems[0] is VirtualFolderItem) && !forFolderView)
            {
                if (selectedItems[0] is FolderItem)
                {
                    // Export languages
                    if (Helper.HasPermission(selectedItems[0].Connection.Configuration, DMSConnection.ALLOW_DOWNLOAD_LANGUAGE_FILES) &&
                        (selectedItems[0] as FolderItem).Credentials.Contains(Credential.Read))
                        actions.DefaultActions.Add("exportLanguages");

                    // Import languages
                    if (Helper.HasPermission(selectedItems[0].Connection.Configuration, DMSConnection.ALLOW_UPLOAD_LANGUAGE_FILES) &&
                        (selectedItems[0] as FolderItem).Credentials.Contains(Credential.CreateVersion) &&
                        (selectedItem as IActionItem)?.CreateVersionCreate != true)
                        actions.DefaultActions.Add("importLanguages");

                    // Restore version from Cloud
                    if (selectedItems[0].Connection.IsCloudConnection && (selectedItems[0] as FolderItem).Credentials.Contains(Credential.CheckinExisting) &&
                        Helper.HasPermission(selectedItems[0].Connection.Configuration, DMSConnection.BACKUPS) &&
                        Helper.HasPermission(selectedItems[0].Connection.Configuration, DMSConnection.PERMISSION_SET) &&
                        !Helper.HasPermission(selectedItems[0].Connection.Configuration, DMSConnection.PERMISSION_SECRET_SERVICES))
                        actions.DefaultActions.Add("restoreVersionCloud");
                }

                if (selectedItems[0] is IActionItem)
                {
                    var item = selectedItems[0] as IActionItem;
                    if (item.CanRename) actions.DefaultActions.Add("rename");
                    if (item is VersionItem) actions.DefaultActions.Add("properties");
                    if (item.CanRevertTo) actions.DefaultActions.Add("revertChangesImage");
                    if (item.CanOpen)
                    {
                        actions.DefaultActions.Add("copyImage");
                        actions.DefaultActions.Add("fileDownload");
                        // gotoImage appears for link items, when the caller passes AllowGoto, or
                        // when the current item is a virtual folder.
                        if (selectedItems[0] is ILinkItem || flags.HasFlag(AllowedActionFlags.AllowGoto) || (selectedItem is VirtualFolderItem))
                            actions.DefaultActions.Add("gotoImage");

                        bool canEdit = false;
                        HashSet<string> verbs = ShellExecuteVerbs.GetVerbsForFile(item.FileName);
                        // editmain needs both CanEdit and an edit or editmain shell verb;
                        // editRemote needs only CanEdit.
                        canEdit = verbs.Contains("edit") || verbs.Contains("editmain");

                        if (item.CanEdit)
                        {
                            actions.DefaultActions.Add("editRemote");
                            if (canEdit)
                            {
                                actions.DefaultActions.Add("editmain");
                            }
                        }

                    }

                    if (item.CanCheckout) actions.DefaultActions.Add("checkoutImage");

                    if (item.CanUpdateCheckout) actions.DefaultActions.Add("importImage");
                }
            }

            // Document comparison
            if (actions.DefaultActions.Contains("edit"))
            {
                // The "edit" id is added in this method only by the multi-selection branch, so
                // comparison is considered only for list selections in which every item has an
                // edit verb.
                UpdateOpenWithDocumentComparison(selectedItems, actions);
            }

            // PDF conversion
            if (!(selectedItem is VirtualFolderItem) && credentialItem != null && credentialItem.Credentials.Contains(Credential.CreateVersion) &&
                selectedItem is IActionItem && (selectedItem as IActionItem).CanAddFiles)
            {
                UpdateOpenWithDA(selectedItems, actions);
            }

            // Configure plugin actions
            FileSystemView.UpdateAllowedActions(actions, flags);

            return actions;
        }

        /// <summary>
        /// Adds the PDF conversion actions, if the selected items can be converted.
        /// </summary>
        /// <param name="selectedItems"> A List of items to search for convertible files in</param>
        /// <param name="a">the <see cref="ViewActions"/> which should be filled with the information of its DefaultActions content.</param>
        private static void UpdateOpenWithDA(List<BaseItem> selectedItems, ViewActions a)
        {
            // Exceptions from extension lookup or OfficeHelper are logged and leave the actions
            // unchanged.
            try
            {
                if (selectedItems == null || selectedItems.Count == 0)
                {
                    return;
                }

                // Version items use their parent's name, so a version is judged by the document's
                // extension.
                var extensions = selectedItems.Select(e => GetExtension(e).ToLowerInvariant()).ToArray();
                // openPDF when OfficeHelper accepts the whole extension set at once; otherwise,
                // for a selection without folders, openMergedPDF when at least one extension can
                // be converted alone. For example, two files where only one passes the single
                // check give openMergedPDF.
                if (OfficeHelper.CanConvertToPdf(PDFConversionSource.Unrestricted, extensions))
                {
                    a.DefaultActions.Add("openPDF");
                }
                else if (selectedItems.All(e => !(e is FolderItem) && !(e is FolderLinkItem)))
                {
                    var exSingleSupport = extensions.Any(d =>
                        OfficeHelper.CanConvertToPdf(PDFConversionSource.Unrestricted, d));

                    if (exSingleSupport)
                    {
                        a.DefaultActions.Add("openMergedPDF");
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Sets if the open with comparison action has to be enabled or removed from the default action list.
        /// Content will only be compared, when only one or two elements are selected.
        /// </summary>
        /// <param name="selectedItems"> A List of items to search for convertible files in</param>
        /// <param name="a">the <see cref="ViewActions"/> which should be filled with the information of its DefaultActions content.</param>
        private static void UpdateOpenWithDocumentComparison(List<BaseItem> selectedItems, ViewActions a)
        {
            try
            {
                // Comparison takes one or two items and needs OfficeHelper to report compare
                // support.
                if (selectedItems == null || selectedItems.Count == 0 || selectedItems.Count > 2 || !OfficeHelper.IsCompareSupported)
                {
                    return;
                }

                // Document comparison is only relevant for office-types.
                if (selectedItems.Count == 1 && OfficeHelper.IsExtensionValid(GetExtension(selectedItems[0])))
                {
                    a.DefaultActions.Add("openOfficeCompare");
                }
                else if (selectedItems.Count == 2)
                {
                    var item1 = selectedItems[0];
                    var item1HasDependencies = false;
                    var item1SelfCheckout = false;
                    var item1ChildSelfCheckOut = false;
                    // For a version item the ref argument is replaced by its parent, so item1 and
                    // item2 may point to the parents afterwards; only the extensions decide the
                    // result here.
                    GetExtInformation(ref item1, out item1HasDependencies, out item1SelfCheckout, out item1ChildSelfCheckOut, out var ext1);

                    var item2 = selectedItems[1];
                    var item2HasDependencies = false;
                    var item2SelfCheckOut = false;
                    var item2ChildSelfCheckOut = false;
                    GetExtInformation(ref item2, out item2HasDependencies, out item2SelfCheckOut, out item2ChildSelfCheckOut, out string ext2);

                    if (OfficeHelper.IsExtensionValid(ext1, ext2))
                    {
                        a.DefaultActions.Add("openOfficeVersionCompare");
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Gets the lower case extension of an item. Version items use the extension of their parent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The extension.</returns>
        private static string GetExtension(BaseItem item)
        {
            // The parent replaces a version item because only the parent's name carries the
            // document extension.
            if (item is VersionItem)
            {
                item = item.Parent;
            }

            // Path.GetExtension includes the dot and gives an empty string for a name without one;
            // lowercasing makes later comparisons case-insensitive.
            return Path.GetExtension(item.Name).ToLowerInvariant();
        }

        /// <summary>
        /// Retrieves the needed information of a <see cref="BaseItem"/> and passes it in the out parameters.
        /// </summary>
        /// <param name="item"> Reference to the item. If the item is a versionitem then the parent will replace it.</param>
        /// <param name="hasDependencies"> out parameter whether or not the item has dependencies.</param>
        /// <param name="selfCheckOut">out parameter whether or not the item is checkedout.</param>
        /// <param name="childSelfChechOut"> out parameter whether or not there is a checkout on the child item,
        /// especially for version items.</param>
        /// <param name="itemExtension"> out parameter for the extension of the item.</param>
        private static void GetExtInformation(ref BaseItem item,
            out bool hasDependencies,
            out bool selfCheckOut,
            out bool childSelfChechOut,
            out string itemExtension)
        {
            // All flags start false, so an item that is neither an action item nor a version keeps
            // them false and only its extension is set.
            hasDependencies = false;
            selfCheckOut = false;
            childSelfChechOut = false;
            if (item is IActionItem)
            {
                var ai = item as IActionItem;

                // These checks run on the item as passed in, before a version item is swapped for
                // its parent below.
                hasDependencies = ai.HasFileDeps(false);
                // Counts as self checked out when no checkout record is found and the item also
                // refuses a new checkout.
                selfCheckOut = CheckoutManager.FindCheckout(item) == null
                    && !ai.CanCheckout;
            }

            if (item is VersionItem)
            {
                // The swap goes back to the caller through ref, and the checkout search then runs
                // on the parent.
                item = item.Parent;
                childSelfChechOut = CheckoutManager.FindCheckout(item) != null;
            }

            itemExtension = Path.GetExtension(item.Name).ToLowerInvariant();
        }

        private bool CanOpenSelectionWithOpenLink(IActionItem item, BaseItem listViewItem)
        {
            // Only editable file items qualify; everything else returns false without reading
            // folder info.
            if (!(item is FileItem)) return false;
            if (!item.CanEdit) return false;
            // The folder info comes from the current view item, so all files in one selection are
            // checked against the same folder's fields.
            FolderInfo info = Helper.GetFolderInfo(listViewItem);
            if (info == null) return false;
            Dictionary<string, string> data = null;
            if (FSExtension != null)
            {
                try
                {
                    // The extension supplies plugin values per field id; without an extension data
                    // stays null and only default values count.
                    data = FSExtension.GetMetadata(info.Id);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return false;  // Not valid -> the user cannot create these files
                }
            }

            // True when any field has a default value or a non-empty plugin value. Example: a
            // field with no default whose plugin value is "x" gives true; a folder with no fields
            // gives false.
            return info.Fields.Any(a => {
                if (string.IsNullOrEmpty(a.DefaultValue))  // No default value -> interactive field
                {
                    return (data?.ContainsKey(a.FieldId) ?? false) && 
                        !string.IsNullOrEmpty(data[a.FieldId]);  // Value is set by plugin
                }

                return true;  // Has default value
            });
        }

        /// <summary>
        /// Are items selected (context menu) and can be cut or copied?
        /// </summary>
        /// <param name="sender">Handle to sender window.</param>
        /// <param name="cut">Cut or copy?</param>
        /// <param name="showMessage">Show messagebox errors?</param>
        /// <param name="forFolderView">Check for folder view?</param>
        /// <returns>Yes/No.</returns>
        private bool CanCutCopyData(object sender, bool cut, bool showMessage, bool forFolderView)
        {
            BaseItem selectedItem;
            List<BaseItem> selectedItems;
            // Same selection lookup as in AllowedActions, so the answer matches what the menu was
            // built from.
            if (!FileSystemView.GetSelectedItem(sender, false, out selectedItem, out selectedItems))
            {
                return false;
            }

            // Selected attachments also copy the parent.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                // Only the folder view falls back to the current item itself; that item becomes
                // the list and its parent becomes the context for the checks below.
                if (!forFolderView)
                {
                    return false;
                }

                if (selectedItem == null)
                {
                    return false;
                }

                selectedItems = new List<BaseItem>();
                selectedItems.Add(selectedItem);
                selectedItem = selectedItem.Parent;
            }

            // Nothing can be cut out of a virtual folder, though copying from it is allowed.
            if (selectedItem is VirtualFolderItem && cut)
            {
                if (showMessage)
                    Message.ErrorBox(FileSystemView.Window, tr._("Virtual Folder"));
                return false;
            }

            // Any item that fails ends the whole check; with showMessage true the reason is shown
            // for the first failing item only.
            foreach (var item in selectedItems)
            {
                if (item is VirtualFolderItem)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Virtual Folder \"{0}\"", item.Name));
                    return false;
                }
                if (item is VersionGroupItem)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Version Group \"{0}\"", item.Name));
                    return false;
                }
                if (item is ServerItem)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Server"));
                    return false;
                }
                if (item is PACItem)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("PAC Item"));
                    return false;
                }
                // Versions and attachments can be copied but not cut.
                if (item is VersionItem && cut)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Versions"));
                    return false;
                }
                if (item is FileAttachmentItemBase && cut)
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Attachments"));
                    return false;
                }
                if (cut && item is ILockableItem)
                {
                    ILockableItem lockable = (ILockableItem)item;
                    // A lock held by someone else blocks a cut; a lock the user holds does not.
                    if (lockable.Locked && !lockable.OwnLock)
                    {
                        if (showMessage)
                        {
                            Message.ErrorBox(FileSystemView.Window, tr._("Activating cut failed", item.Name));
                        }
                        return false;
                    }
                }

                if (cut)
                {
                    // A cut needs the RemoveChild credential on the item's parent; passing items
                    // continue, so the copy check below is skipped for cuts.
                    ICredentialItem parentCredentialItem = item.Parent as ICredentialItem;

                    if (parentCredentialItem != null &&
                        parentCredentialItem.Credentials.Contains(Credential.RemoveChild))
                    {
                        continue;
                    }
                    if (showMessage)
                    {
                        Message.ErrorBox(FileSystemView.Window, tr._("Activating cut failed"));
                    }
                    return false;
                }

                // Check permissions (copy)
                ICredentialItem iCredentialItem = null;

                // The credential is taken from the owning item: an attachment is replaced by its
                // parent, then a version by its parent. An attachment of a version therefore
                // resolves two levels up.
                BaseItem testItem = item;

                if (testItem is FileAttachmentItemBase)
                    testItem = testItem.Parent;

                if(testItem is VersionItem)
                    testItem = testItem.Parent;

                // Get credentialitem from the parent of the attachment
                iCredentialItem = testItem as ICredentialItem;

                // Copy needs the Copy credential; an item without credentials also fails.
                if (iCredentialItem == null ||
                    !iCredentialItem.Credentials.Contains(Credential.Copy))
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("Activating copy failed"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Can data be pasted into currently selected folder?
        /// </summary>
        /// <param name="sender">Handle to sender window.</param>
        /// <param name="data">Handle to data object.</param>
        /// <param name="showMessage">Show messagebox in the case of errors?</param>
        /// <returns>Yes/No.</returns>
        public bool CanPasteData(object sender, IDataObject data, bool showMessage)
        {
            // A null data object means nothing to paste; error boxes are not shown for this case.
            if (data == null)
            {
                return false;
            }

            try
            {
                BaseItem selectedItem;
                List<BaseItem> selectedItems;
                // Here the selected item is the paste target; the lookup passes true, unlike the
                // cut and copy checks.
                if (!FileSystemView.GetSelectedItem(sender, true, out selectedItem, out selectedItems))
                {
                    return false;
                }

                if (selectedItem == null)
                {
                    return false;
                }

                // A target on a disconnected connection never accepts a paste.
                if (!selectedItem.Connection.Connected)
                {
                    return false;
                }

                if (selectedItem is VirtualFolderItem)
                {
                    return false;
                }

                // Move semantics apply only when the clipboard carries the current internal format
                // and the last action was a cut; every other case counts as a copy. For example,
                // after a cut replaced on the clipboard by Explorer files, the format is missing,
                // so the paste is treated as a copy.
                bool copyOperation = !data.GetDataPresent(_guidName + _clipboardGuid.ToString()) || !_isCutAndPaste;
                ICredentialItem parentCredentialItem = selectedItem as ICredentialItem;

                // Check directory for copy
                if (parentCredentialItem == null ||
                    !parentCredentialItem.Credentials.Contains(copyOperation ? Credential.CreateVersion : Credential.RemoveChild) ||  // Permission check
                    ((selectedItem as IActionItem)?.CreateVersionCreate ?? false) && !parentCredentialItem.Credentials.Contains(Credential.RestoreFolder))  // Creationmode VersionFolder
                {
                    if (showMessage)
                        Message.ErrorBox(FileSystemView.Window, tr._("No rights for this action"));
                    return false;
                }

                // Check clipboard
                if (data.GetDataPresent(_guidName + _clipboardGuid.ToString()))
                {
                    // Check item instances
                    if (_copyAndPasteList == null || _copyAndPasteList.Length == 0)
                    {
                        return false;
                    }

                    // Any source on another connection than the target turns the whole paste into
                    // a copy, and every source connection must be connected.
                    foreach (var item in _copyAndPasteList)
                    {
                        if (selectedItem.Connection != item.Connection)
                        {
                            copyOperation = true;
                        }

                        if (!item.Connection.Connected)
                        {
                            if (showMessage)
                                Message.ErrorBox(FileSystemView.Window, tr._("Copy between servers requires each server connected to local machine. Please connect to other server and retry."));
                            return false;
                        }
                    }

                    if (!copyOperation)
                    {
                        foreach (var item in _copyAndPasteList)
                        {
                            // VersionItems cannot be locked, because they don't have the interface.
                            if (item is ILockableItem)
                            {
                                ILockableItem lockable = (ILockableItem)item;
                                // A move is refused when any item is locked by someone else; items
                                // without ILockableItem are not checked.
                                if (lockable.Locked && !lockable.OwnLock)
                                {
                                    if (showMessage)
                                    {
                                        Message.ErrorBox(FileSystemView.Window, tr._("Copy-and-paste failed. Item '{0}' is locked by someone else.", item.Name));
                                    }
                                    return false;
                                }
                            }
                        }
                    }

                    if (!copyOperation)
                    {
                        // Check item types
                        if (_copyAndPasteList.All(a => a is VersionItem))
                        {
                            copyOperation = true;
                        }
                    }

                    // A server target that does not accept files refuses file items; targets that
                    // are neither server, folder nor PAC refuse internal data altogether.
                    if (selectedItem is ServerItem)
                    {
                        // Directory Server

                        if (!((ServerItem)selectedItem).CanAddFiles)
                        {
                            foreach (var item in _copyAndPasteList)
                            {
                                if (item is FileItem)
                                {
                                    if (showMessage)
                                        Message.ErrorBox(FileSystemView.Window, tr._("Currently no files are allowed to be paste-copied."));
                                    return false;
                                }
                            }
                        }
                    }
                    else if (!(selectedItem is FolderItem) && !(selectedItem is PACItem))
                    {
                        // Directory File or not supported.
                        if (showMessage)
                            Message.ErrorBox(FileSystemView.Window, tr._("Copy-and-paste not supported for this situation."));
                        return false;
                    }

                    foreach (var item in _copyAndPasteList)
                    {
                        if (item.Connection == selectedItem.Connection)
                        {
                            // Can't copy to same position on server where we copy from.
                            if (!copyOperation && item.Parent != null && item.Parent.Id == selectedItem.Id)
                            {
                                if (showMessage)
                                    Message.ErrorBox(FileSystemView.Window, tr._("Copy-and-paste not supported, because cut operation cannot be moved within same folder."));
                                return false;
                            }

                            // Check if copy into self (on the same connection)
                            if (item.Id == selectedItem.Id)
                            {
                                if (showMessage)
                                    Message.ErrorBox(FileSystemView.Window, tr._("Copy-and-paste not supported, because item cannot be copied into itself."));
                                return false;
                            }
                        }

                        // Check for different item types
                        if (item is VersionItem && !copyOperation)
                            return false;

                        // Check if copy into itself (on the same and different connections)
                        BaseItem secondItem = selectedItem;
                        // Walks from the target up through its ancestors, so pasting an item into
                        // its own subtree is refused when both id and connection match.
                        while (secondItem != null)
                        {
                            if (item.Id == secondItem.Id && item.Connection == secondItem.Connection)
                            {
                                if (showMessage)
                                    Message.ErrorBox(FileSystemView.Window, tr._("Copy-and-paste not supported, because item cannot be copied into itself."));
                                return false;
                            }

                            secondItem = secondItem.Parent;
                        }

                        // Copies need the Copy credential on the owning item, resolved as in
                        // CanCutCopyData; moves need RemoveChild on the source's parent.
                        if (copyOperation)
                        {
                            try
                            {
                                parentCredentialItem = null;

                                BaseItem testBaseItem = item;

                                if (testBaseItem is FileAttachmentItemBase)
                                    testBaseItem = testBaseItem.Parent;

                                if (testBaseItem is VersionItem)
                                    testBaseItem = testBaseItem.Parent;

                                parentCredentialItem = testBaseItem as ICredentialItem;
                            }
                            catch (Exception e)
                            {
                                Logging.WriteException(e);
                            }

                            if (parentCredentialItem != null && parentCredentialItem.Credentials.Contains(Credential.Copy))
                            {
                                continue;
                            }
                            if (showMessage)
                            {
                                Message.ErrorBox(FileSystemView.Window, tr._("No rights for copy-and-paste of item '{0}'.", item.Name));
                            }
                            return false;
                        }
                        else
                        {
                            // Check permissions
                            try
                            {
                                parentCredentialItem = null;
                                parentCredentialItem = item.Parent as ICredentialItem;
                            }
                            catch (Exception e)
                            {
                                Logging.WriteException(e);
                            }

                            if (parentCredentialItem == null || !parentCredentialItem.Credentials.Contains(Credential.RemoveChild))
                            {
                                if (showMessage)
                                    Message.ErrorBox(FileSystemView.Window, tr._("No rights for cut-and-paste of item '{0}'.", item.Name));
                                return false;
                            }
                        }
                    }
                    // Every internal item passed, so the other clipboard formats are not examined.
                    return true;
                }

                // Other format: Fallback for outlook clipboard format.
                if (data.GetDataPresent("FileGroupDescriptorW") || data.GetDataPresent("FileGroupDescriptor"))
                {
                    if (selectedItem is IActionItem && !(selectedItem as IActionItem).CanAddFiles)
                    {
                        if (showMessage)
                            Message.ErrorBox(FileSystemView.Window, tr._("Currently no files are allowed to be paste-copied."));
                        return false;
                    }

                    OutlookDataObjectWpf eodo = new OutlookDataObjectWpf(data);
                    OutlookDataFile[] outlookFiles = null;
                    if (data.GetDataPresent("FileGroupDescriptor"))
                        outlookFiles = (OutlookDataFile[])eodo.GetData("FileGroupDescriptor");
                    else
                        outlookFiles = (OutlookDataFile[])eodo.GetData("FileGroupDescriptorW");

                    if (outlookFiles != null && outlookFiles.Length > 0)
                        return true;
                }

                // Check standard clipboard folder.
                if (data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] pastedFiles = null;
                    if (data.GetDataPresent(DataFormats.FileDrop))
                    {
                        pastedFiles = (string[])data.GetData(DataFormats.FileDrop);
                        if (pastedFiles == null || pastedFiles.Length == 0)
                        {
                            if (showMessage)
                                Message.ErrorBox(FileSystemView.Window, tr._("No files found.{3}"));
                            return false;
                        }

                        if (selectedItem is ServerItem)
                        {
                            // Check directory Server
                            if (!((ServerItem)selectedItem).CanAddFiles)
                            {
                                foreach (string pastedFile in pastedFiles)
                                {
                                    if (!Directory.Exists(pastedFile))
                                    {
                                        if (showMessage)
                                            Message.ErrorBox(FileSystemView.Window, tr._("Currently no files are allowed to be paste-copied."));
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the clipboard is logged and turns into false.
                Logging.WriteException(e);
                if (showMessage)
                    Message.ErrorBox(FileSystemView.Window, tr._("Clipboard data read failed."));
            }
            return false;
        }

        /// <summary>
        /// Detects that the clipboard no longer holds the internal format. The cut marks and the
        /// shared list are then dropped, and true is returned only when a list was dropped.
        /// </summary>
        public static bool ClipboardChanged()
        {
            // Locks on the same static string as CleanupConnection, so the two never change the
            // shared list at the same time.
            lock (_guidName)
            {
                if (_copyAndPasteList != null &&
                    !SafeClipboard.ContainsData(_guidName + _clipboardGuid.ToString()))
                {
                    if (_isCutAndPaste && _copyAndPasteList != null)
                    {
                        foreach (var item in _copyAndPasteList)
                        {
                            // Removes the cut marking that ActionCopyData set on each item.
                            item.IsCopyAndPasteCut = false;
                        }
                    }

                    _copyAndPasteList = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the pending internal copy when any copied item belongs to the given connection, so
        /// no paste later uses items of a closed connection.
        /// </summary>
        public static void CleanupConnection(SystemConnection connection)
        {
            SystemConnection conn = connection;
            lock (_guidName)
            {
                // Invalidate copy and paste, if source or target item belongs to the connection that will be closed
                if (_copyAndPasteList != null && _copyAndPasteList.Any(a => a.Connection == conn))
                {
                    if (_isCutAndPaste && _copyAndPasteList != null)
                    {
                        foreach (var item in _copyAndPasteList)
                        {
                            item.IsCopyAndPasteCut = false;
                        }
                    }

                    _copyAndPasteList = null;
                }
            }
        }

        public void ActionPaste(object sender)
        {
            try
            {
                // The data is checked silently first and pasting happens only when the check
                // passes; the clipboard is read again for the paste itself.
                if (CanPasteData(sender, SafeClipboard.GetDataObject(), false))
                {
                    PasteData(sender, SafeClipboard.GetDataObject());
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// The keys of a list of the view's items (the search tab's grid, the file view's list): F9
        /// properties, Ctrl+C copy, Ctrl+X cut, Del delete.
        /// </summary>
        /// <param name="list">The list's control (asked for the allowed actions; its dispatcher runs the copy).</param>
        public void ListKeyDown(FrameworkElement list, object sender, KeyEventArgs e)
        {
            #region Properties - F9
            List<BaseItem> selectedItems;
            if (e.Key == Key.F9 && FileSystemActions.GetSelectedItems(_fileSystemView, sender, out selectedItems))
            {
                // An empty selection returns without marking the key as handled.
                if (selectedItems.Count == 0)
                    return;

                FileSystemActions.ActionShowProperties(_fileSystemView.Window, selectedItems.ToArray(), _fileSystemView);
                e.Handled = true;
            }
            #endregion
            #region Copy - Ctrl+C
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The copy is queued on the list's dispatcher so it runs after key handling ends,
                // while Handled is set at once.
                list.Dispatcher.InvokeAsync(() =>
                {
                    ActionCopyData(sender, false, null, null);
                });
                e.Handled = true;
            }
            #endregion
            #region Cut - Ctrl+X
            if (e.Key == Key.X && Keyboard.Modifiers == ModifierKeys.Control)
            {
                list.Dispatcher.InvokeAsync(() =>
                {
                    ActionCopyData(sender, true, null, null);
                });
                e.Handled = true;
            }
            #endregion
            #region Delete - Del
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Handled is set even when Delete is not allowed, so the list never runs its own
                // delete for this key.
                if ((AllowedActions(list, AllowedActionFlags.None).DefaultActions.Contains(Constants.ToolbarDelete)) && FileSystemActions.GetSelectedItems(_fileSystemView, sender, out selectedItems))
                    FileSystemActions.ActionDelete(_fileSystemView.Window, selectedItems);
                e.Handled = true;
            }
            #endregion
        }

        /// <summary>
        /// Called when cut or copy is activated.
        /// </summary>
        /// <param name="sender">Handle to sender window.</param>
        /// <param name="cut">Cut or copy?</param>
        /// <param name="onBeginCopy">Call back to open progress dialog.</param>
        /// <param name="onEndCopy">Call back to close progress dialog.</param>
        public void ActionCopyData(object sender, bool cut, Action onBeginCopy, Action onEndCopy)
        {
            // Check rights
            if (!CanCutCopyData(sender, cut, true, FileSystemView.FocussedElement == ItemVisibility.Favorites))
                return;

            BaseItem parentItem;
            List<BaseItem> selectedItems;
            if (!FileSystemView.GetSelectedItem(sender, false, out parentItem, out selectedItems))
            {
                return;
            }

            // Selected attachments also copy the parent.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                if (parentItem == null)
                {
                    return;
                }

                selectedItems = new List<BaseItem>();
                selectedItems.Add(parentItem);
                parentItem = parentItem.Parent;
            }

            #region Store clipboard content

            // Check items for rights
            bool allowsFiles = true;
            // File content is offered to other applications only when every item is a file,
            // version, search result or attachment.
            foreach (var item in selectedItems)
            {
                if (!(item is FileItem) && !(item is VersionItem) &&
                    !(item is SearchGridItem) && !(item is FileAttachmentItemBase))
                {
                    allowsFiles = false;
                }
            }

            if (selectedItems.Count == 0)
            {
                return;
            }

            // Replaces the shared state: the new guid makes any older internal data object stale,
            // and _isCutAndPaste now describes this list.
            _copyAndPasteList = selectedItems.ToArray();
            _clipboardGuid = Guid.NewGuid();
            _isCutAndPaste = cut;
            if (cut)
            {
                // Mark items
                foreach(var item in _copyAndPasteList)
                {
                    // The cut marking is also what IsCopyAndPasteCut reports; paste, clipboard
                    // change or connection cleanup clear it.
                    item.IsCopyAndPasteCut = true;
                }
            }

            #endregion Store clipboard content

            #region Setup data object
            // Setup VirtualFileDataObject
            List<Stream> streamList = new List<Stream>();  // Stream list, that need to be released
            bool wasPasted = false;  // True if streams are converted to istreams for paste operation.
            Action<VirtualFileDataObject> connectCallback = null;
            Action<VirtualFileDataObject> disconnectCallback = null;
            // The main window is matched by window handle; when none matches, the progress calls
            // below are skipped.
            MainWindowModel mainWindow = Singleton<WindowManager, WindowManager>.Instance.GetDMSWindows().FirstOrDefault(
                new Func<MainWindowModel, bool>(mw => FileSystemView.Window.Handle == mw.Window.Handle));
            connectCallback = a =>
            {
                // wasPasted is set when a target connects, which decides whether streams are
                // closed right after SetDataObject below.
                wasPasted = true;
                onBeginCopy?.Invoke();
                mainWindow?.Progress.SetJobRunning(true);
            };
            disconnectCallback = a =>
            {
                // Close all streams after being pasted or after pasting aborted.
                lock (streamList)
                {
                    foreach (Stream stream in streamList)
                        stream.Close();
                }

                mainWindow?.Progress.SetJobRunning(false);

                onEndCopy?.Invoke();
            };

            VirtualFileDataObject vfdo = new VirtualFileDataObject(connectCallback, disconnectCallback);
            vfdo.IsAsynchronous = true;
            // The private format's payload is the guid bytes; CanPasteData and PasteData only test
            // whether the format is present.
            vfdo.SetData((short)DataFormats.GetFormat(_guidName + _clipboardGuid.ToString()).Id, _clipboardGuid.ToByteArray());

            if (allowsFiles)
            {
                // One descriptor per copied item, in list order, so each index matches the item
                // whose content it streams.
                VirtualFileDataObject.FileDescriptor[] fdl = new VirtualFileDataObject.FileDescriptor[_copyAndPasteList.Length];

                // Check for some more than 64 MB items. There's a problem with the VirtualFileDataObject of 
                // those items and large items on custom file system.
                bool isShellStream = true;
                long ttlFileSize = 0;
                // The shell stream path needs every item to be an action item with a known
                // non-negative size and a total of at most 64 MiB (67,108,864 bytes). For example,
                // two items of 40 MB each total 80 MB and use the GetIStream path.
                for (int i = 0; i < _copyAndPasteList.Length; i++)
                {
                    if (!(_copyAndPasteList[i] is IActionItem))
                    {
                        isShellStream = false;
                        break;
                    }

                    var actionItem = _copyAndPasteList[i] as IActionItem;
                    if (actionItem.Size < 0)
                    {
                        isShellStream = false;
                        break;
                    }

                    ttlFileSize += actionItem.Size;
                }

                if (ttlFileSize > 64 * 1024 * 1024)
                {
                    isShellStream = false;
                }

                for (int i = 0; i < _copyAndPasteList.Length; i++)
                {
                    BaseItem copyItem = _copyAndPasteList[i];

                    // Step 1: Extract file names
                    string fileName;
                    long? fileSize = null;
                    DateTime? lastWriteTime = null;
                    // Versions use the file name with version; files use their name and the
                    // modified time, or the created time when there is none.
                    if (_copyAndPasteList[i] is VersionItem)
                    {
                        VersionItem vi = (VersionItem)_copyAndPasteList[i];

                        fileName = vi.FileNameWithVersion;
                        fileSize = vi.Size;
                        lastWriteTime = vi.Date;
                    }
                    else if (_copyAndPasteList[i] is FileItem)
                    {
                        FileItem vi = (FileItem)_copyAndPasteList[i];

                        fileName = vi.Name;
                        if (vi.DataInfo != null)
                        {
                            fileSize = vi.DataInfo.Size;
                            if (vi.DataInfo.Modified != null)
                                lastWriteTime = vi.DataInfo.Modified;
                            else
                                lastWriteTime = vi.DataInfo.Created;
                        }
                    }
                    else if(_copyAndPasteList[i] is SearchGridItem)
                    {
                        SearchGridItem vi = _copyAndPasteList[i] as SearchGridItem;
                        fileName = vi.FileName;
                        fileSize = vi.Size;
                        if (vi.ModifiedOn != null)
                            lastWriteTime = vi.ModifiedOn;
                        else
                            lastWriteTime = vi.CreatedOn;
                    }
                    else if (_copyAndPasteList[i] is FileAttachmentItemBase)
                    {
                        var attInfo = _copyAndPasteList[i] as FileAttachmentItemBase;
                        fileName = attInfo.FileName;
                        fileSize = attInfo.Size;
                        lastWriteTime = attInfo.Modified;
                    }
                    else
                    {
                        fileName = _copyAndPasteList[i].Name;
                    }

                    if (lastWriteTime != null)
                    {
                        // The file descriptor expects UTC.
                        lastWriteTime = lastWriteTime.Value.ToUniversalTime();
                    }

                    // A missing time and DateTime.MinValue both leave the change time empty.
                    fdl[i] = new VirtualFileDataObject.FileDescriptor()
                    {
                        Name = fileName,
                        Length = fileSize,
                        ChangeTimeUtc = lastWriteTime == null ? null :
                            lastWriteTime == DateTime.MinValue ? null : lastWriteTime,
                    };

                    // Step 2: Specify stream handle
                    if (isShellStream)
                    {
                        // Support native file system target
                        fdl[i].CopyToStream = (Stream stream) =>
                        {
                            // We are in a different thread without ownership to UI components
                            // Connect to downloads to server
                            // Start downloads (Send progress display to FSV window)
                            Stream copiedStream = stream;
                            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                            ProgressWrapper.RunBackgroundJob(
                               Helper.GetProgress(FileSystemView.Window),
                                FileSystemView.Window,
                                (ppw) =>
                                {
                                    try
                                    {
                                        BgJobs.ExtractToStream(ppw, copyItem, copiedStream);
                                        tcs.SetResult(true);
                                    }
                                    catch (Exception e)
                                    {
                                        tcs.SetException(e);
                                        return;
                                    }
                                });

                            // Start download and hold stream until finished. It should be released after VirtualFileDataObject pasted it.
                            tcs.Task.Wait();
                        };
                    }
                    else
                    {
                        // Custom VFDO fails with large streams (>= 64 MB). So we need to wait until the stream is copied. 
                        // Just make the VFDO synchronously. That way no such problems happen.
                        fdl[i].GetIStream = () =>
                        {
                            // We are in a different thread without ownership to UI components
                            // Create new pipe stream
                            var pipeStream = new PipeStream();

                            // Connect to downloads to server
                            // Start downloads (Send progress display to FSV window)
                            ProgressWrapper.RunBackgroundJob(
                               Helper.GetProgress(FileSystemView.Window),
                                FileSystemView.Window,
                                (ppw) =>
                                {
                                    BgJobs.ExtractToStream(ppw, copyItem, pipeStream);
                                });

                            lock (streamList)
                            {
                                streamList.Add(pipeStream);
                            }

                            return new StreamWrapper(pipeStream, fileSize.HasValue ? fileSize.Value : 0);
                        };
                    }
                }

                // Supports a drag and drop/paste operation to other applications.
                vfdo.SetData((short)DataFormats.GetFormat("FileNameW").Id, new byte[0]);
                vfdo.SetData(fdl);
            }

            // Puts the data object on the Windows clipboard; pasting into other applications then
            // triggers the callbacks set above.
            Clipboard.SetDataObject(vfdo);

            if (!wasPasted)
            {
                // This will only be accurate if the local clipboard performs a synchronous
                // paste:
                lock (streamList)
                {
                    foreach (Stream stream in streamList)
                        stream.Close();
                }
            }
            #endregion Setup data object
        }

        /// <summary>
        /// Called when data-paste is activated.
        /// </summary>
        /// <param name="sender">Handle to sender window.</param>
        /// <param name="data">Handle to data object.</param>
        public void PasteData(object sender, IDataObject data)
        {
            // Check selected item (paste target)
            BaseItem selectedItem;
            // Same target checks as CanPasteData except for the connection state; ActionPaste
            // calls CanPasteData first.
            List<BaseItem> selectedItems;
            if (!FileSystemView.GetSelectedItem(sender, true, out selectedItem, out selectedItems))
            {
                return;
            }

            if (selectedItem == null)
            {
                return;
            }

            if (selectedItem is VirtualFolderItem)
            {
                return;
            }

            if (data.GetDataPresent(_guidName + _clipboardGuid.ToString()))
            {
                // Clipboard already checked. Paste!

                if (_copyAndPasteList == null || _copyAndPasteList.Length == 0)
                {
                    // The list can be gone while the format remains, for example after a cut has
                    // already been pasted once.
                    return;
                }

                List<BaseItem> cutList = new List<BaseItem>();
                List<BaseItem> copyList = new List<BaseItem>();

                // Determine copy-mode
                bool isCopy = !_isCutAndPaste;

                // A cut pasted to another connection can only copy, so the user must confirm
                // first; any answer but Yes cancels the paste.
                if (_isCutAndPaste && _copyAndPasteList.Any(a => a.Connection != selectedItem.Connection))
                {
                    // Cut and paste to other connection.
                    if (Message.Question(FileSystemView.Window, tr._("Cut and paste to another connection, will create a copy. Do you want to continue?")) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    isCopy = true;
                }

                // Split between items that work with cut and copy
                foreach (BaseItem item in _copyAndPasteList)
                {
                    // Versions always go to the copy list, even in a move, matching the rule in
                    // CanPasteData.
                    if (item is VersionItem || isCopy)
                    {
                        copyList.Add(item);
                    }
                    else
                    {
                        cutList.Add(item);
                    }
                }

                // AutoselectNodes is cleared here and handed to the job, which fills it with the
                // nodes to select afterwards.
                FileSystemView.MainWindowActivate();
                FileSystemView.AutoselectNodes.Clear();
                FileSystemView.ClearSelection();

                if (isCopy)
                {
                    // A copy runs through RunJob; a move runs as a background job with the view's
                    // progress display.
                    ProgressWrapper.RunJob(FileSystemView.Window, tr._("Copying..."),
                        (ppw) =>
                        {
                            BgJobs.CopyItems(ppw, selectedItem, copyList, FileSystemView.AutoselectNodes, FileSystemEditOptions.Operation);
                        });
                }
                else
                {
                    ProgressWrapper.RunBackgroundJob(Helper.GetProgress(FileSystemView.Window), FileSystemView.Window,
                        (ppw) =>
                        {
                            BgJobs.MoveCopyItems(ppw, selectedItem, cutList, copyList, FileSystemView.AutoselectNodes, FileSystemEditOptions.Operation);
                        });
                }

                // Clean up
                if (_isCutAndPaste)
                {
                    // Mark items
                    if (_isCutAndPaste && _copyAndPasteList != null)
                    {
                        foreach (var item in _copyAndPasteList)
                        {
                            item.IsCopyAndPasteCut = false;
                        }
                    }

                    _copyAndPasteList = null;
                }
            }
            else
            {
                // Outlook DataFile causes problems with NTFS copy on Windows 7.
                if (data.GetDataPresent("FileGroupDescriptorW") || data.GetDataPresent("FileGroupDescriptor"))
                {
                    // Import of outlook mails.
                    // Check item instances.
                    OutlookDataObjectWpf eodo = new OutlookDataObjectWpf(data);
 
                    OutlookDataFile[] outlookFiles = null;
                    if (data.GetDataPresent("FileGroupDescriptor"))
                        outlookFiles = (OutlookDataFile[])eodo.GetData("FileGroupDescriptor");
                    else
                        outlookFiles = (OutlookDataFile[])eodo.GetData("FileGroupDescriptorW");

                    try
                    {
                        List<BgJobs.UploadFile> fileList = new List<BgJobs.UploadFile>();
                        for (int i = 0; i < outlookFiles.Length; i++)
                        {
                            BgJobs.UploadFile uf = new BgJobs.UploadFile();

                            // A copy of the loop counter is captured so each stream lambda reads
                            // its own mail, not the final index.
                            int index = i;

                            uf.FullPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(outlookFiles[i].FileName.Trim()));
                            // HINT: DataObject always provides a reference to the main app thread (no temp thread access while providing data)
                            System.Windows.Threading.Dispatcher dis = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                            // Content is fetched later, during the upload, through the dispatcher
                            // captured here, so the data object is read on that dispatcher's
                            // thread.
                            uf.FileStream = () => {
                                Stream ret = null;
                                dis.Invoke(() =>
                                {
                                    ret = eodo.GetData("FileContents", index, outlookFiles[index]);
                                });
                                return ret;
                            };
                            uf.IsTempPath = true;
                            uf.Created = outlookFiles[i].CreationTime;
                            uf.Modified = outlookFiles[i].LastWriteTime;
                            // Descriptor values are copied as they are, with the size cast to long
                            // for the upload.
                            uf.Size = (long)outlookFiles[i].Size;
                            uf.Options = FileSystemEditOptions.Operation;  // No Metadata dialog for *.InsertFile calls.
                            fileList.Add(uf);
                        }

                        FileSystemView.AutoselectNodes.Clear();
                        FileSystemView.ClearSelection();

                        ProgressWrapper.RunJob(FileSystemView.Window,
                            tr._("Processing {0} Outlook mail(s)", fileList.Count),
                                (ppw) => {
                                    BgJobs.UploadFiles(ppw, selectedItem, fileList.ToArray(),
                                        BgJobs.UploadFlags.None,
                                        FileSystemView.AutoselectNodes);
                                },
                            ProgressWindow.Options.ShowUploadDetails |
                                ProgressWindow.Options.ShowUploadMetadata);
                    }
                    // hide any exceptions. Accessing the contensts can cause errors (broken mails) and
                    // throwing errors from a WndProc-handler function can cause the debugger to crash.
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }

                    // When Outlook files were found the paste ends here; otherwise the FileDrop
                    // check below still runs.
                    if (outlookFiles != null && outlookFiles.Length > 0)
                        return;
                }

                if (data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Standard paste from filesystem (any application)
                    string[] pastedFiles = (string[])data.GetData(DataFormats.FileDrop);
                    if (pastedFiles == null || pastedFiles.Length == 0)
                    {
                        // Haven't got any files
                        return;
                    }

                    // A single missing path shows an error and cancels the whole paste before any
                    // upload starts.
                    foreach (string pastedFile in pastedFiles)
                    {
                        if (!File.Exists(pastedFile) && !Directory.Exists(pastedFile))
                        {
                            Message.ErrorBox(FileSystemView.Window, tr._("Pasted file '{0}', does not exist.", pastedFile));
                            return;
                        }
                    }

                    FileSystemView.AutoselectNodes.Clear();
                    FileSystemView.ClearSelection();

                    BgJobs.UploadFile[] fileList = new BgJobs.UploadFile[pastedFiles.Length];
                    for (int i = 0; i < pastedFiles.Length; i++)
                    {
                        fileList[i] = new BgJobs.UploadFile();
                        fileList[i].FullPath = pastedFiles[i];
                        fileList[i].Options = FileSystemEditOptions.Operation;  // No Metadata dialog for *.InsertFile calls.
                        // Size and times are filled in only when they can be read; errors are
                        // logged and the upload checks the file itself.
                        try
                        {
                            // Check file preconditions. Upload will check this itself.
                            FileInfo fi = new FileInfo(pastedFiles[i]);
                            if (fi.Exists)
                            {
                                fileList[i].Size = fi.Length;
                                fileList[i].Created = fi.CreationTime;
                                fileList[i].Modified = fi.LastWriteTime;
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                        }
                    }

                    ProgressWrapper.RunJob(FileSystemView.Window,
                        tr._("Processing {0} file(s)", fileList.Length),
                            (ppw) => {
                                BgJobs.UploadFiles(ppw, selectedItem, fileList,
                                    BgJobs.UploadFlags.None,
                                    FileSystemView.AutoselectNodes);
                            },
                        ProgressWindow.Options.ShowUploadDetails |
                            ProgressWindow.Options.ShowUploadMetadata);
                }
            }
            return;
        }

        #endregion

        public static bool IsCopyAndPasteCut(BaseItem item)
        {
            // Reports true only while a cut is pending and the item is one of the cut items;
            // copies never mark items.
            if (_isCutAndPaste)
            {
                return _copyAndPasteList?.Contains(item) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Gets or creates a toolbar action for the given id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="create">Create and return a new action.</param>
        /// <param name="update">Updates an existing action.
        /// The return value is discard when updating.</param>
        /// <returns></returns>
        public IToolbarAction GetOrCreateToolbarAction(string id,
            Func<FileSystemViewHelper, IToolbarAction> create,
            Action<IToolbarAction> update = null)
        {
            // create is called only the first time an id is asked for on this instance; update
            // runs on every call, including that first one.
            if (!_toolbarActions.ContainsKey(id))
            {
                _toolbarActions[id] = create(this);
            }

            var action = _toolbarActions[id];
            if (update != null)
            {
                update(action);
            }

            return action;
        }
    }
}
