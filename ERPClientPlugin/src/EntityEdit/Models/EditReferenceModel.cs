/*
 * Provides the grid model behind an entity reference property. The constructor builds the grid
 * view configuration and the filter from the parent field's settings. The grid shows ActiveFilter,
 * which widens FilterCriteria by OR with one excluded Id, and DoSort places rows whose Id is
 * int.MinValue apart from the rest. Copy commands turn ExpandoObject or ERPViewEntity rows into
 * text, and double-click opens the parent's edit dialog. Dropping files runs the parent's default
 * select-file-and-create action on a background task, with an optional edit dialog afterwards.
 * Most members reach the data, the actions and the dialogs through m_parent, which Dispose sets to
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DevExpress.Data.Filtering;
using DevExpress.Mvvm;

using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;

using Newtonsoft.Json;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    using System.Dynamic;
    using MelnoTec.DMS.ClientPlugin.ERP.Forms;

    /// <summary>
    /// Model für EditReferencePropertyModel.
    /// </summary>
    internal class EditReferenceModel : ERPGridModelBase
    {
        /// <summary>
        /// Übergeordnetes PropertyModel, in dem das EditReferencePropertyModel liegt.
        /// </summary>
        private EntityReferencePropertyModelBase m_parent;

        /// <summary>
        /// Id eines Objekts, das vom Filter ausgenommen wird.
        /// </summary>
        private int? m_idToExcludeFromFilter;

        /// <summary>
        /// Name der Id-Eigenschaft der Einträge.
        /// </summary>
        private readonly string IdProperty = "Id";

        /// <summary>
        /// Kontextmenü für die einzelnen Zellen.
        /// </summary>
        public ObservableBindingList<ContextMenuAction> ContextMenu { get; } = new ObservableBindingList<ContextMenuAction>();

        /// <summary>
        /// Initialisiert einen neue Instanz von <see cref="EntityEdit.Models.EditReferenceModel"/>.
        /// </summary>
        /// <param name="parent">Übergeordnetes PropertyModel, in dem das EditReferencePropertyModel liegt.</param>
        public EditReferenceModel(EntityReferencePropertyModelBase parent)
            : base(parent.Parent.Addon, parent.Parent.Model.Dispatcher)
        {
            // The grid starts unloaded; IsGridLoaded becomes true only in OnGridLoaded and goes
            // back to false on unload and on dispose.
            this.IsGridLoaded = false;
            this.m_parent = parent;
            this.MultiSelection = true;
            // Uses the field's view configuration when one is set, otherwise a new default
            // configuration, and then changes the summary and filter flags on that object.
            var conf = m_parent.Field.ViewInfo?.Configuration ?? new ERPViewConfiguration();
            // Summaries are shown only when at least one summary entry exists; a null
            // SummaryConfiguration gives null from the conditional call, which is not true, so the
            // result is false.
            conf.ShowSummary = conf.SummaryConfiguration?.Any() == true;
            conf.AllowFilter = parent.ShowFilter;
            ViewConfiguration = new FormsViewConfiguration() { Configuration = conf };
            // Per-pixel scrolling is switched off when the parent shows the grid in inline mode.
            AllowPerPixelScrolling = !parent.UseInlineMode;
            // The criteria text is read from the field config and parsed with
            // CriteriaOperator.Parse; assigning it goes through the FilterCriteria override below,
            // which raises ActiveFilter only on a change.
            if (m_parent.Field.Config.ContainsKey(Constants.FilterCriteriaOperatorConfigName))
            {
                FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(m_parent.Field.Config[Constants.FilterCriteriaOperatorConfigName]);
            }
            else
            {
                FilterCriteria = null;
            }
        }

        /// <inheritdoc/>
        public override void OnGridLoaded()
        {
            this.IsGridLoaded = true;
            base.OnGridLoaded();
        }

        /// <inheritdoc/>
        public override void OnGridUnloaded()
        {
            this.IsGridLoaded = false;
            base.OnGridUnloaded();
        }

        /// <inheritdoc/>
        public override bool IsLocalMode
        {
            get
            {
                return this.Parent.IsLocalMode;
            }
        }

        /// <summary>
        /// Ruft ab, ob das Grid geladen und bereit ist Daten abzufragen. Wenn False, schlagen alle LoadData-Abfragen fehl.
        /// </summary>
        public bool IsGridLoaded { get; private set; }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only for managed disposal: the model detaches from the parent, empties
            // the context menu and raises ItemSource so that bound views re-read it; Connection
            // and DataSource then return null through their null-conditional access.
            if (disposing)
            {
                this.IsGridLoaded = false;
                this.m_parent = null;
                this.ContextMenu.Clear();
                this.RaisePropertyChanged("ItemSource");
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Kontextmenüeinträge um die Inhalte der Zellen zu kopieren.
        /// </summary>
        private IEnumerable<ContextMenuAction> m_copyCellCommands;

        /// <inheritdoc />
        public override IEnumerable<ContextMenuAction> CopyCellCommands
        {
            get
            {
                // The list is built on first access and cached, so every later call returns the
                // same instances.
                if (this.m_copyCellCommands == null)
                {
                    var list = new List<ContextMenuAction>();
                    // Maps a row and a field to text: ExpandoObject rows and ERPViewEntity rows
                    // both go to EntityCopyHelper.GetCellValue with the current grid columns, and
                    // any other row type gives an empty string.
                    list.Add(new CopyContextMenuAction<object>(tr._("Copy content"), Constants.CopyCellActionPrefix, (entity, field) =>
                    {
                        if (entity is ExpandoObject expandoEntity)
                        {
                            return EntityCopyHelper.GetCellValue(expandoEntity, field, GridColumns, this.Addon);
                        }

                        if (entity is not ERPViewEntity erpViewEntity)
                        {
                            return string.Empty;
                        }

                        return EntityCopyHelper.GetCellValue(erpViewEntity, field, GridColumns, this.Addon);
                    }, this, true));
                    this.m_copyCellCommands = list;
                }

                return this.m_copyCellCommands;
            }
        }

        /// <summary>
        /// Kontextmenüeinträge um die Inhalte der Zeilen zu kopieren.
        /// </summary>
        private IEnumerable<ContextMenuAction> m_copyCommands;

        /// <inheritdoc />
        public override IEnumerable<ContextMenuAction> CopyCommands
        {
            get
            {
                if (this.m_copyCommands == null)
                {
                    var list = new List<ContextMenuAction>();
                    // Joins the row's values with the current culture's list separator, for
                    // example ";" under a German culture or "," under en-US.
                    list.Add(new CopyContextMenuAction<object>(tr._("Copy rows in local culture"), Constants.CopyLocalCommandPrefix, (entity, field) =>
                    {
                        if (entity is ExpandoObject expandoEntity)
                        {
                            return EntityCopyHelper.GetRowValue(expandoEntity, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, GridColumns, this.Addon);
                        }

                        if (entity is not ERPViewEntity erpViewEntity)
                        {
                            return string.Empty;
                        }


                        return EntityCopyHelper.GetRowValue(erpViewEntity, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, GridColumns, this.Addon);
                    }, this, false));
                    // Uses Constants.GermanCsvSeperator whatever the current culture is, so the
                    // output does not change from one machine to another.
                    list.Add(new CopyContextMenuAction<object>(tr._("Copy rows in system culture"), Constants.CopyRowsCommandPrefix, (entity, field) =>
                    {
                        if (entity is ExpandoObject expandoEntity)
                        {
                            return EntityCopyHelper.GetRowValue(expandoEntity, Constants.GermanCsvSeperator, GridColumns, this.Addon);
                        }

                        if (entity is not ERPViewEntity erpViewEntity)
                        {
                            return string.Empty;
                        }

                        return EntityCopyHelper.GetRowValue(erpViewEntity, Constants.GermanCsvSeperator, GridColumns, this.Addon);
                    }, this, false));
                    this.m_copyCommands = list;
                }

                return this.m_copyCommands;
            }
        }

        /// <summary>
        /// Ruft das übergeordnete ReferencePropertyModel ab.
        /// </summary>
        public EntityReferencePropertyModelBase Parent { get { return this.m_parent; } }

        /// <inheritdoc />
        public override void DoDoubleClick(object rowItem)
        {
            // ViewActions being null makes the action null; the dialog opens only for a non-null
            // row, and only when the parent's CanEditDialog accepts that action.
            var action = this.m_parent.ViewActions?.GetDefaultEntityAction(this.Addon, rowItem);

            if (rowItem != null && this.m_parent.CanEditDialog(action))
            {
                this.m_parent.DoEditDialog(action, false, null);
            }
        }

        /// <summary>
        /// Ruft ab, ob das HyperlinkEdit readonly ist. Für vreb-Felder nicht relevant.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Always false, so the reference edit is never read-only from this model.
                return false;
            }
        }

        /// <summary>
        /// Expor. Verbindung
        /// </summary>
        public MelveVoConnection Connection
        {
            get
            {
                // Reached through the parent chain; null once m_parent is cleared.
                return this.m_parent?.Parent.Model.Addon.Connection;
            }
        }

        /// <summary>
        /// Ruft ab, auf welche Datenquelle genau referenziert wird.
        /// </summary>
        public object DataSource
        {
            get
            {
                return this.m_parent?.DataSource;
            }
        }

        /// <summary>
        /// Setzt die Eigenschaften zurück, wenn die Datenquelle im Parent geändert wurde.
        /// </summary>
        public void ParentDatasourceChanged()
        {
            // Only raises the ItemSource notification so that bindings fetch the new data; no
            // state held in this class is reset.
            this.RaisePropertiesChanged("ItemSource");
        }

        /// <summary>
        /// Das selektierte Child-Objekt.
        /// </summary>
        public ExpandoObject SelectedObject
        {
            get
            {
                return this.GetValue<ExpandoObject>("SelectedObject");
            }
            set
            {
                this.SetValue(value, "SelectedObject");
            }
        }

        /// <summary>
        /// Null while filtering is disabled, otherwise FilterCriteria widened by the excluded Id so
        /// that this object stays visible. Example: FilterCriteria [Status] = 'Open' and excluded
        /// id 42 give ([Status] = 'Open') Or (Id == 42). When FilterCriteria is null, the excluded
        /// id is ignored and null is returned.
        /// </summary>
        public CriteriaOperator ActiveFilter
        {
            get 
            {
                if (this.IsFilterEnabled)
                {
                    if (this.m_idToExcludeFromFilter.HasValue && FilterCriteria != null)
                    {
                        return CriteriaOperator.Or(this.FilterCriteria, CriteriaOperator.Parse($"{this.IdProperty} == {this.m_idToExcludeFromFilter.Value}"));
                    }
                    return this.FilterCriteria;
                }
                return null;
            }
        }

        /// <summary>
        /// Pass null to remove the exclusion; the change notification makes bound grids re-read
        /// ActiveFilter.
        /// </summary>
        internal void ExcludeObjectFromFilter(int? id)
        {
            this.m_idToExcludeFromFilter = id;
            base.RaisePropertyChanged("ActiveFilter");
        }

        /// <summary>
        /// Stores the value and raises ActiveFilter only when it differs from the current value by
        /// !=, so repeated assignments of the same criteria do not trigger a refresh.
        /// </summary>
        public override CriteriaOperator FilterCriteria { get => base.FilterCriteria; set 
            {
                if (value != base.FilterCriteria)
                {
                    base.FilterCriteria = value;
                    base.RaisePropertyChanged("ActiveFilter");
                }
            }
        }

        /// <summary>
        /// Toggling filtering changes ActiveFilter between null and the criteria, so the
        /// notification is raised only on an actual change.
        /// </summary>
        public override bool IsFilterEnabled
        {
            get => base.IsFilterEnabled;
            set
            {
                if (base.IsFilterEnabled != value)
                {
                    base.IsFilterEnabled = value;
                    base.RaisePropertyChanged("ActiveFilter");
                }
            }
        }

        /// <summary>
        /// Rows whose Id is int.MinValue are ordered apart from the rest: in ascending order such a
        /// row compares greater (Result 1 when it is a, -1 when it is b), and the sign is flipped
        /// for descending order. Two such rows compare equal. Every other pair, including
        /// non-ExpandoObject rows, is left unhandled for the grid's default comparison.
        /// </summary>
        public override void DoSort(object a, object b, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            if (a is ExpandoObject itemA && b is ExpandoObject itemB)
            {
                // A row without an Id key reads as default 0, not int.MinValue, so that row is
                // sorted normally.
                int idA = GetValue<int>(a as ExpandoObject, this.IdProperty);
                int idB = GetValue<int>(b as ExpandoObject, this.IdProperty);
                if (idA == int.MinValue && idB != int.MinValue)
                {
                    e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? 1 : -1;
                    e.Handled = true;
                }
                else if (idB == int.MinValue && idA != int.MinValue)
                {
                    e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? -1 : 1;
                    e.Handled = true;
                }
                else if (idA == int.MinValue && idB == int.MinValue)
                {
                    e.Result = 0;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Reads the key through the ExpandoObject's dictionary view; the cast unboxes, so a stored
        /// value of another type (for example a long when T is int) throws InvalidCastException.
        /// </summary>
        private static T GetValue<T>(ExpandoObject entity, string field)
        {
            var obj = (IDictionary<string, object>)entity;
            if (obj.ContainsKey(field))
            {
                return (T)obj[field];
            }
            return default(T);
        }

        public override void SelectionChanged(object sel)
        {
            // Any selection that is not an ExpandoObject sets SelectedObject to null before the
            // base class handles the change.
            this.SelectedObject = sel as ExpandoObject;
            base.SelectionChanged(sel);
        }

        public override IEnumerable<ContextMenuAction> ContextMenuItems
        {
            get
            {
                // Returns the ContextMenu list itself, so entries added to it show up at once;
                // Dispose clears it.
                return ContextMenu;
            }
        }

        public override bool AllowDop => true;

        public override bool CanDropFiles(string[] files)
        {
            try
            {
                // An empty array is refused; a null array throws inside Any and ends in the catch,
                // which logs and returns false.
                if (!files.Any())
                {
                    return false;
                }

                return this.CreateFilesIsAllowed(files);
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                return false;
            }
        }

        private bool CreateFilesIsAllowed(string[] files)
        {
            try
            {
                // Files are accepted only when the parent's view actions provide a default
                // select-file-and-create action and ViewActionHelper allows those file names for
                // it.
                var selectFileAndCreateAction = ViewActionHelper.GetDefaultSelectFileAndCreateAction(this.Parent.ViewActions, this.Addon);

                if (selectFileAndCreateAction == null)
                {
                    return false;
                }

                return ViewActionHelper.IsSelectAndCreateFilesAllowed(selectFileAndCreateAction, files);
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                return false;
            }
        }

        public override void DropFiles(OutlookDataObjectWpf odo, OutlookDataFile[] files)
        {
            try
            {
                if (!files.Any())
                {
                    return;
                }

                // Only the names are used for the check; the OutlookDataFile objects and odo are
                // passed on to CreateFiles, which needs them to open the streams.
                string[] fileNames = files.Select(a => a.FileName).ToArray();
                if (this.CreateFilesIsAllowed(fileNames))
                {
                    // CreateFiles is not awaited; it catches and reports its own exceptions, so
                    // this catch sees only failures from the check.
                    CreateFiles(odo, files);
                }
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                this.HelperService.ShowMessage(tr._("There has been an error during file creation:\n{0}", x.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        private async void CreateFiles(OutlookDataObjectWpf odo, OutlookDataFile[] files)
        {
            // InEdit stays true for the whole creation, including the dialog, and is reset in the
            // finally block.
            this.Parent.Parent.Model.InEdit = true;
            var selectFileAndCreateAction = ViewActionHelper.GetDefaultSelectFileAndCreateAction(this.Parent.ViewActions, this.Addon);
            EntityEditModel usedModel = null;

            try
            {
                // The action parameter must be JSON with a ColumnName; otherwise the exception is
                // shown to the user by the catch below.
                SelectFileAndCreateParameters actionParams = JsonConvert.DeserializeObject<SelectFileAndCreateParameters>(selectFileAndCreateAction.ActionParameter);
                if (actionParams == null || string.IsNullOrEmpty(actionParams.ColumnName))
                {
                    throw new Exception(tr._("Missing column name"));
                }

                var createNewEntities = new List<ERPEntity>();

                // On a worker thread, each file gets a new model, its stream is uploaded into the
                // document property named by ColumnName, and that model's current entities are
                // collected; afterwards one model is built for all collected entities.
                Task dop = Task.Run(() =>
                {
                    if (!string.IsNullOrEmpty(actionParams.ColumnName))
                    {
                        // alle Datein verarbeiten
                        for (int i = 0; i < files.Length; i++)
                        {
                            OutlookDataFile file = files[i];
                            string fileLocalName = file.FileName;
                            if (!string.IsNullOrEmpty(fileLocalName))
                            {
                                try
                                {
                                    // A fresh model is created per file and disposed in the
                                    // finally block, even when the upload throws; such an
                                    // exception ends the task.
                                    usedModel = this.Parent.GetModel(selectFileAndCreateAction, true, true);
                                    var docProperty = usedModel.FieldList.FirstOrDefault(a => a.FieldName == actionParams.ColumnName) as EntityDocumentPropertymodel;
                                    if (docProperty != null)
                                    {
                                        // Opens the stream for file index i of the dropped data
                                        // and disposes it right after the upload.
                                        using (var stream = new OutlookStreamProvider(odo, i, file).GetStream())
                                        {
                                            docProperty.UploadFileInternal(fileLocalName, stream, true);
                                        }
                                    }

                                    // Entities are collected even when no document property
                                    // matched the column name.
                                    createNewEntities.AddRange(usedModel.GetCurrentEntities(true));
                                }
                                finally
                                {
                                    if (usedModel != null)
                                    {
                                        usedModel.Dispose();
                                    }

                                    usedModel = null;
                                }
                            }
                        }
                    }

                    if (createNewEntities.Any())
                    {
                        // usedModel is shared with the code after the task: it stays alive only
                        // when ShowDialog is set, so that the edit dialog can show it.
                        usedModel = this.Parent.GetModelForCreatedEntities(selectFileAndCreateAction, createNewEntities.ToArray());
                        if (!actionParams.ShowDialog)
                        {
                            // Saves directly when no dialog is wanted; the argument is true when a
                            // DialogAction is configured.
                            usedModel.PerformSave(!string.IsNullOrEmpty(selectFileAndCreateAction.DialogAction));
                        }

                        if (!string.IsNullOrEmpty(selectFileAndCreateAction.DialogAction))
                        {
                            // The helper service is handed over before the dialog action runs,
                            // because that action executes on this separate model.
                            usedModel.HelperService = this.HelperService;
                            usedModel.DoExecuteAction(selectFileAndCreateAction.DialogAction);
                        }

                        if (!actionParams.ShowDialog)
                        {
                            usedModel.Dispose();
                            usedModel = null;
                        }
                    }
                });

                // The wait window shows this message while the task dop runs.
                WaitWindowStatus status = new WaitWindowStatus();
                status.WaitMessage = tr._("Files are created...");
                WaitWindow.Show(status, dop, this.HelperService);


                // usedModel is non-null here only when entities were created and ShowDialog is
                // set; the dialog works on it and the finally block disposes it.
                if (usedModel != null)
                {
                    await this.Parent.ShowEditDialog(usedModel);
                }
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                this.HelperService.ShowMessage(tr._("There has been an error during file creation:\n{0}", x.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
            finally
            {
                // The dispose has its own try so that a failure there is logged and InEdit is
                // still reset.
                try
                {
                    if (usedModel != null)
                    {
                        usedModel.Dispose();
                    }
                }
                catch (Exception x)
                {
                    Logging.WriteException(x);
                }


                this.Parent.Parent.Model.InEdit = false;
            }
        }
    }
}
