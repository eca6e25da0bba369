/*
 * Shows one document-system link as a clickable hyperlink, resolves it to an item in the
 * background, and offers open, edit, save-as, copy-link and drag-and-drop for that item. Setting
 * DMSLink runs DMSLinkPropertyChanged, which splits the link into a display name and an item id,
 * clears Item and ErrorString, then fetches the item and stores either the item or an error
 * message. The Item setter moves the weak PropertyChanged subscription to the new item, disposes a
 * replaced item, and refreshes DisplayText and the HyperlinkClick command's enabled state. Click,
 * context menu and drag all act on Item through Connection. A drag can grow to every row selected
 * in the grid model held in Tag, with each row's link read from its FieldName column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Microsoft.Win32;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaktionslogik für DocumentControl.xaml
    /// </summary>
    public partial class DocumentControl : UserControl, INotifyPropertyChanged, ICustomContextMenuControl
    {
        public DocumentControl()
        {
            // HyperlinkClick raises no change notification, so it is assigned before
            // InitializeComponent; any binding created while the markup loads then sees the
            // command rather than null.
            HyperlinkClick = new DelegateCommand(DoHyperlinkClick, CanHyperlinkClick);
            InitializeComponent();
        }

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(DocumentControl));

        public static readonly DependencyProperty ConnectionProperty = DependencyProperty.Register("Connection", typeof(Base.MelveVoConnection), typeof(DocumentControl));

        public static readonly DependencyProperty ErrorStringProperty = DependencyProperty.Register("ErrorString", typeof(string), typeof(DocumentControl));

        /// <summary>
        /// Only DMSLink has a change callback, so changing it is what starts a new resolve; the
        /// default is the empty string, which leaves the control with no item.
        /// </summary>
        public static readonly DependencyProperty DMSLinkProperty = DependencyProperty.Register("DMSLink", typeof(string), typeof(DocumentControl), new PropertyMetadata(string.Empty, DMSLinkPropertyChanged));

        /// <summary>
        /// Name part parsed from the link; DisplayText falls back to it while Item is null or has
        /// an empty name.
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Generation number of resolves: each DMSLink change increments it, and a finished fetch
        /// applies its result only if its number is still current, so a slow lookup for an earlier
        /// link cannot overwrite the item or error of a later one.
        /// </summary>
        private int _loadCounter;

        private IDMSSystemItem _item;

        /// <summary>
        /// Pointer position at the last left-button press, relative to the window's root element,
        /// compared in OnMouseMove against the same coordinate space.
        /// </summary>
        private Point _possibleDragStart;

        /// <summary>
        /// Set on left-button press; cleared on button release, on mouse leave and as soon as a
        /// drag begins, so one press starts at most one drag.
        /// </summary>
        private bool _isDraggingPermitted;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Item that should be displayed. Null means that the link could not be resolved.
        /// </summary>
        public IDMSSystemItem Item
        {
            get { return _item; }
            set
            {
                if (_item != null)
                {
                    // The handler is removed even when the same instance is assigned again, and it
                    // is re-added below, so repeated assignments never stack subscriptions.
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(_item, "PropertyChanged", Item_PropertyChanged);
                    // The previous item is disposed only when a different object replaces it;
                    // reassigning the same instance keeps it alive.
                    if (_item != value)
                    {
                        var disp = _item as IDisposable;
                        if (disp != null)
                            disp.Dispose();
                    }
                }
                _item = value;
                if (_item != null)
                {
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(_item, "PropertyChanged", Item_PropertyChanged);
                }

                NotifyPropertyChanged("Item");
                // DisplayText depends on Item.Name, so it changes whenever Item does.
                NotifyPropertyChanged("DisplayText");
                // The click command's availability depends on the item's CanEdit/CanOpen flags, so
                // bound controls must re-query it.
                HyperlinkClick.RaiseCanExecuteChanged();
            }
        }

        public string DisplayText
        {
            get
            {
                // The resolved item's name wins; before resolution, or when the item has no name,
                // the name from the link is shown, and this can be null before any link was set.
                string name = Item?.Name;
                if (string.IsNullOrEmpty(name))
                    name = _displayName;
                return name;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The command refresh is queued on the control's dispatcher so it runs on the UI
            // thread even if the item raises PropertyChanged from another thread.
            Dispatcher.BeginInvoke(new Action(() => HyperlinkClick.RaiseCanExecuteChanged()));
            NotifyPropertyChanged("DisplayText");
        }

        /// <summary>
        /// Gets or sets the field name (as in ERPViewDescFieldEntity.FieldName) of the document field
        /// </summary>
        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        /// <summary>
        /// The MelveVo connection
        /// </summary>
        public Base.MelveVoConnection Connection
        {
            get { return (Base.MelveVoConnection)GetValue(ConnectionProperty); }
            set { SetValue(ConnectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the error string (this is null if the link could be resolved, the text for metadata load failure or load states otherwise)
        /// </summary>
        public string ErrorString
        {
            get { return (string)GetValue(ErrorStringProperty); }
            set { SetValue(ErrorStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MelveVo link string
        /// </summary>
        public string DMSLink
        {
            get { return (string)GetValue(DMSLinkProperty); }
            set { SetValue(DMSLinkProperty, value); }
        }

        IEnumerable<IContextMenuItem> ICustomContextMenuControl.Items
        {
            get
            {
                // An unresolved link gets an empty menu, so no action can run without an item.
                if (Item == null)
                    return new IContextMenuItem[0];

                var res = new List<IContextMenuItem>();
                res.Add(new ContextMenuItem() { Name = tr._("Copy URL to clipboard"), Command = new DelegateCommand(CopyUrlToClipboard) });
                // The separator is added only when at least one edit or open entry follows it.
                if (Item.CanEdit || Item.CanOpen)
                    res.Add(new ContextMenuItem() { IsSeparator = true });
                if (Item.CanEdit)
                    res.Add(new ContextMenuItem() { Name = tr._("Edit in MelveVo"), Command = new DelegateCommand(DoHyperlinkEdit), Highlight = !Item.PreferOpen });
                if (Item.CanOpen)
                {
                    res.Add(new ContextMenuItem() { Name = tr._("Open in MelveVo"), Command = new DelegateCommand(DoHyperlinkOpen), Highlight = Item.PreferOpen || !Item.CanEdit });
                    res.Add(new ContextMenuItem() { Name = tr._("Save As"), Command = new DelegateCommand(DoHyperlinkSaveAs) });
                }

                return res;
            }
        }

        private static void DMSLinkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var that = d as DocumentControl;
            // The resolve is async void and is not awaited; its outcome arrives later through Item
            // or ErrorString.
            if (that != null)
                that.DMSLinkPropertyChangedAsync();
        }

        private async void DMSLinkPropertyChangedAsync()
        {
            // Interlocked.Increment returns this resolve's own generation; e.g. links set in quick
            // succession get 1, 2, 3, and only a fetch holding 3 may still write its result.
            int myLoadCounter = Interlocked.Increment(ref _loadCounter);
            string itemId;
            // GetLinkParts writes _displayName directly, so the name is shown immediately, before
            // the fetch finishes.
            DMSHelper.GetLinkParts(Connection, DMSLink, out _displayName, out itemId);
            NotifyPropertyChanged("DisplayText");
            ErrorString = null;
            // Clearing first keeps the previous link's item from lingering while the new one
            // resolves; this also disposes that item through the setter.
            Item = null;
            // With no item id the control keeps showing only the display name, with no item and no
            // error.
            if (!string.IsNullOrEmpty(itemId))
            {
                // Check that the item can be opened
                try
                {
                    var item = await Helper.MelveVo.GetItemAsync(itemId);
                    // Update the item, but only if we are still the requested one
                    lock (this)
                    {
                        // The generation check and assignment happen under the same lock so a
                        // newer request cannot slip in between them.
                        if (_loadCounter == myLoadCounter)
                            Item = item;
                    }
                }
                catch (Exception ex)
                {
                    // Wrapper exceptions are peeled off so the message shown is the real cause;
                    // e.g. an AggregateException around a TargetInvocationException around an I/O
                    // error yields the I/O error's message.
                    while ((ex is ContainerException || ex is System.Reflection.TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
                        ex = ex.InnerException;
                    // Failures of superseded requests are ignored so they don't mark a newer link
                    // as broken.
                    if (_loadCounter == myLoadCounter)
                        ErrorString = ex.Message;
                }
            }
        }

        /// <summary>
        /// Gets or sets the hyperlink click command
        /// </summary>
        public DelegateCommand HyperlinkClick { get; set; }

        /// <summary>
        /// Performs the hyperlink click command
        /// </summary>
        private void DoHyperlinkClick()
        {
            try
            {
                if (Item != null)
                {
                    // Preference: if we are in a embedded dialog, then we open the file, as we can be sure that
                    // only the dialog we need will be activated (and not one of the embedding window).
                    bool embedded = Window.GetWindow(this) is EmbeddedDialog;
                    // Edit is chosen when allowed and not outranked by PreferOpen; otherwise open;
                    // an item allowing neither raises "Not permitted", which the catch below shows
                    // to the user.
                    if (Item.CanEdit && !Item.PreferOpen)
                    {
                        this.Connection.EditFile(WpfParentWindow.GetParentWindow(this, embedded), Item.Id);
                    }
                    else if (Item.CanOpen)
                    {
                        this.Connection.OpenFile(WpfParentWindow.GetParentWindow(this, embedded), Item.Id, null);
                    }
                    else
                        throw new Exception(tr._("Not permitted"));
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                // Unwrap reduces wrapped exceptions to the inner message before it is shown.
                Message.ErrorBox(this, tr._("Cannot open document:\n\n{0}", e.Unwrap().Message), tr._("Error"));
            }
        }

        /// <summary>
        /// Handles the mouse move event and starts a dnd operation if one started
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point mpos = e.GetPosition(null);
            // Distance from the press point; the drag starts only after movement beyond the system
            // minimum on either axis, so a plain click stays a click.
            Vector diff = _possibleDragStart - mpos;

            if (_isDraggingPermitted && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                e.RightButton != System.Windows.Input.MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Cleared first so further mouse moves in the same gesture cannot start a second
                // drag.
                _isDraggingPermitted = false;
                List<IDMSSystemItem> filesToDrag = new List<IDMSSystemItem>();
                bool embedded;
                // The currently selected item goes into filesToDrag
                if (Item != null)
                {
                    try
                    {
                        filesToDrag.Add(Item);
                        // Multi-row dragging needs the FieldName column name and a grid model in
                        // Tag with more than one selected row; otherwise only the current item is
                        // dragged.
                        if (!string.IsNullOrEmpty(FieldName))
                        {
                            if (this.Tag is ERPGridModelBase model && model.SelectedItems?.Count > 1)
                            {
                                // A set, so rows sharing the same link contribute it once.
                                var links = new HashSet<string>();
                                foreach (var item in model.SelectedItems)
                                {
                                    string linkStr = string.Empty;
                                    // Only entity and expando rows can be read; other row types
                                    // add no link.
                                    if (item is ERPViewEntity entity)
                                    {
                                        linkStr = EntityCopyHelper.GetValue(entity, FieldName) as string;
                                    }
                                    else if (item is System.Dynamic.ExpandoObject expando)
                                    {
                                        linkStr = EntityCopyHelper.GetValue(expando, FieldName) as string;
                                    }

                                    if (!string.IsNullOrEmpty(linkStr))
                                        links.Add(linkStr);
                                }

                                // Only apply multi-selection drag if the dragged item is part of the selection
                                if (links.Contains(this.DMSLink))
                                {
                                    // but only add those files, that have other ids than the currently selected one
                                    foreach (var link in links)
                                    {
                                        // Each other link is fetched and waited for within its own
                                        // loop pass, so the items are resolved one at a time and
                                        // all are in filesToDrag before the drag starts.
                                        List<Task> tasks = new List<Task>();
                                        if (link != this.DMSLink)
                                        {
                                            string itemId;
                                            DMSHelper.GetLinkParts(this.Connection, link, out _displayName, out itemId);
                                            // The continuation logs a failed fetch and skips it,
                                            // and skips a null result, so one unreadable link does
                                            // not cancel the drag.
                                            tasks.Add(Helper.MelveVo.GetItemAsync(itemId).ContinueWith(task =>
                                            {
                                                if (task.Exception != null)
                                                    Logging.WriteException(task.Exception);
                                                else
                                                {
                                                    IDMSSystemItem item = task.Result;
                                                    if (item != null)
                                                    {
                                                        // Lock as this function may be reentered.
                                                        // It does not matter if multiple items with the same Id are added.
                                                        lock (filesToDrag)
                                                            filesToDrag.Add(item);
                                                    }
                                                }
                                            }));
                                        }

                                        // Do not return until the items were added to the drag list
                                        Task.WaitAll(tasks.ToArray());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while collecting items logs the error and drops the whole
                        // drag.
                        Logging.WriteException(ex);
                        return;
                    }
                }

                // Make sure that classification metadata is already present since these values are the second to be dropped
                if (filesToDrag?.Any() ?? false)
                {
                    // EnforceFullLoad is called on each item so its metadata is loaded before the
                    // drop consumer reads it.
                    foreach (var itm in filesToDrag)
                        itm.EnforceFullLoad();
                }

                embedded = Window.GetWindow(this) is EmbeddedDialog;
                var parentWindow = WpfParentWindow.GetParentWindow(this, embedded);
                // The current item is always first in the array, followed by the other selected
                // rows' items.
                Helper.MelveVo.StartDragAndDrop(parentWindow, true, filesToDrag.ToArray());
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Releasing any button ends the chance to start a drag from this press.
            _isDraggingPermitted = false;
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            _isDraggingPermitted = false;
        }

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Preview handler, so the start point is recorded even if a child element handles the
            // press.
            _possibleDragStart = e.GetPosition(null);
            _isDraggingPermitted = true;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Determines if the hyperlink click command can be performed
        /// </summary>
        private bool CanHyperlinkClick()
        {
            // Matches the branches of DoHyperlinkClick: a click is possible only for a resolved
            // item that can be edited or opened.
            return Item != null && (Item.CanEdit || Item.CanOpen);
        }

        private void DoHyperlinkEdit()
        {
            try
            {
                if (Item != null && Item.CanEdit)
                {
                    // Unlike a plain click, the context-menu action always looks up the parent
                    // window as non-embedded.
                    this.Connection.EditFile(WpfParentWindow.GetParentWindow(this, false), Item.Id);
                }
                else
                {
                    Message.ErrorBox(this, tr._("Not permitted"), tr._("Error"));
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                Message.ErrorBox(this, tr._("Cannot open document:\n\n{0}", e.Unwrap().Message), tr._("Error"));
            }
        }

        private void DoHyperlinkSaveAs()
        {
            try
            {
                if (Item != null && Item.CanOpen)
                {
                    var dlg = new SaveFileDialog();
                    dlg.FileName = Item.Name;
                    dlg.Filter = tr._("All files") + "|*.*";
                    // The grid model in Tag supplies the connection URI and, for table views, the
                    // view id; these key the remembered folder, falling back to an empty URI and
                    // 0.
                    var erpEntry = Tag as ERPGridModelBase;
                    string url = string.Empty;
                    int viewId = 0;
                    if (erpEntry != null)
                    {
                        url = erpEntry.Addon.Connection.URI.ToString(); 
                        if (erpEntry is TableViewModel)
                            viewId = (erpEntry as TableViewModel).View.Id;
                    }

                    var savemark = "Document_SaveAs";
                    // The last folder used for this URI, view and key becomes the dialog's
                    // starting folder.
                    string startPath = ConfigHelper.GetConfiguration(url, viewId, savemark);
                    dlg.InitialDirectory = startPath;
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        // The target file is created before the item is looked up; if the lookup
                        // finds nothing, the user is told and the method returns.
                        using (var dest = System.IO.File.Create(dlg.FileName))
                        {
                            // Only the first match for the item id is used.
                            var di = Connection.GetFiles(new[] { Item.Id }).FirstOrDefault();
                            if (di == null)
                            {
                                Message.ErrorBox(this, tr._("Document could not be found in MelveVo"), tr._("Could not open file"));
                                return;
                            }
                            Connection.DownloadToStream(di, dest);
                            startPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                            // The folder is remembered only after a successful download, so a
                            // cancelled or failed save leaves the previous choice in place.
                            ConfigHelper.SetConfiguration(url, viewId, savemark, startPath);
                        }
                        Message.Info(this, tr._("File saved"));
                    }
                }
                else
                    Message.ErrorBox(this, tr._("Not permitted"), tr._("Error"));
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                Message.ErrorBox(this, tr._("Cannot save document:\n\n{0}", e.Unwrap().Message), tr._("Error"));
            }
        }

        private void DoHyperlinkOpen()
        {
            try
            {
                if (this.Item != null && Item.CanOpen)
                {
                    this.Connection.OpenFile(WpfParentWindow.GetParentWindow(this, false), Item.Id, null);
                }
                else 
                {
                    Message.ErrorBox(this, tr._("Not permitted"), tr._("Error"));
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                Message.ErrorBox(this, tr._("Cannot open document:\n\n{0}", e.Unwrap().Message), tr._("Error"));
            }
        }

        private void CopyUrlToClipboard()
        {
            try
            {
                if (Item != null)
                {
                    // Writes the resolved link to the clipboard.
                    string dest = DMSHelper.GetLinkLink(Connection, DMSLink);
                    // Clipboard errors are caught below, logged and shown to the user.
                    Clipboard.SetText(dest);
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                Message.ErrorBox(this, tr._("Cannot copy URL to clipboard:\n\n{0}", e.Unwrap().Message), tr._("Error"));
            }
        }
    }
}
