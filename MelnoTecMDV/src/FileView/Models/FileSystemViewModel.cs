/*
 * Coordinates a file browser window: a folder tree, a file list or a plug-in content view, a
 * preview pane, a navigation bar with back, forward and up history, and per-folder column layouts.
 * Changing SelectedPath drives most of the flow: UpdateSelection picks the folder, builds a
 * FileViewModel or shows the folder's own view control, and records the step in the back list.
 * Connection events (session lost or renewed, access denied, cache drops, item notifications)
 * arrive on any thread and are marshalled to the window before they touch selection or history.
 * Column layouts merge a local per-user UI state with a state stored on the server folder, ranked
 * by LastMajorChange and MinorChanges.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using TorroNix.Collections;
using TorroNix.SystemItems;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using DelayedExecutionExtension = DevExpress.Data.DelayedExecutionExtension;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// ViewModel für die Dateiansicht.
    /// </summary>
    internal class FileSystemViewModel : ViewModelBase, IFileSystemView, IFileSystemPreviewView, IFileViewParent, IDisposable
    {
        #region Fields
        /// <summary>
        /// Toolbar buttons and the path display are built once in the constructor and kept so their
        /// commands and DisplayPath can be updated later.
        /// </summary>
        FSToolbarAction m_navPrev;
        FSToolbarAction m_navNext;
        FSToolbarAction m_navUp;
        PathDisplayModel m_pathItem;
        /// <summary>
        /// When set, selection and path changes are debounced by 500 ms instead of being handled at
        /// once.
        /// </summary>
        bool m_delayedSelection;
        /// <summary>
        /// Re-entry guard for Connection_FolderAccessDenied, so a second denial arriving while one
        /// is being handled is dropped.
        /// </summary>
        bool m_inAcessDenied;
        /// <summary>
        /// Upper bound on the back list; AddToForewardBackward drops the oldest entries beyond it.
        /// </summary>
        const int MaxHistory = 20;
        /// <summary>
        /// Minimum spacing in milliseconds between two throttled refreshes in
        /// DoUpdateAdditionalViews.
        /// </summary>
        const int ReloadInterval = 1000;
        /// <summary>
        /// True while a throttled refresh task is queued; read and set under lock(this).
        /// </summary>
        bool m_inReload;
        DateTime m_lastReload;
        bool disposedValue;
        FilePreviewModel m_filePreview;
        /// <summary>
        /// These three objects serve only as keys for DelayedExecutionExtension, so each kind of
        /// delayed action replaces only its own pending call.
        /// </summary>
        object m_fileActionDelay = new object();
        object m_folderActionDelay = new object();
        object m_cacheDropDelay = new object();
        /// <summary>
        /// Cleared while a lost session is handled so UpdateSelection does not start a silent
        /// reconnect during that time.
        /// </summary>
        bool m_reconnectSelection = true;
        /// <summary>
        /// Navigation history as weak references, so history does not keep items alive. The last
        /// entry of m_backList is the current location and entries after it live in m_forwardList,
        /// newest last.
        /// </summary>
        LinkedList<WeakReference<BaseItem>> m_backList = new LinkedList<WeakReference<BaseItem>>();
        LinkedList<WeakReference<BaseItem>> m_forwardList = new LinkedList<WeakReference<BaseItem>>();
        /// <summary>
        /// Completed by FSViewLoaded; GotoPath waits on it so navigation requests made before the
        /// view control exists are not lost.
        /// </summary>
        TaskCompletionSource<bool> m_loadedTcs = new TaskCompletionSource<bool>();
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Sets up the tree model, the navigation toolbar and the connection event subscriptions.
        /// Each subscription made here is undone in Dispose(bool), so both lists must be changed
        /// together.
        /// </summary>
        public FileSystemViewModel(IParentWindowEx pwin, BaseItem rootItem, bool allowNoFolderSelection)
        {
            Window = pwin;
            FocussedElement = ItemVisibility.None;

            // The tree model reports its action changes back through FileViewUpdateActions and
            // gets this object as parent for navigation.
            FolderViewModel = new FolderViewModel(pwin, rootItem) { AllowNoSelection = allowNoFolderSelection };
            FolderViewModel.UpdateActions += FileViewUpdateActions;
            FolderViewModel.ParentFileSystemView = this;

            // Property changes on selected items refresh actions and schedule a throttled preview
            // and status bar refresh.
            SelectedFiles.ItemPropertyChanged += SelectedFiles_ItemPropertyChanged;

            m_navPrev = new FSToolbarAction();
            m_navPrev.Mode = DisplayMode.IconOnly;
            m_navPrev.IsEnabled = true;
            m_navPrev.IsVisible = true;
            m_navPrev.IconName = "";
            m_navPrev.ToolTip = tr._("");
            m_navPrev.Command = new DelegateCommand(MoveBackward, CanMoveBackward);

            m_navNext = new FSToolbarAction();
            m_navNext.Mode = DisplayMode.IconOnly;
            m_navNext.IsEnabled = true;
            m_navNext.IsVisible = true;
            m_navNext.IconName = "";
            m_navNext.ToolTip = tr._("");
            m_navNext.Command = new DelegateCommand(MoveForward, CanMoveForward);

            m_navUp = new FSToolbarAction();
            m_navUp.Mode = DisplayMode.IconOnly;
            m_navUp.IsEnabled = true;
            m_navUp.IsVisible = true;
            m_navUp.IconName = "";
            m_navUp.ToolTip = tr._("");
            // Up goes to the second-to-last path entry. For a path [root, A, B] it goes to A; the
            // can-execute check keeps a one-entry path from indexing at -1.
            m_navUp.Command = new DelegateCommand(() =>
            {
                FileSystemView.TryGotoFolder(SelectedPath[SelectedPath.Length - 2]);
            }, () => SelectedPath?.Length > 1);

            m_pathItem = new PathDisplayModel(this);
            m_pathItem.ContentTemplate = FileViewMenuActions.Resources[""] as DataTemplate;

            // Toolbar order: back, forward, separator, path display, up.
            NavigationToolbarItems.Add(m_navPrev);
            NavigationToolbarItems.Add(m_navNext);
            NavigationToolbarItems.Add(new FSToolbarAction() { IsSeparator = true });
            NavigationToolbarItems.Add(m_pathItem);
            NavigationToolbarItems.Add(m_navUp);

            // A null source subscribes to the static connection events; the weak manager keeps
            // this view model from being held alive by them.
            WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.AddHandler(null, nameof(SystemConnection.RootItemAdded), SystemConnection_RootItemAdded);
            WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.AddHandler(null, nameof(SystemConnection.RootItemRemoved), SystemConnection_RootItemRemoved);

            // Connections that exist already are subscribed here; ones added later are picked up
            // in SystemConnection_RootItemAdded.
            foreach (var conn in SystemConnection.Connections)
            {
                conn.SessionLost += ServerSessionLost;
                conn.NewSession += ServerNewSession;
                conn.ItemNotifications += ItemNotifications;
                conn.FolderAccessDenied += Connection_FolderAccessDenied;
                conn.CachesDropped += Connection_CachesDropped;
                conn.DiskQuotaInformation += Connection_DiskQuotaNotification;
            }

            // Default share of the width given to the tree; RestoreState may replace it.
            TreeContentFactor = 0.33;
        }
        #endregion // Constructor

        #region SelectionChanged
        /// <summary>
        /// Bound as a command to the view's selection change. Actions are updated at once; the
        /// preview and status bar either wait 500 ms in delayed mode, restarting on each new
        /// change, or run at Background dispatcher priority after cancelling any pending delayed
        /// refresh.
        /// </summary>
        [Command]
        public void OnSelectionChanged()
        {
            FileViewUpdateActions(this, EventArgs.Empty);

            if (m_delayedSelection)
            {
                DelayedExecutionExtension.DelayedExecute(m_fileActionDelay, 500, () =>
                    {
                        UpdateAdditionalViews();
                    });
                return;
            }

            DelayedExecutionExtension.RemoveDelayedExecute(m_fileActionDelay);
            HelperService?.ThreadDispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateAdditionalViews();
                }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Changed properties of a selected item can change allowed actions and preview, so both
        /// are refreshed, the latter throttled.
        /// </summary>
        void SelectedFiles_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            FileViewUpdateActions(sender, EventArgs.Empty);
            DoUpdateAdditionalViews();
        }

        /// <summary>
        /// Throttles preview and status bar refreshes to at most one per ReloadInterval. Only one
        /// background task is queued at a time; while one is pending, further calls are ignored. If
        /// the last refresh ran 300 ms ago, the task sleeps 700 ms before posting
        /// UpdateAdditionalViews to the window thread.
        /// </summary>
        void DoUpdateAdditionalViews()
        {
            Action reload = () =>
            {
                var elapsed = DateTime.Now - m_lastReload;
                if (elapsed.TotalMilliseconds < ReloadInterval)
                {
                    Thread.Sleep(ReloadInterval - (int)elapsed.TotalMilliseconds);
                }

                // The flag is cleared before posting, so a change that arrives after this point
                // queues a new refresh instead of being lost.
                m_lastReload = DateTime.Now;
                m_inReload = false;

                Window.InvokeAsync(() => UpdateAdditionalViews());
            };

            // The check and the set of m_inReload must happen together, otherwise two callers
            // could both start a task.
            lock (this)
            {
                if (!m_inReload)
                {
                    m_inReload = true;
                    Task.Run(reload);
                }
            }
        }
        #endregion // SelectionChanged

        #region Dispose
        /// <summary>
        /// Only managed cleanup runs, and only once; disposedValue blocks a second run. It removes
        /// every handler attached in the constructor and in SystemConnection_RootItemAdded, clears
        /// the selection and drops the tree model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Setting SelectedFolder to null also removes its PropertyChanged handler in
                    // the setter.
                    if (SelectedFolder != null)
                        SelectedFolder = null;

                    if (SelectedFiles != null)
                    {
                        SelectedFiles.ItemPropertyChanged -= SelectedFiles_ItemPropertyChanged;
                        SelectedFiles.Clear();
                    }

                    FolderViewModel.UpdateActions -= FileViewUpdateActions;
                    FolderViewModel = null;
                    WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.RemoveHandler(null, nameof(SystemConnection.RootItemAdded), SystemConnection_RootItemAdded);
                    WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.RemoveHandler(null, nameof(SystemConnection.RootItemRemoved), SystemConnection_RootItemRemoved);

                    foreach (var conn in SystemConnection.Connections)
                    {
                        conn.SessionLost -= ServerSessionLost;
                        conn.NewSession -= ServerNewSession;
                        conn.ItemNotifications -= ItemNotifications;
                        conn.FolderAccessDenied -= Connection_FolderAccessDenied;
                        conn.CachesDropped -= Connection_CachesDropped;
                        conn.DiskQuotaInformation -= Connection_DiskQuotaNotification;
                    }
                }
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" weiter oben ein.
            Dispose(true);
        }

        /// <summary>
        /// Keeps connection subscriptions in step with the connection list: a newly added root
        /// item's connection gets the same six handlers the constructor attaches to existing
        /// connections.
        /// </summary>
        void SystemConnection_RootItemAdded(object sender, DataEventArgs<BaseItem> e)
        {
            e.Data.Connection.SessionLost += ServerSessionLost;
            e.Data.Connection.NewSession += ServerNewSession;
            e.Data.Connection.ItemNotifications += ItemNotifications;
            e.Data.Connection.FolderAccessDenied += Connection_FolderAccessDenied;
            e.Data.Connection.CachesDropped += Connection_CachesDropped;
            e.Data.Connection.DiskQuotaInformation += Connection_DiskQuotaNotification;
        }

        /// <summary>
        /// Counterpart of SystemConnection_RootItemAdded, removing the six handlers from the
        /// removed root item's connection.
        /// </summary>
        void SystemConnection_RootItemRemoved(object sender, DataEventArgs<BaseItem> e)
        {
            e.Data.Connection.SessionLost -= ServerSessionLost;
            e.Data.Connection.NewSession -= ServerNewSession;
            e.Data.Connection.ItemNotifications -= ItemNotifications;
            e.Data.Connection.FolderAccessDenied -= Connection_FolderAccessDenied;
            e.Data.Connection.CachesDropped -= Connection_CachesDropped;
            e.Data.Connection.DiskQuotaInformation -= Connection_DiskQuotaNotification;
        }

        /// <summary>
        /// When a session ends, all history entries belonging to that connection, and any whose
        /// items were collected, are dropped from both lists, and the selection is cleared if it
        /// shows that connection. Off the window thread, it re-posts itself and returns; an
        /// ObjectDisposedException from a closed window is swallowed.
        /// </summary>
        void ServerSessionLost(object sender, SessionLostEventArgs e)
        {
            // Blocks reconnect attempts from UpdateSelection while the selection is being torn
            // down; restored at the end.
            m_reconnectSelection = false;

            if (Window.InvokeRequired)
            {
                try
                {
                    Window.InvokeAsync(() => ServerSessionLost(sender, e));
                }
                catch (ObjectDisposedException)
                { }

                return;
            }

            // Connection komplett aus der History entfernen - auch bei anderen Usern!
            foreach (var w in m_backList.ToArray())
            {
                BaseItem item;

                if (!w.TryGetTarget(out item))
                {
                    m_backList.Remove(w);
                }
                else if (item.Connection == sender)
                {
                    m_backList.Remove(w);
                }
            }

            foreach (var w in m_forwardList.ToArray())
            {
                BaseItem item;

                if (!w.TryGetTarget(out item))
                {
                    m_forwardList.Remove(w);
                }
                else if (item.Connection == sender)
                {
                    m_forwardList.Remove(w);
                }
            }

            // Clearing the selection only when the lost connection is the one shown keeps views of
            // other connections untouched.
            if (sender != null)
            {
                if (SelectedFolder?.Connection == sender)
                {
                    ClearSelection();
                }
            }

            m_reconnectSelection = true;
        }

        /// <summary>
        /// On a new session, the visible content of that connection is rebuilt with a forced new
        /// FileViewModel. If nothing is selected and the sender is a SystemConnection, its root
        /// item becomes the selection first, so a fresh login lands at the connection root. Finally
        /// the tree node of the selected folder is expanded.
        /// </summary>
        void ServerNewSession(object sender, EventArgs e)
        {
            if (Window.InvokeRequired)
            {
                Window.InvokeAsync(() => ServerNewSession(sender, e));
                return;
            }

            // Reload only, if current visible selection
            if (FileViewModel != null)
            {
                if (FileViewModel.RootItem.Connection == sender)
                {
                    UpdateSelection(true);
                }
            }
            else
            {
                if (SelectedFolder == null)
                {
                    var conn = sender as SystemConnection;
                    if (conn != null)
                    {
                        SelectedFolder = conn.RootItem;
                        SelectedPath = new BaseItem[] { SelectedFolder };
                    }
                }

                if (SelectedFolder?.Connection == sender)
                {
                    UpdateSelection(true);
                }
            }

            if(SelectedFolder?.Connection == sender)
            {
                FileSystemView?.ExpandNode(SelectedFolder);
            }
        }

        /// <summary>
        /// Shows an error for a folder that could not be read and steps back in history if that
        /// folder is the current one. No dialog appears while drag and drop is active or when the
        /// window is hidden or cannot take focus; the load failure is still reported to the view
        /// service in the latter case.
        /// </summary>
        void Connection_FolderAccessDenied(object sender, DataEventArgs<BaseItem> e)
        {
            if (Window.InvokeRequired)
            {
                Window.InvokeAsync(() => Connection_FolderAccessDenied(sender, e));
                return;
            }

            if (Helper.DnDActive)
                return;

            if (m_inAcessDenied)
                return;

            m_inAcessDenied = true;

            try
            {
                // An item whose id equals this fixed marker gets the connection-interrupted
                // message instead of the per-folder access message.
                if (e.Data.Id == "\0")
                {
                    if (Window.Visible && Window.CanFocus)
                        Message.ErrorBox(Window, tr._("Die Verbindung zum Server wurde unterbrochen."));
                }
                else
                {
                    if (Window.Visible && Window.CanFocus)
                        Message.ErrorBox(Window, tr._("Zugriff auf den Ordner '{0}' abgelehnt (es besteht kein Lese-Zugriff)!", e.Data.Name));
                }

                if (SelectedFolder == e.Data)
                {
                    this.MoveBackward();
                }

                // Reported even after MoveBackward, so the view can mark the failed node.
                FileSystemView?.LoadFailed(e.Data);
            }
            finally
            {
                // Reset in finally so an exception from a dialog or the view service does not
                // block all later notifications.
                m_inAcessDenied = false;
            }
        }

        /// <summary>
        /// A cache drop reloads the view if it shows the all-connections root or a folder of the
        /// dropping connection. The reload is posted to the window and passed through a delayed
        /// call keyed on m_cacheDropDelay, so several drops close together end in one reload.
        /// </summary>
        void Connection_CachesDropped(object sender, EventArgs e)
        {
            if (FolderViewModel.RootItem is SystemRootItem || FolderViewModel.RootItem.Connection == sender)
            {
                Window.InvokeAsync(() =>
                {
                    DelayedExecutionExtension.DelayedExecute(m_cacheDropDelay, () =>
                    {
                        FileSystemView.Reload();
                    });
                });
            }
        }

        /// <summary>
        /// Warns about disk quota on the window thread; both sizes are cast to ulong for
        /// formatting, and the connection's own warning text is appended as the fourth argument.
        /// </summary>
        private void Connection_DiskQuotaNotification(object sender, DMSDiskQuotaNotificationArgs e)
        {
            if (Window.InvokeRequired)
            {
                Window.InvokeAsync(() => Connection_DiskQuotaNotification(sender, e));
                return;
            }

            if (sender is SystemConnection conn)
            {
                Message.Warning(Window, tr._("Ihr freier Speicherplatz von {0} ist auf dem System '{2}' bis auf {1} gesunken!{3}",
                    UtilityFunctions.FormatSize((ulong)e.CurrentSize),
                    UtilityFunctions.FormatSize((ulong)e.DiskQuota),
                    conn.Name,
                    conn.ContentConnection.WarnTextDiskQuota));
            }

        }
        #endregion Dispose

        #region Properties
        /// <summary>
        /// Die auszuführenden Kommandos in der Navigationsleiste.
        /// </summary>
        public ObservableCollection<IToolbarItem> NavigationToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        /// <summary>
        /// Liste der aktuell selektierten Elemente in der Dateiauswahl.
        /// </summary>
        public ItemObservableCollection<BaseItem> SelectedFiles { get; } = new ItemObservableCollection<BaseItem>();

        /// <summary>
        /// Gibt an, ob in der Dateiansicht eine Mehrfachauswahl möglich ist.
        /// </summary>
        public bool MultiSelection { get; set; } = true;

        /// <summary>
        /// Gibt den im <see cref="FileSystemView"/>-Controller einstellbaren Zugriff zurück.
        /// </summary>
        public IFileSystemViewService FileSystemView
        {
            // Resolved on every access from the services attached to this view model, so it is
            // null until the view registers the service; callers use ?. for that reason.
            get { return GetService<IFileSystemViewService>(); }
        }

        /// <summary>
        /// Gibt den im <see cref="MelnoTec.Common.WPF.IHelperService"/>-Controller einstellbaren Zugriff zurück.
        /// </summary>
        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        /// <summary>
        /// Liste von Ressourcen, die automatisch als Selektion in der Baumansicht gesetzt werden sollen
        /// </summary>
        public IList<string> AutoselectNodes { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Das Elternfenster, in dem das Control diese Views angzeigt wird.
        /// </summary>
        public IParentWindowEx Window { get; }
        IParentWindow IFileSystemView.Window { get { return Window; } }
        IParentWindow IFileViewParent.Window { get { return Window; } }

        /// <summary>
        /// Gibt den Controller zur Anzeige eines Ladebalkens zurück.
        /// </summary>
        public virtual IExtProgressStatus Progress
        {
            // The base view has no progress display; derived views may override it.
            get { return null; }
        }

        /// <summary>
        /// Gibt an, ob das Control des <see cref="ContentView"/> den Fokus hat.
        /// </summary>
        public bool ContentViewIsKeyFocussed
        {
            get { return GetValue<bool>(); }
            // A focus change can change which element actions apply to, so actions are recomputed
            // only when the value really changes.
            set
            {
                if (SetValue(value))
                {
                    FileViewUpdateActions(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Das Control, das im rechten Bereich des Hauptfensters angezeigt wird.
        /// </summary>
        public IViewControlWrapper ContentView
        {
            // Swapping the content view moves the SelectionChanged and PropertyChanged handlers
            // from the old view to the new one and calls Detached and Attached around the swap.
            // Exceptions from either view are logged and swallowed so a faulty plug-in view cannot
            // break the switch.
            get { return GetValue<IViewControlWrapper>(); }
            set
            {
                var oldView = ContentView;
                if (SetValue(value))
                {
                    if (oldView != null)
                    {
                        try
                        {
                            oldView.SelectionChanged -= ViewControlSelectionChanged;
                            oldView.PropertyChanged -= ViewControlWrapper_PropertyChanged;
                            oldView.Detached();
                        }
                        catch(Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }

                    if (value != null)
                    {
                        try
                        {
                            // The preview stays visible only if the view declares the FilePreview
                            // flag; ViewControlWrapper_PropertyChanged keeps this in step later.
                            HidePreview = !value.ViewProperties.HasFlag(ViewProperties.FilePreview);
                            value.SelectionChanged += ViewControlSelectionChanged;
                            value.PropertyChanged += ViewControlWrapper_PropertyChanged;

                            value.Attached();
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    else
                    {
                        // Reset Preview
                        HidePreview = false;

                        UpdateAdditionalViews();
                    }
                }
            }
        }

        /// <summary>
        /// Gibt den Controller für die Vorschau von Elemntinformationen zurück.
        /// </summary>
        public IPreviewControllerInt PreviewController
        {
            get { return GetValue<IPreviewControllerInt>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gibt an, ob die Vorschau ausgeblendet werden soll.
        /// </summary>
        public bool HidePreview
        {
            get { return GetValue<bool>(); }
            set
            {
                // PreviewMode depends on this flag, so bindings to it are told as well.
                if(SetValue(value))
                {
                    RaisePropertiesChanged(nameof(PreviewMode));
                }
            }
        }

        /// <summary>
        /// Gibt den aktuelle Vorschau-Status zurück
        /// </summary>
        public PreviewMode PreviewMode
        {
            // Combines three inputs: None without a controller or while hidden, otherwise the
            // chosen window mode.
            get 
            {
                if (PreviewController == null)
                    return PreviewMode.None;

                if (HidePreview)
                    return PreviewMode.None;

                return PreviewWindowMode;
            }
        }

        /// <summary>
        /// Gibt an, ob eine Vorschau möglich ist
        /// </summary>
        public bool PreviewAvailable
        {
            get
            {
                return PreviewController != null && !HidePreview;
            }
        }

        /// <summary>
        /// Gibt die Anzeigeform der Vorschau an
        /// </summary>
        public PreviewMode PreviewWindowMode
        {
            get { return GetValue<PreviewMode>(); }
            // The preview is rebuilt only when switching from None to a visible mode, since
            // nothing was kept up to date while it was off; switching between Vertical and
            // Horizontal keeps the existing preview.
            set
            {
                var oldMode = GetValue<PreviewMode>() == PreviewMode.None;
                if(SetValue(value))
                {
                    if(oldMode && value != PreviewMode.None)
                    {
                        UpdatePreview();
                    }
                    RaisePropertiesChanged(nameof(PreviewMode));
                }
            }
        }
        #endregion // Properties

        #region ViewControlWrapper
        /// <summary>
        /// Lets a content view turn the preview on or off while it is attached by changing its
        /// ViewProperties.
        /// </summary>
        void ViewControlWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ContentView != null)
            {
                if (e.PropertyName == nameof(IViewControlWrapper.ViewProperties))
                {
                    HidePreview = !ContentView.ViewProperties.HasFlag(ViewProperties.FilePreview);
                }
            }
        }
        #endregion // ViewControlWrapper

        #region ViewControlSelectionChanged
        /// <summary>
        /// Builds the preview pane from a content view's selection. Only the first selected item's
        /// selection infos are used; a second item marks the selection as multiple and stops the
        /// scan. Existing preview collections are reused by FieldName, new ones are created for
        /// unknown fields, and collections no longer used are disposed at the end. Actions are
        /// refreshed asynchronously either way.
        /// </summary>
        void ViewControlSelectionChanged(object sender, EventArgs e)
        {
            if (ContentView != null && PreviewController != null)
            {
                bool first = false;
                var sel = ContentView.GetSelection();
                var selInfos = new List<ISelectionInfo>();

                bool onlyOneItemSelected = true;
                if (sel != null)
                {
                    foreach (var s in sel)
                    {
                        // first becomes true on the first item; meeting it already set means a
                        // second item exists.
                        if (first)
                        {
                            onlyOneItemSelected = false;
                            break;
                        }
                        first = true;

                        if (s.SelectionInfo != null)
                        {
                            foreach (var si in s.SelectionInfo)
                            {
                                if (si is IFileSelectionInfo)
                                    selInfos.Add(si);
                                else if (si is IFolderSelectionInfo)
                                    selInfos.Add(si);
                                else if (si is IUriSelectionInfo)
                                    selInfos.Add(si);
                                
                            }
                        }
                    }
                }

                // Without access to the preview control's dispatcher the previews are only
                // cleared; the collections are touched only on the right thread.
                if(!PreviewController.Control.CheckAccess())
                {
                    PreviewController.ClearPreviews();
                }
                else
                {
                    // Start with all current collections as candidates for removal; each reused
                    // one is taken out below, the rest are disposed after the loop.
                    var itemsToRemove = PreviewController.PreviewItems?.ToList() ?? new List<IPreviewItemCollection>();
                    PreviewController.PreviewItems.Clear();

                    if (!HidePreview && onlyOneItemSelected && selInfos.Count > 0)
                    {
                        // Tab headers are forced only when more than one preview is shown, e.g.
                        // two file fields of one item.
                        PreviewController.AlwaysShowDocumentTabHeader = selInfos.Count > 1;

                        foreach (var si in selInfos)
                        {
                            if (si is IFileSelectionInfo fileInfo1)
                            {
                                if (!string.IsNullOrEmpty(fileInfo1.Link))
                                {
                                    // Reusing the collection with the same field name keeps its
                                    // preview control instead of building a new one.
                                    var coll = itemsToRemove.FirstOrDefault(t => t.Name == si.FieldName);
                                    if (coll == null)
                                    {
                                        var prev = PreviewController.CreateFilePreview(si.FieldName);
                                        coll = PreviewController.GetPreviewCollection(si.FieldName);

                                        coll.Items.Add(prev);
                                    }
                                    else
                                    {
                                        itemsToRemove.Remove(coll);
                                    }

                                    if (coll.Items?.Any() == true)
                                        coll.Items.First().ShowPreview(new PreviewInformation(fileInfo1.Link));

                                    PreviewController.PreviewItems.Add(coll);
                                }
                            }
                            else if (si is IFolderSelectionInfo folderInfo1)
                            {
                                if (!string.IsNullOrEmpty(folderInfo1.Link))
                                {
                                    var coll = itemsToRemove.FirstOrDefault(t => t.Name == si.FieldName);
                                    if (coll == null)
                                    {
                                        var prev = PreviewController.CreateFolderPreview(si.FieldName);
                                        coll = PreviewController.GetPreviewCollection(si.FieldName);

                                        coll.Items.Add(prev);
                                    }
                                    else
                                    {
                                        itemsToRemove.Remove(coll);
                                    }

                                    if (coll.Items?.Any() == true)
                                        coll.Items.First().ShowPreview(new PreviewInformation(folderInfo1.Link));

                                    PreviewController.PreviewItems.Add(coll);
                                }
                            }
                            else if (si is IUriSelectionInfo uriInfo)
                            {
                                if (uriInfo.Uri != null)
                                {
                                    var coll = itemsToRemove.FirstOrDefault(t => t.Name == si.FieldName);
                                    if (coll == null)
                                    {
                                        var prev = PreviewController.CreateUriPreview(si.FieldName);
                                        coll = PreviewController.GetPreviewCollection(si.FieldName);

                                        coll.Items.Add(prev);
                                    }
                                    else
                                    {
                                        itemsToRemove.Remove(coll);
                                    }

                                    if (coll.Items?.Any() == true)
                                        coll.Items.First().ShowPreview(new PreviewInformation(uriInfo.Uri));

                                    PreviewController.PreviewItems.Add(coll);
                                }
                            }
                        }
                    }
                    else if (first)
                    {
                        PreviewController.InfoText = tr._("Es ist keine Vorschau bei einer Mehrfachauswahl verfügbar.");
                    }
                    else
                    {
                        PreviewController.InfoText = tr._("Bitte wählen Sie ein Element aus, um die Vorschau aufzurufen.");
                    }

                    foreach (var item in itemsToRemove)
                        item.Dispose();
                }
            }

            // Nur ein ASync Aufruf, weil gleich noch ein RaiseUpdate kommt
            Window.InvokeAsync(() => UpdateActions?.Invoke(this, EventArgs.Empty));
        }
        #endregion // ViewControlSelectionChanged

        #region FolderViewModel
        /// <summary>
        /// Das im Baum-Bereich des Hauptfensters angezeigte Ansichtsmodel.
        /// </summary>
        public FolderViewModel FolderViewModel
        {
            get { return GetValue<FolderViewModel>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Das im Dateibereich des Hauptfensters angezeigte Ansichtsmodel.
        /// </summary>
        public FileViewModel FileViewModel
        {
            get { return GetValue<FileViewModel>(); }
            set
            {
                // The old model's handler is removed before SetValue, and a handler is added
                // afterwards to whatever model is current, so assigning the same model again
                // leaves exactly one subscription.
                var oldFileview = FileViewModel;

                if(FileViewModel != null)
                {
                    FileViewModel.UpdateActions -= FileViewUpdateActions;
                }
                
                // Only a real change disposes the old model and resets the cached field columns
                // used by ItemNotifications; the old model is disposed after SetValue so bindings
                // never point at a disposed model.
                if (SetValue(value))
                {
                    // Reset to default view if new FileViewModel
                    m_lastFieldColumns = null;

                    oldFileview?.Dispose();
                }

                if (FileViewModel != null)
                {
                    // A new file model takes the multi-selection setting of this view.
                    FileViewModel.MultiSelection = MultiSelection;
                    FileViewModel.UpdateActions += FileViewUpdateActions;
                }

                UpdateStatusbar();
            }
        }
        #endregion FolderViewModel

        #region FileViewModelChanged
        /// <summary>
        /// Decides which pane actions apply to: the file list or content view if either has
        /// keyboard focus, else the tree if it has focus; with no focus the previous value stays.
        /// Then raises UpdateActions.
        /// </summary>
        void FileViewUpdateActions(object sender, EventArgs e)
        {
            if((FileViewModel?.IsKeyFocussed ?? false) || ContentViewIsKeyFocussed)
            {
                FocussedElement = ItemVisibility.ListView;
            }
            else if(FolderViewModel.IsKeyFocussed)
            {
                FocussedElement = ItemVisibility.TreeView;
            }

            UpdateActions?.Invoke(this, EventArgs.Empty);
        }

        public void OnUpdateActions()
        {
            FileViewUpdateActions(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gibt den aktuell im <see cref="FolderViewModel"/>-Bereich an.
        /// </summary>
        public BaseItem[] SelectedPath
        {
            get { return GetValue<BaseItem[]>(); }
            set
            {
                // Assigning an equal path does nothing. A new path clears the file model's pending
                // auto-selection and then updates the selection either at once or, in delayed
                // mode, after 500 ms, with any pending delayed update replaced.
                if (SetValue(value))
                {
                    FileViewModel?.AutoselectNodes?.Clear();

                    if (m_delayedSelection)
                    {
                        DelayedExecutionExtension.DelayedExecute(m_folderActionDelay, 500, () =>
                            {
                                UpdateSelection(false);
                            });
                    }
                    else
                    {
                        DelayedExecutionExtension.RemoveDelayedExecute(m_folderActionDelay);
                        UpdateSelection(false);
                    }
                }
            }
        }

        /// <summary>
        /// Zurücksetzung des Pfad auf den gerade geforderten Bereich.
        /// </summary>
        /// <param name="forceNewFileModel"><see langword="true"/>, dann muss ein neues FileModel immer erzeugt werden.</param>
        void UpdateSelection(bool forceNewFileModel)
        {
            // An empty or null path clears folder, file model, path text and content view
            // together.
            if (SelectedPath == null || SelectedPath.Length == 0)
            {
                SelectedFolder = null;
                FileViewModel = null;
                m_pathItem.DisplayPath = null;
                ContentView = null;
            }
            else
            {
                SelectedFolder = SelectedPath.Last();

                // Folders with their own view control show it in place of a file list, and the
                // path text shows only that folder's name.
                if (SelectedFolder.ShowViewControl)
                {
                    m_pathItem.DisplayPath = m_pathItem.Pathseparator + SelectedFolder.Name;

                    ContentView = SelectedFolder.ViewControl;
                    FileViewModel = null;
                }
                else
                {
                    ContentView = null;

                    // Auto-connect is silent and happens only when not connected, the last attempt
                    // did not fail and no session loss is being handled, so a failing server is
                    // not retried on every click.
                    if (!SelectedFolder.Connection.Connected && !SelectedFolder.Connection.LastConnectFailed && m_reconnectSelection)
                    {
                        SelectedFolder.Connection.Connect(Window, silent: true, noDefaultLogin: false, noErrorMessage: false);
                    }

                    // The path text is the separator followed by all names joined by the
                    // separator; for [Server, A] it reads separator, Server, separator, A.
                    m_pathItem.DisplayPath = m_pathItem.Pathseparator + string.Join(m_pathItem.Pathseparator, SelectedPath.Select(a => a.Name));

                    // A new file model is built only when forced or when the folder changed, so
                    // reselecting the same folder keeps the current list state.
                    if (forceNewFileModel || FileViewModel?.RootItem != SelectedFolder)
                    {
                        FileViewModel = new FileViewModel(this, SelectedFolder, FileViewFilter);
                    }
                }

                // Every successful selection is offered to the history; AddToForewardBackward
                // ignores it if it equals the current entry.
                AddToForewardBackward(SelectedPath.Select(a => a.Id).ToArray(), SelectedFolder);
            }

            UpdateStatusbar();
        }

        /// <summary>
        /// Das gerade angezeigte Element im <see cref="FileViewModel"/>-Bereich
        /// </summary>
        public virtual BaseItem SelectedFolder
        {
            // Moves the PropertyChanged subscription from the old folder to the new one so changes
            // of the shown folder refresh actions; the path display and OnSelectedFolderChanged
            // follow only on a real change.
            get { return GetValue<BaseItem>(); }
            set
            {
                var oldValue = SelectedFolder;
                if (SetValue(value))
                {
                    if (oldValue != null)
                        oldValue.PropertyChanged -= SelectedFolderPropertyChanged;

                    if (value != null)
                        value.PropertyChanged += SelectedFolderPropertyChanged;

                    m_pathItem.Item = SelectedFolder;

                    OnSelectedFolderChanged();
                }
            }
        }

        /// <summary>
        /// Hook for derived views, called after the folder and path display have been updated.
        /// </summary>
        protected virtual void OnSelectedFolderChanged()
        {

        }

        /// <summary>
        /// Posted to the window because folder properties may change on another thread.
        /// </summary>
        void SelectedFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Window.InvokeAsync(() => UpdateActions?.Invoke(this, EventArgs.Empty));
        }
        #endregion // FileViewModelChanged

        #region FocussedElement
        /// <summary>
        /// Das aktuell gerade aktive Element
        /// </summary>
        public ItemVisibility FocussedElement
        {
            get { return GetValue<ItemVisibility>(); }
            set { SetValue(value); }
        }
        #endregion // FocussedElement

        public event EventHandler UpdateActions;

        #region ClearSelection
        /// <summary>
        /// Clears selection in both the file list and the tree.
        /// </summary>
        public void ClearSelection()
        {
            FileViewModel?.ClearSelection();
            FolderViewModel?.ClearSelection();
        }
        #endregion // ClearSelection

        #region GetSelectedItem
        /// <summary>
        /// Ruft den aktuell ausgewählten Ordner oder eine Liste von Dateien ab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="folder">Der aktuell ausgewählte Ordner.</param>
        /// <param name="files">Die aktuell ausgewählten Dateien. </param>
        /// <returns><see langword="true"/>, wenn <see cref="FileViewModel"/> gefunden werden konnte.</returns>
        public bool GetSelectedItem(object sender, bool ignoreNoFocus, out BaseItem folder, out List<BaseItem> files)
        {
            folder = null;
            files = null;

            if (FileViewModel == null)
            {
                if (SelectedFolder != null)
                {
                    folder = SelectedFolder;
                    return true;
                }

                return false;
            }

            return FileViewModel.GetSelectedItem(sender, ignoreNoFocus, out folder, out files);
        }
        #endregion // GetSelectedItem

        #region MainWindowActivate
        /// <summary>
        /// Wird aufegrufen, wenn das Hauptfenster in den Vordergrund tritt.
        /// </summary>
        public virtual void MainWindowActivate()
        {
            // Nothing to do here
        }
        #endregion // MainWindowActivate

        #region RenameSelectedElement
        public void RenameSelectedElement(BaseItem item)
        {
            FileViewModel?.RenameSelectedElement(item);
        }
        #endregion // RenameSelectedElement

        #region Navigation
        /// <summary>
        /// Records a new location at the end of the back list unless it is already the current one
        /// (the same item, or the last entry is dead). A new location empties the forward list,
        /// drops dead references and trims to MaxHistory: with 21 entries the oldest is removed.
        /// </summary>
        void AddToForewardBackward(string[] path, BaseItem item)
        {
            BaseItem lastPath;

            // When MoveBackward or MoveForward navigate, the target is already the last entry, so
            // this check sees it as current and leaves the forward list intact.
            if(m_backList.Count == 0 || !m_backList.Last.Value.TryGetTarget(out lastPath) || item != lastPath)
            {
                m_backList.AddLast(new WeakReference<BaseItem>(item));

                foreach (var w in m_backList.Where(a => !a.TryGetTarget(out BaseItem ignore)).ToArray())
                {
                    m_backList.Remove(w);
                }

                while (m_backList.Count > MaxHistory)
                {
                    m_backList.RemoveFirst();
                }

                m_forwardList.Clear();
            }
        }

        /// <summary>
        /// Needs at least two entries, the current and one before it. The current entry goes to the
        /// forward list, then earlier entries are tried newest first until one can be opened or is
        /// an action item with a goto path; entries that fail are dropped. If all fail, the last
        /// forward entry is moved back so the current location stays in the list.
        /// </summary>
        public void MoveBackward()
        {
            if (m_backList.Count > 1)
            {
                foreach (var w in m_backList.Where(a => !a.TryGetTarget(out BaseItem ignore)).ToArray())
                {
                    m_backList.Remove(w);
                }

                m_forwardList.AddLast(m_backList.Last.Value);
                m_backList.RemoveLast();

                // Dead references are skipped too: the inner if fails and the entry is removed
                // like a failed one.
                while(m_backList.Count > 0)
                {
                    if (m_backList.Last.Value.TryGetTarget(out BaseItem item))
                    {
                        if (FileSystemView?.TryGotoFolder(item) == true)
                            break;

                        if (item is IActionItem ai)
                        {
                            FileSystemView?.GotoPath(ai.GotoPath);
                            break;
                        }
                    }
                    m_backList.RemoveLast();
                }

                if(m_backList.Count == 0)
                {
                    m_backList.AddLast(m_forwardList.Last.Value);
                    m_forwardList.RemoveLast();
                }
            }
        }

        public bool CanMoveBackward()
        {
			// Only the current entry in the list means there is nothing to go back to.
			return m_backList.Count > 1;
        }

        /// <summary>
        /// Each candidate is pushed onto the back list before navigating, so the resulting
        /// AddToForewardBackward sees it as current and does not clear the forward list. A
        /// candidate that cannot be opened is taken off the back list again and dropped; dead
        /// references are dropped without trying.
        /// </summary>
        public void MoveForward()
        {
            if(m_forwardList.Count > 0)
            {
                foreach (var w in m_forwardList.Where(a => !a.TryGetTarget(out BaseItem ignore)).ToArray())
                {
                    m_forwardList.Remove(w);
                }

                while (m_forwardList.Count > 0)
                {
                    if (m_forwardList.Last.Value.TryGetTarget(out BaseItem item))
                    {
                        m_backList.AddLast(m_forwardList.Last.Value);
                        m_forwardList.RemoveLast();

                        if (FileSystemView?.TryGotoFolder(item) == true)
                            break;

                        if (item is IActionItem ai)
                        {
                            FileSystemView?.GotoPath(ai.GotoPath);
                            break;
                        }
                        m_backList.RemoveLast();
                    }
                    else
                    {
                        m_forwardList.RemoveLast();
                    }
                }
            }
        }

        public bool CanMoveForward()
        {
            return m_forwardList.Count > 0;
        }
        #endregion // Navigation

        #region GotoPath
        /// <summary>
        /// Waits for FSViewLoaded, then runs the view service's GotoPath on the window thread; the
        /// two Unwrap calls flatten the nested tasks so the caller gets the found item. If the view
        /// service is absent, the inner call yields a null task.
        /// </summary>
        public virtual Task<BaseItem> GotoPath(GotoPath path)
        {
            return m_loadedTcs.Task.ContinueWith(_ =>
            {
                return Window.InvokeAsync(() => FileSystemView?.GotoPath(path)).Unwrap();
            }).Unwrap();
        }

        /// <summary>
        /// Tritt ein, wenn die entsprechende View-Control (SelectView) geladen wurde
        /// </summary>
        [Command]
        public void FSViewLoaded()
        {
            // TrySetResult makes repeated load events harmless.
            m_loadedTcs.TrySetResult(true);
        }
        #endregion // GotoPath

        #region AdditionalViews

        /// <summary>
        /// Created on first use with the controller current at that moment.
        /// </summary>
        FilePreviewModel FilePreviewModel
        {
            get
            {
                if (m_filePreview == null)
                {
                    m_filePreview = new FilePreviewModel(PreviewController);
                }
                return m_filePreview;
            }
        }

        /// <summary>
        /// Both parts read the current selection, so they are refreshed together.
        /// </summary>
        void UpdateAdditionalViews()
        {
            UpdatePreview();

            UpdateStatusbar();
        }

        protected void CreatePreview(BaseItem file)
        {
            if (PreviewMode != PreviewMode.None)
            {
                FilePreviewModel.CreatePreview(file);
            }
        }

        /// <summary>
        /// A single item gets its preview; no items or several give an empty preview.
        /// </summary>
        protected void CreatePreview(IEnumerable<BaseItem> files)
        {
            if (PreviewMode != PreviewMode.None)
            {
                if (files != null && files.Count() == 1)
                {
                    FilePreviewModel.CreatePreview(files.FirstOrDefault());
                }
                else
                {
                    FilePreviewModel.CreatePreview();
                }
            }
        }

        /// <summary>
        /// Only the selected files are passed; the folder result is ignored.
        /// </summary>
        protected void UpdatePreview()
        {
            if (PreviewMode != PreviewMode.None)
            {
                GetSelectedItem(this, true, out _, out var fileColl);
                FilePreviewModel.UpdatePreview(fileColl, null, null);
            }
        }

        /// <summary>
        /// Empty here; derived views fill the status bar.
        /// </summary>
        protected virtual void UpdateStatusbar()
        {
        }
        #endregion // AdditionalViews

        #region Filter
        /// <summary>
        /// Gibt die zu verwendenden Filterregeln an.
        /// </summary>
        public Func<BaseItem, bool> FileViewFilter
        {
            get { return GetValue<Func<BaseItem, bool>>(); }
            // Every assignment rebuilds the file model for the current folder, even if the filter
            // is unchanged, so the new filter applies at once.
            set
            {
                SetValue(value);

                //Refresh current
                if (SelectedFolder != null)
                    FileViewModel = new FileViewModel(this, SelectedFolder, value);
                else
                    FileViewModel = null;
            }
        }
        #endregion // Filter

        #region TreeContentFactor
        public double TreeContentFactor
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }
        #endregion // TreeContentFactor

        #region ContentPreviewFactor
        public double ContentPreviewFactor
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }
        #endregion // ContentPreviewFactor

        #region DelayedSelection
        /// <summary>
        /// Plain field access; the value only affects later selection changes, not ones already
        /// pending.
        /// </summary>
        public bool DelayedSelection
        {
            get { return m_delayedSelection; }
            set { 
                m_delayedSelection = value;
            }
        }
        #endregion // DelayedSelection

        #region LoadAndSaveState
        /// <summary>
        /// Factors are stored as integers in thousandths: 0.33 is stored as 330. The preview mode
        /// is stored as 0 for None, 1 for Vertical and 2 for anything else, and the content-preview
        /// factor is stored under the key of the current orientation, so each orientation keeps its
        /// own split.
        /// </summary>
        public virtual void SaveState(UIState state)
        {
            state.IntParameters[nameof(TreeContentFactor)] = (int)(TreeContentFactor * 1000);

            if (PreviewController != null)
            {
                if (PreviewWindowMode == PreviewMode.None)
                    state.IntParameters[nameof(PreviewWindowMode)] = 0;
                else if (PreviewWindowMode == PreviewMode.Vertical)
                    state.IntParameters[nameof(PreviewWindowMode)] = 1;
                else
                    state.IntParameters[nameof(PreviewWindowMode)] = 2;

                if (PreviewWindowMode == PreviewMode.Vertical)
                    state.IntParameters[nameof(PreviewMode.Vertical)] = (int)(ContentPreviewFactor * 1000);
                else
                    state.IntParameters[nameof(PreviewMode.Horizontal)] = (int)(ContentPreviewFactor * 1000);

                PreviewController.SaveState(state);
            }
        }

        /// <summary>
        /// Missing keys fall back to defaults: an older state holding only the InfoPaneFactor key
        /// gets 0.25 for the tree, a missing mode gives Horizontal, and a missing split gives 0.67.
        /// The stored mode number is cast straight to PreviewMode. The preview is then cleared and
        /// rebuilt for the current selection if the control is enabled.
        /// </summary>
        public virtual void RestoreState(UIState state)
        {
            if (state.IntParameters.ContainsKey(nameof(TreeContentFactor)))
                TreeContentFactor = state.IntParameters[nameof(TreeContentFactor)] / 1000.0;
            else if (state.IntParameters.ContainsKey("InfoPaneFactor")) // Old
                TreeContentFactor = 0.25;

            if (PreviewController != null)
            {
                // Setting PreviewWindowMode may itself rebuild the preview when it leaves None.
                var tempMode = (state.IntParameters.ContainsKey(nameof(PreviewWindowMode))) ? (PreviewMode)state.IntParameters[nameof(PreviewWindowMode)] : PreviewMode.Horizontal;

                PreviewWindowMode = tempMode;

                if (tempMode == PreviewMode.Vertical)
                {
                    if (state.IntParameters.ContainsKey(nameof(PreviewMode.Vertical)))
                        ContentPreviewFactor = state.IntParameters[nameof(PreviewMode.Vertical)] / 1000.0;
                    else
                        ContentPreviewFactor = 0.67;
                }
                else
                {
                    if (state.IntParameters.ContainsKey(nameof(PreviewMode.Horizontal)))
                        ContentPreviewFactor = state.IntParameters[nameof(PreviewMode.Horizontal)] / 1000.0;
                    else
                        ContentPreviewFactor = 0.67;
                }

                // UpdateActions is raised after the controller state is restored, so toolbar items
                // reflect the restored mode.
                PreviewController.RestoreState(state);
                UpdateActions?.Invoke(this, EventArgs.Empty);

                PreviewController.ClearPreviews();
                PreviewController.AlwaysShowDocumentTabHeader = false;

                if (PreviewController.Control.IsEnabled)
                {
                    if (GetSelectedItem(this, true, out _, out var selected))
                    {
                        CreatePreview(selected);
                    }
                }
            }

        }
        #endregion // LoadAndSaveState

        #region Column-Management
        public bool ConfigurableColumns
        {
            // Always true for this view.
            get { return true; }
        }

        /// <summary>
        /// Ermittle die aktuellen Konfigurations-Einstellungen der angezeigten Spalten
        /// <para>Dabei sind folgenden Prioritäten zu berücksitigen:</para>
        /// <para>Die UI-Einstellungen sollen amher den Einstellungen am Ordner berücksichtigt werden, ausser die haben
        ///    MinorChanges = true.</para>
        /// <para>MinorChanges (true) = die UI-Einstellungen sind kleinere Änderungen (Position / Breite),
        ///    die sollenten aber auf dem Server synchronisiert werden.</para>
        /// </summary>
        /// <param name="item">Das Element, für die die Konfigurations-Informationen gesetzt werden sollten</param>
        /// <param name="treeColumn">Die Baum-Spalten-Konfiguration</param>
        /// <param name="reset">Flag, das angibt, ob die UI-Einstellung qusamt Server-Einstellung</param>
        /// <returns></returns>
        public async Task<Tuple<FileViewCustomColumn[], ColumnStates>> GetCurrentColumnState(BaseItem item, FileViewSystemTreeColumn treeColumn, bool reset)
        {
            // Returns null when the item is null or its connection is offline. Field definitions
            // are fetched in parallel and keyed by id; any load error, including a duplicate id in
            // ToDictionary, is logged and leaves fields null, so only the column states are
            // returned with an empty field column list.
            if (item?.Connection.Connected != true)
                return null;

            FolderInfo fi = null;

            Dictionary<string, MetaField> fields = null;
            try
            {
                // Folder items load their own info on demand; server and PAC items use the folder
                // info fetched with a fixed id.
                if (item is FolderItem folderItem)
                {
                    if (!folderItem.HasInfo)
                    {
                        await folderItem.UpdateInfoAsync();
                    }

                    fi = folderItem.DataInfo;
                }
                else if (item is PACItem || item is ServerItem)
                {
                    fi = await item.Connection.GetFolderAsync("\0");
                }

                if (fi?.Fields != null)
                {
                    var metaFields = await Task.WhenAll(fi.Fields.Select(a => item.Connection.GetFieldAsync(a.FieldId)).ToArray());

                    fields = metaFields.ToDictionary(a => a.Id);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            // A reset drops the local UI layout, and GetColumnStates then also skips it, so the
            // folder or default layout wins.
            if (reset)
            {
                RemoveUIConfig(item);
            }
            var ret = GetColumnStates(treeColumn, item, fi, reset);

            var lastFieldColumns = new List<FileViewFieldColumn>();
            if (fi != null && fields != null)
            {
                // Field columns follow the server's field positions; fields whose definition could
                // not be fetched are left out.
                foreach (var col in fi.Fields.OrderBy(a => a.Position))
                {
                    if (fields.ContainsKey(col.FieldId))
                    {
                        lastFieldColumns.Add(new FileViewFieldColumn(fields[col.FieldId]));
                    }
                }
            }
            // Cached for ItemNotifications to know which field ids are shown as columns.
            m_lastFieldColumns = lastFieldColumns;

            var currentColumns = lastFieldColumns.ToArray();
            return new Tuple<FileViewCustomColumn[], ColumnStates>(currentColumns, ret);
        }

        /// <summary>
        /// Ermittle die initialen Spalten-Konfigurations-Einstellungen am Ordner, wobei die Zeilenausblendung
        /// am Element mit verrechnet wird.
        /// </summary>
        /// <param name="ri">Das Element</param>
        /// <param name="fi">Die Konfigurations-Informationen am aktuell angezeigten Ordner</param>
        /// <returns></returns>
        private ColumnStates GetColumnStates(FileViewSystemTreeColumn treeCol, BaseItem ri, FolderInfo fi, bool reset)
        {
            ColumnStates result;
            ColumnStates columnState = null;
            if (!reset)
                columnState = GetLocalColumnState(ri);
            var folderColumnState = GetGlobalColumnState(fi);
            if (columnState == null && folderColumnState == null)
            {
                SetSelectColumnState(treeCol, ColumnStateResult.Default);
                result = GetDefaultColumnState();
            }
            else if (columnState == null)
            {
                SetSelectColumnState(treeCol, ColumnStateResult.Default);
                result = folderColumnState;
            }
            else if (folderColumnState == null)
            {
                if (columnState.MinorChanges == false)
                {
                    SetSelectColumnState(treeCol, ColumnStateResult.Same);
                }
                else
                {
                    SetSelectColumnState(treeCol, ColumnStateResult.Default);
                }
                result = columnState;
            }
            else if (folderColumnState.LastMajorChange > columnState.LastMajorChange &&
                columnState.MinorChanges == true)
            {
                // Wenn ein neuerer Stand auf dem Server vorliegt, aber am Client nur ein MinorChange
                // vorgenommenen wurde, dann wird der LocalState entfernt und der Server-State berücksichtigt.
                RemoveUIConfig(ri);
                SetSelectColumnState(treeCol, ColumnStateResult.Default);
                result = folderColumnState;
            }
            else
            {
                if (folderColumnState.LastMajorChange > columnState.LastMajorChange)
                {
                    // A local layout that never had a major change (DateTime.MinValue) counts as
                    // not configured rather than as differing.
                    if(columnState.LastMajorChange != DateTime.MinValue)
                        SetSelectColumnState(treeCol, ColumnStateResult.Other);
                    else
                        SetSelectColumnState(treeCol, ColumnStateResult.Default);
                }
                else if (folderColumnState.LastMajorChange == columnState.LastMajorChange &&
                    columnState.MinorChanges == true)
                {
                    // Bei gleichem Stand, aber dann nicht mehr gültig
                    SetSelectColumnState(treeCol, ColumnStateResult.Default);
                }
                else
                {
                    SetSelectColumnState(treeCol, ColumnStateResult.Same);
                }

                result = columnState;
            }

            // The result is adjusted to the connection's permission before use, whichever source
            // it came from.
            UpgradeColumnState(result, ri.Connection);
            return result;
        }

        /// <summary>
        /// Keeps the layout version in step with the NO_SUBFILES permission. Without it, a version
        /// below 2 gets the Pdf system column added, after the Subfiles column if present or at the
        /// end, but only if that column is visible by default, and becomes version 2. With it,
        /// version 2 or higher loses the Subfiles column and becomes version 1, so each branch runs
        /// once per state.
        /// </summary>
        private void UpgradeColumnState(ColumnStates state, SystemConnection connection)
        {
            if (Helper.HasPermission(connection.Configuration, DMSConnection.NO_SUBFILES) == false)
            {
                // Add ColumnState if not already present
                if (state.Version < 2)
                {
                    var index = state.Columns.FindIndex(a => a.IsSystemColumn && a.Id == FileViewSystemColumn.SystemColumns[FileViewSystemColumn.ColumnType.Subfiles].Id);
                    var sysColumn = FileViewSystemColumn.SystemColumns[FileViewSystemColumn.ColumnType.Pdf];
                    var newColumnState = new ColumnState()
                    {
                        Id = sysColumn.Id,
                        Width = sysColumn.Width,
                        IsSystemColumn = true,
                        SortOrder = sysColumn.SortOrder
                    };
                    if (sysColumn.Visible)
                    {
                        if (index < 0)
                            state.Columns.Add(newColumnState);
                        else
                            state.Columns.Insert(index + 1, newColumnState);
                    }

                    state.Version = 2;
                }
            }
            else
            {
                // Remove ColumnState if already present
                if (state.Version >= 2)
                {
                    state.Columns.RemoveAll(a => a.IsSystemColumn && a.Id == FileViewSystemColumn.SystemColumns[FileViewSystemColumn.ColumnType.Subfiles].Id);
                    state.Version = 1;
                }
            }
        }

        /// <summary>
        /// Ermittle den initialen Spalten-Zustand basierend af der Konfiguration für die aktuell offenen Ordner
        /// </summary>
        /// <param name="info">Die FolderInfo, welche die Konfiguration hält</param>
        /// <returns></returns>
        private ColumnStates GetGlobalColumnState(FolderInfo info)
        {
            if (info == null)
                return null;

            return info.GetColumnStates();
        }

        /// <summary>
        /// Ermittle den initialen Spalten-Zustand basierend auf der Konfiguration für das aktuelle Element
        /// </summary>
        /// <param name="item">Das Element</param>
        /// <returns></returns>
        private ColumnStates GetLocalColumnState(BaseItem item)
        {
            if (item == null)
                return null;

            // Local layouts are stored per server user id and item id.
            return UIStateHelper.GetState(item.Connection.ServerUserId).GetColumnStates(item.Id);
        }

        /// <summary>
        /// Ermittle den normalen Start-Spalten-Zustand
        /// </summary>
        /// <returns></returns>
        private ColumnStates GetStartColumnState()
        {
            var cs = new ColumnStates()
            {
                Version = 2
            };

            cs.Columns = new List<ColumnState>();
            foreach (var sc in FileViewSystemColumn.SystemColumns.Values.OrderBy(a => a.Index))
            {
                if (sc is FileViewSystemTreeColumn)
                    continue;

                if (sc.Visible)
                {
                    cs.Columns.Add(new ColumnState() { Id = sc.Id, Width = sc.Width, IsSystemColumn = true, SortOrder = sc.SortOrder });
                }
            }

            return cs;
        }

        /// <summary>
        /// Ermittle den Standard-Spalten-Zustand
        /// </summary>
        /// <returns></returns>
        private ColumnStates GetDefaultColumnState()
        {
            // A JSON layout from the settings is used only if it parses and at least one column
            // has a sort order; unparsable text is logged, and any other case falls back to the
            // start layout.
            var defColumn = Properties.Settings.Default.DefaultColumns;
            if (!string.IsNullOrEmpty(defColumn))
            {
                ColumnStates s;
                try
                {
                    s = JsonConvert.DeserializeObject<ColumnStates>(defColumn);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    // Unreadable default settings return the start layout.
                    return GetStartColumnState();
                }

                if (s != null && s.Columns?.Any(a => a.SortOrder != ColumnSortOrder.None) == true)
                    return s;
            }

            return GetStartColumnState();
        }

        /// <summary>
        /// Setze den ColumnStateResult für die Meldung im Standard-Ausgabe-Spalten
        /// </summary>
        /// <param name="treeCol"></param>
        /// <param name="state"></param>
        private void SetSelectColumnState(FileViewSystemTreeColumn treeCol, ColumnStateResult state)
        {
            // A null tree column makes this a no-op, so callers need not check.
            if (treeCol != null)
            {
                switch (state)
                {
                    case ColumnStateResult.Default:
                        treeCol.ColumnStateColor = Colors.Gray;
                        treeCol.Tooltip = tr._("Ordner ist nicht konfiguriert, die Einstellungen der aktuellen Ansicht werden angezeigt.");
                        break;

                    case ColumnStateResult.Same:
                        treeCol.ColumnStateColor = Colors.DarkGreen;
                        treeCol.Tooltip = tr._("Die Ordner-Konfiguration trifft zu.");
                        break;

                    case ColumnStateResult.Other:
                        treeCol.ColumnStateColor = Colors.Yellow;
                        treeCol.Tooltip = tr._("Die Ordner-Konfiguration wurde geändert, die Einstellungen der aktuellen Ansicht stimmen nicht überein.");
                        break;
                }
            }
        }

        /// <summary>
        /// Entferne die lokale UI-Konfiguration
        /// </summary>
        /// <param name="item">Das Element, für das die UI-Konfiguration zu entfernen ist</param>
        private void RemoveUIConfig(BaseItem item)
        {
            if (item != null)
                RemoveUIConfig(item.Connection.ServerUserId, item.Id);
        }

        /// <summary>
        /// Removes the stored local layout for one item; the overload with a BaseItem ignores null.
        /// </summary>
        private void RemoveUIConfig(string serverUserId, string itemId)
        {
            UIStateHelper.GetState(serverUserId).RemoveColumnState(itemId);
        }

        /// <summary>
        /// Speichere die aktuelle UI-Konfiguration bzgl. der Spalten in UI_STATE.database
        /// </summary>
        /// <param name="item">Das betreffende Element</param>
        /// <param name="treeColumn">Die Baum-Spalten-Konfiguration</param>
        /// <param name="minorChanges">Ist dieser Wert true, handelt es sich um keine globale Aktualisierung, es handelt sich nur um kleine Änderungen (Position / Breite)</param>
        public void SaveColumns(BaseItem item, FileViewSystemTreeColumn treeColumn, bool? minorChanges)
        {
            if (item == null) return;

            try
            {
                var columns = new ColumnStates();
                columns.Version = Helper.HasPermission(item.Connection.Configuration, DMSConnection.NO_SUBFILES) == true ? 1 : 2;

                bool? last = null;
                DateTime lastMajorChange = default;

                var localColumnState = GetLocalColumnState(item);
                if (localColumnState != null)
                {
                    last = localColumnState.MinorChanges;
                    lastMajorChange = localColumnState.LastMajorChange;
                }

                // An explicit major change makes the folder's state count as matching.
                if (minorChanges == false)
                {
                    //Die TreeColumn wir diese minorChange entsprechend behandelt
                    SetSelectColumnState(treeColumn, ColumnStateResult.Same);
                }

                // Set Column states from FileViewModel
                columns.Columns = this.FileViewModel?.GetCurrentColumnStates();
                if (minorChanges != true)
                {
                    columns.LastMajorChange = DateTime.UtcNow;
                }
                else
                {
                    columns.LastMajorChange = lastMajorChange;
                }

                // Wenn die lokale UI-Einstellung mit minorChanges konfiguriert wurde, dies bestätigen,
                // damit wir auch kein globales Update fahren müssen.
                if (last != null)
                {
                    if (minorChanges != null)
                        minorChanges = minorChanges == true || last != true ? last : minorChanges;
                    else
                        minorChanges = last;
                }
                else if(minorChanges == true)
                {
                    minorChanges = null;
                }
                columns.MinorChanges = minorChanges;

                // saveInDefault is true unless the merged flag is false; saving runs off the UI
                // thread, and the item's connection id is read here first.
                Task.Run(() => SaveColumnsInternal(item.Connection.ServerUserId, item, columns, minorChanges != false));
            }
            catch (Exception e)
            {
                Logging.WriteError("Konfigurieren der aktuellen Ansicht fehlgeschlagen.");
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Interne Methode zum Speichern
        /// </summary>
        /// <param name="serverUserId"></param>
        /// <param name="item"></param>
        /// <param name="columns"></param>
        /// <param name="saveInDefault"></param>
        private void SaveColumnsInternal(string serverUserId, BaseItem item, ColumnStates columns, bool saveInDefault)
        {
            // The layout is stored as column states when the folder has its own server layout or
            // when the change was marked major.
            string itemId = item.Id;
            bool storeColumnStates = Helper.GetFolderInfo(item)?.GetColumnStates() != null || !saveInDefault;

            UIStateHelper.GetState(serverUserId).SaveColumnState(itemId, columns, storeColumnStates);
        }

        List<FileViewFieldColumn> m_lastFieldColumns;
        /// <summary>
        /// Wenn sich im letzten Datafield-Column Werte geändert haben, dann das FileModel refreshen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemNotifications(object sender, DMSItemNotificationEventArgs e)
        {
            // Read once into a local, since a new FileViewModel may reset the field while
            // notifications are processed.
            var lastFieldColumns = m_lastFieldColumns;
            foreach (var n in e.Notifications)
            {
                switch(n.Type)
                {
                    case DMSItemNotification.NotificationType.Updated:
                        if (lastFieldColumns != null)
                        {
                            // Aktualisiere die Spalten überall wo die Felder dargestellt sind.
                            if (lastFieldColumns.Any(a => a.Id == n.ItemId))
                            {
                                this.FileViewModel.RestoreColumns(false);
                            }
                        }
                        break;

                    case DMSItemNotification.NotificationType.AttributesChanged:
                        if(n.ItemId == this.FileViewModel?.RootItem.Id)
                        {
                            this.FileViewModel.RestoreColumns(false);
                        }
                        else if (lastFieldColumns != null && lastFieldColumns.Any(a => a.Id == n.ItemId))
                        {
                            var col = lastFieldColumns?.First(a => a.Id == n.ItemId);
                            this.FileViewModel.RootItem.Connection.GetFieldAsync(n.ItemId).ContinueWith((a) =>
                            {
                                try
                                {
                                    col.Update(a.Result);
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteException(ex);
                                }
                            });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gibt an, ob der User die globale Spalten-Definition ändern darf
        /// </summary>
        public bool CanSaveGlobalColumDefinition
        {
            get 
            { 
                // Writing the folder layout for everyone needs folder-write rights on the parent;
                // items without credentials never qualify.
                var root = FileViewModel?.RootItem;
                return root != null && root is ICredentialItem && (root as ICredentialItem).ParentCredentials.Contains(DMSConnection.CRED_FOLDER_WRITE);
            }
        }

        /// <summary>
        /// Gibt an, ob im aktuell selektierten Ordner Unterordner existieren
        /// </summary>
        public bool HasParentChildFolder
        {
            get
            {
                var root = FileViewModel?.RootItem;
                // False when no file model is shown, because the null comparison with 0 yields
                // false.
                return root?.NumContainers > 0;
            }
        }

        /// <summary>
        /// Gibt an, ob der User die Spaltenkonfiguration in allen enthaltenen Ordnern ändern darf
        /// </summary>
        public bool CanSaveColumnsRecursive
        {
            get
            {
                // Only needs subfolders; per-user recursive saving asks for no rights.
                return HasParentChildFolder;
            }
        }

        /// <summary>
        /// Gibt an, ob der User die globale Spaltenkonfiguration in allen enthaltenen Ordnern ändern darf
        /// </summary>
        public bool CanSaveColumnsRecursiveGlobal
        {
            get
            {
                return CanSaveGlobalColumDefinition && CanSaveColumnsRecursive;
            }
        }

        /// <summary>
        /// Speichere die aktuelle UI-Konfiguration auf dem aktuelle Ordner
        /// </summary>
        [Command]
        public void SaveColumns()
        {
            try
            {
                var root = FileViewModel?.RootItem;
                if (root is ICredentialItem && !(root as ICredentialItem).ParentCredentials.Contains(DMSConnection.CRED_FOLDER_WRITE))
                {
                    Message.ErrorBox(Window, tr._("Die Konfiguration des Ordners kann leider nicht geändert werden, Schreibzugriff auf dem übergeordneten Ordner benötigt."));
                    return;
                }

                FolderInfo fi = null;
                try
                {
                    if (root is FolderItem)
                    {
                        var folderItem = root as FolderItem;
                        if (!folderItem.HasInfo)
                        {
                            folderItem.UpdateInfo(allowRetry: false);
                        }

                        fi = folderItem.DataInfo;
                    }
                    else if (root is PACItem || root is ServerItem || root is CloudItem)
                    {
                        // Roots that are not folders use the folder info fetched with a fixed id,
                        // as in GetCurrentColumnState.
                        fi = root.Connection.GetFolder("\0");
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                // Without folder info nothing is saved and no message is shown.
                if (fi != null)
                {
                    var columnStates = new ColumnStates();
                    columnStates.Version = Helper.HasPermission(root.Connection.Configuration, DMSConnection.NO_SUBFILES) == true ? 1 : 2;
                    columnStates.Columns = this.FileViewModel.GetCurrentColumnStates();
                    columnStates.LastMajorChange = DateTime.UtcNow;
                    columnStates.MinorChanges = null;

                    fi.SetColumnState(columnStates);

                    try
                    {
                        using (root.Connection.AcquireLock(fi.Id, true))
                        {
                            root.Connection.ModifyFolder(fi, FileSystemEditOptions.None);
                        }

                        RemoveUIConfig(root);
                        this.FileViewModel.RestoreColumns(false);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        Message.ErrorBox(Window, tr._("Die Konfiguration des Ordners kann leider nicht geändert werden. {0}", ex.Unwrap().Message));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(Window, tr._("Die Konfiguration des Ordners kann leider nicht geändert werden. {0}", ex.Unwrap().Message));
            }
        }

        /// <summary>
        /// Spalten-Konfiguration neu laden
        /// </summary>
        [Command]
        public void ResetColumns()
        {
            this.FileViewModel?.RestoreColumns(true);
        }

        /// <summary>
        /// Stelle die UI-Spalten-Konfiguration im aktuellen Ordner und rekursiv allen enthaltenen Unterordnern ein
        /// </summary>
        [Command]
        public void SaveColumnsRecursive()
        {
            Action<IProgressParentWindow> processMethod = new Action<IProgressParentWindow>((pw) =>
            {
                BaseItem root = null;

                root = FileViewModel?.RootItem;
                if (root == null)
                    return;

                List<string> folderToLoad = new List<string>();
                // Write rights are not checked here, since only local layouts are written.
                FindAllChildFolder(pw.Progress, root, folderToLoad, false);

                if (pw.Progress.Cancel)
                    return;

                var folderInfos = root.Connection.GetFolders(folderToLoad.ToArray());
                if (pw.Progress.Cancel)
                    return;

                var state = GetLocalColumnState(root);
                foreach (var fi in folderInfos)
                {
                    if (pw.Progress.Cancel)
                        return;

                    bool minorCol = true;

                    if (state == null)
                    {
                        RemoveUIConfig(root.Connection.ServerUserId, fi.Id);
                    }
                    else
                    {
                        // Pruefen, ob noch gleich viele Spalten vorhanden sind
                        var folderState = fi.GetColumnStates();
                        // A folder with no server layout, or a different column count, cannot be a
                        // minor variant.
                        if (folderState == null || folderState.Columns.Count != state.Columns.Count)
                        {
                            minorCol = false;
                        }
                        else
                        {
                            // Pruefen, ob noch gleiche Spalten vorhanden sind (Id)
                            // Wenn Spalten gleich sind, aber die Sortierung sich 
                            // geändert hat, wird auch der MajorChange aktualisiert
                            for (int i = 0; i < folderState.Columns.Count; i++)
                            {
                                if (folderState.Columns[i].Id != state.Columns[i].Id || folderState.Columns[i].SortOrder != state.Columns[i].SortOrder)
                                {
                                    minorCol = false;
                                    break;
                                }
                            }
                        }

                        var cs = new ColumnStates()
                        {
                            Version = Helper.HasPermission(root.Connection.Configuration, DMSConnection.NO_SUBFILES) == true ? 1 : 2,
                            Columns = state.Columns,
                            MinorChanges = minorCol
                        };

                        if (!minorCol)
                        {
                            cs.LastMajorChange = DateTime.UtcNow;
                        }
                        else
                        {
                            // folderState is not null here, because minorCol stays true only when
                            // the server layout exists.
                            cs.LastMajorChange = folderState.LastMajorChange;
                        }

                        UIStateHelper.GetState(root.Connection.ServerUserId).SaveColumnState(fi.Id, cs, true);
                    }
                }
            });

            ProgressWrapper.RunJob(Window, tr._("Aktualisieren"), processMethod, ProgressWindow.Options.NoDialogResult);
        }

        /// <summary>
        /// Stelle die globale UI-Spalten-Konfiguration im aktuellen Ordner und rekursiv allen enthaltenen Unterordnern ein
        /// </summary>
        [Command]
        public void SaveColumnsRecursiveGlobal()
        {
            Action<IProgressParentWindow> processMethod = new Action<IProgressParentWindow>((pw) =>
            {
                BaseItem root = null;
                
                root = FileViewModel?.RootItem;

                List<string> folderToLoad = new List<string>();
                FindAllChildFolder(pw.Progress, root, folderToLoad, true);

                var folderInfos = root.Connection.GetFolders(folderToLoad.ToArray());
                var currentColumns = FileViewModel.GetCurrentColumnStates();

                //Wenn true wird kein weiterer Fehler mehr angezeigt
                bool ignorError = false;

                foreach (var fi in folderInfos)
                {
                    if (pw.Progress.Cancel)
                        return;

                    var cs = new ColumnStates()
                    {
                        Version = Helper.HasPermission(root.Connection.Configuration, DMSConnection.NO_SUBFILES) == true ? 1 : 2,
                        Columns = currentColumns,
                        MinorChanges = null,
                        LastMajorChange = DateTime.UtcNow
                    };
                    // All folders share the same column list object and each gets its own UTC
                    // timestamp.
                    fi.SetColumnState(cs);

                    var errorResult = SimpleTaskResult.Retry;
                    while (errorResult != SimpleTaskResult.Abort)
                    {
                        try
                        {
                            using (root.Connection.AcquireLock(fi.Id, true))
                            {
                                root.Connection.ModifyFolder(fi, FileSystemEditOptions.None);
                            }

                            RemoveUIConfig(root.Connection.ServerUserId, fi.Id);
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                            if (ignorError)
                            {
                                errorResult = SimpleTaskResult.Abort;
                            }
                            else
                            {
                                // The dialog is hosted by the progress window and shown on the
                                // window thread with a blocking Invoke, so the worker waits for
                                // the user's choice before retrying.
                                Action showError = () =>
                                {
                                    SimpleTaskDialogModel std = new SimpleTaskDialogModel(tr._("Sie verfügen nicht um alle notwendigen Rechte um letzte Aktion ausführen zu können")) { CheckBoxText = tr._("Zukünftige Fehler ignorieren"), CheckBoxVisible = true };
                                    string message = ex.Message;
                                    if (string.IsNullOrEmpty(message))
                                    {
                                        message = tr._("Unbekannter fehler");
                                    }
                                    else
                                    {
                                        message = message + ". " + tr._("Unbekannter fehler");
                                    }
                                    std.AddControl(
                                        new SimpleTaskLabel
                                        {
                                            Text = tr._("Pfad: {0}", fi.Path + fi.Name),
                                            Description = message
                                        });
                                    std.AddControl(new SimpleTaskButton { Text = tr._("Wiederholen"), Description = tr._("Versucht die letzte Aktion zu wiederholen"), Result = SimpleTaskResult.Retry });
                                    std.AddControl(new SimpleTaskButton { Text = tr._("Abbrechen"), Description = tr._("Letzte Aktion ohne Wiederholung abbrechen"), Result = SimpleTaskResult.Abort });

                                    var dialog = new SimpleTaskDialog() { DataContext = std };
                                    pw.HostDialog(dialog);

                                    errorResult = std.Result;
                                    ignorError = (std.CheckBoxChecked == true && errorResult == SimpleTaskResult.Abort);
                                };

                                if (Window.InvokeRequired)
                                {
                                    Window.Invoke(showError);
                                }
                                else
                                {
                                    showError();
                                }
                            }
                        }
                    }
                }
            });

            try
            {
                ProgressWrapper.RunJob(Window, tr._("Aktualisieren"), processMethod, ProgressWindow.Options.NoDialogResult);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.Info(Window, tr._("Die Konfiguration des Ordners kann leider nicht geändert werden. {0}", ex.Message));
            }
        }

        /// <summary>
        /// Liste von Elementen bestimmen, die mit der rekursiven Funktion bearbeitet werden sollen
        /// </summary>
        /// <param name="root">Das Element, des aktuell angezeigten Verzeichnisses</param>
        /// <param name="folderToLoad">Ergebnisse der gefundenen Ordner</param>
        /// <param name="checkWriteCredential">Gibt an, ob Ordner ohne Schreibzugriff bestimmt werden dürfen</param>
        private void FindAllChildFolder(IProgressStatus progress, BaseItem root, List<string> folderToLoad, bool checkWriteCredential)
        {
            bool addFolder = true;
            if (root is ICredentialItem)
            {
                if (!(root as ICredentialItem).Credentials.Contains(DMSConnection.CRED_FOLDER_READ))
                    return;

                if (checkWriteCredential && !(root as ICredentialItem).ParentCredentials.Contains(DMSConnection.CRED_FOLDER_WRITE))
                    addFolder = false;
            }

            if (addFolder)
                folderToLoad.Add(root.Id);

            var childItems = root.GetChildItemsLegacy(ViewMode.TreeViewStructure);
            if (childItems != null)
            {
                foreach (var i in childItems)
                {
                    if (progress.Cancel)
                        return;

                    FindAllChildFolder(progress, i, folderToLoad, checkWriteCredential);
                }
            }
        }

        private enum ColumnStateResult
        {
            Same,
            Default,
            Other
        }
        #endregion // Column-Management

        #region AllowedActionFlags
        /// <summary>
        /// Update menu COMMAND-IDs for selected FileView
        /// </summary>
        public virtual void UpdateAllowedActions(ViewActions actions, AllowedActionFlags flags)
        {
            AddMenuStates(this, actions);
        }

        /// <summary>
        /// The context menu's state names (FileViewMenuActions) and the allowed action of the same right or
        /// command that stands for each; names with no such action have no producer (README).
        /// </summary>
        private static readonly string[,] s_menuStates =
        {
            { "DeleteAllowed", "delete" }, { "DeleteItems", "deleteAny" }, { "DestroyAllowed", "destroy" }, { "DestroyItems", "destroyAny" },
            { "FavoriteAllowed", "makeFavorite" }, { "FavoriteItems", "makeFavoriteAny" }, { "IsFavorite", "removeFavorite" }, { "IsFavoritePartial", "idAllFavoritesToBeRemoved" },
            { "NotificationAllowed", "alertUserOnChange" }, { "NotificationItems", "alertUserOnChangeAny" }, { "IsNotified", "doNotAlertUserOnChange" }, { "IsNotifiedPartial", "idAllAlertsToBeRemoved" },
            { "RenameAllowed", "rename" }, { "CopyAllowed", "copy" }, { "CutAllowed", "cut" }, { "PasteAllowed", "pasteSpecial" }, { "ClipboardItems", "paste" },
            { "LinkTargetAllowed", "multipleUpload" }, { "LinkTargetItems", "linkToAny" }, { "LinkAllowed", "linkToAny" }, { "LinkItems", "linkToAny" },
            { "MailAllowed", "open" }, { "MailItems", "openAny" }, { "SaveAsFile", "fileDownload" }, { "CheckedOutItem", "importImage" },
            { "OwnerIsUser", "archive" }, { "SelectedParentIconName", "uploadFilesToFolder" },
            { FSContextMenuActions.FileItemsOpenAllowed, "open" }, { FSContextMenuActions.FileItemsCheckoutPossible, "stopCheckout" },
            { FSContextMenuActions.FileItemsVersioningSupport, "createVersionAny" }, { FSContextMenuActions.FileItemsDATEV, "datevProperties" },
            { FSContextMenuActions.FileItemsDamsSupport, "revertChangesImage" },
            { FSContextMenuActions.FileItemsCompareAllowed, "openOfficeCompare" }, { FSContextMenuActions.FileItemsCompareAllowed, "openOfficeVersionCompare" },
            { FSContextMenuActions.FileTaggedItems, "openPDF" }, { FSContextMenuActions.FileTaggedItems, "openMergedPDF" },
        };

        /// <summary>
        /// Adds the context menu's state names to the allowed actions of a view: those joined to an allowed
        /// action, and the selection's kinds (files, folders, a connection, the folder itself).
        /// </summary>
        internal static void AddMenuStates(IFileSystemView view, ViewActions actions)
        {
            var a = actions.DefaultActions;
            for (int i = 0; i < s_menuStates.GetLength(0); i++)
                if (a.Contains(s_menuStates[i, 1]))
                    a.Add(s_menuStates[i, 0]);

            if (!view.GetSelectedItem(null, true, out var folder, out var items))
                return;
            // A folder-only result has a null file list, which counts as empty so the parent
            // entries below still apply.
            items = items ?? new List<BaseItem>();
            bool anyFolder = items.Any(i => i is FolderItem || i is FolderLinkItem);
            if (anyFolder)
                a.Add(FSContextMenuActions.FolderItems);
            else if (items.Count > 0)
            {
                a.Add(FSContextMenuActions.NotFolderItems);
                if (items.All(i => i is IActionItem))
                    a.Add(FSContextMenuActions.FileItems);
            }
            // One connection (server, cloud, archive): its open, reconnect and disconnect entries.
            if (items.Count == 1 && items[0] is ServerItem)
            {
                a.Add("SelectedItem");
                a.Add("SelectedConnection");
            }
            // The folder shown (no root of all connections): its journal, new entries; with nothing selected
            // in it also adding files, scans and connections.
            if (folder?.Connection != null)
            {
                a.Add("SelectedParent");
                if (items.Count == 0)
                    a.Add("SelectedParentCurrent");
            }
        }
        #endregion // AllowedActionFlags

        #region StatusBar
        /// <summary>
        /// Both values are bound by the view; derived views set them in UpdateStatusbar.
        /// </summary>
        public bool ShowStatusbar
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public ExpandoObject StatusbarContent
        {
            get { return GetValue<ExpandoObject>(); }
            set { SetValue(value); }
        }
        #endregion // StatusBar
    }
}
