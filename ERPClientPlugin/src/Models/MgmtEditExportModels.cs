/*
 * These are two view models for an ERP table editor. MgmtEditExportTableModel is a table node in
 * an export tree. It records which field models link to it and turns its name, root path and
 * fields into an MgmtExportTable. MgmtEditImportConfigsModel manages a table's import
 * configurations. UpdateData copies them in and fills in defaults, the commands add, edit or
 * delete them through a dialog, write templates and run a file import, and the last import
 * filename is kept in the shared cache under the table's id. Configs stays null until UpdateData
 * runs, so it has to be called before the commands or ColumnRemoved touch the list.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Util.DataImport;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A table node of the export tree: it wraps a table and its root path and keeps track of the
    /// field models that point at it.
    /// </summary>
    internal class MgmtEditExportTableModel : MgmtRootExportFieldBaseModel
    {
        /// <summary>
        /// Fields linked to this table, in link order; LinkField checks Contains, so the list never
        /// holds the same field twice.
        /// </summary>
        private List<MgmtEditExportFieldModel> m_referenceFields;

        internal MgmtEditExportTableModel(string name, IMgmtExportModel parent, MgmtTableWrapperBase table, string rootPath, bool isNew) :
            base(name, parent, true, isNew)
        {
            Table = table;
            RootPath = rootPath;
            DataInfo = ERPDataInfo.CreateFromTable(Table, false);

            m_referenceFields = new List<MgmtEditExportFieldModel>();
        }

        public override string DisplayName
        {
            // For example, if base.DisplayName is "Orders" and the table shows "Sales orders", the
            // node reads "Orders → Sales orders [T]".
            get => base.DisplayName + " → " + Table.DisplayName + " [T]";
        }

        public override string RootPath { get; }

        public override MgmtFieldWrapperBase TableColumn
        {
            // The column comes from the first linked field, and is null while nothing is linked.
            get => m_referenceFields?.FirstOrDefault()?.TableColumn;
        }

        public bool HasLinks
        {
            // True once at least one field has been linked.
            get => m_referenceFields?.Any() ?? false;
        }

        public void LinkField(MgmtEditExportFieldModel field)
        {
            // A null field is ignored, and linking a field that is already linked changes nothing.
            if (field == null)
                return;

            if (!m_referenceFields.Contains(field))
            {
                m_referenceFields.Add(field);
            }
        }

        public void UnlinkField(MgmtEditExportFieldModel field)
        {
            // Unlinking null or a field that was never linked does nothing.
            if (field == null || !m_referenceFields.Contains(field))
                return;

            m_referenceFields.Remove(field);
        }

        internal MgmtExportTable GetConfig()
        {
            // The config's DisplayName is taken from FieldName, and its FieldName is taken from
            // RootPath; the child fields come from the base GetFields.
            return new MgmtExportTable()
            {
                DisplayName = FieldName,
                FieldName = RootPath,
                Fields = GetFields()
            };
        }
    }

    /// <summary>
    /// Edit model for one table's import configurations, with commands for the ribbon and the
    /// dialog that edits one configuration.
    /// </summary>
    internal class MgmtEditImportConfigsModel : ViewModelBase
    {
        /// <summary>
        /// Configurations whose ImportType the factory does not recognise; UpdateData keeps them
        /// out of Configs.
        /// </summary>
        public List<MgmtImportConfiguration> AdditionalConfigs { get; } = new List<MgmtImportConfiguration>();

        public MgmtEditImportConfigsModel(MgmtEditTableModel parent)
        {
            Parent = parent;

            EditImportConfigCommand = new DelegateCommand(DoEditImportConfig, CanEditImportConfig);
            PerformImportCommand = new DelegateCommand(DoPerformImport, CanPerformImport);
            CreateTemplateCommand = new DelegateCommand(DoCreateTemplate, CanCreateTemplate);
            DeleteImportConfigCommand = new DelegateCommand(DoDeleteImportConfig, CanDeleteImportConfig);
            CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);

            // Restores the file last used for this table's imports, kept in the element cache by
            // table id.
            if (ElementCache.TableImportFileDict.ContainsKey(Table.UniqueId))
            {
                ImportFilename = ElementCache.TableImportFileDict[Table.UniqueId];
            }

            AddImportActionItems = new ObservableBindingList<BarItem>();
            // Adds one menu item per non-legacy import type; each command passes its own
            // importType to DoAddImportConfig.
            foreach (var importType in ImportModelFactory.SUPPORTED_TYPES.Where(a => !a.IsLegacy))
            {
                AddImportActionItems.Add(new BarButtonItem()
                {
                    Content = importType.DisplayNameConfig,
                    Command = new DelegateCommand(() => DoAddImportConfig(importType))
                });
            }
        }

        public bool ImportSupported
        {
            get => Parent.ImportSupported;
        }

        public void UpdateData()
        {
            // Cleared first so that calling UpdateData again does not pile up old entries.
            AdditionalConfigs.Clear();

            List<MgmtImportConfiguration> configs = new List<MgmtImportConfiguration>();
            if (Table.ImportConfigurations != null)
            {
                foreach (var config in Table.ImportConfigurations)
                {
                    if (config == null)
                        continue;

                    // Each configuration is cloned with the addon's ERP connection before defaults
                    // are filled in.
                    MgmtImportConfiguration info = config.Clone(Parent.ElementCache.Addon.ERPConnection);
                    DataImportType importType = ImportModelFactory.GetImportType(info.ImportType);
                    if (importType != null)
                    {
                        if (string.IsNullOrEmpty(info.DisplayName))
                        {
                            info.DisplayName = tr._("Import: '{0}'", info.ImportType);
                        }
                        if (string.IsNullOrEmpty(info.DisplayNameConfig))
                        {
                            // Example before translation: ImportType "CSV_IMPORT" gives
                            // "CSV-Import".
                            info.DisplayNameConfig = tr._("{0}-Import", info.ImportType.ToUpper().Replace("_IMPORT", string.Empty));
                        }
                        if (string.IsNullOrEmpty(info.InternalName))
                        {
                            // Unlike DisplayNameConfig, this name keeps the original case, so
                            // "CSV_IMPORT" gives "CONFIG_CSV_01", while "csv_import" (no "_IMPORT"
                            // match) gives "CONFIG_csv_import_01".
                            info.InternalName = "CONFIG_" + info.ImportType.Replace("_IMPORT", string.Empty) + "_01";
                        }
                        if (string.IsNullOrEmpty(info.IconName))
                        {
                            info.IconName = "Import_16x16";
                        }
                        info.ImportName = importType.ImportName;
                        configs.Add(info);
                    }
                    else
                    {
                        //Other new types or old Types with no type anymore...
                        AdditionalConfigs.Add(info);
                    }
                }
            }
            // A new collection replaces the old one; the first config is selected (null when
            // empty), and HasChanges is reset because the list now matches the table.
            Configs = new ObservableCollection<MgmtImportConfiguration>(configs);
            SelectedConfig = Configs.FirstOrDefault();
            HasChanges = false;
        }

        public MgmtEditTableModel Parent { get; private set; }

        public MgmtCache ElementCache => Parent.ElementCache;

        public MgmtTableWrapperBase Table => Parent.GetTableWrapper(true);

        public ObservableCollection<MgmtImportConfiguration> Configs
        {
            get => GetValue<ObservableCollection<MgmtImportConfiguration>>(); private set => SetValue(value);
        }

        public MgmtImportConfiguration SelectedConfig
        {
            get => GetValue<MgmtImportConfiguration>(); set => SetValue(value);
        }

        public DelegateCommand EditImportConfigCommand
        {
            get => GetValue<DelegateCommand>(); private set => SetValue(value);
        }

        public ObservableBindingList<BarItem> AddImportActionItems
        {
            get => GetValue<ObservableBindingList<BarItem>>(); set => SetValue(value);
        }

        public DelegateCommand DeleteImportConfigCommand
        {
            get => GetValue<DelegateCommand>(); private set => SetValue(value);
        }

        public DelegateCommand CopyInternalNameCommand
        {
            get => GetValue<DelegateCommand>(); private set => SetValue(value);
        }

        public DelegateCommand CreateTemplateCommand
        {
            get => GetValue<DelegateCommand>(); private set => SetValue(value);
        }

        public DelegateCommand PerformImportCommand
        {
            get => GetValue<DelegateCommand>(); private set => SetValue(value);
        }

        /// <summary>
        /// Always false; this model never locks editing.
        /// </summary>
        public bool IsReadOnly
        {
            get => false;
        }

        private void DoCopyInternalName()
        {
            // Errors from the clipboard, for example when it is busy, are only logged.
            try
            {
                Clipboard.SetText(SelectedConfig?.InternalName);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private bool CanCopyInternalName()
        {
            return SelectedConfig != null && !string.IsNullOrWhiteSpace(SelectedConfig?.InternalName);
        }

        private void DoDeleteImportConfig()
        {
            // Only the local list changes; HasChanges tells the owner the table still needs to be
            // updated.
            Configs.Remove(SelectedConfig);
            HasChanges = true;
        }

        private void DoAddImportConfig(DataImportType type)
        {
            // A free internal name is found by adding a counter: with "X" and "X1" taken the
            // result is "X2"; suffixes 1 to 50 are tried, then it throws.
            var internalName = type.InternalName;
            const int maxCount = 50;
            var count = 0;
            while (Configs.Any(a => a.InternalName == internalName))
            {
                if (count >= maxCount)
                    throw new Exception("Too many import configurations of this type!");
                internalName = type.InternalName + (++count).ToString();
            }
            var config = new MgmtImportConfiguration()
            {
                ImportType = type.ImportType,
                InternalName = internalName,
                DisplayName = type.DisplayName,
                DisplayNameConfig = type.DisplayNameConfig,
                IconName = type.IconName,
                ImportName = type.ImportName
            };

            // The new config is added and selected only when the dialog is confirmed, so
            // cancelling leaves Configs as it was.
            if (DoEditExportConfigInternal(config))
            {
                HasChanges = true;
                Configs.Add(config);
                SelectedConfig = config;
            }
        }

        private void DoEditImportConfig()
        {
            // The selected config is changed in place by config.Update inside the helper.
            if (DoEditExportConfigInternal(SelectedConfig))
            {
                HasChanges = true;
            }
        }

        /// <summary>
        /// Returns true only when CheckForNewFields succeeds and the dialog closes with true;
        /// config then takes on the dialog's result, and any error is logged, shown, and gives
        /// false.
        /// </summary>
        private bool DoEditExportConfigInternal(MgmtImportConfiguration config)
        {
            try
            {
                if (Parent?.CheckForNewFields() == true)
                {
                    using (var model = new MgmtEditDataImportModel(this, config))
                    {
                        var dlg = new EditDataImportDlg();
                        dlg.DataContext = model;
                        if (Parent.Parent.HelperService.HostDialog(dlg) == true)
                        {
                            config.Update(model.GetImportConfiguration());
                            if (!string.IsNullOrEmpty(model.Filename))
                            {
                                // An empty dialog filename leaves the remembered import file
                                // unchanged.
                                ImportFilename = model.Filename;
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Message, tr._("ERP"), MessageButton.OK, MessageIcon.Error);
            }
            return false;
        }

        public string ImportFilename
        {
            get => GetValue<string>();
            // The cache is written only when SetValue reports a real change.
            private set
            {
                if (SetValue(value))
                {
                    ElementCache.TableImportFileDict[Table.UniqueId] = value;
                }
            }
        }

        /// <summary>
        /// A plain property with no change notification, read by the owner to decide whether to
        /// save.
        /// </summary>
        public bool HasChanges { get; set; }

        public SME.GUI.ISMEHelperService HelperService
        {
            get => Parent.HelperService;
        }

        private bool CanEditImportConfig()
        {
            return SelectedConfig != null;
        }

        private bool CanDeleteImportConfig()
        {
            // With no selection the comparison gives null, which is not false, so delete is
            // disabled.
            return SelectedConfig?.IsReadOnly == false;
        }

        private bool CanCreateTemplate()
        {
            if (CanPerformImport())
            {
                // Template creation needs everything an import needs, plus an importer for the
                // type, built without config JSON, that reports CanCreateTemplate.
                return DataImporterFactory.GetImporterForType(SelectedConfig?.ImportType, null)?.CanCreateTemplate ?? false;
            }
            return false;
        }

        private void DoCreateTemplate()
        {
            var config = SelectedConfig;
            // When no importer is returned nothing is downloaded; the importer is disposed
            // afterwards.
            using (var importer = DataImporterFactory.GetImporterForType(config?.ImportType, config?.ImportConfigJson))
            {
                try
                {
                    if (importer != null)
                    {
                        // Template columns are the config's import fields as internal/display name
                        // pairs.
                        FileImportHelper.DownloadTemplate(importer, config.InternalName,
                            from a in config.ImportFields select new DataImportField(a.InternalName, a.DisplayName));
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    HelperService.ShowMessage(tr._("Error downloading template:\n{0}", ex.Message),
                        tr._("ERP"), MessageButton.OK, MessageIcon.Error);
                }
            }
        }

        private bool CanPerformImport()
        {
            return Table.ImportDataRef.HasValue && SelectedConfig != null;
        }

        private void DoPerformImport()
        {
            var config = SelectedConfig;
            // CanPerformSave being true means there are unsaved edits; the import is stopped if
            // the user declines or if the edits are still pending after saving.
            if (Parent.CanPerformSave())
            {
                var result = HelperService.ShowMessage(tr._("There are modifications, which are not saved...\nSave now?"),
                    tr._("ERP"), MessageButton.YesNo, MessageIcon.Warning);
                if (result == MessageResult.Yes)
                {
                    Parent.PerformSave();
                    if (Parent.CanPerformSave())
                        return;
                }
                else
                    return;
            }

            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // The file filter comes from the supported type matching the config; it is null if
                // none matches.
                dlg.Filter = ImportModelFactory.SUPPORTED_TYPES.FirstOrDefault(a => a.ImportType == config.ImportType)?.Filter;
                // Starts the file dialog in the folder and on the file of the previous import.
                if (!string.IsNullOrEmpty(ImportFilename))
                {
                    var path = System.IO.Path.GetDirectoryName(ImportFilename);
                    var fname = System.IO.Path.GetFileName(ImportFilename);
                    if (!string.IsNullOrEmpty(path))
                    {
                        dlg.InitialDirectory = path;
                    }
                    if (!string.IsNullOrEmpty(fname))
                    {
                        dlg.FileName = fname;
                    }
                }
                if (dlg.ShowDialog() == true)
                {
                    var status = new WaitWindowStatus()
                    {
                        WaitMessage = tr._("Unpacking import datas...")
                    };
                    string missingMsg = string.Empty;
                    // The file is read and sent on a worker thread; missingMsg is set inside the
                    // task and read after it ends.
                    Task<bool> task = Task.Run(async () =>
                    {
                        DataImportField[] header, missing;
                        // maxCount is null, so no row limit is passed to the importer.
                        if (GetData(null, config, dlg.FileName, out string[][] data, out header, out missing))
                        {
                            // The header's internal names act as the column keys for the data rows
                            // sent to the ERP import.
                            await Parent.ElementCache.Addon.ERPConnection.ImportData(config.InternalName, Table.ImportDataRef.Value,
                                header.Select(a => a.InternalName).ToArray(), data, new WaitWindowProgressModel(status, Parent.HelperService));
                            return true;
                        }
                        else
                        {
                            missingMsg = FileImportHelper.GetErrorMessageMissing(missing);
                        }
                        return false;
                    });
                    WaitWindow.Show(status, task, Parent.HelperService);
                    // Reading task.Result waits for the task; a task failure is rethrown as an
                    // AggregateException, and the catch shows the message of ex.Unwrap().
                    if (task.Result)
                    {
                        HelperService.ShowMessage(tr._("Import finished successfully!"),
                            tr._("Import"), MessageButton.OK, MessageIcon.Information);
                    }
                    else
                    {
                        // False means required columns were missing from the file header.
                        Logging.WriteError(missingMsg);
                        HelperService.ShowMessage(missingMsg,
                            tr._("ERP"), MessageButton.OK, MessageIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Error processing import file:\n{0}", ex.Unwrap().Message),
                    tr._("ERP"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Opens the file for the importer, turns any importer error message into an exception, and
        /// returns whether the header holds all of the config's import fields; missing lists the
        /// ones absent.
        /// </summary>
        private bool GetData(int? maxCount, MgmtImportConfiguration config, string filename, out string[][] data, out DataImportField[] header, out DataImportField[] missing)
        {
            using (var importer = DataImporterFactory.GetImporterForType(config.ImportType, config.ImportConfigJson))
            {
                System.IO.FileStream fs = System.IO.File.OpenRead(filename);
                importer.SetStream(fs);
                string errorMessage;
                importer.GetData(maxCount, out data, out header, out errorMessage);
                if (!string.IsNullOrEmpty(errorMessage))
                    throw new Exception(errorMessage);
                return FileImportHelper.CheckHeader(config?.ImportFields.Select(a => new DataImportField(a.InternalName, a.DisplayName)).ToArray(),
                    header, out missing);
            }
        }

        /// <summary>
        /// Drops each config's field mappings to the removed column; HasChanges is not set here.
        /// </summary>
        internal void ColumnRemoved(string colName)
        {
            foreach (var config in Configs)
            {
                config.FieldConfig = config.FieldConfig.Where(a => a.TableField != colName).ToArray();
            }
        }
    }
}
