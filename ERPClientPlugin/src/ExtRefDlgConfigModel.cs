/*
 * Holds the settings for a column that references another table, keeping boolean and string
 * options through GetValue/SetValue and showing them as dialog entries declared by the attributes
 * on the class. Grid, tag and action models are built lazily on top of a view. That view is either
 * supplied through SetView or built from the referenced table's fields. Changing TagViewMode runs
 * OnTagModeSwitch, which moves tag columns between the grid and the model's DeleteDict and adds or
 * removes a weak handler for the tag model's TagColumn changes. HasChanges combines the three
 * models, and ReleaseData disposes the grid model so the next read of Model rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// AvailableProperty, ToolTipProperty and PropertyNames name members of this class as strings,
    /// so renaming IsRegularColumn, ToolTipProperty or any bound property also means changing these
    /// attributes; the InlineMode entry binds both InlineMode and NoInlineEdit.
    /// </summary>
    [SimpleConfigDialog(SettingsType.Boolean, "Bearbeiten des Datensatzes trotz Schreibschutz erlauben", 18, PropertyNames = new string[] { "AllowReadOnlyRefEdit" }, ExpressionProperty = "AllowReadOnlyRefEditExpr", AllowFieldsInExpression = true, AvailableProperty = "IsReadOnlyRefEditSupported")]
    [SimpleConfigDialog(SettingsType.Boolean, "Verweisende Datensätze im gleichen Dialog bearbeiten", 19, PropertyNames = new string[] { "InlineMode", "NoInlineEdit" }, AvailableProperty = "IsRegularColumn", ToolTipProperty = "ToolTipProperty")]
    [SimpleConfigDialog(SettingsType.Boolean, "Dokumenten- und Verzeichnisvorschau anzeigen", 20, PropertyNames = new string[] { "ShowPreview" })]
    [SimpleConfigDialog(SettingsType.TagColumn, "Tag-Ansicht verwenden", 21, PropertyNames = new string[] { "TagViewMode", "TagModel" }, AvailableProperty = "IsRegularColumn")]
    [SimpleConfigDialog(SettingsType.AdditionalActions,"",22,PropertyNames=new string[]{ "ActionModel" },AvailableProperty="IsRegularColumn",TabName="Aktionen",WithoutLabel =true)]
    [SimpleConfigDialog(SettingsType.TableColumnsExRef, "", 23, PropertyNames = new string[] { "Model" }, AvailableProperty = "IsRegularColumn", TabName="Ansicht", WithoutLabel=true)]
    internal class ExtRefDlgConfigModel : ConfigModelBase
    {
        // Backing field for View; it stays null until SetView assigns a view or the first read of
        // View builds a default one.
        MgmtView m_view;
        // Created by the Model getter and set back to null by ReleaseData; GetView reads this
        // field directly so that it never triggers construction.
        MgmtDialogColumnViewModel m_model;
        MgmtEditDialogTagModel m_tagModel;
        // Built by ActionModel on top of the current Model; ReleaseData drops it together with
        // m_model because it holds that model.
        MgmtViewActionsModelBase m_viewActionModel = null;


        // Evaluated once when the type initializes; each tr._ call pairs a translation key with
        // the German default text that the dialog attributes above also use.
        static string[] _markForTranslation = new string[] { tr._("Config.DISPLAY", "Verweisende Datensätze im gleichen Dialog bearbeiten"),
            tr._("ConfigExtRefView.Fields.ShowPreview.Name", "Dokumenten- und Verzeichnisvorschau anzeigen"),
            tr._("ConfigExtRef.Fields.InlineMode.Name", "Verweisende Datensätze im gleichen Dialog bearbeiten"),
            tr._("ConfigExtRef.Fields.TagViewMode.Name", "Tag-Ansicht verwenden"),
            tr._("ConfigExtRef.ToolTip.General", "Verweisende Datensätze werden autark dargestellt"),
            tr._("Config.Fields.AllowReadOnlyRefEdit.Name", "Bearbeiten des Datensatzes trotz Schreibschutz erlauben") };
                
        public override void SetView(MgmtView view)
        {
            // A supplied view replaces any default one; passing null makes the next read of View
            // build a fresh default.
            View = view;
        }

        MgmtView View
        {
            get
            {
                if (m_view == null)
                {
                    m_view = new MgmtView();
                    m_view.State = MgmtChangeState.New;
                    // Takes the referenced table's fields except TABLESET, IMP_AGGREGATE and
                    // system fields, and turns each into a view column marked New.
                    m_view.Columns = Column.ReferencedTable.Fields.Where(a => a.Type != ERPDataType.TABLESET &&
                        a.Type != ERPDataType.IMP_AGGREGATE &&
                        a.IsSystemField == false).Select(a => a.ToViewColumn()).ToArray();
                    foreach (MgmtViewColumn c in m_view.Columns)
                    {
                        c.State = MgmtChangeState.New;
                    }
                    m_view.ApplicationId = ApplicationId;
                    List<MgmtViewAction> actions = new List<MgmtViewAction>();
                    // The default view gets the create, edit and delete actions, each built with
                    // the same arguments.
                    actions.Add(ViewActionHelper.CreateAction(ViewActionHelper.CREATE_ACTION, true, null)); //Add-Action
                    actions.Add(ViewActionHelper.CreateAction(ViewActionHelper.EDIT_ACTION, true, null)); //Edit-Action
                    actions.Add(ViewActionHelper.CreateAction(ViewActionHelper.DELETE_ACTION, true, null)); //Delete-Action
                    m_view.Actions = actions.ToArray();
                    Column.ReferencedTable.SetTable(m_view);

                    m_view.ViewConfig = new ERPViewConfiguration();
                }
                // This runs on every read, including views passed to SetView, so such a view must
                // already carry a non-null ViewConfig.
                m_view.ViewConfig.AllowFilter = true;
                return m_view;
            }
            set
            {
                m_view = value;
            }
        }

        public override MgmtView GetView()
        {
            // Returns null while the grid model has not been built or when the column references
            // an interface; m_view and m_viewActionModel are passed as they are and may be null.
            if (m_model != null && IsRegularColumn)
            {
                return m_model.GetView(m_view, m_viewActionModel);
            }
            return null;
        }

        /// <summary>
        /// [ref_add] Preview auf der rechten Seite Tabelle anzeigen (Verzeichnisse und Dokumente)
        /// </summary>
        [ConfigValue("show_preview", ERPConfigType.BOOLEAN, false)]
        public bool ShowPreview
        {
            get { return GetValue<bool>("ShowPreview"); }
            set { SetValue<bool>(value, "ShowPreview"); }
        }

        /// <summary>
        /// allow_read_only_ref_edit configuration option for read-only columns and ExRefs
        /// </summary>
        [ConfigValue("allow_read_only_ref_edit", ERPConfigType.BOOLEAN, false)]
        public bool AllowReadOnlyRefEdit
        {
            get { return GetValue<bool>("AllowReadOnlyRefEdit"); }
            set { SetValue<bool>(value, "AllowReadOnlyRefEdit"); }
        }

        [ConfigValue("allow_read_only_ref_edit_expression", ERPConfigType.STRING, null)]
        public string AllowReadOnlyRefEditExpr
        {
            get { return GetValue<string>("AllowReadOnlyRefEditExpr"); }
            set { SetValue<string>(value, "AllowReadOnlyRefEditExpr"); }
        }

        // Always true, whatever the column, so the AllowReadOnlyRefEdit entry does not depend on
        // column type.
        public bool IsReadOnlyRefEditSupported { get { return true; } }

        // A column is regular when it has no ReferencedInterfaceId; most dialog entries and
        // GetView depend on this.
        public bool IsRegularColumn { get { return !Column.ReferencedInterfaceId.HasValue; } }

        /// <summary>
        /// Returns the tooltip for the current attribute
        /// </summary>
        public string ToolTipProperty
        {
            get
            {
                // A tooltip is returned only when NoInlineEdit is set; otherwise the entry has
                // none.
                if (NoInlineEdit)
                {
                    return tr._("ConfigExtRef.ToolTip.General", "Verweisende Datensätze werden autark dargestellt");
                }

                return null;
            }
        }

        protected override void InitCompleted()
        {
            string str = null;
            // A missing "sa_table" key is treated as "false", so NoInlineEdit defaults to off.
            if (Column.Configuration.ContainsKey("sa_table"))
                str = Column.Configuration["sa_table"];
            NoInlineEdit = UtilityFunctions.ToBool(str ?? "false");
            // RefTable is assigned only here, and the Model constructor receives it, so reading
            // Model before InitCompleted builds the grid model with a null RefTable.
            RefTable = Column.ReferencedTable;

            if (m_tagModel == null)
            {
                // If the TagModel getter already created a tag model, that one is kept; both paths
                // use the column's referenced table.
                m_tagModel = new MgmtEditDialogTagModel(this.RefTable, Column, TagViewModeTagColumn);
            }

            // Restores a saved tag mode. Unlike OnTagModeSwitch, this path does not call
            // UpdateTagColumns.
            if (TagViewMode)
            {
                EnableTagViewMode();
            }
        }

        private void TagModel_TagColumnChanged(object source, PropertyChangedEventArgs e)
        {
            // Reacts only while tag mode is on and only to TagColumn changes raised by a tag
            // model.
            if (TagViewMode && source is MgmtEditDialogTagModel && e.PropertyName == "TagColumn")
            {
                // With no HelperService, or when no invoke is required, the update runs on the
                // calling thread.
                if (Parent.HelperService?.InvokeRequired ?? false)
                {
                    Parent.HelperService.Invoke(() => { UpdateTagColumns(); });
                }
                else
                {
                    UpdateTagColumns();
                }
            }
        }

        private void UpdateTagColumns()
        {
            ColumnInfoMgmtWrapper colname = this.Model.GetColumnByName(MgmtEditDialogTagModel.TagNameColumnName);
            ColumnInfoMgmtWrapper colId = this.Model.GetColumnByName(MgmtEditDialogTagModel.TagIdColumnName);

            // By default the tag name column goes after the last grid column and the tag id right
            // after it.
            int nameIdx = this.Model.GridColumns.Count;
            int idIdx = nameIdx + 1;

            if (colname != null)
            {
                int index = this.Model.GridColumns.IndexOf(colname);
                if (index >= 0)
                {
                    this.Model.GridColumns.Remove(colname);
                    nameIdx = index;
                }
            }
            if (colId != null)
            {
                int index = this.Model.GridColumns.IndexOf(colId);
                if (index >= 0)
                {
                    this.Model.GridColumns.Remove(colId);
                    nameIdx = index;
                }
            }
            
            ColumnInfoMgmtWrapper tagName = new ColumnInfoMgmtWrapper(Model.Addon, View.ViewConfig, TagModel.GetTagNameColumn(null), nameIdx);
            ColumnInfoMgmtWrapper tagId = new ColumnInfoMgmtWrapper(Model.Addon, View.ViewConfig, TagModel.GetTagIdColumn(null), idIdx);

            // An index outside the current range falls back to Add. Example: with 5 grid columns
            // and neither tag column present, nameIdx is 5 and idIdx is 6, so the name is appended
            // (count becomes 6) and then the id is appended too.
            if (nameIdx >= 0 && nameIdx < Model.GridColumns.Count)
            {
                Model.GridColumns.Insert(nameIdx, tagName);
            }
            else
            {
                Model.GridColumns.Add(tagName);
            }
            if (idIdx >= 0 && idIdx < Model.GridColumns.Count)
            {
                Model.GridColumns.Insert(idIdx, tagId);
            }
            else
            {
                Model.GridColumns.Add(tagId);
            }

            // Stores the tag model's column name in the saved setting, then raises a change so
            // bindings on TagModel refresh.
            this.TagViewModeTagColumn = TagModel.ColumnName;
            this.RaisePropertyChanged("TagModel");
        }

        /// <summary>
        /// don't show referencing table, instead a simple text box/drop-down box (if "not_dropdown" not present)
        /// with table/interface value is shown
        /// </summary>
        public bool NoInlineEdit
        {
            // Seeded from the column's "sa_table" configuration in InitCompleted rather than from
            // a ConfigValue attribute.
            get { return GetValue<bool>("NoInlineEdit"); }
            set { SetValue<bool>(value, "NoInlineEdit"); }
        }
      
        public MgmtTableWrapperBase RefTable { get; private set; }

        /// <summary>
        /// always show referencing table inside dialog instead of referenced table (works only without 'no_inline_edit')
        /// </summary>
        [ConfigValue("inline_mode", ERPConfigType.BOOLEAN, null, AvailableProperty = "IsRegularColumn")]
        public bool InlineMode
        {
            get { return GetValue<bool>("InlineMode"); }
            set { SetValue<bool>(value, "InlineMode"); }
        }

        [ConfigValue("tagview_mode", ERPConfigType.BOOLEAN, null, AvailableProperty = "IsRegularColumn")]
        public bool TagViewMode
        {
            get { return GetValue<bool>("TagViewMode"); }
            // SetValue is handed OnTagModeSwitch, which moves the grid between regular and tag
            // columns.
            set { SetValue<bool>(value, OnTagModeSwitch, "TagViewMode"); }
        }

        // Available only while TagViewMode is on; UpdateTagColumns writes the tag model's current
        // column name here.
        [ConfigValue("tagview_mode_tagcolumn", ERPConfigType.STRING, null, AvailableProperty = "TagViewMode")]

        public string TagViewModeTagColumn
        {
            get { return GetValue<string>("TagViewModeTagColumn"); }
            set { SetValue<string>(value, "TagViewModeTagColumn"); }
        }

        private void OnTagModeSwitch()
        {
            // If no tag model exists yet (InitCompleted has not run and TagModel was not read),
            // the switch is skipped and InitCompleted applies the stored mode later.
            if (this.m_tagModel == null)
            {
                return;
            }
            
            Action switchAction = () =>
            {
                try
                {
                    if (TagViewMode)
                    {
                        EnableTagViewMode();
                        // After enabling, the tag name and id columns are rebuilt from the tag
                        // model.
                        UpdateTagColumns();
                    }
                    else
                    {
                        DisableTagViewMode();                        
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the TagViewMode change below is
                    // raised even when the switch fails.
                    Logging.WriteException(ex);
                }
            };

            // Make sure the switch happens on the UI-Thread
            if(Parent.HelperService?.InvokeRequired ?? false)
            {
                Parent.HelperService.Invoke(switchAction);
            } else
            {
                switchAction();
            }

            this.RaisePropertyChanged("TagViewMode");
        }

        private void EnableTagViewMode()
        {
            // View columns that belong to the tag view are taken back out of DeleteDict. Each one
            // is appended to the grid only if no grid column has the same FieldName, so enabling
            // again adds no duplicates.
            foreach (MgmtViewColumn column in View.Columns.Where(c => this.TagModel.IsTagViewColumn(c)))
            {
                this.Model.DeleteDict.Remove(column.FieldName);

                if (!Model.GridColumns.Any(a => column.FieldName.Equals(a.FieldName)))
                {
                    Model.GridColumns.Add(new ColumnInfoMgmtWrapper(Model.Addon, View.ViewConfig, column, Model.GridColumns.Count));
                }
            }

            // The weak subscription keeps the tag model from holding this instance alive;
            // DisableTagViewMode removes it again.
            WeakEventManager<MgmtEditDialogTagModel, PropertyChangedEventArgs>.AddHandler(this.TagModel, "TagColumn", TagModel_TagColumnChanged);
            this.RaisePropertyChanged("TagModel");
        }

        private void DisableTagViewMode()
        {
            // This is a deferred query, so it is evaluated again for each removed column in the
            // loop below.
            var tagColumns = from column in View.Columns where this.TagModel.IsTagViewColumn(column) select column;
            var models = from column in Model.GridColumns.OfType<ColumnInfoMgmtWrapper>() where this.TagModel.IsTagViewColumn(column.Column) select column;
            // ToArray takes a snapshot so GridColumns can be changed while looping.
            foreach (ColumnInfoMgmtWrapper column in models.ToArray())
            {
                this.Model.GridColumns.Remove(column);
                // Only columns that also exist in View are recorded in DeleteDict, keyed by
                // FieldName.
                if (tagColumns.Any(c => c.FieldName.Equals(column.FieldName)))
                {
                    Model.DeleteDict?.Add(column.FieldName, column);
                }
            }

            WeakEventManager<MgmtEditDialogTagModel, PropertyChangedEventArgs>.RemoveHandler(this.TagModel, "TagColumn", TagModel_TagColumnChanged);
            this.RaisePropertyChanged("TagModel");
        }

        public MgmtDialogColumnViewModel Model
        {
            get
            {
                if (m_model == null)
                {
                    try
                    {
                        // Reading View here builds the default view if none was set. If
                        // construction throws, the error is logged and m_model stays null, so
                        // Model can return null and the next read tries again.
                        m_model = new MgmtDialogColumnViewModel(Parent.HelperService?.ThreadDispatcher, Parent.ElementCache, RefTable, View.ViewConfig,
                            View.Columns, IsReadOnly, true, false, this);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                return m_model;
            }
            // Assignments are ignored; the value always comes from the lazy getter.
            set { /* unused */ }
        }

        public MgmtEditDialogTagModel TagModel
        {
            get
            {
                if (m_tagModel == null)
                {
                    try
                    {
                        // This fallback uses Column.ReferencedTable directly because RefTable may
                        // not be set yet.
                        m_tagModel = new MgmtEditDialogTagModel(Column.ReferencedTable, Column, TagViewModeTagColumn);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                return m_tagModel;
            }
            set { /* unused */ }
        }

        public Object ActionModel
        {
            get
            {
                if (m_viewActionModel == null)
                {
                    try
                    {
                        // Reading Model and View here can build them as well. If this constructor
                        // throws, the error is logged and null is returned.
                        m_viewActionModel = new MgmtViewActionsDialogModel(Model, View, RefTable, true);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                return m_viewActionModel;
            }
            set { /* unused */ }
        }

        public override bool HasChanges
        {
            get
            {                
                // Check if tagmode is active
                if (this.TagViewMode)
                {
                    // Unsaved tag model edits count only while tag mode is on.
                    if (this.TagModel?.HasChanges ?? false) return true;
                }

                // Check if regularmode is active
                if ((this.Model?.IsLoaded ?? false) &&
                    this.Model.HasChanges) return true;

                // Check view actions model
                if (this.m_viewActionModel?.HasChanges ?? false) return true;

                return false;
            }
        }
        public override void ReleaseData()
        {
            // After disposal, Model rebuilds the grid model on its next access. The tag model is
            // kept; the action model built on the disposed model is dropped.
            if (m_model != null)
            {
                m_model.Dispose();
                m_model = null;
                m_viewActionModel = null;
            }
        }
    }

}
