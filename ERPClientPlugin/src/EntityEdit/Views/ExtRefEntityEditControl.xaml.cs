/*
 * Hosts an entity edit model inside a grid's inline edit form. When the form's current item
 * changes, the control finds the parent reference-property model and reads the grid row's id to
 * choose a default create or entity action. It builds the model on a worker thread and attaches it
 * to both the parent and itself. Save and cancel act through a form owner obtained by reflection.
 * Closing the form disposes the model, prompting first only when the close can be cancelled, and
 * reports the saved flag and entity id back to the parent.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.EditForm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaktionslogik für ExtRefEntityEditControl.xaml
    /// </summary>
    internal partial class ExtRefEntityEditControl : UserControl
    {
        private object m_lockObj = new object();
        private bool loaded = false;
        /// <summary>
        /// Monitor locks are reentrant on the same thread, so this flag, not m_lockObj, is what
        /// makes a nested DisposeEditModel call return at once instead of disposing twice.
        /// </summary>
        private bool m_inDisposeModel;

        /// <summary>
        /// Copied from the model just before it is disposed, so the result outlives the model and
        /// can reach EditFormClosing and CreationCompleted.
        /// </summary>
        public bool HasSaved { get; private set; }
        /// <summary>
        /// Id of the first entity, captured in EditFormClosing before disposal nulls EditModel;
        /// null when there was no model or no entity.
        /// </summary>
        private int? m_entityId;

        public ExtRefEntityEditControl()
        {
            // The command properties raise no change notification, so they are created before
            // InitializeComponent for XAML bindings to find them already set.
            SaveCommand = new DelegateCommand(DoSave, CanSave);
            CancelCommand = new DelegateCommand(DoCancel);
            this.InitializeComponent();
            LayoutUpdated += (s, e) =>
                {
                    if (!loaded)
                    {

                        loaded = true;
                    }
                };
        }

        #region Dependency Properties
        public static readonly DependencyProperty EditModelProperty = DependencyProperty.Register(
      "EditModel",
      typeof(EntityEditModel),
      typeof(ExtRefEntityEditControl));
        /// <summary>
        /// Each change of CurrentItem runs CurrentItemChanged, which starts building a new edit
        /// model.
        /// </summary>
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            "CurrentItem",
            typeof(EditFormRowData),
            typeof(ExtRefEntityEditControl), new PropertyMetadata(new PropertyChangedCallback(CurrentItemChanged)));
        #endregion Dependency Properties
        #region Properties
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; } 
        #endregion Properties
        private static bool m_basePropertyDiscoveryPerformed = false;
        private static PropertyInfo m_editFormOwnerProperty = null;
        /// <summary>
        /// Looks up the non-public instance property once per process and caches the result even
        /// when it is null, so a missing property is logged once and later calls return null
        /// without retrying.
        /// </summary>
        private static PropertyInfo EditFormOwnerProperty
        {
            get
            {
                if (!m_basePropertyDiscoveryPerformed)
                {
                    m_basePropertyDiscoveryPerformed = true;
                    string propertyName = "EditFormOwner";
                    try
                    {
                        m_editFormOwnerProperty = typeof(EditFormRowData).GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
                    }
                    catch (Exception e)
                    {
                        Common.Logging.WriteWarnException(e);
                    }
                    if (m_editFormOwnerProperty == null)
                    {
                        Common.Logging.WriteDebug("'{0}' not found in '{1}'", propertyName, typeof(EditFormRowData).Name);
                    }
                }
                return m_editFormOwnerProperty;
            }
        }

        /// <summary>
        /// Returns null when the property was not found, when reading it throws (logged as a
        /// warning), or when the value is not an EditFormOwnerEx; callers treat null as no form.
        /// </summary>
        private EditFormOwnerEx GetFormOwner(EditFormRowData row)
        {
            try
            {
                return EditFormOwnerProperty?.GetValue(row) as EditFormOwnerEx;
            }
            catch (Exception e)
            {
                Common.Logging.WriteWarnException(e);
            }
            return null;
        }

        private void DoSave()
        {
            var form = GetFormOwner(this.RowData);
            if (form != null)
            {
                // The save runs first, while the model still exists; closing the form then
                // raises EditFormClosing. The false argument is passed through as given.
                form.CloseAndPerformAction(() =>
                {
                    try
                    {
                        // Save errors are logged here and not passed on to the form owner.
                        EditModel?.SaveInternalDialog();
                    }
                    catch (Exception e)
                    {
                        Common.Logging.WriteException(e);
                    }
                }, false);
            }
        }

        private bool CanSave()
        {
            // With no model attached, Save stays disabled.
            return this.EditModel?.CanSaveEntity() ?? false;
        }

        private void DoCancel()
        {
            this.RowData?.Cancel();
        }

        /// <summary>
        /// Null whenever the DataContext is not an edit-form row, which turns DoCancel into a
        /// no-op.
        /// </summary>
        private EditFormRowData RowData 
        {
            get
            {
                return DataContext as EditFormRowData;
            }
        }

        /// <summary>
        /// Parent model that holds the current child model; disposal clears its ChildModel, and the
        /// close handler reports completion to it.
        /// </summary>
        private EntityReferencePropertyModelBase EditParent { get; set; }

        public EntityEditModel EditModel
        {
            get { return (EntityEditModel)GetValue(EditModelProperty); }
            set { SetValue(EditModelProperty, value); }
        }

        public EditFormRowData CurrentItem
        {
            get { return (EditFormRowData)GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        private static void CurrentItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ExtRefEntityEditControl;
            if (control != null)
            {
                // Collapsed first so that stale content is hidden while a model is looked up or
                // built.
                control.Visibility = Visibility.Collapsed;
                var formView = GetParentOfType<EditExtRefControl>(control);
                var parentModel = PropertyChangeProxy.GetObject<EntityReferencePropertyModelBase>(formView?.DataContext);
                // A parent that already holds a child model is mid-edit, so a second model is not
                // created for it, and the form showing that model is made visible again.
                if (parentModel?.ChildModel != null)
                {
                    control.Visibility = Visibility.Visible;
                    return;
                }
                // BeginInvoke moves the work out of the property-change callback to a later
                // dispatcher pass. The async lambda runs as a fire-and-forget Action, so this
                // catch is the only place its exceptions surface; on failure the owning model is
                // closed with the unwrapped message.
                control.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    try
                    {
                        await control.CurrentItemChanged(parentModel);
                    }
                    catch (Exception e)
                    {
                        Common.Logging.WriteException(e);
                        parentModel?.Parent?.Model?.Close(e.Unwrap().Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Returns true only when a close should be cancelled: on a nested call, or when maySave is
        /// set and AskForSaveIfChanged returns true, which leaves the model in place. A model that
        /// is mid-save is not disposed, but the parent's ChildModel is still cleared.
        /// </summary>
        private bool DisposeEditModel(bool maySave)
        {
            lock (this.m_lockObj)
            {
                if (this.m_inDisposeModel)
                    return true;
                this.m_inDisposeModel = true;
                try
                {
                    bool visible = this.IsLoaded;
                    if (this.EditModel != null && !this.EditModel.IsInSave)
                    {
                        if (maySave && this.EditModel.AskForSaveIfChanged())
                        {
                            return true;
                        }
                        HasSaved = this.EditModel?.HasSaved ?? false;
                        this.EditModel.Dispose();
                        this.EditModel = null;
                    }
                    if (this.EditParent != null)
                    {
                        this.EditParent.ChildModel = null;
                    }
                    return false;
                }
                finally
                {
                    this.m_inDisposeModel = false;
                }
            }
        }

        /// <summary>
        /// Walks visual parents only, starting above depObj itself; returns null for null input or
        /// when the root is reached without a match.
        /// </summary>
        private static T GetParentOfType<T>(DependencyObject depObj) where T : class
        {
            if (depObj == null) return default(T);

            DependencyObject parent = VisualTreeHelper.GetParent(depObj);

            if (parent == null)
                return default(T);
            if (parent is T)
                return parent as T;
            return GetParentOfType<T>(parent);
        }
        /// <summary>
        /// Discards any previous model without prompting. Returns early, leaving the control
        /// collapsed, when there is no row handle or grid, or when the row is not a dictionary.
        /// </summary>
        private async Task CurrentItemChanged(EntityReferencePropertyModelBase parentModel)
        {
            DisposeEditModel(false);
            if (CurrentItem != null && parentModel != null)
            {
                bool isCreate = true;
                int editID = 0;
                GridControl grid = GetParentOfType<GridControl>(this);
                int? rowHandle = (GetFormOwner(CurrentItem)?.Source as RowData)?.RowHandle?.Value;
                IDictionary<string, object> gridrow = null;
                if (rowHandle != null && grid != null)
                {
                    // Am Anfang immer Create. Wenn Edit dann kommt echtes Entity in Models.Model
                    gridrow = grid.GetRow(rowHandle.Value) as IDictionary<string, object>;
                    if (gridrow == null)
                        return;
                    object colVal;

                    // A missing or non-int value gives create with id 0; int.MinValue gives
                    // create; any other int, such as 42, gives an edit of entity 42.
                    if (gridrow.TryGetValue("__compukId__", out colVal) && colVal is int)
                    {
                        editID = (int)colVal;
                        isCreate = (int)colVal == int.MinValue;
                    }
                }
                else
                {
                    return;
                }

                // The finally block restores visibility and hides the loading panel even when
                // model creation throws or CanEditDialog refuses.
                Visibility = Visibility.Collapsed;
                if (grid != null)
                    grid.ShowLoadingPanel = true;
                try
                {
                    ERPViewAction action = null;

                    if (isCreate)
                        action = ViewActionHelper.GetDefaultCreateAction(parentModel.ViewActions, parentModel.Parent.Addon);
                    else
                        action = ViewActionHelper.GetDefaultEntityAction(
                            parentModel.ViewActions,
                            parentModel.Parent.Addon,
                            parentModel.SelectedItems,
                            false);
                    // When the parent refuses the action, the edit row is cancelled instead of
                    // opening an empty form.
                    if (!parentModel.CanEditDialog(action))
                    {
                        DoCancel();
                        return;
                    }
                    // GetModel runs on the thread pool; the await resumes on the dispatcher
                    // context, so the steps below touch UI objects on the UI thread.
                    var model = await Task.Run(() =>
                    {
                        return parentModel.GetModel(action, isCreate, false, editID);

                    });
                    if (isCreate)
                    {
                        // Writing the new id back into the row makes a later item change on the
                        // same row take the edit path. First() throws on an empty list, which ends
                        // in the caller's catch.
                        int id = model.Entities.First().Id;
                        gridrow["__compukId__"] = id;
                    }


                    EditParent = parentModel;
                    // The weak subscription keeps the parent's CloseEdit event from holding this
                    // control alive; it is removed in TableView_EditFormClosed.
                    WeakEventManager<EntityReferencePropertyModelBase, EventArgs>.AddHandler(EditParent, "CloseEdit", EditParent_CloseEdit);
                    EditParent.ChildModel = model;
                    EditModel = model;

                        EditModel.InitLayoutCtrl();
                        var table = grid.View as EditFormTableView;
                        if (table != null)
                        {
                            // The height is capped to the grid's visible area minus 24 when that
                            // area exceeds 64; for example, 500 gives a MaxHeight of 476, while 60
                            // leaves it unchanged.
                            double height = table.ScrollContentPresenter.ActualHeight;
                            if (height > 64)
                            {
                                height -= 24;
                                this.MaxHeight = height;  
                            }
                            table.EditFormClosing += TableView_EditFormClosing;
                            table.EditFormClosed += TableView_EditFormClosed;

                        }

                }
                finally
                {
                    Visibility = Visibility.Visible;
                    if (grid != null)
                        grid.ShowLoadingPanel = false;
                }
                grid = null;
                gridrow = null;
            }
        }
        private void EditParent_CloseEdit(object sender, EventArgs e)
        {
             DoCancel();
        }

      

        /// <summary>
        /// Exceptions here, such as a missing grid ancestor, are logged rather than raised into
        /// layout.
        /// </summary>
        private void ChildSizeChanged(object sender, SizeChangedEventArgs e)
        {

            try
            {
                if (e.HeightChanged)
                {
                    // Only growth scrolls, so that a form getting taller keeps the focused row in
                    // view.
                    if (e.NewSize.Height > e.PreviousSize.Height)
                    {

                        var view = GetParentOfType<GridControl>(this).View as EditFormTableView;

                        
                            
                        if(view != null)
                        {
                            if (!this.EditModel.IsCreate)
                            {
                                var focusedRow = view.FocusedRowHandle;
                            }
                            view.ScrollIntoView(view.FocusedRowHandle);
                        }
                        
                    }

                }
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// On load, scrolls the focused row into view, as ChildSizeChanged does on growth.
        /// </summary>
        private void ChildLoaded(object sender, EventArgs e)
        {
            var view = GetParentOfType<GridControl>(this)?.View as EditFormTableView;
            if (view != null)
            {
                if (!this.EditModel.IsCreate)
                {
                    var focusedRow = view.FocusedRowHandle;
                }
                view.ScrollIntoView(view.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Runs after EditFormClosing has captured HasSaved and m_entityId, reports them to the
        /// parent, then removes this handler and the weak CloseEdit subscription.
        /// </summary>
        private void TableView_EditFormClosed(object sender, EventArgs e)
        {
            var view = sender as EditFormTableView;
            

            if (view != null)
            {
                if (this.EditParent != null)
                {
                    this.EditParent.CreationCompleted(HasSaved, m_entityId);
                }
                view.EditFormClosed -= TableView_EditFormClosed;
            }
            if (this.EditParent != null)
            {
                WeakEventManager<EntityReferencePropertyModelBase, EventArgs>.RemoveHandler(this.EditParent, "CloseEdit", EditParent_CloseEdit);
            }
        }

        private void TableView_EditFormClosing(object sender, ExtCancelEventArgs e)
        {
            var view = sender as EditFormTableView;
            if(view != null)
            {
                // Read before DisposeEditModel, which sets EditModel to null.
                m_entityId = this.EditModel?.Entities.FirstOrDefault()?.Id;
                
                // CanCancel doubles as maySave, so only a cancellable close can prompt to save.
                e.Cancel = DisposeEditModel(e.CanCancel);
                e.HasSaved = HasSaved;
                // When the close is cancelled the handler stays attached, so the next close
                // attempt prompts again.
                if (e.Cancel == false)
                {
                    view.EditFormClosing -= TableView_EditFormClosing;
                }
            }
        }

        /// <summary>
        /// Unloading disposes without prompting, because there is no close to cancel.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DisposeEditModel(false);
        }

        private void EntityDialogLayoutControl_ChildLoaded(object sender, EventArgs e)
        {
        }
    }
}
