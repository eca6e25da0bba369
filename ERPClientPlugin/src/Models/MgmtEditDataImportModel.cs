namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using MelnoTec.ERP.Connection;
    using MelnoTec.ERP.Util.DataImport;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.ClientPlugin.ERP.Views;
    using MelnoTec.SME.GUI;
    using MelnoTec.SME.GUI.Models;
    using MelnoTec.SME.GUI.Views;
    using DevExpress.Data.Filtering;
    using DevExpress.Mvvm;
    using Newtonsoft.Json;
    using NGettext;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;

    using static MelnoTec.Common.tr;

    /// <summary>
    /// The data model for editing a data import configuration
    /// </summary>
    internal class MgmtEditDataImportModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Fields of these types are never offered as the DB key column; ValueColumns filters on
        /// this set.
        /// </summary>
        private static readonly HashSet<ERPDataType> TYPES_NO_KEY = new() { ERPDataType.Image, ERPDataType.None, ERPDataType.OriginalFilename, ERPDataType.OriginalPath, ERPDataType.OriginalFileSize };
        private string[][] m_data;
        private MgmtEditImportConfigsModel m_parentModel;
        private ObservableCollection<MgmtFieldWrapperBase> m_valueColumns;
        private string m_oldConfigJson;
        private ObservableCollection<ImportDBConflictWrapper> m_dbConflicts;
        private ObservableCollection<ImportFileConflictWrapper> m_fileConflicts;
        private bool disposedValue;

        /// <summary>
        /// Types that are no direct DB field
        /// </summary>
        private HashSet<ERPDataType> NotImportedTypes => new() { ERPDataType.Calculated, ERPDataType.OriginalFilename, ERPDataType.OriginalPath, ERPDataType.OriginalFileSize, ERPDataType.None };

        public DevExpress.Data.Filtering.CustomFunctionCollection CustomFunctions => ElementCache.Addon.CustomFunctions;

        /// <summary>
        /// Gets the import configuration
        /// </summary>
        public MgmtImportConfiguration ImportConfig { get; private set; }

        /// <summary>
        /// Gets the ERP Data Info
        /// </summary>
        public ERPDataInfo DataInfo => m_parentModel.Parent.GetDataInfo(true);

        /// <summary>
        /// Initialize a new instance of the <see cref="MgmtEditDataImportModel"/> class.
        /// </summary>
        /// <param name="parent">The parent model.</param>
        /// <param name="config">The configuration to edit or null for a new configuration.</param>
        public MgmtEditDataImportModel(MgmtEditImportConfigsModel parent, MgmtImportConfiguration config)
        {
            m_parentModel = parent;
            ImportConfig = config;
            // TableDataInfo is built once here from the table, with filename columns included. It
            // is not rebuilt when the table changes later.
            TableDataInfo = ERPDataInfo.CreateFromTable(Table, true);
            SaveCommand = new DelegateCommand(DoSave, CanSave);
            CancelCommand = new DelegateCommand(DoCancel);
            ResetFileKeyCommand = new DelegateCommand(DoResetFileKey, CanResetFileKey);
            ResetDBKeyCommand = new DelegateCommand(DoResetDBKey, CanResetDBKey);
            SelectFileCommand = new DelegateCommand(DoSelectFile);
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon);
            // Init must run after m_parentModel and ImportConfig are assigned, since it reads
            // Table and ImportConfig.FieldConfig.
            Init();
        }

        /// <summary>
        /// Initializes the model
        /// </summary>
        private void Init()
        {
            Fields = new ObservableCollection<ImportFieldConfigModel>();
            Controls = new ObservableCollection<EditImportConfigControl>();
            foreach (var field in Table.Fields)
            {
                // Calculated, original-file and system fields get no field config model, so they
                // never appear in the editor and are never written to FieldConfig.
                if (NotImportedTypes.Contains(field.Type) || field.IsSystemField)
                {
                    continue;
                }

                var model = new ImportFieldConfigModel(this, field);
                // If several stored configs name the same table field, only the first is used. A
                // null ImportConfig or FieldConfig leaves the model without a config.
                var fieldConfig = ImportConfig?.FieldConfig?.FirstOrDefault(a => a.TableField == field.ColumnName);
                if (fieldConfig != null)
                {
                    // A new ImportFieldConfig is built rather than reusing the stored object, so
                    // edits do not touch ImportConfig. That keeps HasChanges in CanSave comparing
                    // against the unchanged original.
                    model.Config = new ImportFieldConfig()
                    {
                        Expression = fieldConfig.Expression,
                        FieldName = fieldConfig.FieldName,
                        TableField = fieldConfig.TableField,
                    };
                }

                Fields.Add(model);
            }

            // Controls are created in a second pass, so each control is bound to a model in the
            // same order as Fields.
            foreach (var model in Fields)
            {
                var control = new EditImportConfigControl();
                control.DataContext = model;
                Controls.Add(control);
            }

            // InitConfiguration runs last, because setting ImportModel calls ModelChanged, and
            // that reads Fields, Headers and CanEdit.
            InitConfiguration();
        }

        /// <summary>
        /// Gets or sets the additional configuration control, if any.
        /// </summary>
        public Control AdditionalConfigControl
        {
            get => GetValue<Control>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the import type
        /// </summary>
        private DataImportType ImportType { get; set; }

        /// <summary>
        /// Initializes the model for the configuration.
        /// </summary>
        private void InitConfiguration()
        {
            if (ImportConfig != null)
            {
                // ImportType stays null when the stored type is not in SUPPORTED_TYPES.
                // DoSelectFile then sets a null filter, and no additional control is created.
                ImportType = ImportModelFactory.SUPPORTED_TYPES.FirstOrDefault(c => c.ImportType == ImportConfig.ImportType);
                if (ImportType != null && ImportType.AdditionalConfigControlType != null)
                {
                    // The additional control is created before ImportModel is assigned below, so
                    // ModelChanged can set its DataContext to the new model.
                    AdditionalConfigControl = Activator.CreateInstance(ImportType.AdditionalConfigControlType) as Control;
                }

                // Each key setter fires FileKeyChanged or DBKeyChanged, which can reset conflict
                // types. The stored conflict types are therefore assigned after the keys so they
                // are not overwritten.
                FileKeyField = ImportConfig.FileKeyField;
                FileKeyExpression = ImportConfig.FileKeyExpression;
                DBKeyExpression = ImportConfig.DBKeyExpression;
                // The DB key column is resolved by column name against ValueColumns. A name that
                // is no longer there, or is now an excluded type, leaves DBKeyColumn null.
                DBKeyColumn = ValueColumns.FirstOrDefault(tc => tc.ColumnName == ImportConfig.DBKeyField);
                FileConflictType = ImportConfig.FileConflictType;
                DBConflictType = ImportConfig.DBConflictType;
                // FileFields must be set before ImportModel below, because ModelChanged falls back
                // to FileFields for Headers when the model has no fields.
                FileFields = ImportConfig.ImportFields?.Select(a => new DataImportField(a.InternalName, a.DisplayName)).ToArray();
                IconName = ImportConfig.IconName;
                DisplayNameConfig = ImportConfig.DisplayNameConfig;
                DisplayName = ImportConfig.DisplayName;
                IsActiveExpression = ImportConfig.IsActiveExpression;
                // Importer is created before ImportModel, since the ImportModel setter reads
                // Importer.Fields through ModelChanged.
                Importer = DataImporterFactory.GetImporterForType(ImportConfig.ImportType, ImportConfig.ImportConfigJson);
                ImportModel = ImportModelFactory.GetModelForType(ImportConfig.ImportType, ImportConfig.ImportConfigJson, ElementCache.Addon.ERPConnection);
            }

            // These are called explicitly to normalize conflict types even for a new
            // configuration, where no key setter has fired. Example: no file key forces
            // FileConflictType None and also clears the DB key.
            FileKeyChanged();
            DBKeyChanged();
        }

        /// <summary>
        /// Gets the list of the columns of the source table.
        /// </summary>
        public ObservableCollection<MgmtFieldWrapperBase> ValueColumns
        {
            get
            {
                if (m_valueColumns == null)
                {
                    // The list is built lazily and cached. Fields added to the table after first
                    // access are not picked up.
                    m_valueColumns = new ObservableCollection<MgmtFieldWrapperBase>(Table.Fields.Where(a => !a.IsSystemField && !TYPES_NO_KEY.Contains(a.Type)));
                }

                return m_valueColumns;
            }
        }

        /// <summary>
        /// Gets or sets the DB key column.
        /// </summary>
        public MgmtFieldWrapperBase DBKeyColumn
        {
            get => GetValue<MgmtFieldWrapperBase>();
            set
            {
                // DBKeyChanged runs only on an actual change, so reassigning the same column does
                // not reapply the default conflict type.
                if (SetValue(value))
                {
                    DBKeyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the file key column.
        /// </summary>
        public string FileKeyField
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    FileKeyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the file key expression.
        /// </summary>
        public string FileKeyExpression
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    FileKeyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the DB key expression.
        /// </summary>
        public string DBKeyExpression
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    DBKeyChanged();
                }
            }
        }

        /// <summary>
        /// Called when a change of the fields associated with the file key is detected.
        /// </summary>
        private void FileKeyChanged()
        {
            // Without a file key there is nothing to match rows on, so the DB key is cleared as
            // well. Clearing it fires DBKeyChanged, which sets DBConflictType to None.
            if (!HasFileKey)
            {
                FileConflictType = MgmtImportFileConflictType.None;
                DBKeyColumn = null;
                DBKeyExpression = null;
            }
            else
            {
                // When a key first appears, the conflict type defaults to Update. A choice the
                // user already made is kept.
                if (FileConflictType == MgmtImportFileConflictType.None)
                {
                    FileConflictType = MgmtImportFileConflictType.Update;
                }
            }

            // NeedsFileKey is raised by name but is not declared here, so any binding depends on
            // that name staying exactly as written.
            RaisePropertyChanged("NeedsFileKey");
        }

        /// <summary>
        /// Called when a change of the fields associated with the DB key is detected.
        /// </summary>
        private void DBKeyChanged()
        {
            if (!HasDBKey)
            {
                DBConflictType = MgmtImportDBConflictType.None;
            }
            else
            {
                // A DB key that has just been set defaults to MarkAsConflict. An existing non-None
                // choice is kept.
                if (DBConflictType == MgmtImportDBConflictType.None)
                {
                    DBConflictType = MgmtImportDBConflictType.MarkAsConflict;
                }
            }

            RaisePropertyChanged(nameof(NeedsDBKey));
        }

        /// <summary>
        /// Gets a value indicating whether a file key is set.
        /// </summary>
        public bool HasFileKey => !string.IsNullOrEmpty(FileKeyField) || !string.IsNullOrEmpty(FileKeyExpression);

        /// <summary>
        /// Gets a value indicating whether a DB key is set.
        /// </summary>
        public bool HasDBKey => DBKeyColumn != null || !string.IsNullOrEmpty(DBKeyExpression);

        /// <summary>
        /// Gets a value indicating whether a DB key is needed.
        /// </summary>
        public bool NeedsDBKey
        {
            get => GetValue<bool>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the type of the file conflict behavior.
        /// </summary>
        public MgmtImportFileConflictType FileConflictType
        {
            get => GetValue<MgmtImportFileConflictType>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the type of the DB conflict behavior.
        /// </summary>
        public MgmtImportDBConflictType DBConflictType
        {
            get => GetValue<MgmtImportDBConflictType>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the icon name.
        /// </summary>
        public string IconName
        {
            get => GetValue<string>();
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            get => GetValue<string>();
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the expression used to determine if the import should be performed on a per-row basis.
        /// </summary>
        public string IsActiveExpression
        {
            get => GetValue<string>();
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the display name expression.
        /// </summary>
        public string DisplayNameConfig
        {
            get => GetValue<string>();
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// The fields stored with the config
        /// </summary>
        public DataImportField[] FileFields
        {
            get; set;
        }

        /// <summary>
        /// Gets the file name of the import file.
        /// </summary>
        public string Filename
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the controls
        /// </summary>
        public ObservableCollection<EditImportConfigControl> Controls
        {
            get => GetValue<ObservableCollection<EditImportConfigControl>>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets the fields
        /// </summary>
        public ObservableCollection<ImportFieldConfigModel> Fields
        {
            get => GetValue<ObservableCollection<ImportFieldConfigModel>>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the import model.
        /// </summary>
        public ImportModelBase ImportModel
        {
            get => GetValue<ImportModelBase>();
            private set
            {
                if (SetValue(value))
                {
                    ModelChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the DataImporter used to access the import file.
        /// </summary>
        public DataImporterBase Importer { get; set; }

        /// <summary>
        /// Gets the helper service.
        /// </summary>
        public ISMEHelperService HelperService
        {
            // The service registered on this view model is preferred. If none is registered, the
            // parent's helper service is used.
            get => this.GetService<ISMEHelperService>() ?? m_parentModel.HelperService;
        }

        /// <summary>
        /// Gets the open file dialog service.
        /// </summary>
        public IOpenFileDialogService OpenFileService
        {
            get => this.GetService<IOpenFileDialogService>();
        }

        /// <summary>
        /// The save command
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The cancel command
        /// </summary>
        public DelegateCommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The select file command
        /// </summary>
        public DelegateCommand SelectFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The reset file key command
        /// </summary>
        public DelegateCommand ResetFileKeyCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The reset DB key command
        /// </summary>
        public DelegateCommand ResetDBKeyCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The change icon command
        /// </summary>
        public DelegateCommand ChangeIconCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the parent table.
        /// </summary>
        public MgmtTableWrapperBase Table => m_parentModel.Table;

        /// <summary>
        /// Sets the old config to compare to the new one.
        /// </summary>
        private void SetOldConfig()
        {
            // This stores a JSON snapshot of the table's import configurations, serialized as null
            // when Table is null.
            m_oldConfigJson = JsonConvert.SerializeObject(Table?.ImportConfigurations);
        }

        /// <summary>
        /// Gets the element cache
        /// </summary>
        public MgmtCache ElementCache => m_parentModel.ElementCache;

        /// <summary>
        /// Called when the save command is executed.
        /// </summary>
        private void DoSave()
        {
            // The chosen file is remembered per table id, replacing any earlier entry. Filename
            // may still be null if no file was selected.
            ElementCache.TableImportFileDict[Table.UniqueId] = Filename;
            HelperService.CurrentWindow.DialogResult = true;
        }

        /// <summary>
        /// Changes the icon name.
        /// </summary>
        private void PerformChangeIcon()
        {
            var view = new IconNameSelection();
            var model = new IconNameSelectionModel(IconName, view, true);
            view.DataContext = model;
            if (HelperService.HostDialog(view) == true)
            {
                // A null selection is stored as an empty string rather than null.
                IconName = model.SelectedIconName ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the import configuration.
        /// </summary>
        public MgmtImportConfiguration GetImportConfiguration()
        {
            // After disposal ImportModel is null, so this returns null instead of dereferencing
            // it. CanSave treats null as not savable.
            if (disposedValue)
            {
                return null;
            }

            // With no data loaded, the stored FileFields are used. Otherwise the headers of the
            // current file are used.
            var fields = DataSource == null ? FileFields : Headers.ToArray();
            var importConfig = new MgmtImportConfiguration()
            {
                ImportType = ImportModel.ImportType,
                ImportConfigJson = ImportModel.ConfigurationJson,
                IconName = IconName,
                IsActiveExpression = IsActiveExpression,
                DisplayName = DisplayName,
                DisplayNameConfig = DisplayNameConfig,
                FileKeyField = FileKeyField,
                FileKeyExpression = FileKeyExpression,
                FileConflictType = FileConflictType,
                DBConflictType = DBConflictType,
                ImportFields = fields?.Select(a => new MgmtImportField() { InternalName = a.InternalName, DisplayName = a.DisplayName }).ToArray(),
                DBKeyField = DBKeyColumn?.ColumnName,
                DBKeyExpression = DBKeyExpression,
            };

            var fieldConfigs = new List<FieldImportConfiguration>();
            // Only fields with a config are saved. AfterUpdateDataSource gives every field a
            // config once data is loaded, so in that case all fields are written.
            foreach (var model in Fields.Where(a => a.Config != null))
            {
                fieldConfigs.Add(new FieldImportConfiguration()
                {
                    Expression = model.Config.Expression,
                    FieldName = model.Config.FieldName,
                    TableField = model.Config.TableField,
                });
            }

            importConfig.FieldConfig = fieldConfigs.ToArray();

            return importConfig;
        }

        /// <summary>
        /// Determines whether the configuration or the source data is in a valid state.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the configuration or the source data is valid; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValid()
        {
            // A conflict type other than None needs a file key, given either as a field or as an
            // expression.
            if (FileConflictType != MgmtImportFileConflictType.None && string.IsNullOrEmpty(FileKeyField) && string.IsNullOrEmpty(FileKeyExpression))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the "Apply" funtion is available.
        /// </summary>
        private bool CanSave()
        {
            // A null ImportModel would make GetImportConfiguration throw, so it is checked first.
            if (ImportModel == null)
            {
                return false;
            }

            var newConfig = GetImportConfiguration();
            if (newConfig != null && string.IsNullOrEmpty(ErrorMessage))
            {
                // At least one field must map to a file column or an expression. Otherwise the
                // configuration would import nothing.
                if (newConfig.FieldConfig.Any(a => !string.IsNullOrEmpty(a.Expression) || !string.IsNullOrEmpty(a.FieldName)) && IsValid())
                {
                    if (ImportModel?.IsValid ?? false)
                    {
                        // Save is enabled only when something differs from the configuration being
                        // edited.
                        return FileImportHelper.HasChanges(newConfig, ImportConfig);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cancels the edit.
        /// </summary>
        private void DoCancel()
        {
            HelperService.CurrentWindow.DialogResult = false;
        }

        /// <summary>
        /// Performs the select file command.
        /// </summary>
        private void DoSelectFile()
        {
            try
            {
                // The filter comes from the import type. It is null when the stored type was not
                // found.
                OpenFileService.Filter = ImportType?.Filter;

                // Without an importer the dialog result is ignored and nothing is loaded.
                if (OpenFileService.ShowDialog() && Importer != null)
                {
                    var file = OpenFileService.File;
                    using (var str = file.OpenRead())
                    {
                        // The stream is disposed right after SetStream returns, so the importer
                        // must read or copy what it needs during this call.
                        Importer.SetStream(str);
                    }

                    // Filename is set only after SetStream succeeds. An exception leaves the
                    // previous file name in place.
                    Filename = file.GetFullName();
                    UpdateDataSource();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Message, _("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Performs updates when the model changed.
        /// </summary>
        private void ModelChanged()
        {
            if (ImportModel != null)
            {
                ImportModel.IsReadOnly = !CanEdit;
                // The handler is attached on every model assignment. DisposeImportModel detaches
                // it before the model is disposed.
                ImportModel.UpdateNeeded += ImportModel_UpdateNeeded;
                if (ImportModel.HasFields)
                {
                    // When the model supplies fields, Headers come from Importer.Fields, so
                    // Importer must not be null here. If neither branch applies, Headers keeps its
                    // previous value.
                    Headers = new ObservableCollection<DataImportField>(Importer.Fields);
                }
                else if (FileFields?.Any() == true)
                {
                    Headers = new ObservableCollection<DataImportField>(FileFields);
                }
            }

            if (AdditionalConfigControl != null)
            {
                AdditionalConfigControl.DataContext = ImportModel;
            }

            // Field mappings are only reconciled when there are headers to match against.
            if (Headers?.Any() == true)
            {
                AfterUpdateDataSource();
            }
        }

        /// <summary>
        /// Handles the UpdateNeeded event of the ImportModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ImportModel_UpdateNeeded(object sender, EventArgs e)
        {
            UpdateDataSource();
        }

        /// <summary>
        /// Updates the data source.
        /// </summary>
        private void UpdateDataSource()
        {
            try
            {
                // Data is loaded only for a valid model and an importer that holds data. Otherwise
                // nothing changes and no message is shown.
                if (ImportModel?.IsValid ?? false)
                {
                    if (Importer?.HasData ?? false)
                    {
                        try
                        {
                            if (UpdateDataSourceInternal())
                            {
                                AfterUpdateDataSource();
                            }
                        }
                        catch (Exception ex)
                        {
                            // On a load failure the preview and headers are cleared, so stale data
                            // from an earlier file is not shown.
                            DataSource = null;
                            Headers?.Clear();
                            Logging.WriteException(ex);
                            HelperService.ShowMessage(ex.Message, _("Error"), MessageButton.OK, MessageIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Message, _("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        public ObservableCollection<DataImportField> Headers
        {
            get => GetValue<ObservableCollection<DataImportField>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        public bool IsReadOnly => m_parentModel.IsReadOnly;

        /// <summary>
        /// Gets a value indicating whether this instance is has data source.
        /// </summary>
        public bool HasDataSource => DataSource != null;

        /// <summary>
        /// Gets a value indicating whether this instance is editable.
        /// </summary>
        public bool CanEdit => !IsReadOnly && ((DataSource != null || ImportModel?.HasFields != false) ? Headers?.Any() == true : FileFields?.Any() == true);

        /// <summary>
        /// Updates the data source.
        /// </summary>
        private bool UpdateDataSourceInternal()
        {
            if (ImportModel != null && Importer != null)
            {
                DataImportField[] headers = null;
                string errorMessage = null;
                ObservableCollection<object> result = null;
                var task = Task.Run(() =>
                {
                    // At most 100 rows are read for the preview. m_data is written on the worker
                    // thread.
                    Importer.GetData(100, out m_data, out headers, out errorMessage);
                    result = FileImportHelper.GetData(headers, m_data);
                });
                // WaitWindow.Show is assumed to block until the task completes, since headers and
                // result are read right after it.
                WaitWindow.Show(_("Loading data..."), task, HelperService);
                // Missing columns are only checked against a previously stored field list. A new
                // configuration skips this check.
                if (FileFields != null && !FileImportHelper.CheckHeader(FileFields, headers, out var missingFields))
                {
                    var message = FileImportHelper.GetErrorMessageMissing(missingFields);
                    Logging.WriteError(message);
                    // When editing is possible the user may accept the missing columns. In
                    // read-only mode the load is always rejected.
                    if (CanEdit)
                    {
                        if (HelperService.ShowMessage(message + "\r\n" + _("This may lead to unwanted behavior, are you sure about this?"), _("Warning"), MessageButton.YesNo, icon: MessageIcon.Warning) != MessageResult.Yes)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        HelperService.ShowMessage(message, _("Error"), MessageButton.OK, MessageIcon.Error);
                        return false;
                    }
                }

                Headers = new ObservableCollection<DataImportField>(headers);
                DataSource = result;
                ErrorMessage = errorMessage;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called after the data source was updated.
        /// </summary>
        private void AfterUpdateDataSource()
        {
            // Setting FileDataInfo notifies every field model through DataInfoChanged.
            FileDataInfo = ERPDataInfo.CreateFromImportFile(Headers, false, Table);
            // FileFields is replaced by the current headers, so the next file is checked against
            // this file's columns.
            FileFields = Headers.ToArray();
            foreach (var field in Fields)
            {
                // Clear not matching settings
                if (field.Config != null && !string.IsNullOrEmpty(field.Config.FieldName) && !Headers.Any(f => f.InternalName == field.Config.FieldName))
                {
                    field.Config = null;
                }

                if (field.Config == null)
                {
                    field.Config = new ImportFieldConfig() { TableField = field.Field.ColumnName };
                    if (field.Field.Type != ERPDataType.Image)
                    {
                        // Try to find the matching header
                        var header = Headers.FirstOrDefault(a => a.DisplayName.ToLower().Equals(field.Field.DisplayName.ToLower()))?.InternalName;
                        if (!string.IsNullOrEmpty(header))
                        {
                            field.Config.FieldName = header;
                        }
                        else
                        {
                            field.Config.FieldName = null;
                        }
                    }
                    else
                    {
                        field.Config.FieldName = null;
                    }
                }
            }

            // When the file key column disappears, both keys and both conflict rules are cleared
            // together, so no conflict rule is left behind without a key.
            if (!string.IsNullOrEmpty(FileKeyField) && !Headers.Any(f => f.InternalName.Equals(FileKeyField)))
            {
                FileConflictType = MgmtImportFileConflictType.None;
                FileKeyField = null;
                FileKeyExpression = null;
                DBConflictType = MgmtImportDBConflictType.None;
                DBKeyColumn = null;
                DBKeyExpression = null;
            }

            if (ImportModel != null)
            {
                ImportModel.IsReadOnly = !CanEdit;
            }

            // CanEdit and HasDataSource are computed properties, so they are raised by hand here.
            RaisePropertiesChanged(nameof(CanEdit), nameof(HasDataSource));
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get => GetValue<string>();
            private set
            {
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(HasError));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has an error.
        /// </summary>
        /// <value><c>true</c> if this instance has an error; otherwise, <c>false</c>.</value>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        public ObservableCollection<object> DataSource
        {
            get => GetValue<ObservableCollection<object>>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Gets the file data information.
        /// </summary>
        public ERPDataInfo FileDataInfo
        {
            get => GetValue<ERPDataInfo>();
            private set { 
                // Fields is null while the constructor is still running, so notification is
                // skipped then.
                if (SetValue(value) && Fields != null)
                {
                    foreach (var field in Fields)
                    {
                        field.DataInfoChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the table data source.
        /// </summary>
        public ERPDataInfo TableDataInfo
        {
            get => GetValue<ERPDataInfo>();
            private set { SetValue(value); }
        }

        /// <summary>
        /// Gets the data base conflict options.
        /// </summary>
        public ObservableCollection<ImportDBConflictWrapper> DBConflicts
        {
            get
            {
                if (m_dbConflicts == null)
                {
                    m_dbConflicts = new ObservableCollection<ImportDBConflictWrapper>();
                    // None is not offered as a choice. It is set only by DBKeyChanged when there
                    // is no DB key.
                    m_dbConflicts.Add(new ImportDBConflictWrapper(MgmtImportDBConflictType.MarkAsConflict));
                    m_dbConflicts.Add(new ImportDBConflictWrapper(MgmtImportDBConflictType.Skip));
                    m_dbConflicts.Add(new ImportDBConflictWrapper(MgmtImportDBConflictType.MarkAndUpdate));
                }

                return m_dbConflicts;
            }
        }

        /// <summary>
        /// Gets the File conflict options.
        /// </summary>
        public ObservableCollection<ImportFileConflictWrapper> FileConflicts
        {
            get
            {
                if (m_fileConflicts == null)
                {
                    m_fileConflicts = new ObservableCollection<ImportFileConflictWrapper>();
                    m_fileConflicts.Add(new ImportFileConflictWrapper(MgmtImportFileConflictType.Update));
                    m_fileConflicts.Add(new ImportFileConflictWrapper(MgmtImportFileConflictType.Insert));
                }

                return m_fileConflicts;
            }
        }

        /// <summary>
        /// Determines whether [can reset file key].
        /// </summary>
        private bool CanResetFileKey()
        {
            return !string.IsNullOrEmpty(FileKeyField);
        }

        /// <summary>
        /// Performs the reset file key command.
        /// </summary>
        private void DoResetFileKey()
        {
            FileKeyField = null;
        }

        /// <summary>
        /// Determines whether [can reset database key].
        /// </summary>
        private bool CanResetDBKey()
        {
            return DBKeyColumn != null;
        }

        /// <summary>
        /// Performs the reset database key command.
        /// </summary>
        private void DoResetDBKey()
        {
            DBKeyColumn = null;
        }

        /// <summary>
        /// Disposes the import model
        /// </summary>
        private void DisposeImportModel()
        {
            if (ImportModel != null)
            {
                ImportModel.UpdateNeeded -= ImportModel_UpdateNeeded;
                ImportModel.Dispose();
                ImportModel = null;
            }

            if (Importer != null)
            {
                Importer.Dispose();
                Importer = null;
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the import model and importer are released. Commands and controls are
                    // left as they are.
                    DisposeImportModel();
                }

                // The flag is set even when disposing is false, so later calls do nothing and
                // GetImportConfiguration returns null.
                disposedValue = true;
            }
        }

        #endregion
    }
}
