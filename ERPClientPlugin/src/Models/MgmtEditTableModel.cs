/*
 * Lets the user edit one ERP table definition: its display name, static flag, extended
 * configuration, post-operation callbacks, credential rules, columns, scan profiles and
 * export/import configurations. UpdateData copies a stored MgmtTable into the editable properties
 * and child models. GetTable clones the stored table and writes the current edits back into the
 * clone, and HasChanges compares the edits against the stored Table. PerformSave builds the table
 * without system fields, saves it through ElementCache on a background task behind a wait window,
 * then reloads the editor, the tree item and the tree. Removed columns are kept by name until
 * save, and a cached data info is rebuilt whenever the column set changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using DevExpress.CodeParser;
using DevExpress.CodeParser.JavaScript;
using DevExpress.Mvvm;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Child models (scan profiles, export/import configs, data import) receive this instance as
    /// their parent and call back into it for the table, data info and services.
    /// </summary>
    internal class MgmtEditTableModel : ViewModelBase, IColumnModelParent, IConfigEditParent
    {
        #region Fields

        /// <summary>
        /// Tree node that owns this editor; PerformSave hands it the saved table so the node
        /// matches the editor.
        /// </summary>
        private MgmtTableItem m_treeItem;
        /// <summary>
        /// Lazy cache for IsDashboardTable: null means not computed yet, and UpdateData resets it
        /// to null so it is recomputed for a newly loaded table.
        /// </summary>
        private bool? m_isDasboardTable;
        /// <summary>
        /// True only while UpdateData runs; GetTable then returns a plain clone of Table and does
        /// not read the half-loaded edit properties.
        /// </summary>
        private bool m_inUpdate;
        /// <summary>
        /// Names of already stored columns the user removed; GetTable appends them as Deleted
        /// columns, and UpdateData clears the list, so a revert or reload forgets them.
        /// </summary>
        private List<string> m_toDelete = new List<string>();
        /// <summary>
        /// Data info built from the current edits, not the stored table; rebuilt after columns are
        /// added or removed and on every UpdateData.
        /// </summary>
        private ERPDataInfo m_dataInfoCache;

        #endregion



        #region Init

        /// <summary>
        /// The child models and CredModel must exist before UpdateData, because UpdateData calls
        /// into each of them. The commands are created afterwards, so no CanExecute check runs
        /// against a half-loaded editor.
        /// </summary>
        public MgmtEditTableModel(MgmtCache elementCache, AppManagementModel parent, MgmtTable table, MgmtApplication app, MgmtTableItem treeItem)
        {
            m_treeItem = treeItem;
            ElementCache = elementCache;
            Parent = parent;
            this.Table = table;
            this.App = app;
            SelectedTab = 1;

            ScanProfiles = new MgmtEditTableScanProfilesModel(this);
            ExportConfigs = new MgmtEditExportConfigsModel(this);
            ImportConfigs = new MgmtEditImportConfigsModel(this);
            var infos = CredPermissionInfo.TableInfo;
            CredModel = new CredEditModel(ElementCache.Addon, infos, false);
            CredModel.WithInheritance = true;
            // The entity picker is limited to the application's table scope, e.g. app Id 7 gives
            // the filter "TABLE_7".
            CredModel.CreateEntityPickerModel = () => new EntityPickerModelEx(elementCache.Addon, new[] { "TABLE_" + app.Id });
            DataImportModel = new DataImportConfigurationModel(this);
            UpdateData(table);

            SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
            RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);
            AddColumnCommand = new DelegateCommand(PerformAddColumn);
            RemoveColumnCommand = new DelegateCommand(PerformRemoveColumn, CanRemoveColumn);
            ChangeIsStaticTableCommand = new DelegateCommand(ChangeIsStaticTable, () => !IsReadOnly);
            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);
            ResetPostopCommand = new DelegateCommand<string>(DoResetPostOp, CanResetPostOp);
            // The icon depends only on Table.IsReadOnly and is set here once; UpdateData does not
            // refresh it.
            SetImage();
        }

        #endregion



        #region HelperService, OpenFileService

        /// <summary>
        /// Set when switching to a non-static table cleared the translatable flag on columns;
        /// UpdateData resets it to false.
        /// </summary>
        public bool AskedResetTranslateable { get; set; }
        public CredEditModel CredModel { get; private set; }
        public DataImportConfigurationModel DataImportModel { get; private set; }
        public MgmtCache ElementCache { get; private set; }

        public int SelectedTab
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public bool IsReadOnly
        {
            get { return Table.IsReadOnly; }
        }

        /// <summary>
        /// Helper.IsDashboardTable is evaluated once per loaded table and then served from
        /// m_isDasboardTable.
        /// </summary>
        public bool IsDashboardTable
        {
            get
            {
                if (!m_isDasboardTable.HasValue)
                    m_isDasboardTable = Helper.IsDashboardTable(Table);
                return m_isDasboardTable.Value;
            }
        }

        /// <summary>
        /// Post operations are editable only for writable tables that are not dashboard tables;
        /// IsExtConfigSupported uses the same rule.
        /// </summary>
        public bool ArePostOpsSupported
        {
            get { return !IsReadOnly && !IsDashboardTable; }
        }

        public bool IsDestroySupported
        {
            get { return true; }
        }

        public bool IsExtConfigSupported
        {
            get { return !IsReadOnly && !IsDashboardTable; }
        }


        public MgmtTable Table { get; private set; }

        public MgmtTableWrapperBase TableWrapper
        {
            get { return GetTableWrapper(false); }
        }

        /// <summary>
        /// With update true the wrapper is built from GetTable(), i.e. the current edits including
        /// system fields; with false it wraps the stored Table.
        /// </summary>
        public MgmtTableWrapperBase GetTableWrapper(bool update)
        {
            if (update)
                return new MgmtTableWrapper(GetTable(), ElementCache);
            return new MgmtTableWrapper(Table, ElementCache);
        }

        public string IntName
        {
            get
            {
                if (Table == null)
                    return null;
                return Table.TableName;
            }
        }

        public MgmtApplication App { get; private set; }

        public string IconName
        {
            get { return GetValue<string>(); }
            private set { SetValue(value); }
        }

        private void SetImage()
        {
            if (Table.IsReadOnly)
            {
                IconName = "/ERP;component/Dialogs/Images/Database.png";
                return;
            }
            IconName = "/ERP;component/Dialogs/Images/DatabaseModified2.png";
        }

        public ISMEHelperService HelperService
        {
            // A service registered on this view model wins; otherwise the parent model's helper
            // service is used.
            get { return this.GetService<ISMEHelperService>() ?? Parent.HelperService; }
        }

        public DevExpress.Mvvm.IOpenFileDialogService OpenFileService
        {
            get { return this.GetService<DevExpress.Mvvm.IOpenFileDialogService>(); }
        }

        public int TableId
        {
            get { return Table.Id; }
        }

        public AppManagementModel Parent
        {
            get { return GetValue<AppManagementModel>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand RevertCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand AddColumnCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand RemoveColumnCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand ChangeIsStaticTableCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public string StaticTableDescription
        {
            get { return tr._("Static table"); }
        }

        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand
        {
            get { return GetValue<DelegateCommand<MouseButtonEventArgs>>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand<string> ResetPostopCommand
        {
            get { return GetValue<DelegateCommand<string>>(); }
            private set { SetValue(value); }
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            private set { SetValue(value); }
        }


        public bool StaticTable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Toggles StaticTable after confirmation. Going to non-static clears every translatable
        /// flag and resets the import configuration. Going to static is refused while any column
        /// has a type listed by GetInvalidStaticTableColumns; after Yes, each column that can be
        /// translatable becomes translatable. Both branches end by refreshing each column's
        /// translatable eligibility and raising StaticTable, even when the user answered No, so a
        /// bound toggle falls back to the model value.
        /// </summary>
        private void ChangeIsStaticTable()
        {
            if (StaticTable)
            {
                string message = tr._("Are you sure to change data table to a non-static data table?\nPending data records will be deleted.");
                // The == true comparison treats a missing configuration or translation list the
                // same as an empty one, so the extra warning is only added when translations
                // exist.
                if (App.TranslationConfiguration?.Translations?.Any() == true)
                {
                    if (Columns.Any(a => a.IsTranslateable))
                    {
                        message += tr._("\nAll configurations for translatable data columns will be deleted.");
                    }
                }
                var res = HelperService.ShowMessage(tr._(message), tr._("Change data table"), MessageButton.YesNo);
                if (res == MessageResult.Yes)
                {
                    StaticTable = false;
                    AskedResetTranslateable = true;
                    foreach (var col in Columns.Where(a => a.IsTranslateable))
                    {
                        col.IsTranslateable = false;
                    }

                    // Passing null clears the import configuration; GetTable would drop it anyway,
                    // since it only writes import settings for static tables.
                    DataImportModel.Update(null, GetDataInfo(true));

                }
            }
            else
            {
                var invalidColumns = GetInvalidStaticTableColumns();
                if (!invalidColumns.Any())
                {
                    var res = HelperService.ShowMessage(tr._("Are you sure to change data table to a data table with data records?"), tr._("Change data table"), MessageButton.YesNo);

                    if (res == MessageResult.Yes)
                    {
                        StaticTable = true;

                        foreach (var col in Columns.Where(a => a.CanBeTranslateable))
                            col.IsTranslateable = true;
                    }
                }
                else
                {
                    // Lists the blocking columns one per line, e.g. invalid columns "Owner" and
                    // "Attachment" become "Attachment\n* Owner" after the sort in
                    // GetInvalidStaticTableColumns.
                    HelperService.ShowMessage(tr._("Data table can not be changed to a data table with data records.\nPlease delete the data columns\n* {0}\nin order to change the type of the data table.", string.Join("\n* ", invalidColumns.Select(a => a))), tr._("Change data table"));
                }
            }
            // Runs whatever the user chose, because the static flag decides which columns may be
            // translatable.
            foreach (var col in Columns)
            {
                col.UpdateCanBeTranslatebale();
            }
            RaisePropertyChanged("StaticTable");
        }

        /// <summary>
        /// Returns the display names, sorted alphabetically, of columns whose types (option, single
        /// or multiple file, single or multiple entity, value interval) prevent a table from being
        /// static.
        /// </summary>
        private IEnumerable<string> GetInvalidStaticTableColumns()
        {
            return Columns
                .Where(a => a.Type == ERPDataType.Option ||
                       a.Type == ERPDataType.MultiFile ||
                       a.Type == ERPDataType.Entity ||
                       a.Type == ERPDataType.MultiEntity ||
                       a.Type == ERPDataType.ValueInterval ||
                       a.Type == ERPDataType.File)
                .Select(a => a.DisplayName)
                .OrderBy(a => a);
        }

        public string ExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Snapshot of the extended configuration taken at load time with the import section
        /// already removed; HasChanges compares ExtConfiguration against it.
        /// </summary>
        private string InitExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExtractionConfig
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExtractionScript
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string OpPostCreate
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string OpPostEdit
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string OpPostDelete
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string OpPostDestroy
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<MgmtEditTableColumnModel> Columns
        {
            get { return GetValue<ObservableCollection<MgmtEditTableColumnModel>>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// System columns of the stored table; they are hidden from Columns and GetTable(true) adds
        /// them back. The query is deferred and re-enumerated each time GetTable reads it.
        /// </summary>
        private IEnumerable<MgmtTableColumn> SystemFields
        {
            get;
            set;
        }

        public MgmtEditTableScanProfilesModel ScanProfiles
        {
            get { return GetValue<MgmtEditTableScanProfilesModel>(); }
            private set { SetValue(value); }
        }

        public MgmtEditExportConfigsModel ExportConfigs
        {
            get { return GetValue<MgmtEditExportConfigsModel>(); }
            private set { SetValue(value); }
        }

        public MgmtEditImportConfigsModel ImportConfigs
        {
            get { return GetValue<MgmtEditImportConfigsModel>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// True when a file or multi-file column exists and the table is not a dashboard table; a
        /// null Columns counts as no document column.
        /// </summary>
        public bool HasDocumentColumn
        {
            get
            {
                var cols = Columns;
                return (cols?.Any(a => a.Type == ERPDataType.File || a.Type == ERPDataType.MultiFile) == true) && IsDashboardTable == false;
            }
        }

        /// <summary>
        /// Returns true when the edited callback matches the stored one, treating null, empty and
        /// whitespace as equal. E.g. no stored operation and value "" gives true; stored "  " and
        /// value null both become null and give true.
        /// </summary>
        private bool CheckPostOp(string key, string value)
        {
            var op = Table.PostOperations.Any(a => a.Name == key);
            if (!op)
                return string.IsNullOrWhiteSpace(value);

            if (string.IsNullOrWhiteSpace(value))
                value = null;

            string other = Table.PostOperations.First(a => a.Name == key).Callback;
            if (string.IsNullOrWhiteSpace(other))
                other = null;

            return value == other;
        }

        /// <summary>
        /// Returns at the first difference found. Columns are compared by their own change flags,
        /// by count, and by name position by position against the stored non-system columns, so
        /// adding, removing or reordering a column all count as changes.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (DisplayName != Table.DisplayName)
                    return true;
                if (StaticTable != Table.StaticTable)
                    return true;
                if (ExtConfiguration != InitExtConfiguration)
                    return true;
                if (DataImportModel.HasChanges)
                    return true;
                if (!CheckPostOp("fPostCreate", OpPostCreate))
                    return true;
                if (!CheckPostOp("fPostEdit", OpPostEdit))
                    return true;
                if (!CheckPostOp("fPostDelete", OpPostDelete))
                    return true;
                if (!CheckPostOp("fPostDestroy", OpPostDestroy))
                    return true;
                if (CredModel.HasChanges)
                    return true;
                if (Columns != null)
                {
                    if (Columns.Any(a => a.HasChanges))
                        return true;
                }
                if (Columns != null)
                {
                    // The stored columns are filtered the same way UpdateData filters them, so the
                    // positions line up with Columns when nothing changed.
                    var oldColumns = Table.TableColumns.Where(a => a.IsSystemField == false).ToArray();
                    if (Columns.Count != oldColumns.Length)
                        return true;
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        if (Columns[i].ColumnName != oldColumns[i].ColumnName)
                            return true;
                    }
                }

                // A pending column deletion is a change even when the remaining columns look
                // unchanged.
                if (m_toDelete.Count > 0)
                    return true;

                if (ScanProfiles.HasChanges)
                    return true;

                if (ExportConfigs.HasChanges)
                    return true;

                if (ImportConfigs.HasChanges)
                    return true;

                return false;
            }
        }

        public MgmtEditTableColumnModel SelectedColumn
        {
            get { return GetValue<MgmtEditTableColumnModel>(); }
            set { SetValue(value); }
        }

        #endregion



        #region UpdateData

        /// <summary>
        /// Reloads every editable property from table; used by the constructor, by revert and after
        /// a save. The m_inUpdate flag is cleared in the finally block even if loading throws.
        /// </summary>
        private void UpdateData(MgmtTable table)
        {
            try
            {
                m_inUpdate = true;
                int oldIndex = -1;
                if (SelectedColumn != null)
                {
                    // The index is taken before Columns is replaced, because the new list holds
                    // new model instances; the selection is restored by position. E.g. old index 3
                    // with only 3 new columns falls back to the first column.
                    oldIndex = Columns.IndexOf(SelectedColumn);
                }

                // Table is assigned before UpdataDataInfo, so the cache is built from the new
                // table; with m_inUpdate set, GetTable yields a plain clone of it.
                Table = table;
                m_toDelete.Clear();

                UpdataDataInfo();

                // Must run after UpdataDataInfo, since it passes GetDataInfo(true), which is
                // served from the cache built just before.
                ParseExtendedConfiguration(table);

                // A missing operation yields an empty string, which CheckPostOp treats like null,
                // so an absent callback does not register as a change.
                OpPostCreate = GetCallback(table, "fPostCreate");
                OpPostEdit = GetCallback(table, "fPostEdit");
                OpPostDelete = GetCallback(table, "fPostDelete");
                OpPostDestroy = GetCallback(table, "fPostDestroy");

                DisplayName = table.DisplayName;
                StaticTable = table.StaticTable;
                // Inheritance is enabled when the table does not stop inheritance.
                CredModel.SetCredRules(table.CredRules, !table.StopInheritance);
                ScanProfiles.UpdateData();
                ExportConfigs.UpdateData();
                ImportConfigs.UpdateData();

                var wrapper = GetTableWrapper(false);
                Columns = new ObservableCollection<MgmtEditTableColumnModel>(wrapper.Fields?.Where(a => a.IsSystemField == false)
                    .Select(tc => new MgmtEditTableColumnModel(this, tc)));
                SystemFields = Table.TableColumns.Where(a => a.IsSystemField);
                SelectedColumn = null;

                if (oldIndex >= 0 && Columns.Count > oldIndex)
                {
                    SelectedColumn = Columns[oldIndex];
                }
                if (SelectedColumn == null)
                {
                    SelectedColumn = Columns.FirstOrDefault();
                }

                // Forces IsDashboardTable to be recomputed for the newly loaded table.
                m_isDasboardTable = null;
                RaisePropertiesChanged("IsReadOnly", "ArePostOpsSupported", "CanRemoveColumn", "IsDestroySupported", "IsExtConfigSupported");
                AskedResetTranslateable = false;
            }
            finally
            {
                m_inUpdate = false;
            }
        }



        /// <summary>
        /// Returns the callback of the named post operation, or an empty string when the table has
        /// none by that name.
        /// </summary>
        private string GetCallback(MgmtTable table, string postOpName)
        {
            var op = table.PostOperations.FirstOrDefault(a => a.Name == postOpName);
            if (op == null)
                return string.Empty;
            return op.Callback;
        }

        #endregion



        #region ExtendedConfiguration

        /// <summary>
        /// Splits the import section out of the extended configuration JSON: the remainder is what
        /// the user edits as ExtConfiguration, and the import section is deserialized into
        /// DataImportModel. A missing or empty section gives DataImportModel a null configuration.
        /// </summary>
        private void ParseExtendedConfiguration(MgmtTable table)
        {
            var configJson = table.ExtendedConfiguration;
            var config = Helper.RemovePropertyFromJson(Constants.ExtendedConfigurationTableImport, ref configJson);
            DataImportInformation importConfig = null;
            if (!string.IsNullOrEmpty(config))
            {
                importConfig = JsonConvert.DeserializeObject<DataImportInformation>(config);
            }
            DataImportModel.Update(importConfig, GetDataInfo(true));
            InitExtConfiguration = ExtConfiguration = configJson;
        }

        #endregion


        #region GetTable

        /// <summary>
        /// Clones the stored table over the addon's ERP connection and overlays the current edits.
        /// During UpdateData the clone is returned unchanged. withSystemFields false leaves the
        /// system columns out, as PerformSave does.
        /// </summary>
        public MgmtTable GetTable(bool withSystemFields = true)
        {
            var toRet = Table.Clone(ElementCache.Addon.ERPConnection);
            if (!m_inUpdate)
            {
                toRet.DisplayName = this.DisplayName;
                toRet.StaticTable = StaticTable;

                string extendedConfig = ExtConfiguration;
                if (StaticTable)
                {
                    // The import section is re-inserted only for static tables, so a table
                    // switched to non-static is saved without it.
                    extendedConfig = Helper.AddPropertyToJson(extendedConfig, Constants.ExtendedConfigurationTableImport, DataImportModel.GetConfig());
                }

                toRet.ExtendedConfiguration = extendedConfig;

                // Post operations are rebuilt from scratch; AddPostOp skips blank callbacks, so
                // clearing a callback leaves that operation out of the result.
                var postOps = new List<MgmtScriptAction>();
                AddPostOp(postOps, "fPostCreate", OpPostCreate, MgmtScriptActionType.Create);
                AddPostOp(postOps, "fPostEdit", OpPostEdit, MgmtScriptActionType.Edit);
                AddPostOp(postOps, "fPostDelete", OpPostDelete, MgmtScriptActionType.Delete);
                AddPostOp(postOps, "fPostDestroy", OpPostDestroy, MgmtScriptActionType.Destroy);
                toRet.PostOperations = postOps.ToArray();

                var columns = new List<MgmtTableColumn>();
                if (withSystemFields)
                {
                    if (SystemFields?.Any() == true)
                        columns.AddRange(SystemFields);
                }
                if (Columns?.Any() == true)
                    columns.AddRange(Columns.Select(a => a.ToColumn()));
                if (m_toDelete?.Any() == true)
                    columns.AddRange(m_toDelete.Select(a => new MgmtTableColumn { ColumnName = a, State = MgmtChangeState.Deleted, Type = ERPDataType.Text }));

                toRet.TableColumns = columns.ToArray();

                // Profiles marked for deletion are sent along with the current ones.
                toRet.ScanProfiles = ScanProfiles.Profiles.Concat(ScanProfiles.ScanProfilesToDelete).ToArray();

                // Only export configurations that hold a configuration are converted; Union also
                // drops duplicates under the default equality of the item type.
                toRet.ExportConfigurations = ExportConfigs.Configs.Where(a => a.HasConfig).Select(a => a.GetConfig()).Union(ExportConfigs.AdditionalConfigs).ToArray();

                toRet.ImportConfigurations = ImportConfigs.Configs.Union(ImportConfigs.AdditionalConfigs).ToArray();

                // HasChanges is evaluated against the stored Table, not the clone. Credential
                // rules are copied only when CredModel changed; otherwise the clone keeps the
                // stored rules.
                if (HasChanges)
                    toRet.State = MgmtChangeState.Modified;

                if (CredModel.HasChanges)
                {
                    toRet.State = MgmtChangeState.Modified;
                    toRet.CredRules = CredModel.GetCredRules();
                    toRet.StopInheritance = !CredModel.InheritRules;
                }
            }

            return toRet;
        }

        /// <summary>
        /// Adds a post operation only when its callback has non-whitespace text, with empty
        /// parameters.
        /// </summary>
        private void AddPostOp(List<MgmtScriptAction> postOps, string name, string callback, MgmtScriptActionType type)
        {
            if (!string.IsNullOrWhiteSpace(callback))
                postOps.Add(new MgmtScriptAction { Name = name, Callback = callback, ActionType = type, Parameters = string.Empty });
        }
        #endregion



        #region

        /// <summary>
        /// The dialog receives GetTable(), so it sees pending column edits. An accepted column is
        /// wrapped against the stored table, selected, and the data info cache is rebuilt.
        /// CanRemoveColumn and ColumnsChanged are raised even when the dialog is cancelled.
        /// </summary>
        private void PerformAddColumn()
        {
            var dialog = new CreateTableColumn(App.Id, ElementCache, GetTable());
            if (Parent.HelperService.HostDialog(dialog) == true)
            {
                var fw = new MgmtTableFieldWrapper(dialog.Column, GetTableWrapper(false));
                var mdl = new MgmtEditTableColumnModel(this, fw);
                Columns.Add(mdl);
                SelectedColumn = mdl;
                UpdataDataInfo();
            }
            RaisePropertyChanged("CanRemoveColumn");
            ColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ColumnsChanged;

        /// <summary>
        /// Asks with No as the default answer. Columns never saved (state Created) are just
        /// dropped; saved columns go to m_toDelete. Multi-entity columns of this same table that
        /// reference the removed column are removed by the same rule. Import configurations are
        /// told about the removed column, then the data info cache is rebuilt.
        /// </summary>
        public void PerformRemoveColumn()
        {
            if (SelectedColumn != null)
            {
                var col = SelectedColumn;
                var res =
                    HelperService.ShowMessage(
                        tr._("Are you sure you want to delete column \"{0}\" from the table?", col.DisplayName), tr._("Remove column"), MessageButton.YesNo, MessageIcon.Question, MessageResult.No);

                if (res == MessageResult.Yes)
                {
                    try
                    {
                        Columns.Remove(col);
                        var column = col.ToColumn();

                        // Only stored columns need a delete instruction on save; a created column
                        // has nothing to delete on the server.
                        if (column.State != MgmtChangeState.Created)
                            m_toDelete.Add(column.ColumnName);

                        // remove references
                        foreach (var multiEntityColumn in Columns.Where(a => a.Type == ERPDataType.MultiEntity).ToArray())
                        {
                            var referencingColumn = multiEntityColumn.ToColumn();
                            if (referencingColumn.ReferencedColumnName == column.ColumnName)
                            {
                                if (referencingColumn.ReferencedTableId == Table.Id)
                                {
                                    Columns.Remove(multiEntityColumn);
                                    if (referencingColumn.State != MgmtChangeState.Created)
                                        m_toDelete.Add(referencingColumn.ColumnName);
                                }
                            }
                        }

                        ImportConfigs.ColumnRemoved(col.ColumnName);

                        UpdataDataInfo();
                        RaisePropertyChanged("CanRemoveColumn");
                        ColumnsChanged?.Invoke(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        HelperService.ShowMessage(tr._("Column could not be removed from the data table:\n\n{0}", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// False with no selection, because a null compared to false is not equal.
        /// </summary>
        private bool CanRemoveColumn()
        {
            return SelectedColumn?.IsReadOnlyOrDashboard == false;
        }

        /// <summary>
        /// Saving needs a valid import configuration, at least one change and a display name on
        /// every column. Any exception while checking disables saving.
        /// </summary>
        public bool CanPerformSave()
        {
            try
            {
                if (DataImportModel != null)
                {
                    if (!DataImportModel.IsValid)
                        return false;
                }
                return HasChanges
                    && Columns != null
                    && Columns.All(a => !string.IsNullOrEmpty(a.DisplayName));
            }
            catch
            {
            }
            return false;
        }

        private bool CanPerformRevert()
        {
            return HasChanges;
        }

        /// <summary>
        /// Aborts if CredModel.RemoveUnknownUsers returns false. The lambda replaces the captured
        /// table variable with the table SaveTable returns, and the steps after WaitWindow.Show use
        /// that variable to reload the editor, the tree item and the tree. Errors are logged and
        /// shown; the edits stay in place.
        /// </summary>
        public void PerformSave()
        {
            try
            {
                if (!CredModel.RemoveUnknownUsers())
                    return;

                CredModel.WarnIfUnusedCredObject();

                var table = GetTable(false);

                WaitWindowStatus status = new WaitWindowStatus();
                status.WaitMessage = tr._("Changes will be saved.");
                var task = Task.Run(async () =>
                {
                    table = await ElementCache.SaveTable(table, new WaitWindowProgressModel(status, HelperService));
                    ElementCache.Addon.ResetCredObjects();
                });
                WaitWindow.Show(status, task, HelperService);
                UpdateData(table);
                m_treeItem.SetTable(table);
                Parent.ReloadTree();

                // Views built on this table are notified, since their columns may have changed.
                foreach (var v in ElementCache.GetViews().Where(a => a.TableId == table.Id))
                {
                    ElementCache.Addon.OnViewChanged(v.Id);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Changes could not be saved:\n\n{0}", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Columns with an empty ColumnName have not been stored yet. If saving is possible and
        /// such columns exist, the user is asked to save now; returns false only when the user
        /// declines, and true otherwise.
        /// </summary>
        public bool CheckForNewFields()
        {
            if (CanPerformSave())
            {
                var tbl = GetTable();
                if (tbl.TableColumns.Any(a => string.IsNullOrEmpty(a.ColumnName)))
                {
                    if (Parent.HelperService.ShowMessage(tr._("Per default, all data elements are placed as columns into the data view.\nHowever, never entered data fields are not part of the data view.\n\nTo see the new data fields right now in the data view, we'll save and synchronize the data."),
                        tr._("Information"), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.Yes)
                    {
                        PerformSave();
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reloads from the stored Table, discarding all edits including pending column deletions.
        /// </summary>
        private void PerformRevert()
        {
            UpdateData(Table);
        }

        /// <summary>
        /// Marks the stored Table itself (not a clone) as Deleted and saves it behind a wait
        /// window. Returns true after the tree is reloaded; returns false when the user cancels or
        /// the save throws, in which case the error is logged and shown.
        /// </summary>
        public bool DeleteTable()
        {
            var confirm = new MessageBoxExt();
            confirm.Message = tr._("Are you sure want to delete data table \"{0}\"?", Table.DisplayName);
            confirm.Title = tr._("Delete");
            confirm.ConfirmText = tr._("Really delete");
            confirm.CancelText = tr._("Cancel");
            confirm.CheckBoxMessage = tr._("Delete all associated data records");
            if (HelperService.HostDialog(confirm) == true)
            {
                try
                {
                    WaitWindowStatus status = new WaitWindowStatus();
                    status.WaitMessage = tr._("Delete table...");
                    var task = Task.Run(async () =>
                    {
                        Table.State = MgmtChangeState.Deleted;
                        await ElementCache.SaveTable(Table, new WaitWindowProgressModel(status, HelperService));
                    });
                    WaitWindow.Show(status, task, HelperService);
                    Parent.ReloadTree();
                    return true;
                }
                catch (Exception err)
                {
                    Logging.WriteException(err);
                    HelperService.ShowMessage(err.Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Only a left-button press opens the dialog; a confirmed dialog replaces DisplayName,
        /// which HasChanges then picks up.
        /// </summary>
        private void DoSelectIcon(MouseButtonEventArgs args)
        {
            if (args == null)
                return;
            if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
            {
                NameEditModel model = new NameEditModel(DisplayName);
                var dialog = new EditName() { DataContext = model };
                if (Parent.HelperService.HostDialog(dialog) == true)
                {
                    DisplayName = model.Name;
                }
            }
        }

        /// <summary>
        /// Clears the named post-operation callback; names other than the four post operations are
        /// ignored.
        /// </summary>
        private void DoResetPostOp(string name)
        {
            if (name == "fPostCreate")
            {
                OpPostCreate = null;
                return;
            }
            if (name == "fPostEdit")
            {
                OpPostEdit = null;
                return;
            }
            if (name == "fPostDelete")
            {
                OpPostDelete = null;
                return;
            }
            if (name == "fPostDestroy")
            {
                OpPostDestroy = null;
                return;
            }
        }

        /// <summary>
        /// Reset is offered only when the named callback has text; unknown names return false.
        /// </summary>
        private bool CanResetPostOp(string name)
        {
            if (name == "fPostCreate")
                return !string.IsNullOrEmpty(OpPostCreate);
            if (name == "fPostEdit")
                return !string.IsNullOrEmpty(OpPostEdit);
            if (name == "fPostDelete")
                return !string.IsNullOrEmpty(OpPostDelete);
            if (name == "fPostDestroy")
                return !string.IsNullOrEmpty(OpPostDestroy);
            return false;
        }

        #endregion



        #region DataInfo



        /// <summary>
        /// Built from GetTableWrapper(true), so it reflects unsaved columns.
        /// </summary>
        private void UpdataDataInfo()
        {
            m_dataInfoCache = ERPDataInfo.CreateFromTable(GetTableWrapper(true), true, null, true);
        }

        /// <summary>
        /// With allowFieldsInExpression the table-level cache is returned, built on first use;
        /// otherwise the parent's data info for the table's application is returned.
        /// </summary>
        public ERPDataInfo GetDataInfo(bool allowFieldsInExpression)
        {
            if (allowFieldsInExpression)
            {
                if (m_dataInfoCache == null)
                    UpdataDataInfo();
                return m_dataInfoCache;
            }
            return Parent.GetDataInfo(Table.ApplicationId);
        }

        #endregion

        #region IConfigEditParent Members

        public bool ImportSupported
        {
            get
            {
                return !IsDashboardTable;
            }
        }

        public bool ExportSupported
        {
            get
            {
                // Export also needs at least one export type available from the addon.
                return !IsDashboardTable && ExportTypeDefinition.GetExportTypes(Parent.ElementCache.Addon).Any();
            }
        }

        public IParentWindow ParentWindow
        {
            get { return Parent.HelperService; }
        }

        #endregion

        /// <summary>
        /// Parses App.Script as JavaScript and walks the top-level elements, collecting the names
        /// of functions with exactly one parameter. E.g. "function a(x){} function b(){}" yields
        /// ["a"]. An empty script or any parse error gives an empty list.
        /// </summary>
        public IEnumerable<string> ScriptFunctions
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(App.Script))
                {
                    try
                    {
                        var script = new List<string>();
                        JavaScriptParser parser = new JavaScriptParser();
                        SourceStringReader reader = new SourceStringReader(App.Script);
                        LanguageElement element = parser.Parse(reader).FirstChild;

                        while (element != null)
                        {
                            if (element is Method method)
                            {
                                if (method.ParameterCount == 1)
                                {
                                    script.Add(method.Name);
                                }
                            }
                            element = element.NextSibling;
                        }
                        return script;
                    }
                    catch
                    {
                    }
                }
                return new string[0];
            }
        }
    }
}
