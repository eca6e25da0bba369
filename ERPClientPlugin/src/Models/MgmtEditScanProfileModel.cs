/*
 * Backs a dialog that edits one scan profile and its per-field scan configurations. The
 * constructor loads the profile into bindable properties, splitting the barcode section out of the
 * extended configuration JSON and adding configs for image and binary columns that have none.
 * Edits go through the commands and the Configs list-change handler, which keeps the
 * one-creating-config rule. HasChanged compares the current values with the loaded profile, and
 * GetProfile rebuilds a new profile from them with a change state. Template commands open the
 * report designer against the document store and record the chosen template link on the selected
 * config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using DevExpress.Mvvm;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditScanProfileModel : ViewModelBase
    {


        /// <summary>
        /// Column types left out of the field assignment list built by UpdateFields; system fields
        /// are skipped there too.
        /// </summary>
        private static readonly HashSet<ERPDataType> TYPES_NOT_IMPORTED = new HashSet<ERPDataType>() {
            ERPDataType.Image, ERPDataType.Binary,ERPDataType.Formula,ERPDataType.Password,ERPDataType.SystemEntry,ERPDataType.Task
        };

        /// <summary>
        /// Maps a template link to the "path\name" text shown as TemplateName, so repeat selections
        /// skip the document-store lookup; entries are never removed for the life of this model.
        /// </summary>
        Dictionary<string, string> filenameCache = new Dictionary<string, string>();

        private MgmtScanProfile m_profile;

        /// <summary>
        /// BarcodeConfig and Parent must be assigned before UpdateData runs, because UpdateData
        /// fills BarcodeConfig and reads the table columns through Parent.
        /// </summary>
        public MgmtEditScanProfileModel(MgmtScanProfile profile, MgmtEditTableScanProfilesModel parent)
        {
            this.m_profile = profile;
            BarcodeConfig = new(); 
            this.Parent = parent;

            this.SaveCommand = new DelegateCommand(this.DoSave, this.CanSave);
            this.CancelCommand = new DelegateCommand(this.DoCancel);
            CreateTemplateFile = new DelegateCommand(CreateTemplate, CanCreateTemplate);
            SelectTemplateFile = new DelegateCommand(SelectFile, CanSelectTemplate);
            EditTemplateFile = new DelegateCommand(EditTemplate, CanEditTemplate);
            ClearTemplateEdit = new DelegateCommand(ClearTemplate, CanClearTemplate);
            ResetBarcodeTemplate = new DelegateCommand(ResetTemplate, CanResetTemplate);
            UpdateData();


        }

        public SME.GUI.ISMEHelperService HelperService
        {
            get { return this.GetService<SME.GUI.ISMEHelperService>(); }
        }


        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand CreateTemplateFile { get; private set; }

        public DelegateCommand SelectTemplateFile { get; private set; }
        
        public DelegateCommand EditTemplateFile { get; private set; }

        public DelegateCommand ClearTemplateEdit { get; private set; }
        public DelegateCommand ResetBarcodeTemplate { get; private set; }

       
        public BarcodeConfigModel BarcodeConfig { get; set; }
        /// <summary>
        /// Copies the stored profile into the bindable properties. The barcode section is read into
        /// BarcodeConfig and then removed from the JSON, so ExtConfiguration holds only the rest.
        /// ExtConfigurationInit is the recombined string that HasChanged uses as its baseline.
        /// </summary>
        private void UpdateData()
        {

            DisplayName = m_profile.DisplayName;
            Description = m_profile.Description;
            DoOCR = m_profile.DoOCR; 
            string json = m_profile.ExtendedConfiguration;

            if (IsBarcodeConfigSupported) {
                JObject m_backupObj = json == null ? null : Helper.ToJObject(json);
                BarcodeConfig.Update(m_backupObj?.SelectToken(BarcodeConfigModel.STR_PROPERTY_NAME));
                Helper.RemovePropertyFromJson(BarcodeConfigModel.STR_PROPERTY_NAME, ref json);
            } 
       
            ExtConfiguration = json;
            ExtConfigurationInit = GetExtendedConfiguration();
            BarcodeUseEnabled = m_profile.IsBarcodeProfile;
            DirectUseEnabled = m_profile.IsDirectProfile;
            // A profile with neither usage flag opens as a barcode profile; because HasChanged
            // compares against the stored flags, such a profile counts as changed right away.
            if (!BarcodeUseEnabled && !DirectUseEnabled) { 
                BarcodeUseEnabled = true;
            }

            // Stored configs whose field is no longer a column are dropped; the display name comes
            // from the table column and is null when none matches.
            if (m_profile.Configs == null)
                Configs = new ObservableBindingList<MgmtEditScanConfigModel>();
            else 
                Configs = new ObservableBindingList<MgmtEditScanConfigModel>( m_profile.Configs.Where(cfg=> Parent.Parent.Columns.Any(a=>a.ColumnName == cfg.FieldName)).Select(cfg => new MgmtEditScanConfigModel(this, cfg, Parent.Table.TableColumns.FirstOrDefault(a => a.ColumnName == cfg.FieldName)?.DisplayName)).ToList());
            
            // Set after Configs so the setter forwards the value to each loaded config, and before
            // AddNewFields, whose create-entry choice depends on IsValidCreateEntry.
            AddToExistingEntry = m_profile.AddToExistingEntry;
            AddNewFields(); 
            // Assigning SelectedConfig triggers UpdateFile, which may query the document store for
            // the template name.
            SelectedConfig = this.Configs.FirstOrDefault();

            UpdateFields();

        }

        /// <summary>
        /// Builds one assignment row per importable, non-system column and attaches the stored
        /// assignment whose FieldName matches the column, if any.
        /// </summary>
        private void UpdateFields() {
            Fields = new ObservableCollection<ScanFieldAssingmentConfigModel>();
            foreach (var a in Parent.Table.TableColumns) {
                if (TYPES_NOT_IMPORTED.Contains(a.Type) || a.IsSystemField) continue;

                var fieldModel = new ScanFieldAssingmentConfigModel(this, a);
                var assignment =  m_profile.FieldAssignment?.FirstOrDefault(a=>a.FieldName == fieldModel.Field.ColumnName);
                if(assignment != null) fieldModel.DBCfg = assignment;  

                Fields.Add(fieldModel);
            }
        }
        public DevExpress.Data.Filtering.CustomFunctionCollection CustomFunctions
        {
            get => ElementCache.Addon.CustomFunctions;
        }

        public ERPDataInfo DataInfo
        {
            get => GetDataInfo();
        }

        /// <summary>
        /// Fetches the table's data info and, when active barcode regexes define groups, adds those
        /// group names as extra fields under the "System" group.
        /// </summary>
        public ERPDataInfo GetDataInfo() {
            var dataInfo = Parent.Parent.Parent.GetDataInfo(Parent.Table.ApplicationId);
            List<string> groupNames = GroupNames;
            if(groupNames.Any()) {

                ERPDataInfo.AddAdditionalFields(dataInfo, groupNames, tr._("System"), "managemententry", tr._("System"));
            }
            return dataInfo;
        }


        /// <summary>
        /// Collects distinct group names from the regexes of active configs. Regex.GetGroupNames
        /// also returns "0" for the whole match, so for "(?&lt;Nr&gt;\d+)" the list holds "0" and
        /// "Nr". An invalid pattern makes the Regex constructor throw.
        /// </summary>
        private List<string> GroupNames {
            get {
                var names = new List<string>();
                if (Configs?.Any() ?? false) {
                    foreach (var c in Configs.Where(a => a.IsActive && !string.IsNullOrEmpty(a.BarcodeRegex)))
                    {
                        var regex = new Regex(c.BarcodeRegex);
                        foreach (var a in regex.GetGroupNames()) {
                            if(!names.Contains(a)) names.Add(a);                        
                        }
                    }
                }
                return names;
            }
        }


        public MgmtEditTableScanProfilesModel Parent { get; private set; }

        /// <summary>
        /// Rebuilds the full extended configuration. The barcode section is added back only while
        /// BarcodeConfig is valid; otherwise the result is ExtConfiguration without it.
        /// </summary>
        private string GetExtendedConfiguration()
        {
            var json = ExtConfiguration;
            if (IsBarcodeConfigSupported) 
            {
                if (BarcodeConfig?.IsValid ?? false)
                    json = Helper.AddJsonStringPropertyToJson(json, BarcodeConfigModel.STR_PROPERTY_NAME, BarcodeConfig.GetJson());              
            }

            return json;
        }


        /// <summary>
        /// Creates a new profile from the edited values; identity fields (Name, TableId, Id) are
        /// copied from the loaded profile.
        /// </summary>
        public MgmtScanProfile GetProfile()
        {
            var profile = new MgmtScanProfile()
            {
                AddToExistingEntry = AddToExistingEntry,
                Description = Description,
                DisplayName = DisplayName,
                ExtendedConfiguration = GetExtendedConfiguration(),
                DoOCR = DoOCR,
                IsBarcodeProfile = BarcodeUseEnabled,
                IsDirectProfile = DirectUseEnabled,
                Name = m_profile.Name,
                TableId = m_profile.TableId,
                Id = m_profile.Id


            };
            // A null Configs list yields an empty array, so the Configs.Any check below always has
            // an array to test.
            profile.Configs = this.Configs?.Select(a => a.GetConfig()).ToArray()??Array.Empty<MgmtScanConfig>();

            List<MgmtScanProfileFieldAssignment> fieldAssignment = new List<MgmtScanProfileFieldAssignment>();
            // Only rows that report HasValue are stored as assignments.
            foreach (var a in Fields.Where(a=>a.HasValue)) {
                fieldAssignment.Add(new MgmtScanProfileFieldAssignment() {
                     Expression = a.Expression,
                     Value = a.Value,
                     FieldName = a.Field.ColumnName
                });

            }

            profile.FieldAssignment = fieldAssignment.ToArray();  
            // A Neutral profile becomes Changed when its own values or any config state differ;
            // any other state, such as Add, is kept. For example, an unchanged profile whose one
            // config is in Add state is returned as Changed.
            if (m_profile.State == MgmtChangeState.Neutral  && (   HasChanged || profile.Configs.Any(cfg=>cfg.State != MgmtChangeState.Neutral))) 
                profile.State = MgmtChangeState.Changed;
            else
                profile.State = m_profile.State;
            return profile;
        }


        /// <summary>
        /// Adds a config for each non-system image or binary column that has none. The new config
        /// is active only when the profile itself is new, and takes the server template whose
        /// second item matches "smina" case-insensitively.
        /// </summary>
        private void AddNewFields() {


            foreach (var col in this.Parent.Table.TableColumns.Where(a=>!a.IsSystemField && (a.Type == ERPDataType.Image || a.Type == ERPDataType.Binary))) {
                if (this.Configs.FirstOrDefault(a => a.FieldName == col.ColumnName) != null) continue;

                var cfg = new MgmtScanConfig() { FieldName = col.ColumnName, IsActive = m_profile.State == MgmtChangeState.Add, SkipPage=true, CreateEntry = false, ServerTemplate = Parent.BarcodeTemplates.FirstOrDefault(a=>a.Item2?.ToLower() == "smina")?.Item2,  State = MgmtChangeState.Add, TemplateFile = null };
                // With no configs and AddToExistingEntry false, IsValidCreateEntry is false, so
                // the first added config becomes the entry creator; later ones see Count above
                // zero and keep CreateEntry false.
                if (this.Configs.Count == 0 && !IsValidCreateEntry) {
                    cfg.CreateEntry = true;
                }
                this.Configs.Add(new MgmtEditScanConfigModel(this, cfg, col.DisplayName));
            }


        }
        /// <summary>
        /// True when any editable value differs from the loaded profile, the recombined extended
        /// configuration differs from the baseline string, or any config or field row reports a
        /// change.
        /// </summary>
        public bool HasChanged
        {
            get 
            {
                if (this.AddToExistingEntry != m_profile.AddToExistingEntry) return true;
                if (this.DoOCR != m_profile.DoOCR) return true;
                if (BarcodeUseEnabled != m_profile.IsBarcodeProfile || DirectUseEnabled != m_profile.IsDirectProfile) return true;
                if (this.DisplayName != m_profile.DisplayName) return true;
                if (this.Description != m_profile.Description) return true;
                if (!string.Equals(GetExtendedConfiguration(), ExtConfigurationInit)) return true;
                if (this.Configs.Any(a => a.HasChanged)) return true;
                if (this.Fields.Any(a => a.HasChanged)) return true;
                return false;   
            }
        }

        public bool IsReadOnly  { get => m_profile.IsReadOnly; }
        public bool IsReadOnlyWeak { get => m_profile.IsReadOnly;  }

        public bool IsBarcodeConfigSupported { get => true; }
        public bool SupportsProfileEnvironment {
            get => true;  
        }
        public bool CanEditBarcode {
            get => !AddToExistingEntry;
        }
        public int Id { get => m_profile.Id; }

        /// <summary>
        /// Besides notifying IsValidCreateEntry and GroupNames, passes the new value to each
        /// config's OnAddToExistingChanged.
        /// </summary>
        public bool AddToExistingEntry { get => GetValue<bool>(); set { if (SetValue(value)) { RaisePropertiesChanged(nameof(IsValidCreateEntry), nameof(GroupNames));  if (Configs?.Any() ?? false) { foreach (var a in Configs) { a.OnAddToExistingChanged(value); } }; } } }

        ///<summary>indicates if element is newly created (true) or if opened in editing (false) 
        //</summary>
        public bool IsCreate
        {
            // Id 0 marks a profile that has not been stored yet.
            get => m_profile.Id == 0;
        }

        public bool DoOCR { get => GetValue<bool>(); set => SetValue(value); }

        public string ExtConfigurationInit 
        {
            get => GetValue<string>(); 
            set => SetValue(value); 
        }

        public string ExtConfiguration {
            get => GetValue<string>();
            set =>  SetValue(value);
        }
        
        public bool  BarcodeUseEnabled
        {
            get=>GetValue<bool>();
            set=> SetValue(value); 
        }

        public bool DirectUseEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string DisplayName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }


        public string Description
        {
            get => GetValue<string>();
            set => SetValue(value);
        }



        /// <summary>
        /// Moves the ListChanged subscription from the old list to the new one, so only the current
        /// list drives Configs_ListChanged.
        /// </summary>
        public ObservableBindingList<MgmtEditScanConfigModel> Configs
        {
            get => GetValue<ObservableBindingList<MgmtEditScanConfigModel>>();
            set
            {
                if (Configs != null) 
                    Configs.ListChanged -= Configs_ListChanged;

                SetValue(value);
                Configs.ListChanged += Configs_ListChanged;

            }
        }

        public MgmtEditScanConfigModel SelectedConfig
        {
            get => GetValue<MgmtEditScanConfigModel>();
            // Only an actual change refreshes TemplateName.
            set { if (SetValue(value)) UpdateFile(); }
        }

        /// <summary>
        /// Keeps the create-entry rule after an item change. An inactive config loses CreateEntry
        /// and, if no valid creator remains, the first active config gets it; a config holding
        /// CreateEntry clears it on all others. Example: A (active, creates) and B (active);
        /// deactivating A moves CreateEntry to B. Exceptions here are swallowed and the
        /// notification still runs.
        /// </summary>
        private void Configs_ListChanged(object sender, ListChangedEventArgs e) {
            // NewIndex is negative for list-wide events such as a reset, which skip the
            // adjustment.
            if (e.NewIndex >= 0) {
                try { 
                var changedConfig = this.Configs[e.NewIndex];
                if (changedConfig != null) {
                    if (!changedConfig.IsActive && changedConfig.CreateEntry)
                    {
                        changedConfig.CreateEntry = false;
                        if (!IsValidCreateEntry) {
                            var firstActive = Configs.FirstOrDefault(a => a.IsActive);
                            if (firstActive != null) firstActive.CreateEntry = true;    
                        }
                    }

                        

                    if (changedConfig.CreateEntry) {
                        foreach (var otherConfig in Configs) {
                            if (otherConfig != changedConfig) otherConfig.CreateEntry = false; 
                        }
                    }
                }
                }
                catch {
                }

            }
            RaisePropertyChanged(nameof(IsValidCreateEntry));
        }

        /// <summary>
        /// Saving needs a display name, an actual change, a template on each active config when the
        /// parent has barcode templates, a valid create-entry setup, and a valid barcode config
        /// when barcode use is on.
        /// </summary>
        public bool CanSave() => string.IsNullOrEmpty(DisplayName) == false &&  HasChanged && !(Parent.HasBarcodeTemplates && Configs.Any(a=> a.IsActive && string.IsNullOrEmpty(a.ServerTemplate) && string.IsNullOrEmpty(a.TemplateFile) )) && IsValidCreateEntry && (!this.IsBarcodeConfigSupported || !BarcodeUseEnabled || ( BarcodeConfig?.IsValid ?? true));

        
        /// <summary>
        /// Outside add-to-existing mode, exactly one active config must create the entry; zero or
        /// two creators make this false.
        /// </summary>
        public bool IsValidCreateEntry => this.AddToExistingEntry || Configs.Where(a=>a.IsActive).Count(a=>a.CreateEntry) == 1;
     

        /// <summary>
        /// Setting DialogResult closes the hosting window with the result.
        /// </summary>
        public void DoSave() => HelperService.CurrentWindow.DialogResult = true;

        public void DoCancel() => HelperService.CurrentWindow.DialogResult = false;

        private bool CanCreateTemplate() => SelectedConfig != null;
        private bool CanSelectTemplate() => SelectedConfig != null;

        /// <summary>
        /// Editing needs a stored template link that the document connection accepts.
        /// </summary>
        private bool CanEditTemplate() => !string.IsNullOrEmpty(SelectedConfig?.TemplateFile) && DMSHelper.IsValidDMSLink(ElementCache.DMSConnection, SelectedConfig.TemplateFile);

        /// <summary>
        /// Opens the report designer for a new template on the selected config. The splash screen
        /// closes once the designer loads, or in finally on any early return or error. If the
        /// report was saved, SourceUrl is set and its id is stored as the config's TemplateFile.
        /// </summary>
        private void CreateTemplate()
        {
            try
            {
                DMSHelper.ToValidLink(ElementCache.Addon.Connection, SelectedConfig.TemplateFile);
                DevExpress.Xpf.Core.DXSplashScreen.Show(typeof(SplashScreenLoad), WindowStartupLocation.CenterOwner, new DevExpress.Xpf.Core.SplashScreenOwner(this.HelperService.CurrentWindow));
                DevExpress.Xpf.Core.DXSplashScreen.SetState(tr._("Lade Erweiterung..."));
                var report = new ReportObject() { DisplayName = DBNameHelper.ConvertName(SelectedConfig.FieldDisplayName, null) };

                // In add-to-existing mode the report gets metadata for the table; if that fails,
                // the method returns without opening the designer.
                if (AddToExistingEntry)
                {
                    if (!ReportConversion.CreateReportMetadata(report, ElementCache, Parent.Parent.GetTableWrapper(true),Parent.Parent.HelperService))
                        return;
                }
                else {
                    report.DataSource = null; 
                }

                BarcodeHelper.SetDummyParameter(report, this, SelectedConfig, Parent.Parent.App.DisplayName);
                ReportDesigner designer = new ReportDesigner();
                designer.ReportStorage = new MelveVoReportStorage(Parent.Parent.Parent.HelperService, ElementCache.DMSConnection);
                // Save As is hidden here; ShowSaveAs is enabled only in EditTemplate.
                designer.ShowSaveAs = false;
                designer.OpenReport(report);
                WeakEventManager<ReportDesigner, EventArgs>.AddHandler(designer, "Loaded", delegate { if (DevExpress.Xpf.Core.DXSplashScreen.IsActive) { DevExpress.Xpf.Core.DXSplashScreen.Close(); } });

                HelperService.HostDialog(designer);
                if (report.SourceUrl != null) {
                    SelectedConfig.TemplateFile = DMSHelper.LinkToId(ElementCache.DMSConnection, report.SourceUrl,ElementCache.Addon.ERPConnection);
                    UpdateFile();
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                HelperService.ShowMessage(e.Message, tr._("Formulardesigner"), MessageButton.OK, MessageIcon.Error);
            }
            finally
            {
                if (DevExpress.Xpf.Core.DXSplashScreen.IsActive) { DevExpress.Xpf.Core.DXSplashScreen.Close(); }
            }

        }

        /// <summary>
        /// Opens the selected config's stored template in the designer. The file is downloaded
        /// while a lock on it is held, and the using block keeps that lock for the whole designer
        /// session.
        /// </summary>
        private void EditTemplate()
        {
            try
            {
                string link = SelectedConfig.TemplateFile;
                if (!DMSHelper.IsValidDMSLink(ElementCache.DMSConnection, link))
                {
                    HelperService.Show(tr._("Ausgewählte Datei kann nicht angezeigt werden."), tr._("Formulardesigner"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                DevExpress.Xpf.Core.DXSplashScreen.Show(typeof(SplashScreenLoad), WindowStartupLocation.CenterOwner, new DevExpress.Xpf.Core.SplashScreenOwner(this.HelperService.CurrentWindow));
                DevExpress.Xpf.Core.DXSplashScreen.SetState(tr._("Lade Formular"));
                var file = DMSHelper.GetFileFromDMSLink(ElementCache.DMSConnection, link);

                if (file == null) throw new Exception(tr._("Formular konnte nicht geladen werden."));
                using (var locked = ElementCache.DMSConnection.AcquireLock(file.Id, false, false))
                {
                    byte[] buffer;
                    using (var ms = new System.IO.MemoryStream())
                    {
                        ElementCache.DMSConnection.DownloadToStream(file, ms);
                        buffer = ms.ToArray();
                    }
                    // The bytes are copied into a fresh stream so the download stream can be
                    // disposed before the report is loaded from them.
                    var report = ReportObject.Load(new System.IO.MemoryStream(buffer), true);
                  
                    // Setting SourceUrl to the original link lets the check after the dialog spot
                    // a Save As to another file, which then becomes the config's template.
                    report.SourceUrl = link;
                    report.DisplayName = System.IO.Path.GetFileNameWithoutExtension(file.Name);

                    // An early return here still runs finally, which closes the splash screen.
                    if (AddToExistingEntry && !ReportConversion.CreateReportMetadata(report, ElementCache, this.Parent.Parent.GetTableWrapper(true), Parent.Parent.HelperService))
                        return;

                    BarcodeHelper.SetDummyParameter(report, this, SelectedConfig,Parent.Parent.App.DisplayName);

                    DevExpress.Xpf.Core.DXSplashScreen.SetState(tr._("Lade Erweiterung..."));

                    ReportDesigner designer = new ReportDesigner();
                    designer.ReportStorage = new MelveVoReportStorage(Parent.Parent.Parent.HelperService, ElementCache.DMSConnection);
                    designer.ShowSaveAs = true;
                    designer.OpenReport(report);
                    WeakEventManager<ReportDesigner, EventArgs>.AddHandler(designer, "Loaded", delegate { if (DevExpress.Xpf.Core.DXSplashScreen.IsActive) { DevExpress.Xpf.Core.DXSplashScreen.Close(); } });
                    HelperService.HostDialog(designer);
                    if (report.SourceUrl != link)
                    {
                        SelectedConfig.TemplateFile = DMSHelper.LinkToId(ElementCache.DMSConnection, report.SourceUrl,ElementCache.Addon.ERPConnection);
                        UpdateFile();
                    }
                }
            }
            catch (Exception e)
            {
                MelnoTec.Common.Logging.WriteException(e);
                HelperService.Show(e.Message, tr._("Formulardesigner"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (DevExpress.Xpf.Core.DXSplashScreen.IsActive) { DevExpress.Xpf.Core.DXSplashScreen.Close(); }
            }
        }

        public MgmtCache ElementCache => Parent.Parent.ElementCache;
        /// <summary>
        /// Shows the document-store file picker, limited to one .repx file and starting at the
        /// current template's location; the first picked file's link is converted to an id and
        /// stored on the selected config.
        /// </summary>
        protected void SelectFile()
        {
            var init = DMSHelper.ToValidLink(ElementCache.Addon.Connection, SelectedConfig?.TemplateFile);
       

            var openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest()
            {
                MultiSelection = false,
                RootConnection = ElementCache.DMSConnection.URI.ToString(),
                InitialDirectory = init,
                AllowedExtensions = new[] { ".repx" },
                SelectFolder = false,
                ParentWindow = HelperService
            });
            if (openFileResult.SelectedFiles != null)
            {
                SelectedConfig.TemplateFile = DMSHelper.LinkToId(ElementCache.DMSConnection, openFileResult.SelectedFiles.FirstOrDefault().FileLink, ElementCache.Addon.ERPConnection);
                UpdateFile();
            }
        }

        /// <summary>
        /// TemplateName is cleared directly, so no lookup through UpdateFile is needed.
        /// </summary>
        private void ClearTemplate() { 
            SelectedConfig.TemplateFile = null;
            TemplateName = null;
        }

        /// <summary>
        /// Clears only the server template; any TemplateFile on the config stays.
        /// </summary>
        private void ResetTemplate()
        {
            SelectedConfig.ServerTemplate = null;
        }

    
        public ObservableCollection<ScanFieldAssingmentConfigModel> Fields { 
            get => GetValue<ObservableCollection<ScanFieldAssingmentConfigModel>>(); 
            private set => SetValue(value); 
        }

        private bool CanClearTemplate() => !string.IsNullOrEmpty(SelectedConfig?.TemplateFile);

        private bool CanResetTemplate() => !string.IsNullOrEmpty(SelectedConfig?.ServerTemplate);

    

        public string TemplateName
        {
            get => GetValue<string>();
            set => SetValue(value); 
        }

        /// <summary>
        /// Sets TemplateName for the selected config: null without a template, the cached text if
        /// the link was seen before, otherwise "path\name" from the document store. An unresolved
        /// link gives "??", which is cached as well.
        /// </summary>
        private void UpdateFile() {
            if (string.IsNullOrEmpty(SelectedConfig?.TemplateFile))
            {
                TemplateName = null;
                return;
            }

            if (filenameCache.ContainsKey(SelectedConfig.TemplateFile))
            {
                TemplateName = filenameCache[SelectedConfig.TemplateFile];
                return;
            }

            var file = DMSHelper.GetFileFromDMSLink(ElementCache.DMSConnection, SelectedConfig.TemplateFile);
            var name = file!=null? file.Path + @"\" + file.Name : "??" ; 
            TemplateName = name;
            filenameCache[SelectedConfig.TemplateFile] = name;

        }
    }
}
