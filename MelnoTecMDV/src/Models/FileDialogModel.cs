/*
 * Drives a file-picking dialog over the tree of a SystemConnection, built on FileSystemViewModel.
 * AllowedExtensions fills Filters, the chosen SelectedFilter installs a FileViewFilter predicate
 * based on IsItemAllowed, and filter or selection changes call the UpdateSelection hook for
 * subclasses. GotoItem and GotoLink record a starting target that GotoPath visits once. Dialog
 * size and the tree/content split are loaded from and saved to application settings through
 * QuickAccessState, which stores them as integers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common.WPF;
using MelnoTec.Common;
using TorroNix.Models;
using TorroNix.SystemItems;
using MainWindow = TorroNix.FileView.Views.MainWindow;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix.Models;

internal class FileDialogModel : TorroNix.FileView.Models.FileSystemViewModel
{
    private readonly SystemConnection m_connection;
    private bool m_lastEditVersionValue;

    private string[] m_allowedExtensions;
    /// <summary>
    /// An empty Filter string makes IsItemAllowed accept every item; this single instance is always
    /// re-added as the last entry of the filter list.
    /// </summary>
    private readonly FileFilter m_allFilesFilter = new FileFilter() { DisplayName = "_(All Files)".Translate(), Filter = string.Empty };

    /// <summary>
    /// Whitelist used by UpdateAllowedActions: any default action not named here is removed from
    /// the view.
    /// </summary>
    string[] AllowedActions =
    {
        "<DefaultAction>",
        "Open",
        "OpenRemote",
        "OpenParentRemote",
        "OpenParentWithVersion",
        "OpenTreeView",
        "OpenContextMenu",
        "OpenParentTree",
        "OpenVersions",
        "OpenDetails",
        "CopyLinkMenuVersion",
        "CreateVersion",
    };

    /// <summary>
    /// The dialog starts with only the All Files filter and an empty selected filter, so every item
    /// is shown until AllowedExtensions is set. The saved UI state is applied after the change
    /// handlers are attached.
    /// </summary>
    public FileDialogModel(ParentWindowEx pwin, SystemConnection systemConnection)
        : base(pwin, new SystemRootItem(systemConnection), false)
    {
        this.Filters = new ObservableCollection<FileFilter>();
        this.Filters.Add(m_allFilesFilter);
        this.SelectedFilter = String.Empty;
        ShowVersionAndArchive = false;
        CanEditVersion = true;
        m_connection = systemConnection;

        SelectedFiles.CollectionChanged += SelectedFiles_CollectionChanged;
        PropertyChanged += propertyChanged;
        LoadUIState();
    }

    public double DialogWidth { get => GetValue<double>(); set => SetValue(value); }
    public double DialogHeight { get => GetValue<double>(); set => SetValue(value); }

    public System.Windows.Size DialogSize
    {
        get
        {
            return new System.Windows.Size(DialogWidth, DialogHeight);
        }
        set
        {
            DialogWidth = value.Width;
            DialogHeight = value.Height;
        }
    }

    public string Title { get => GetValue<string>(); set => SetValue(value); }

    public string CloseCaption { get => GetValue<string>(); set => SetValue(value); }

    public string FileName { get => GetValue<string>(); set => SetValue(value); }

    public bool FileNameEnabled { get => GetValue<bool>(); set => SetValue(value); }

    public bool ShowVersionAndArchive { get => GetValue<bool>(); set => SetValue(value); }

    /// <summary>
    /// Turning versioning off also clears DoArchive, so archiving is never left on without
    /// versioning through this setter.
    /// </summary>
    public bool DoVersion { get => GetValue<bool>(); set { SetValue(value); if (!value) { DoArchive = false; } } }

    /// <summary>
    /// When the selected folder is an IActionItem whose CreateVersionCreate is true, the version
    /// choice is locked. A null folder, or one of another type, leaves it editable.
    /// </summary>
    protected override void OnSelectedFolderChanged()
    {
        this.CanEditVersion = ((this.SelectedFolder as IActionItem)?.CreateVersionCreate != true);
    }

    /// <summary>
    /// Only a real change acts. On lock, the user's DoVersion is saved and forced to true; on
    /// unlock, the saved value comes back. For example, DoVersion false, then entering a locked
    /// folder gives true, and leaving it restores false.
    /// </summary>
    public bool CanEditVersion { get => GetValue<bool>(); set { if (SetValue(value)) { if (!value) { m_lastEditVersionValue = DoVersion; DoVersion = true; } else { DoVersion = m_lastEditVersionValue; } } } }

    public bool DoArchive { get => GetValue<bool>(); set => SetValue(value); }

    /// <summary>
    /// DoClose lets subclasses veto closing. Otherwise the window's DialogResult becomes true
    /// before it is closed, which tells the caller the user confirmed.
    /// </summary>
    [Command]
    public void Close()
    {
        if (!DoClose())
            return;
        this.HelperService.CurrentWindow.DialogResult = true;
        HelperService.CloseWindow();
    }

    /// <summary>
    /// Requires a helper service, since Close uses it without a null check, plus the subclass
    /// condition from InternalCanClose.
    /// </summary>
    public bool CanClose()
    {
        return this.HelperService is not null && InternalCanClose();
    }

    /// <summary>
    /// The base rule needs a file name; subclasses override this to change when confirming is
    /// allowed.
    /// </summary>
    protected virtual bool InternalCanClose()
    {
        return !String.IsNullOrEmpty(FileName);
    }

    /// <summary>
    /// Reacts only to a left-button click whose click count is above one. The event is marked
    /// handled so the double-click is not processed further.
    /// </summary>
    [Command]
    public void CloseOnDoubleClick(MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
        {
            e.Handled = true;
            Close();
        }
    }

    public bool CanCloseOnDoubleClick(MouseButtonEventArgs e)
    {
        return InternalCanCloseOnDoubleClick();
    }

    /// <summary>
    /// Returning false keeps both double-click and Return closing disabled unless a subclass
    /// overrides this.
    /// </summary>
    protected virtual bool InternalCanCloseOnDoubleClick()
    {
        return false;
    }

    /// <summary>
    /// Closes only on Return with no modifier keys held; Return combined with Shift, Ctrl or Alt is
    /// left to other handlers.
    /// </summary>
    [Command]
    public void CloseOnReturn(KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                e.Handled = true;
                Close();
            }
        }
    }

    public bool CanCloseOnReturn(KeyEventArgs e)
    {
        // Shares the double-click switch, so one override enables both shortcuts.
        return InternalCanCloseOnDoubleClick();
    }

    /// <summary>
    /// Closes without setting DialogResult, so the dialog does not report a confirmation.
    /// </summary>
    [Command]
    public void Cancel()
    {
        this.HelperService?.CloseWindow();
    }

    /// <summary>
    /// Rebuilds Filters from the list: each extension is lower-cased and given a leading dot, so
    /// "PDF" becomes ".pdf", shown as its type name plus " (.pdf)". All Files is appended last. The
    /// first entry becomes selected, which is the first extension, or the empty all-files filter
    /// when the value is null or empty.
    /// </summary>
    public string[]? AllowedExtensions
    {
        get => m_allowedExtensions;
        set
        {
            m_allowedExtensions = value;
            Filters.Clear();
            if (value != null)
            {
                foreach (string ext1 in value)
                {
                    string ext = ext1.ToLower();
                    if (!ext.StartsWith("."))
                        ext = "." + ext;
                    string desc = FileTypeNames.GetNameForExtension(ext);
                    desc += " (" + ext + ")";
                    Filters.Add(new FileFilter()
                    {
                        DisplayName = desc,
                        Filter = ext,
                    });
                }
            }
            Filters.Add(m_allFilesFilter);
            this.SelectedFilter = Filters.First().Filter;
        }
    }

    protected GotoPath? m_gotoitem = null;
    /// <summary>
    /// Until GotoPath has run, each assignment also becomes the initial target. Later assignments
    /// only update the stored value.
    /// </summary>
    public GotoPath? GotoItem
    {
        get => m_gotoitem;
        set
        {
            m_gotoitem = value;
            if (!m_InitialGotoExecuted)
            {
                m_initialGotoItem = value;
            }
        }
    }

    bool m_InitialGotoExecuted = false;
    GotoPath? m_initialGotoItem = null;
    ResolveLinkResult? m_InitialResolveLinkResult = null;

    /// <summary>
    /// Runs its body once per dialog. A link resolved by GotoLink wins and is processed in a
    /// retryable progress job. Otherwise the initial goto item is opened. Failing both, the root of
    /// the dialog's connection is opened, or of the first connected server, cloud or PACS
    /// connection if that is null.
    /// </summary>
    internal void GotoPath()
    {
        if (!m_InitialGotoExecuted)
        {
            m_InitialGotoExecuted = true;
            if (this.m_InitialResolveLinkResult is not null)
            {
                var res = this.m_InitialResolveLinkResult;
                ProgressWrapper.RunJob(this.Window, tr._("Resolving..."), (pw) => res.Process(pw), ProgressWindow.Options.CanRetry);
            }
            else if (this.m_initialGotoItem is not null)
            {
                GotoPath(this.m_initialGotoItem);
            }
            else
            {
                var connection = m_connection ?? 
                    ConnectionManager.GetServers().Union(ConnectionManager.GetCloudConnections()).Union(ConnectionManager.GetPACS()).Where(a => a.Connected).FirstOrDefault();
                if (connection is not null)
                {
                    // Empty content and structure paths mean the connection's root.
                    GotoPath(new GotoPath() { Server = connection, ContentPath = Array.Empty<string>(), StructurePath = Array.Empty<string>(), TryKeepTree = true });
                }
            }
        }
    }

    /// <summary>
    /// Resolves the link immediately but stores the result for GotoPath to process, so it must be
    /// called before GotoPath to take effect. On failure an error message is shown unless
    /// ignoreError is set, and any earlier stored result stays in place.
    /// </summary>
    internal void GotoLink(string link, bool ignoreError = false)
    {
        try
        {
            m_InitialResolveLinkResult = LinkHelper.Instance.ResolveLink(Window, link, this, true, true);
        }
        catch (Exception ex)
        {
            if (!ignoreError)
            {
                Message.Error(Window, Message.ErrorType.Internal, ex, null, tr._("Unable to resolve {0}", ex.Unwrap().Message));
            }
        }
    }

    public ObservableCollection<FileFilter> Filters { get => GetValue<ObservableCollection<FileFilter>>(); private set => SetValue(value); }

    /// <summary>
    /// A new predicate is installed only when the value actually changes.
    /// </summary>
    public string SelectedFilter { get => GetValue<string>(); set { if (SetValue(value)) { UpdateFileViewFilter(); } } }

    private void propertyChanged(object? sender, PropertyChangedEventArgs? e)
    {
        // A null or empty property name signals that all properties changed, so the selection is
        // refreshed then as well as when the file-view filter changes.
        if(string.IsNullOrEmpty(e?.PropertyName) || e.PropertyName == nameof(this.FileViewFilter)) 
        {
            UpdateSelection();
        }
    }

    private void SelectedFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSelection();
    }

    /// <summary>
    /// Hook for subclasses that derive state from the selected files or the visible items.
    /// </summary>
    protected virtual void UpdateSelection()
    {
    }

    private void UpdateFileViewFilter()
    {
        // The lambda reads SelectedFilter each time it is called, not when it is created.
        this.FileViewFilter = (BaseItem item) => { return IsItemAllowed(item); };
    }
    protected virtual bool DoClose()
    {
        return true;
    }
    /// <summary>
    /// File and version items must match the selected extension, ignoring case: with ".pdf",
    /// "Scan.PDF" passes and "notes.txt" does not. Every other item type, such as folders, always
    /// passes so navigation still works.
    /// </summary>
    protected virtual bool IsItemAllowed(BaseItem item)
    {
        if (String.IsNullOrEmpty(SelectedFilter))
            return true;

        if (item is FileItem)
            return String.Equals(Path.GetExtension(((FileItem)item).Name), SelectedFilter, StringComparison.InvariantCultureIgnoreCase);
        if (item is VersionItem)
            return String.Equals(Path.GetExtension(((VersionItem)item).Name), SelectedFilter, StringComparison.InvariantCultureIgnoreCase);

        return true;
    }

    /// <summary>
    /// Iterates over an array copy because the loop removes entries from the collection it filters.
    /// The flags are not consulted.
    /// </summary>
    public override void UpdateAllowedActions(ViewActions actions, AllowedActionFlags flags)
    {
        foreach (var action in actions.DefaultActions.Where(a => !AllowedActions.Contains(a)).ToArray())
            actions.DefaultActions.Remove(action);
    }

    /// <summary>
    /// Replaces the stored state with defaults and saves it; dialogs that are already open keep
    /// their current size.
    /// </summary>
    internal static void ResetView()
    {
        var state = new FileDialogModel.QuickAccessState();
        Properties.Settings.Default.FileDialogUIState = state.State;
        Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Saves a fresh state built from the current size and split, replacing the whole stored
    /// UIState.
    /// </summary>
    internal void SaveUIState()
    {
        Properties.Settings.Default.FileDialogUIState = GetUIState().State;
        Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Uses the stored state if there is one, otherwise defaults. Missing keys are filled with
    /// defaults without overwriting saved values.
    /// </summary>
    private void LoadUIState()
    {
        QuickAccessState newState = new QuickAccessState();
        var state = Properties.Settings.Default.FileDialogUIState;
        if (state != null)
        {
            newState = new QuickAccessState(state);
            newState.ResetFiledefaultValues(false);
        }
        SetUIState(newState);
    }

    /// <summary>
    /// The new state starts with defaults, which the current values then overwrite.
    /// </summary>
    private QuickAccessState GetUIState()
    {
        QuickAccessState state = new QuickAccessState();
        state.DialogHeight = this.DialogHeight;
        state.DialogWidth = this.DialogWidth;
        state.TreeContentFactor = this.TreeContentFactor;
        return state;
    }

    private void SetUIState(QuickAccessState newState)
    {
        //Set defaultvalues if they are not present
        newState.ResetFiledefaultValues(false);
        this.DialogHeight = newState.DialogHeight;
        this.DialogWidth = newState.DialogWidth;
        this.TreeContentFactor = newState.TreeContentFactor;
    }

    /// <summary>
    /// Wraps a UIState and stores each double as an integer in its IntParameters dictionary,
    /// truncating toward zero, so a width of 640.7 is saved as 640. TreeContentFactor is scaled by
    /// 1000 to keep three decimals: 0.3337 is stored as 333 and read back as 0.333.
    /// </summary>
    class QuickAccessState
    {
        private UIState m_state;
        public QuickAccessState()
        {
            m_state = new UIState();
            ResetFiledefaultValues(true);
        }
        public QuickAccessState(UIState state)
        {
            m_state = state;
        }
        private IDictionary<string, int>? HeaderWidth()
        {
            return m_state?.IntParameters;
        }
        public UIState State => m_state;
        public double DialogWidth
        {
            get
            {
                return GetStateDouble(MainWindow.DialogWidthKey);
            }
            set
            {
                SetStateDouble(MainWindow.DialogWidthKey, value);
            }
        }
        public bool DialogWidthExists => IsDouble(MainWindow.DialogWidthKey);

        public double DialogHeight
        {
            get
            {
                return GetStateDouble(MainWindow.DialogHeightKey);
            }
            set
            {
                SetStateDouble(MainWindow.DialogHeightKey, value);
            }
        }
        public bool DialogHeightExists => IsDouble(MainWindow.DialogHeightKey);

        public double TreeContentFactor
        {
            get
            {
                return GetStateDouble(MainWindow.TreeContentFactorKey) / 1000.0;
            }
            set
            {
                SetStateDouble(MainWindow.TreeContentFactorKey, value * 1000.0);
            }
        }
        public bool TreeContentFactorExists => IsDouble(MainWindow.TreeContentFactorKey);

        /// <summary>
        /// With overwrite set, all values are reset. Without it, only missing keys get a default:
        /// width 640, height 860, tree factor 0.33.
        /// </summary>
        public void ResetFiledefaultValues(bool overwrite)
        {
            if(overwrite || !DialogWidthExists)
            {
                DialogWidth = (640);
            }
            if(overwrite || !DialogHeightExists)
            {
                DialogHeight = (860);
            }
            if(overwrite || !TreeContentFactorExists)
            {
                TreeContentFactor = 0.33;
            }
        }
        /// <summary>
        /// A missing key, or a state without a dictionary, reads as 0.0.
        /// </summary>
        private double GetStateDouble(string key)
        {
            if (HeaderWidth()?.TryGetValue(key, out var result) == true)
            {
                return result;
            }
            return 0.0;
        }
        /// <summary>
        /// Without a dictionary the value is dropped silently.
        /// </summary>
        private void SetStateDouble(string key, double value)
        {
            if (HeaderWidth() is not null)
            {
                HeaderWidth()[key] = (int)(value);
            }
        }
        /// <summary>
        /// Checks only that the key is present, not what value it holds.
        /// </summary>
        private bool IsDouble(string key)
        {
            return HeaderWidth().TryGetValue(key, out var result);
        }
    }
}
