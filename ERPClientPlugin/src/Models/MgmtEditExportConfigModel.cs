/*
 * Backs a dialog that edits one data-export configuration. The constructor stores the incoming
 * configuration, wires the save and cancel commands, and takes table and data info from the parent
 * chain. It then calls Reload, which uses the export type definition to build the root field
 * model, the table models, and the optional additional-settings and script models. Field models
 * forward their property changes as HasChanged notifications, and HasChanged compares the current
 * values with the configuration passed to the constructor. DoSave builds a new configuration with
 * GetConfig, upgrades its version and reloads from it.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Field models point back to this instance as their Parent, so RemoveField can recognise
    /// top-level models by model.Parent == this.
    /// </summary>
    internal class MgmtEditExportConfigModel : ViewModelBase, IMgmtExportModel
    {
        /// <summary>
        /// Copied from the export type definition on each Reload.
        /// </summary>
        private bool m_AllowEditingOfRootName;
        /// <summary>
        /// Configuration passed to the constructor. Reload does not replace it, so HasChanged and
        /// GetConfig's identity fields keep referring to it.
        /// </summary>
        private MgmtExportConfiguration m_initConfig;
        /// <summary>
        /// ConfigurationVersion of the last loaded configuration, written back unchanged by
        /// GetConfig.
        /// </summary>
        private int m_configVersion;
        /// <summary>
        /// Dirty flag set by the HasChanged setter and cleared only by Reload.
        /// </summary>
        private bool m_hasChanged;
        /// <summary>
        /// Top-level field models as they stood at the end of Reload, used by FieldModelRemoved to
        /// detect removals.
        /// </summary>
        private MgmtEditExportBaseModel[] m_InitialFieldModels;
        /// <summary>
        /// Serialises GetTable(int) calls into the element cache.
        /// </summary>
        private object m_lockObj = new object();

        /// <summary>
        /// Reload must run last: it resolves table paths through Table and RootModel, and passes
        /// Parent.Parent.App to the script model.
        /// </summary>
        public MgmtEditExportConfigModel(MgmtExportConfiguration config, MgmtEditExportConfigsModel parent, string type)
        {
            this.m_initConfig = config;
            this.Type = type;

            this.Parent = parent;
            // The Save button is enabled only while CanSave returns true.
            this.SaveCommand = new DelegateCommand(this.DoSave, new Func<bool>(this.CanSave));
            this.CancelCommand = new DelegateCommand(this.DoCancel);
            // Root table with fields, used as the start point when GetTable(string) resolves
            // dotted paths.
            this.Table = new MgmtTableWrapper(parent.Parent.GetTable(true), this.Parent.Parent.ElementCache);
            // Two views of the same data: one with fields (true) and one without (false).
            this.DataInfo = this.Parent.Parent.GetDataInfo(true);
            this.DataInfoNoFields = this.Parent.Parent.GetDataInfo(false);
            this.ElementCache = parent.Parent.ElementCache;
            this.Reload(config);
        }

        
        /// <summary>
        /// Raised after a new field, group or table model has been added and selected, so the view
        /// can start editing it.
        /// </summary>
        internal event EventHandler StartEdit;
        public string InternalName
        {
            get
            {
                return m_initConfig.InternalName;
            }
        }
        /// <summary>
        /// Always false here; the configuration's own read-only flag is exposed by
        /// IsConfigReadOnly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public bool IsConfigReadOnly
        {
            get
            {
                return m_initConfig.IsReadOnly;
            }
        }

        /// <summary>
        /// Post-operation changes are allowed only when the grandparent model is not read-only.
        /// </summary>
        public bool AllowPostOpChanges
        {
            get
            {
                return !Parent.Parent.IsReadOnly;
            }
        }
        public string Type { get; }
        public MgmtCache ElementCache { get; }
        public MgmtTableWrapperBase Table { get; }

        public ISMEHelperService HelperService
        {
            get { return this.GetService<ISMEHelperService>(); }
        }

        public DelegateCommand SaveCommand { get; private set; }                
        public ERPDataInfo DataInfoNoFields { get; }
        public ERPDataInfo DataInfo { get; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Null when HasFieldMapping was false at Reload, because the root model is only added in
        /// that case.
        /// </summary>
        public MgmtRootExportFieldModel RootModel
        {
            get
            {
                return FieldModels?.OfType<MgmtRootExportFieldModel>().FirstOrDefault();
            }
            
        }

        /// <summary>
        /// Rebuilds every property and field model from config. The type definition is looked up by
        /// ExportTypeId and used without a null check.
        /// </summary>
        public void Reload(MgmtExportConfiguration config)
        {
            ExportTypeDefinition typeDef = ExportTypeDefinition.GetExportTypeDefinition(config.ExportTypeId);
            this.AllowDynamicFields = typeDef.AllowDynamicFields;
            // For example, a type without dynamic fields and a config whose Fields array is empty
            // gives false, so no root model is created, but tables are still loaded.
            this.HasFieldMapping = (this.AllowDynamicFields || (config.Fields != null && config.Fields.Length > 0));
            this.m_AllowEditingOfRootName = typeDef.AllowEditingOfRootName;

            if (typeDef.AdditionalConfigModelType != null)
            {
                // Created by reflection. If the type does not implement the interface, the cast
                // gives null and SetData is skipped.
                this.AdditionalModel = Activator.CreateInstance(typeDef.AdditionalConfigModelType) as IAdditionalExportConfigModel;
                if (this.AdditionalModel != null)
                {
                    this.AdditionalModel.SetData(config, this);
                }
            }

            if (typeDef.AdditionalConfigControlType != null)
            {
                // Created after AdditionalModel because the setter binds the control's DataContext
                // to it.
                this.AdditionalConfigControl = Activator.CreateInstance(typeDef.AdditionalConfigControlType) as Control;
            }

            // A custom root name is used only if the type allows renaming the root and
            // RootDisplayName is non-empty; otherwise the type's label is used.
            this.FieldLabel = (typeDef.AllowEditingOfRootName == true && !string.IsNullOrEmpty(config.RootDisplayName)) ? config.RootDisplayName : typeDef.FieldLabel;

            // A new collection is created on every Reload, so the FieldModels reference changes
            // after each save.
            this.FieldModels = new ObservableCollection<MgmtEditExportBaseModel>();
            if(this.HasFieldMapping)
            {
                // The root model is added before the tables because GetTable(string) returns null
                // while RootModel or its Table is missing.
                this.AddFieldModel(new MgmtRootExportFieldModel(this.FieldLabel, this, typeDef.AllowEditingOfRootName, false), config.Fields);
            }

            if (config.Tables != null)
            {
                foreach (var table in config.Tables)
                {
                    // Tables whose path cannot be resolved are skipped, so a later GetConfig will
                    // not write them back.
                    var tableWrapper = GetTable(table.FieldName);
                    if (tableWrapper != null)
                    {
                        this.AddFieldModel(new MgmtEditExportTableModel(table.DisplayName, this, tableWrapper, table.FieldName, false), table.Fields);
                    }
                }
            }
            if (typeDef.ScriptModelType != null)
            {
                // Follows the same reflection pattern as the additional model and loads the script
                // from config with the application object.
                this.ScriptModel = Activator.CreateInstance(typeDef.ScriptModelType) as IExportScriptModel;
                this.ScriptModel?.LoadData(config, Parent.Parent.App);
            }
            this.HasScript = typeDef.HasScript;
            this.IsActive = config.IsActive;
            this.IsActiveExpression = config.IsActiveExpression;
            this.HasConfig = config.HasConfig;
            this.DisplayName = config.DisplayName;
            this.MultiExport = config.MultiExport;
            // The snapshot is taken after all models are added, so any later removal counts as a
            // change.
            m_InitialFieldModels = FieldModels.ToArray();
            this.m_configVersion = config.ConfigurationVersion;
            m_hasChanged = false;
        }

        /// <summary>
        /// Children are built from the stored fields first. The model's changes are then forwarded
        /// so that HasChanged bindings update. Null models are ignored.
        /// </summary>
        private void AddFieldModel(MgmtRootExportFieldBaseModel model, MgmtExportField[] fields = null)
        {
            if (model == null)
            {
                return;
            }
            model.SetChildren(fields);
            model.PropertyChanged += FieldModel_PropertyChanged;
            FieldModels.Add(model);
        }

        private void FieldModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only raises the notification; it does not set m_hasChanged.
            this.RaisePropertyChanged("HasChanged");
        }

        public Control AdditionalConfigControl
        {
            get { return this.GetValue<Control>(); }
            // Acts only when the value really changes. It binds the control to AdditionalModel and
            // refreshes HasAdditionalConfig, which is derived from this property.
            private set
            {
                if (this.SetValue(value))
                {
                    if (this.AdditionalModel != null)
                        value.DataContext = this.AdditionalModel;
                    this.RaisePropertyChanged(nameof(HasAdditionalConfig));
                }
            }
        }

        public string FieldLabel
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public bool HasFieldMapping
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }
        public bool AllowDynamicFields
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }
        public IAdditionalExportConfigModel AdditionalModel
        {
            get { return this.GetValue<IAdditionalExportConfigModel>(); }
            private set { this.SetValue(value); }
        }

        public bool HasAdditionalConfig
        {
            get
            {
                return this.AdditionalConfigControl != null;
            }
        }

        public IExportScriptModel ScriptModel
        {
            get { return this.GetValue<IExportScriptModel>(); }
            private set { this.SetValue(value); }
        }

        public bool HasScript
        {
            get { return this.GetValue<bool>(); }
            private set { this.SetValue(value); }
        }

        public MgmtEditExportConfigsModel Parent { get; private set; }

        /// <summary>
        /// Builds a new configuration from the current state. ExportTypeId, InternalName and
        /// Version come from the initial configuration. Fields fall back to an empty array when
        /// there is no root model, and the script entries are null when there is no script model.
        /// </summary>
        public MgmtExportConfiguration GetConfig()
        {
            string additionalConfig = null;
            if (this.AdditionalModel != null)
                additionalConfig = this.AdditionalModel.GetData();


            var fields = RootModel;
            return new MgmtExportConfiguration()
            {
                ExportTypeId = m_initConfig.ExportTypeId,
                HasConfig = this.HasConfig,
                InternalName = this.m_initConfig.InternalName,
                Version = this.m_initConfig.Version,
                MultiExport = this.MultiExport,
                DisplayName = this.DisplayName,
                IsActive = this.IsActive,
                IsActiveExpression = this.IsActiveExpression,
                Fields = fields?.GetFields() ?? Array.Empty<MgmtExportField>(),
                RootDisplayName = fields?.FieldName,
                AdditioanlConfigJson = additionalConfig,
                Tables = FieldModels.OfType<MgmtEditExportTableModel>().Select(a => a.GetConfig()).ToArray(),
                ConfigurationVersion = this.m_configVersion,
                PostOperation = this.ScriptModel?.ExportPostOpFunction,
                DataProcessingFunction = this.ScriptModel?.ServerScriptFunction
            };

        }

        /// <summary>
        /// True if the dirty flag is set, any top-level setting differs from the initial
        /// configuration, the additional or script model reports changes, or a top-level field
        /// model was removed. Changes inside field models are checked separately by CanSave.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                if (
                    this.m_hasChanged ||
                   this.MultiExport != this.m_initConfig.MultiExport ||
                   this.DisplayName != this.m_initConfig.DisplayName ||
                   this.IsActiveExpression != this.m_initConfig.IsActiveExpression ||
                   (this.IsActiveExpression == this.m_initConfig.IsActiveExpression && this.IsActive != this.m_initConfig.IsActive) ||
                   this.HasConfig != this.m_initConfig.HasConfig ||
                   (this.AdditionalModel?.HasChanged ?? false) ||
                   this.FieldModelRemoved ||
                   (this.ScriptModel?.HasChanges ?? false))
                {
                    return true;
                }
                return false;
            }
            // The value is ignored, so assigning false also marks the model as changed.
            set
            {
                this.m_hasChanged = true;
            }
        }

        public CustomFunctionCollection CustomFunctions
        {
            get
            {
                return this.ElementCache.Addon.CustomFunctions;
            }
        }

        public bool HasConfig
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public bool IsActive
        {
            get { return this.GetValue<bool>(); }
            // IsActiveDisplay depends on this value, so it is notified too.
            set
            {
                if (this.SetValue(value))
                    this.RaisePropertyChanged(nameof(this.IsActiveDisplay));
            }
        }
        public string IsActiveExpression
        {
            get { return this.GetValue<string>(); }
            // IsActiveDisplay is notified here as well.
            set
            {
                if (this.SetValue(value))
                    this.RaisePropertyChanged(nameof(this.IsActiveDisplay));
            }
        }

        /// <summary>
        /// A non-empty expression takes precedence. For example, an empty expression with IsActive
        /// true shows "Ja".
        /// </summary>
        public string IsActiveDisplay
        {
            get
            {
                if(!string.IsNullOrEmpty(this.IsActiveExpression))
                {
                    return this.IsActiveExpression;
                }
                return this.IsActive ? "Ja" : "Nein";
            }
        }
        public string DisplayName
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public bool MultiExport
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Detects only removals of top-level models from the snapshot. Added models and nested
        /// removals are not counted here. A null collection counts as removed when a snapshot
        /// exists.
        /// </summary>
        private bool FieldModelRemoved
        {
            get
            {
                if (this.FieldModels == null)
                {
                    return m_InitialFieldModels != null;
                }
                return m_InitialFieldModels?.Any(fm => !FieldModels.Contains(fm)) ?? false;
            }
        }

        public ObservableCollection<MgmtEditExportBaseModel> FieldModels { get; private set; }

        public MgmtEditExportBaseModel SelectedFieldModel
        {
            get { return this.GetValue<MgmtEditExportBaseModel>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// The DevExpress POCO Command attribute generates a command for this method, and
        /// CanRemoveField serves as its can-execute check by naming convention.
        /// </summary>
        [Command]
        public void RemoveField()
        {
            if (SelectedFieldModel != null)
            {
                this.RemoveField(SelectedFieldModel);
            }
        }

        /// <summary>
        /// Only dynamic, non-read-only fields can be removed, and only when the export type allows
        /// dynamic fields.
        /// </summary>
        public bool CanRemoveField()
        {
            if(AllowDynamicFields && (SelectedFieldModel?.IsDynamicField ?? false))
            {
                return !SelectedFieldModel.IsReadOnly;
            }
            return false;
        }

        /// <summary>
        /// First clears table links in the whole subtree. A model held by a parent's ChildModels is
        /// removed there and its own link is undone; a table model left with no links is removed
        /// recursively. Otherwise a top-level model is removed from FieldModels.
        /// </summary>
        private void RemoveField(MgmtEditExportBaseModel model)
        {
            if(model == null)
            {
                return;
            }


            this.RemoveRefs(model);

            if (model.Parent is MgmtEditExportBaseModel parent)
            {
                if (parent.ChildModels?.Contains(model) ?? false)
                {
                    parent.ChildModels.Remove(model);
                    var table = ((model as MgmtEditExportFieldModel)?.Unlink());
                    if (table?.HasLinks == false)
                    {
                        this.RemoveField(table);
                    }
                    return;
                }
            }
            if (model.Parent == this)
            {
                if (this.FieldModels.Contains(model))
                {
                    this.FieldModels.Remove(model);
                }
            }
        }

        /// <summary>
        /// For each direct child field, undoes its link and removes any table model that is left
        /// without links. It then recurses into every child, because calls without the flag recurse
        /// by default.
        /// </summary>
        private void RemoveRefs(MgmtEditExportBaseModel model, bool recursive = true)
        {
            if (model != null)
            {
                if (model.ChildModels?.Any() ?? false)
                {
                    var effectedFields = model.ChildModels.OfType<MgmtEditExportFieldModel>();
                    foreach (var ef in effectedFields)
                    {
                        var tm = ef.Unlink();
                        if (tm?.HasLinks == false)
                        {
                            this.RemoveField(tm);
                        }
                    }
                    if (recursive)
                    {
                        foreach (var childModel in model.ChildModels)
                        {
                            RemoveRefs(childModel);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Walks up from the selection, or from the root if nothing is selected, to the nearest
        /// ancestor that accepts fields. For example, a selected leaf inside a group that accepts
        /// fields puts the new field into that group.
        /// </summary>
        public void AddField()
        {
            var parent = SelectedFieldModel ?? RootModel;
            while(parent != null && !parent.AllowAddFields)
            {
                parent = parent.Parent as MgmtEditExportBaseModel;
            }

            if (parent != null)
            {
                // A new dynamic field is optional, can be an expression, a reference or a system
                // field, and is hidden from the dialog.
                MgmtEditExportBaseModel newModel = new MgmtEditExportFieldModel(new MgmtExportField { CanBeExpression = true, CanBeRef = true, CanBeSystemField = true, Optional = true, IsDynamicField = true, ShowInDialog = false }, parent, true);
                newModel.FieldName = tr._("Neues Feld", new object[] { });
                parent.AddChild(newModel);
                this.SelectedFieldModel = newModel;
                StartEdit?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks only the selection and its direct parent, so it returns false when nothing is
        /// selected.
        /// </summary>
        public bool CanAddField()
        {
            if(AllowDynamicFields)
            {
                if(SelectedFieldModel?.AllowAddFields ?? false)
                {
                    return true;
                }
                return (SelectedFieldModel?.Parent as MgmtEditExportBaseModel)?.AllowAddFields ?? false;
            }

            return false;
        }

        private ObservableCollection<BarItem> m_AddButtons;
        /// <summary>
        /// Built once, on first access. Each button's command wraps the add method together with
        /// its matching can-execute check.
        /// </summary>
        public ObservableCollection<BarItem> AddButtons
        {
            get
            {
                if (m_AddButtons == null)
                {
                    m_AddButtons = new ObservableCollection<BarItem>()
                    {
                        new BarButtonItem
                        {
                            Content = tr._("Neues Feld hinzufügen", new object[] { }),
                            Command = new DelegateCommand(() => AddField(), () => CanAddField())
                        },
                        new BarButtonItem
                        {
                            Content = tr._("Neue Feldgruppe hinzufügen", new object[] { }),
                            Command = new DelegateCommand(() => AddGroup(), () => CanAddGroup())
                        }
                    };
                }
                return m_AddButtons;
            }
        }


        /// <summary>
        /// Sets the dialog result first, then saves. HasConfig is set after Reload because Reload
        /// copies HasConfig from the built configuration.
        /// </summary>
        public void DoSave()
        {
            this.HelperService.CurrentWindow.DialogResult = true;

            var config = this.GetConfig();
            this.UpdateConfigVersion(config);

            this.Reload(config);
            HasConfig = true;
        }

        /// <summary>
        /// Requires a change, either on this model or on any top-level field model. All models must
        /// be valid recursively, top-level names must pass StringsAreUnique, and the script model
        /// must allow saving (true when there is none).
        /// </summary>
        public bool CanSave()
        {
            return (this.HasChanged || FieldModels.Any(a => a.HasChanged))
                && FieldModels.All(a => a.IsValidRecursive)
                && MgmtEditExportBaseModel.StringsAreUnique(FieldModels?.Select(a => a.FieldName)) && (ScriptModel?.CanSave ?? true);
        }

        public void DoCancel()
        {
            this.HelperService.CurrentWindow.DialogResult = false;
        }

        /// <summary>
        /// Version 2 is the current format. Older configurations get ShowInDialog recalculated and
        /// are then stamped as 2; version 2 or higher is left untouched.
        /// </summary>
        private void UpdateConfigVersion(MgmtExportConfiguration config)
        {
            if(config.ConfigurationVersion >= 2)
            {
                return;
            }

            if (config.ConfigurationVersion < 2)
            {
                UpdateShowInDialog(config);
            }

            config.ConfigurationVersion = 2;
        }

        /// <summary>
        /// The type definition's fields are used as a reference only when the definition exists and
        /// its Version matches the configuration's; otherwise the rule is computed from field flags
        /// alone.
        /// </summary>
        private void UpdateShowInDialog(MgmtExportConfiguration config)
        {
            var typeDef = ExportTypeDefinition.GetExportTypeDefinition(config.ExportTypeId);
            if (typeDef == null || config.Version != typeDef.Version)
            {
                UpdateShowInDialog(config.Fields);
                return;
            }
            UpdateShowInDialog(config.Fields, typeDef.Fields);
        }

        /// <summary>
        /// A reference field with the same name (case-sensitive) decides ShowInDialog. Without one,
        /// a field is shown if it cannot be a reference, an expression or a group, or if its type
        /// is Ref or Unknown. For example, an expression field of type Ref is shown. The method
        /// then recurses into subfields with the matching reference subfields.
        /// </summary>
        private void UpdateShowInDialog(IEnumerable<MgmtExportField> fields, IEnumerable<ExportField> refFields = null)
        {
            if(fields == null || !fields.Any())
            {
                return;
            }
            foreach (var field in fields)
            {
                var fieldRef = refFields?.FirstOrDefault(a => string.Equals(a.Name, field.Name));
                field.ShowInDialog = fieldRef?.ShowInDialog ?? (!(field.CanBeRef || field.CanBeExpression || field.IsGroup) || field.DataType == ERPDataType.ERPDT_Ref || field.DataType == ERPDataType.ERPDT_Unknown);
                UpdateShowInDialog(field.SubFields, fieldRef?.Fields);
            }
        }

        /// <summary>
        /// Looks up a single table under the lock and wraps the first result. Any exception is
        /// logged and turns into a null return.
        /// </summary>
        public MgmtTableWrapperBase GetTable(int id)
        {
            lock (m_lockObj)
            {
                try
                {
                    var tables = this.ElementCache.GetTables(new int[] { id });
                    return new MgmtTableWrapper(tables.FirstOrDefault(), this.ElementCache);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves a dotted path from Table, for example "A.B": it takes the table referenced by
        /// column A, then column B within that table. The stack is filled from the reversed split
        /// so that Pop yields segments in their original order. A missing segment gives null; the
        /// error is logged only if segments remain after that.
        /// </summary>
        public MgmtTableWrapperBase GetTable(string rootPath)
        {
            if (string.IsNullOrWhiteSpace(rootPath) || RootModel?.Table == null)
            {
                return null;
            }
            var pathParts = new Stack<string>(rootPath.Split('.').Reverse());

            MgmtTableWrapperBase currentTable = this.Table;
            while (pathParts.Count > 0)
            {
                if (currentTable == null)
                {
                    Logging.WriteError("Die referenzierte Tabelle ({0}) wurde im Datenexport nicht gefunden!", new object[] { rootPath });
                    break;
                }
                var path = pathParts.Pop();
                currentTable = currentTable.Fields.FirstOrDefault(a => string.Equals(a.ColumnName, path))?.ReferencedTable;
            }
            return currentTable;
        }        

        /// <summary>
        /// The configuration itself has no column, so this is always null.
        /// </summary>
        public MgmtFieldWrapperBase TableColumn { get { return null; } }
        public string ExportTypeId => this.m_initConfig.ExportTypeId;

        /// <summary>
        /// Returns null for the root table itself. It reuses an existing table model with the same
        /// UniqueId; otherwise it adds one and looks it up again.
        /// </summary>
        public MgmtEditExportTableModel GetOrAddTable(MgmtTableWrapperBase table, string rootPath, string newTableName = null)
        {
            if (this.Table == null || table == null)
            {
                return null;
            }
            if (string.Equals(RootModel.Table?.UniqueId, table.UniqueId))
            {
                return null;
            }
            var existingTable = FieldModels?.OfType<MgmtEditExportTableModel>().Where(a => string.Equals(a.Table?.UniqueId, table.UniqueId)).FirstOrDefault();
            if(existingTable != null)
            {
                return existingTable;
            }
            AddTable(table, rootPath, newTableName);
            return FieldModels?.OfType<MgmtEditExportTableModel>().Where(a => string.Equals(a.Table?.UniqueId, table.UniqueId)).FirstOrDefault();
        }

        public void RemoveUnlinkedTables()
        {
            // The ToArray copy is needed because RemoveField modifies FieldModels during the loop.
            var affectedFields = FieldModels?.OfType<MgmtEditExportTableModel>()?.Where(a => !a.HasLinks)?.ToArray();
            if (affectedFields?.Any() ?? false)
            {
                foreach (var field in affectedFields)
                {
                    this.RemoveField(field);
                }
            }
        }

        /// <summary>
        /// A blank initialName falls back to the table's display name. The new model is marked as
        /// new, selected, and announced through StartEdit.
        /// </summary>
        protected void AddTable(MgmtTableWrapperBase table, string rootPath, string initialName = null)
        {
            MgmtEditExportTableModel newModel = new MgmtEditExportTableModel(string.IsNullOrWhiteSpace(initialName) ? table.DisplayName : initialName, this, table, rootPath, true);
            this.AddFieldModel(newModel);
            this.SelectedFieldModel = newModel;
            StartEdit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finds the parent the same way as AddField. The new group is given the same localized
        /// text as the button label.
        /// </summary>
        protected void AddGroup()
        {
            var parent = SelectedFieldModel ?? RootModel;
            while (parent != null && !parent.AllowAddFields)
            {
                parent = parent.Parent as MgmtEditExportBaseModel;
            }

            if (parent != null)
            {
                MgmtEditExportBaseModel newModel = new MgmtEditExportFieldGroupModel(new MgmtExportField { IsGroup = true, IsDynamicField = true, ShowInDialog = false }, parent, true);
                newModel.FieldName = tr._("Neue Feldgruppe hinzufügen", new object[] { });
                parent.AddChild(newModel);
                this.SelectedFieldModel = newModel;
                StartEdit?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Uses the same conditions as CanAddField.
        /// </summary>
        protected bool CanAddGroup()
        {
            if (AllowDynamicFields)
            {
                if (SelectedFieldModel?.AllowAddFields ?? false)
                {
                    return true;
                }
                return (SelectedFieldModel?.Parent as MgmtEditExportBaseModel)?.AllowAddFields ?? false;
            }

            return false;
        }
    }
}
