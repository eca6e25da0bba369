/*
 * Backs the dialog that edits one management view. It splits the view's extended-configuration
 * JSON into phone, Outlook and Office parts, which sub-models handle, and keeps the remainder as
 * free text. On save it merges all of these back into a cloned view. UpdateData loads a view and
 * sets the baseline that HasChanges compares against; it runs from the constructor, on revert, and
 * again with the view a save returns. Both commands depend on HasChanges, and saving also requires
 * ModelHasError to be false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using Newtonsoft.Json;
using MelnoTec.Reporting;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditViewPartModel : ViewModelBase {

        private MgmtView m_view;
        private IEnumerable<ERPTreeItem> m_dashboardTreeItems;
        /// <summary>
        /// Guards the lazy build of m_dashboardTreeItems so concurrent reads of DashboardTreeItems
        /// build the tree at most once.
        /// </summary>
        private Object m_lockObject = new Object();

        /// <summary>
        /// ElementCache has to be assigned before UpdateData, which passes it to the
        /// OfficeConfigurationModel it creates.
        /// </summary>
        public MgmtEditViewPartModel(MgmtCache elementCache, MgmtView view, MgmtTableWrapperBase table)
        {
            ElementCache = elementCache;
            UpdateData(view, table);
            SaveCommand = new DelegateCommand(DoSave, CanSave);
            RevertCommand = new DelegateCommand(DoRevert, CanRevert);
        }

        public ISMEHelperService HelperService { get { return this.GetService<ISMEHelperService>(); } }

        public string Id { get { return m_view?.Id.ToString(); } }

        public IEnumerable<ERPTreeItem> DashboardTreeItems
        {
            get
            {
                lock (m_lockObject)
                {
                    // The tree is built on first access and cached; when the view has no TableId
                    // the field stays null, so the getter returns null and tries again on every
                    // call.
                    if (m_dashboardTreeItems == null)
                    {
                        if (m_view.TableId.HasValue)
                        {
                            var tableTree = new ObservableCollection<ERPTreeItem>();
                            // Only the view's own table is requested; each result is wrapped,
                            // sorted by DisplayName and shown expanded.
                            foreach (ERPTableTreeItem item in ElementCache.GetTables(new int[] { m_view.TableId.Value }).OrderBy(a => a.DisplayName)
                                .Select(t => new ERPTableTreeItem(new MgmtTableWrapper(t, ElementCache), false)))
                            {
                                item.IsExpanded = true;
                                tableTree.Add(item);
                            }

                            if (m_view.ApplicationId.HasValue)
                            {
                                var app = ElementCache.GetMgmtApplications(new int[] { m_view.ApplicationId.Value })?.FirstOrDefault();
                                // An application without a configuration template adds nothing;
                                // otherwise the template is parsed into a read-only model, and
                                // each top-level SubItem becomes a config node after the table
                                // nodes.
                                if (app != null && !String.IsNullOrEmpty(app.ConfigurationTemplate)) {
                                    var model = new AppConfigurationTemplateModel(ElementCache.Addon);
                                    model.IsReadOnly = true;
                                    model.Parse(app.ConfigurationTemplate);
                                    if (model != null) {
                                        if (model.SubItems?.Any() == true) {                                            
                                            foreach (var item in model.SubItems) {
                                                var configItem = new ERPConfigTreeItem(item, ElementCache);
                                                tableTree.Add(configItem);
                                            }
                                        }
                                    }
                                }
                            }
                                                       
                            m_dashboardTreeItems = tableTree;
                        }
                    }
                }

                return m_dashboardTreeItems;
            }
        }

        public string DisplayName { get { return m_view.Group.DisplayName; } }
        
        public string UseViewToggleLabel { get { return tr._("Soll \"{0}\" für die Anzeige in Outlook/Office verwendet werden?", DisplayName); } }

        public MgmtCache ElementCache { get; private set; }

        public MgmtTableWrapperBase Table { get; private set; }

        public ERPDataInfo DataInfo
        {
            // A new ERPDataInfo is built from the current Table on every read.
            get { return ERPDataInfo.CreateFromTable(Table, false, null, true); }
        }

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand RevertCommand { get; private set; }

        private string InitExtConfiguration {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        //########################################################################################################
        private void UpdateData(MgmtView view, MgmtTableWrapperBase table)
        {
            m_view = view;
            this.Table = table;

            string extConfig = view.ViewConfig.ExtendedConfiguration;

            // The scheduler property is only extracted to test it; extConfig is then reset to the
            // full text, so any scheduler settings stay inside the free-form ExtConfiguration.
            var schedulerConfigJsonString = Helper.RemovePropertyFromJson(Consts.Ext_Configuration_Scheduler, ref extConfig);
            extConfig = view.ViewConfig.ExtendedConfiguration;
            bool setSchedulerConfig = false;
            // Scheduler JSON that deserializes to a non-null SchedulerInformation suppresses the
            // phone model; a parse failure is logged and treated as no scheduler.
            if (!string.IsNullOrEmpty(schedulerConfigJsonString)) {
                try {                
                    var config = JsonConvert.DeserializeObject<SchedulerInformation>(schedulerConfigJsonString);
                    if (config != null)
                        setSchedulerConfig = true;
                }
                catch (Exception ex) {
                    Logging.WriteException(ex);
                }                
            }

            // Without scheduler settings, the Tel property is cut out of extConfig and passed to
            // the phone model together with the first column IsPhoneInfo accepts; with them, the
            // Tel property stays in the free text.
            if (!setSchedulerConfig) {                
                this.PhoneConfigModel = new MgmtEditPhoneConfigModel(this.Table,
                                                       Helper.RemovePropertyFromJson(Consts.Ext_Configuration_Tel, ref extConfig),
                                                       m_view.Columns.FirstOrDefault(a => MgmtEditPhoneConfigModel.IsPhoneInfo(a)));
            }
            // The Outlook and Office properties are always cut out and given to the Office model,
            // so the text left in extConfig holds neither of them.
            this.OfficeConfigurationModel = new OfficeConfigurationModel(ElementCache,m_view, Helper.RemovePropertyFromJson(Consts.Ext_Configuration_Outlook, ref extConfig), Helper.RemovePropertyFromJson(Consts.Ext_Configuration_Office, ref extConfig));

            // Loading resets the dashboard validity flag; the dashboard text copied here is what
            // HasChanges later compares with m_view.DashboardConfig.
            IsDashboardValid = true;
            this.DashboardConfig = m_view.DashboardConfig;
            // InitExtConfiguration keeps the loaded text as the baseline HasChanges compares
            // ExtConfiguration against.
            this.InitExtConfiguration = this.ExtConfiguration = extConfig;

            // DisplayName is read through m_view, which may just have been replaced by a saved
            // view.
            this.RaisePropertyChanged(nameof(DisplayName));

        }
        
        public string DashboardConfig
        {
            get { return GetValue<String>(); }
            set {

                SetValue(value);
            }
        }

        public bool IsDashboardValid {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }


        public Type DashboardConfigType { get { return typeof(DashboardConfiguration[]); } }

        public MgmtEditPhoneConfigModel PhoneConfigModel {
            get { return GetValue<MgmtEditPhoneConfigModel>(); }
            set {
                SetValue(value);
            }
        }

        public OfficeConfigurationModel OfficeConfigurationModel {
            get { return GetValue<OfficeConfigurationModel>(); }
            set {
                SetValue(value);
            }
        }


        public string ExtConfiguration {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }


        public bool IsReadOnly { get { return m_view.IsReadOnly; } }

        //########################################################################################################
        private bool CanRevert()
        {
            return HasChanges;
        }
        /// <summary>
        /// Reverting reloads the untouched m_view, which rebuilds the sub-models and resets
        /// ExtConfiguration and DashboardConfig to their loaded values.
        /// </summary>
        private void DoRevert()
        {
            UpdateData(m_view, this.Table);
        }

        //########################################################################################################
        private bool CanSave()
        {
            return HasChanges && !ModelHasError;
        }

        private void DoSave()
        {
            try
            {
                // The edited state is collected on the calling thread before the save starts in
                // the background.
                var viewCopy = GetView();

                var waitStatus = new WaitWindowStatus { WaitMessage = tr._("Ansicht wird gespeichert...") };
                // The save runs on a pool thread while WaitWindow.Show displays progress through
                // waitStatus; the view that SaveView returns replaces viewCopy.
                var task = Task.Run(async () => 
                {
                    viewCopy = await ElementCache.SaveView(viewCopy, new WaitWindowProgressModel(waitStatus, HelperService));
                });
                WaitWindow.Show(waitStatus, task, HelperService);

                // Reloading from the saved view makes it the new baseline for HasChanges. The
                // addon is then told which view changed, and the dialog is given a true result.
                UpdateData(viewCopy, Table);
                ElementCache.Addon.OnViewChanged(viewCopy.Id);

                HelperService.CurrentWindow.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any exception that reaches here is logged and shown to the user, and
                // DialogResult is left unset.
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Fehler bei der Bearbeitung der Ansicht: {0}", ex.Message), tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
            }
        }

        private MgmtView GetView()
        {
            // Changes are written to the object Clone returns rather than to m_view, which keeps
            // serving as the comparison baseline.
            MgmtView copy = m_view.Clone(ElementCache.Addon.ERPConnection);

            // Existing phone columns are replaced by at most one column from the phone model. With
            // a null model (scheduler settings), the phone columns stay as they are.
            var cols = copy.Columns.Where(a => PhoneConfigModel == null || !MgmtEditPhoneConfigModel.IsPhoneInfo(a)).ToList();
            var phoneColumn = PhoneConfigModel?.GetColumn();
            if (phoneColumn != null)
                cols.Add(phoneColumn);

            // Starting from the free text, the sub-models' settings are added back as the Tel,
            // Outlook and Office properties; Tel is added only when a phone model exists.
            string extConfig = ExtConfiguration;
            if (PhoneConfigModel != null)
            {
                object config = PhoneConfigModel.GetConfig();

                extConfig = Helper.AddPropertyToJson(extConfig, Consts.Ext_Configuration_Tel, config);
            }
            if (OfficeConfigurationModel != null)
            {                
                var config = OfficeConfigurationModel.GetConfig(true);
                extConfig = Helper.AddPropertyToJson(extConfig, Consts.Ext_Configuration_Outlook, config.Outlook);
                extConfig = Helper.AddPropertyToJson(extConfig, Consts.Ext_Configuration_Office, config.Office);
            }
            

            // The dashboard text is copied as edited; whether it is valid is checked separately
            // through IsDashboardValid in ModelHasError.
            copy.DashboardConfig = DashboardConfig;

            copy.Columns = cols.ToArray();
            copy.ViewConfig.ExtendedConfiguration = extConfig;
                        
            // State is set to Updated only when a sub-model, the dashboard text or the free-form
            // extension text differs.
            if (HasChanges)
                copy.State = MgmtChangeState.Updated;
            return copy;
        }

        //########################################################################################################
        public bool HasChanges
        {
            get
            {
                // Any sub-model change counts. The two text comparisons are ordinal string
                // equality, so JSON that is only reformatted also counts as a change.
                if (PhoneConfigModel?.HasChanges == true) return true;
                if (OfficeConfigurationModel?.HasChanges == true) return true;
                
                if (this.DashboardConfig != m_view.DashboardConfig) return true;
                if (this.ExtConfiguration != this.InitExtConfiguration) return true;
                return false;
            }
        }

        public bool ModelHasError {
            get {
                // Only the Office model and the dashboard validity flag can block saving; the
                // phone model is not checked for errors here.
                if (OfficeConfigurationModel?.HasError == true) return true;

                if (!IsDashboardValid)
                    return true;

                return false;
            }
        }
    }

}
