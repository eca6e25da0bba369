using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.Export;
using DevExpress.Xpf.Grid;
using DevExpress.XtraPrinting;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Wrapper for ERPTableView
    /// </summary>
    class ERPTableViewWrapper : IViewControlWrapper, INotifyPropertyChanged
    {
        private ViewLoadingContainer m_Container;
        private ERPTableView m_View;
        private TableViewModel m_Model;
        private ERPView m_Data;
        private string m_Connection = Guid.NewGuid().ToString();
        private ConnectionAddon m_Addon;
        private bool m_NeedsPreview;
        private bool m_IsAttached;
        private bool m_Initialized;
        private string m_Path;
        private bool m_embedEditDialog;
        private bool m_IsHomeView;
        private ViewProperties m_ViewProperties = ViewProperties.None;
        private Task m_AttachTask;
        private int m_DetachRequests;
        private EventHandler m_SelectionChanged;
        private PropertyChangedEventHandler m_PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="addon">ConnectionAddon</param>
        /// <param name="view">ERP-View</param>
        /// <param name="needsPreview">Needs preview</param>
        /// <param name="path">Grouppath</param>
        public ERPTableViewWrapper(ConnectionAddon addon, ERPView view, bool needsPreview, string path)
        {
            m_Path = path;
            m_NeedsPreview = needsPreview;
            m_Container = new ViewLoadingContainer();
            m_Container.Message = tr._("Bereite Datenansicht vor...");
            m_ViewProperties = ViewProperties.None;
            m_Data = view;
            m_Addon = addon;
            ViewProperties = m_NeedsPreview ? ViewProperties.FilePreview : ViewProperties.None;
            WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(m_Addon.ERPConnection, nameof(ERPConnection.Notifications), (a, b) =>
            {
                
            });
        }

        /// <summary>
        /// UIElement of wrapper
        /// </summary>
        public UIElement Control => m_Container;

        /// <summary>
        /// Table view model
        /// </summary>
        public TableViewModel Model => m_Model;
        
        /// <summary>
        /// If true, and the selected entity has an choice column, then an inline grid-popup is used for selecting the value
        /// Otherwise the value is edited in an dropdown
        /// </summary>
        public bool EmbedEditDialog { get => m_embedEditDialog; set => m_embedEditDialog = value; }

        /// <summary>
        /// True, wenn der wrapper als HomeView verwendet wird
        /// </summary>
        public bool IsHomeView { get => m_IsHomeView; set => m_IsHomeView = value; }

        /// <summary>
        /// Properties of the view
        /// </summary>
        public ViewProperties ViewProperties
        {
            get => m_ViewProperties;
            private set
            {
                if (m_ViewProperties != value)
                {
                    m_ViewProperties = value;
                    m_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ViewProperties"));
                }
            }
        }

        /// <summary>
        /// Task on attach
        /// </summary>
        public Task AttachTask => m_AttachTask;

        /// <summary>
        /// Called when the control is attached the the parent control
        /// </summary>
        public void Attached()
        {
            // m_IsAttached works as an inverted "detach requested" flag: false means the view
            // should load, true means Detached() was called or InitializeModel failed. Clearing it
            // lets a new attach proceed after an earlier detach; while an earlier load is still
            // running it is cleared only after that load has finished.
            var previous = m_AttachTask;
            var detachRequests = System.Threading.Volatile.Read(ref m_DetachRequests);
            if (previous == null || previous.IsCompleted)
                m_IsAttached = false;
            lock (this)
            {
                if (m_Model != null)
                {
                    m_Model.EditorClosed -= M_Model_EditorClose;
                }
                if (!m_Initialized)
                {
                    //  we do that in a Task, so the containing TabContainer shows the tab and displays the loading view.
                    m_AttachTask = Task.Run(() =>
                    {
                        if (previous != null)
                        {
                            // Waits until a previous load finishes, so two background loads never
                            // build models at the same time.
                            previous.Wait();
                            m_IsAttached = false;
                            System.Threading.Thread.MemoryBarrier();
                            if (System.Threading.Volatile.Read(ref m_DetachRequests) != detachRequests)
                                m_IsAttached = true;
                        }
                        //Do nothing if detach is called
                        if (m_IsAttached || m_Initialized)
                            return;

                        //  When the connection switches from online to offline or vice versa, a notification is sent to all views
                        m_Addon.ViewChanged += E_Addon_OnlineOfflineSwitch;
                        // Same lock as Detached and DetachProc, so the model is never built while
                        // a detach is tearing down the previous one.
                        lock (this)
                            InitializeModel();
                        // The flag is checked again after each slow step. A detach that arrives in
                        // the middle releases whatever has been built so far, and m_Initialized
                        // stays false.
                        if (m_IsAttached)
                        {
                            DetachProc();
                            return;
                        }

                        //Initialize() wurde aufgerufen, als wir in der Task auf lock warteten.
                        if (m_IsAttached)
                        {
                            DetachProc();
                            return;
                        }

                        //  1. Container in UI Thread
                        m_Container.Dispatcher.Invoke(ShowView);
                        if (m_IsAttached)
                        {
                            DetachProc();
                            return;
                        }

                        m_SelectionChanged?.Invoke(this, EventArgs.Empty);
                        if (m_IsAttached)
                        {
                            DetachProc();
                            return;
                        }

                        // Set only after every step has run without a detach, so a later Attached
                        // call does not start the load again.
                        m_Initialized = true;
                    });
                }
            }
        }

        /// <summary>
        /// Notification on visibility change, leaves the model when the home view becomes hidden
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void M_ViewLoadingContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsHomeView)
            {
                // Only a transition to hidden triggers OnLeaving. Becoming visible does nothing.
                if (e.NewValue is bool isVisible && !isVisible)
                {
                    Model?.OnLeaving();
                }
            }
        }

        /// <summary>
        /// EventHandler for the AddOn's ViewChanged Event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="viewId">ErpViewId</param>
        private void E_Addon_OnlineOfflineSwitch(object sender, int viewId)
        {
            // The addon raises this for every view. Only the notification carrying this view's id
            // reloads this wrapper.
            if (viewId == m_Data.Id)
            {
                if (IsHomeView)
                {
                    Model?.OnLeaving();
                }
                Reload();
            }
        }

        /// <summary>
        /// Helper for exporting to csv format
        /// </summary>
        /// <param name="filename">Filename</param>
        public void ExportToCsv(string filename)
        {
            m_View?.Grid?.view.ExportToCsv(filename);
        }

        /// <summary>
        /// Helper for exporting to xlsx format
        /// </summary>
        /// <param name="filename">Filename</param>
        public void ExportToXlsx(string filename)
        {
            if (m_View?.Grid != null)
            {
                var options = new XlsxExportOptionsEx();
                // The handler is attached just for this export call and removed afterwards, so it
                // does not pile up across exports.
                options.CustomizeCell += CellCustimizeCell;
                m_View.Grid.view.ExportToXlsx(filename, options);
                options.CustomizeCell -= CellCustimizeCell;
            }
        }

        /// <summary>
        /// Customizes the content on export to customize fields with alignment, change replace linebreaks with \n in the xlsx file
        /// </summary>
        /// <param name="a">Args</param>
        void CellCustimizeCell(CustomizeCellEventArgs a)
        {
            if (a.AreaType == SheetAreaType.DataArea)
            {
                var alignment = new DevExpress.Export.Xl.XlCellAlignment() { VerticalAlignment = DevExpress.Export.Xl.XlVerticalAlignment.Top };
                if (a.Value is string s && s.Contains('\r'))
                {
                    try
                    {
                        // Turns CRLF or a lone CR into LF. For example, "a\r\nb\rc" becomes
                        // "a\nb\nc". If the replace fails, the original value is exported and the
                        // failure is logged.
                        a.Value = Regex.Replace(s, @"(\x0D)(\x0A)?", "\n");
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }
                    alignment.WrapText = true;
                }
                a.Formatting.Alignment = alignment;
                // Every data-area cell gets top alignment, with wrapping only where the text had
                // line breaks. Header and other areas keep the default formatting.
                a.Handled = true;
            }
        }

        /// <summary>
        /// Called when the view is removed from the parent container
        /// </summary>
        public void Detached()
        {
            // This flag tells the running attach task, and ShowView and RefreshView, to stop.
            System.Threading.Interlocked.Increment(ref m_DetachRequests);
            m_IsAttached = true;
            if (Model != null)
            {
                //Wenn wir den Editor geöffnet haben, müssen wir warten, bis er wieder geschlossen wird.
                lock (this)
                {
                    // While the editor is open, teardown is deferred until EditorClosed. Removing
                    // the handler before adding it keeps it registered once even if Detached is
                    // called repeatedly.
                    if (m_Model?.InEdit == true)
                    {
                        //Wait for closing editor
                        m_Model.EditorClosed -= M_Model_EditorClose;
                        m_Model.EditorClosed += M_Model_EditorClose;
                        return;
                    }
                    DetachProc();
                }
            }
            else
            {
                DetachProc();
            }
        }

        /// <summary>
        /// Notification for closed editor
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void M_Model_EditorClose(object sender, EventArgs e)
        {
            DetachProc();
        }

        /// <summary>
        /// Disposes resources
        /// </summary>
        private void DetachProc()
        {
            lock (this)
            {
                // The current grid is captured before m_View is cleared, so the deferred UI
                // callback can compare against it.
                var grid = m_View;
                m_Addon.ViewChanged -= E_Addon_OnlineOfflineSwitch;
                if (m_Model != null)
                {
                    m_Model.OnLeaving();
                    m_Model.EditorClosed -= M_Model_EditorClose;
                    m_Model.GridSelectionChanged -= Model_GridSelectionChanged;
                    m_Model.Dispose();
                    m_Model = null;
                }
                if (m_View != null)
                {
                    m_View.Dispatcher.Invoke(() => { m_View.DataContext = null; });
                    m_View = null;
                }
                if (m_Container != null)
                {
                    var mc = m_Container;
                    var mg = grid;
                    m_Container.IsVisibleChanged -= M_ViewLoadingContainer_IsVisibleChanged;
                    m_Container.Dispatcher.BeginInvoke(() =>
                    {
                        // The content is cleared only if it is still this grid. If a new attach
                        // has already placed another view, that view stays.
                        if (mc.ContentElement == mg)
                        {
                            mc.ContentElement = null;
                        }
                    });
                }
                m_Initialized = false;
            }
        }

        /// <summary>
        /// Reloads the view
        /// </summary>
        public void Reload()
        {
            if (m_Model == null)
            {
                return;
            }
            // The model reload runs on the UI thread. After that, the possibly updated view
            // definition is taken over and the preview flag recomputed.
            m_Container?.Dispatcher.Invoke(RefreshView);
            try
            {
                var relview = m_Model.View;
                if (relview != null)
                {
                    m_Data = relview;
                    AssignPreviewFlag();
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        /// <summary>
        /// Sets the preview flag of the view properties
        /// </summary>
        private void AssignPreviewFlag()
        {
            // Preview needs both the configuration switch and at least one preview column.
            // Otherwise all flags are reset to None, not just CanPreview.
            if (m_Model?.View?.Info?.Configuration?.ShowPreview == true && m_Model?.DocumentPreviewColumns.Any() == true)
            {
                ViewProperties |= ViewProperties.FilePreview;
            }
            else
            {
                ViewProperties = ViewProperties.None;
            }
        }

        /// <summary>
        /// Forwards the selection changed event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Model_GridSelectionChanged(object sender, EventArgs e)
        {
            m_SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets selected entitys
        /// </summary>
        /// <returns>List of Selection</returns>
        public System.Collections.Generic.IEnumerable<ISelection> GetSelection()
        {
            if (m_Model != null)
            {
                // ToArray materializes the selection now, so later grid changes do not alter the
                // returned list. It returns null when no model is loaded.
                return m_Model.SelectedEntities.Select(SelectionFactory).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Event invoked when Selection Changed
        /// </summary>
        public event EventHandler SelectionChanged
        {
            // Lock-free add and remove: the combined delegate is stored only if the field has not
            // changed since it was read, otherwise the loop retries. The events are raised from
            // background threads too.
            add { var w = m_SelectionChanged; EventHandler wc; do { wc = w; var wn = (EventHandler)Delegate.Combine(wc, value); w = System.Threading.Interlocked.CompareExchange(ref m_SelectionChanged, wn, wc); } while (w != wc); }
            remove { var w = m_SelectionChanged; EventHandler wc; do { wc = w; var wn = (EventHandler)Delegate.Remove(wc, value); w = System.Threading.Interlocked.CompareExchange(ref m_SelectionChanged, wn, wc); } while (w != wc); }
        }

        /// <summary>
        /// Event invoked when Property Changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { var w = m_PropertyChanged; PropertyChangedEventHandler wc; do { wc = w; var wn = (PropertyChangedEventHandler)Delegate.Combine(wc, value); w = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, wn, wc); } while (w != wc); }
            remove { var w = m_PropertyChanged; PropertyChangedEventHandler wc; do { wc = w; var wn = (PropertyChangedEventHandler)Delegate.Remove(wc, value); w = System.Threading.Interlocked.CompareExchange(ref m_PropertyChanged, wn, wc); } while (w != wc); }
        }

        /// <summary>
        /// Changes the view to the entity
        /// </summary>
        /// <param name="contentPath">Full path to entity</param>
        public void Goto(string[] contentPath)
        {
            Goto(contentPath, 0);
        }

        /// <summary>
        /// Changes the view to the entity at position "pos" of the path
        /// </summary>
        /// <param name="contentPath">Full path to entity</param>
        /// <param name="depth">Depth</param>
        private void Goto(string[] contentPath, int depth)
        {
            // The navigation waits first for the attach task and then for the data source to load.
            // It navigates only if loading reported success, and does nothing if no attach has
            // started.
            AttachTask?.ContinueWith((c) =>
            {
                m_Model.DataSourceLoadedTask.Task.ContinueWith((d) =>
                {
                    if (d.Result)
                    {
                        m_Model.Goto(contentPath);
                    }
                });
            });
        }

        /// <summary>
        /// Shows the view
        /// </summary>
        private void ShowView()
        {
            if (!m_IsAttached)
            {
                // Skipped when a detach has been requested, so no view is created for a wrapper
                // that is being torn down.
                m_Container.ContentElement = m_View = new ERPTableView(m_Model);
                m_Container.IsVisibleChanged += M_ViewLoadingContainer_IsVisibleChanged;
            }
        }

        /// <summary>
        /// Reloads the view
        /// </summary>
        private void RefreshView()
        {
            if (!m_IsAttached)
            {
                m_Model.Reload();
            }
        }

        /// <summary>
        /// Initializes the model
        /// </summary>
        private void InitializeModel()
        {
            try
            {
                // Falls back to the application dispatcher when there is no container.
                m_Model = new TableViewModel(m_Addon, m_Container?.Dispatcher ?? Application.Current.Dispatcher, m_Data, m_Path, null, true, null);
                m_Model.IsHomeView = IsHomeView;
                m_Model.GridSelectionChanged += Model_GridSelectionChanged;
                AssignPreviewFlag();
                m_SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                // A failed model build is treated like a detach request, so the attach task tears
                // down and stops.
                m_IsAttached = true;
            }
        }

        /// <summary>
        /// Creates an instance of an selection
        /// </summary>
        /// <param name="entity">ERP-View-Entity</param>
        /// <returns>Instance of ISelection</returns>
        private ISelection SelectionFactory(ERPViewEntity entity)
        {
            var select = new Selection()
            {
                Name = entity.__Id.ToString()
            };
            var list = new System.Collections.Generic.List<ISelectionInfo>();
            foreach (IColumnInfo i in m_Model.DocumentPreviewColumns)
            {
                // The field value is read by reflection using the column's field name. Missing
                // properties and non-string values give null.
                var val = entity.GetType().GetProperty(i.FieldName)?.GetValue(entity) as string;
                if (i.DataType == ERPDataType.LinkFile || i.DataType == ERPDataType.LinkUrl)
                {
                    list.Add(new FileSelectionInfo()
                    {
                        FieldName = i.DisplayName,
                        Link = DMSHelper.GetLinkLink(m_Addon.Connection, val)
                    });
                }
                else if (i.DataType == ERPDataType.LinkFolder)
                {
                    list.Add(new FolderSelectionInfo()
                    {
                        FieldName = i.DisplayName,
                        Link = DMSHelper.GetLinkLink(m_Addon.Connection, val)
                    });
                }
                else if (i.DataType == ERPDataType.WebUrl && !string.IsNullOrWhiteSpace(val))
                {
                    try
                    {
                        list.Add(new UriSelectionInfo()
                        {
                            FieldName = i.DisplayName,
                            Uri = new Uri(val)
                        });
                    }
                    catch { }
                }
            }
            select.SelectionInfo = list;
            return select;
        }
    }
}
