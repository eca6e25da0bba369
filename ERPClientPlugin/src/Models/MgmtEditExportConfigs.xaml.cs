/*
 * Manages the list of export configurations shown for one table. The constructor builds one "add"
 * button per available export type, and in read-only mode it drops types whose script model
 * reports server script function support. UpdateData rebuilds the list from the table's saved
 * configurations, laying each saved configuration over its type's defaults; configurations whose
 * type is not available go to AdditionalConfigs instead. Adding and editing both go through a
 * hosted dialog: confirming marks the model changed, and cancelling reloads a snapshot taken
 * before the dialog opened. HasChanges combines the model's own flag with each configuration's
 * HasChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Bars;

using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.ERP.Connection;
using System.Windows;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models {
    internal class MgmtEditExportConfigsModel : ViewModelBase{
        /// <summary>
        /// Set by adding, editing or deleting a configuration, and cleared by UpdateData;
        /// HasChanges also checks each configuration's own HasChanged.
        /// </summary>
        private bool m_changed;
        #region Constructor
        /// <summary>
        /// Holds saved configurations whose ExportTypeId matches none of the addon's export types.
        /// It is cleared and refilled on each UpdateData and never appears in Configs.
        /// </summary>
        public List<MgmtExportConfiguration> AdditionalConfigs { get; } = new List<MgmtExportConfiguration>();
        public MgmtEditExportConfigsModel(MgmtEditTableModel parent) {
            Parent = parent;
            EditExportConfigCommand = new DelegateCommand(DoEditExportConfig, CanEditExportConfig);
            DeleteExportConfigCommand = new DelegateCommand(DoDeleteExportConfig, CanDeleteExportConfig);

            AddExportActionItems = new ObservableBindingList<BarItem>();
            var exportTypes = ExportTypeDefinition.GetExportTypes(parent.ElementCache.Addon);
            // In read-only mode a type stays in the add menu when it has no script model type,
            // when its model does not implement IExportScriptModel, or when
            // ServerScriptFunctionSupported is not true. Activator.CreateInstance needs a public
            // parameterless constructor on the script model type.
            if (parent.IsReadOnly) {
                // Removal happens on a copied list so that the sequence being enumerated is not
                // modified during the loop.
                var readOnlyExportTypes = exportTypes.ToList();
                foreach (var entry in exportTypes) {
                    var scriptModelType = entry.ScriptModelType;
                    if (scriptModelType != null && typeof(IExportScriptModel).IsAssignableFrom(scriptModelType)) {
                        var exportScriptModel = Activator.CreateInstance(scriptModelType) as IExportScriptModel;
                        var supported = exportScriptModel?.ServerScriptFunctionSupported;
                        if (supported.HasValue && supported.Value == true) {
                            readOnlyExportTypes.Remove(entry);
                        }
                    }
                }

                exportTypes = readOnlyExportTypes;
            }
            foreach (var entry in exportTypes) {
                // Each button's command captures its own entry, so pressing it adds that type. It
                // stays enabled only while CanAddExportConfig still finds the type.
                AddExportActionItems.Add(new BarButtonItem() { Content = entry.DisplayName, Command = new DelegateCommand(() => DoAddExportConfig(entry), () => CanAddExportConfig(entry)) });
            }
        }
        #endregion

        public ObservableBindingList<BarItem> AddExportActionItems {
            get => GetValue<ObservableBindingList<BarItem>>();
            set => SetValue(value);
        }

        #region Update

        public void UpdateData() { 
            AdditionalConfigs.Clear();
            var configModels = new List<MgmtEditExportConfigModel>();
            var possibleTypes = ExportTypeDefinition.GetExportTypes(Parent.ElementCache.Addon);
            if (Table.ExportConfigurations != null) {
                foreach (var config in Table.ExportConfigurations) {
                    // When several export types share an id, the first one wins. A saved
                    // configuration with no matching type is not shown but is kept aside.
                    var type = possibleTypes.FirstOrDefault(a => a.ExportTypeId == config.ExportTypeId);
                    if (type != null) {
                        var typeConfig = type.ToConfig();
                        // An empty saved display name keeps the type's default name; every other
                        // value overwrites the default unconditionally.
                        if (!string.IsNullOrEmpty(config.DisplayName)) {
                            typeConfig.DisplayName = config.DisplayName;
                        }
                     
                        typeConfig.MultiExport = config.MultiExport;
                        typeConfig.InternalName = config.InternalName;
                        typeConfig.AdditioanlConfigJson = config.AdditioanlConfigJson;
                        typeConfig.HasConfig = true;
                        typeConfig.IsActive = config.IsActive;
                        typeConfig.IsActiveExpression = config.IsActiveExpression;
                        typeConfig.IsReadOnly = config.IsReadOnly;
                        typeConfig.Fields = MergeFields(config.Fields, typeConfig.Fields);
                        typeConfig.RootDisplayName = config.RootDisplayName;
                        // Keeps only saved table entries whose FieldName equals a column name of
                        // the current table. For example, entries "A" and "B" with only column "A"
                        // present leave just "A". A null Tables stays null.
                        typeConfig.Tables = config.Tables?.Where(t => (from x in Table.TableColumns where x.ColumnName == t.FieldName select x).Any()).ToArray();
                        typeConfig.ConfigurationVersion = config.ConfigurationVersion;
                        typeConfig.PostOperation = config.PostOperation;
                        typeConfig.DataProcessingFunction = config.DataProcessingFunction;

                        // The type's own display name is passed separately, so the model still
                        // knows the type's default name even if the configuration was renamed.
                        configModels.Add(new MgmtEditExportConfigModel(typeConfig, this, type.DisplayName));
                    }
                    else {
                        AdditionalConfigs.Add(config);
                    }
                }
            }
            Configs = new ObservableCollection<MgmtEditExportConfigModel>(configModels);
            SelectedConfig = Configs.FirstOrDefault();
            // Replacing Configs and selecting the first entry count as loading, not as a user
            // change.
            m_changed = false;
        }

        
        /// <summary>
        /// The defaults in dest set the order and the set of fields; source only provides the
        /// Expression and TableColumnName values. Saved fields with no match in the defaults are
        /// kept only when dynamic. A null source keeps the defaults; a null dest gives an empty
        /// result.
        /// </summary>
        private MgmtExportField[] MergeFields(MgmtExportField[] source, MgmtExportField[] dest) {
            if (source == null || dest == null) {
                return dest ?? Array.Empty<MgmtExportField>();
            }
            var nlist = new List<MgmtExportField>();
            foreach (var field in dest) {
                // Fields are matched by Name and the dest objects are updated in place. Unmatched
                // defaults keep their own Expression and TableColumnName.
                var sourceField = source.FirstOrDefault(a => a.Name == field.Name);
                if (sourceField != null) {
                    field.Expression = sourceField.Expression;
                    field.TableColumnName = sourceField.TableColumnName;
                }

                if (sourceField != null && field.SubFields != null) {
                    // Recursion happens only when a saved field matched and the default has
                    // subfields. Saved subfields of a default without subfields are ignored.
                    field.SubFields = MergeFields(sourceField.SubFields, field.SubFields);
                }

                nlist.Add(field);
            }

            // Dynamic saved fields are appended after all defaults, in saved order. For example,
            // dest [A,B] with source [B, D(dynamic), E] gives [A, B, D].
            foreach (var field in source.Where(a => a.IsDynamicField)) {
                nlist.Add(field);
            }

            return nlist.ToArray();
        }

        public MgmtEditTableModel Parent { get; private set; }

        public MgmtTable Table { get => Parent.Table; }

        public ObservableCollection<MgmtEditExportConfigModel> Configs {
            get => GetValue<ObservableCollection<MgmtEditExportConfigModel>>();
            private set => SetValue(value);
        }

        public MgmtEditExportConfigModel SelectedConfig {
            get => GetValue<MgmtEditExportConfigModel>();
            set => SetValue(value);
        }


        public DelegateCommand EditExportConfigCommand {
            get => GetValue<DelegateCommand>();
            private set => SetValue(value);
        }
        public DelegateCommand DeleteExportConfigCommand {
            get => GetValue<DelegateCommand>();
            private set => SetValue(value);
        }

        #endregion

        #region DoAction
        private void DoDeleteExportConfig() {
            Configs.Remove(SelectedConfig);
            m_changed = true;
        }
        /// <summary>
        /// New configurations start active with an empty activity expression. They are added only
        /// if the edit dialog is confirmed.
        /// </summary>
        private void DoAddExportConfig(ExportTypeDefinition type) {
            var config = type?.ToConfig();
            config.IsActive = true;
            config.IsActiveExpression = string.Empty;
            var nameTest = config.InternalName;
            var i = 0;
            // Makes InternalName unique by appending a counter: if "Exp" is taken it tries "Exp1",
            // "Exp2", and so on. After 50 suffixes have been tried it throws.
            while(Configs.Any(a=> a.InternalName == config.InternalName)) {
                if (i>= 50) {
                    throw new Exception("Konfiguration konnte nicht angelegt werden");
                }
                config.InternalName = nameTest + (++i);
            }
            if ( config != null) {
                var nconfig = new MgmtEditExportConfigModel(config, this, config.DisplayName);
                if (DoEditExportConfigInternal(nconfig)) {
                    Configs.Add(nconfig);
                    SelectedConfig = nconfig;
                }
            }
        }

        private void DoEditExportConfig() {
            DoEditExportConfigInternal(SelectedConfig);
        }
        /// <summary>
        /// Returns true only when the hosted dialog is confirmed. When Parent is set,
        /// CheckForNewFields must succeed first, otherwise no dialog is shown and the result is
        /// false.
        /// </summary>
        private bool DoEditExportConfigInternal(MgmtEditExportConfigModel config) {
            bool bResult = false;
            if (config != null && (Parent == null || Parent.CheckForNewFields())) {
                try {
                    Dialogs.Mgmt.MgmtEditExportConfigDlg dlg = new Dialogs.Mgmt.MgmtEditExportConfigDlg();
                    dlg.SetOwner(Parent.HelperService.CurrentWindow);
                    dlg.DataContext = config;
                    dlg.Activated += (a, b) => {
                        if (DXSplashScreen.IsActive) {
                            DXSplashScreen.Close();
                        }
                    };
                    // Snapshot taken before the dialog edits the bound model, so that a cancel can
                    // restore it through Reload.
                    var oldConfig = config.GetConfig();
                    if (Parent.Parent.HelperService.HostDialog(dlg) == true) {
                        m_changed = true;
                        return true;
                    }
                    config.Reload(oldConfig);
                }
                finally { 
                    if (DXSplashScreen.IsActive) {
                        DXSplashScreen.Close();
                    }
                }
            }

            return bResult;
        }

        #endregion

        public bool HasChanges {
            get {
                // Before the first UpdateData, Configs is null and the model reports no changes.
                if (Configs != null) {
                    return m_changed || (from a in Configs where a.HasChanged select a).Any();
                }

                return false;
            }
        }

        public bool AllowAdd {
            get => true;
        }

        #region CanExecute

        private bool CanEditExportConfig() {
            return SelectedConfig != null;
        }
        private bool CanDeleteExportConfig() {
            if (SelectedConfig == null) {
                return false;
            }
            // Read-only configurations can be edited but not deleted.
            return !SelectedConfig.IsConfigReadOnly;
        }

        /// <summary>
        /// The export types are queried again on every check, so the button is enabled only while
        /// its type is still among the addon's types.
        /// </summary>
        private bool CanAddExportConfig(ExportTypeDefinition type) {
            return ExportTypeDefinition.GetExportTypes(Parent.ElementCache.Addon).Contains(type);
        }
        #endregion
    }
}
