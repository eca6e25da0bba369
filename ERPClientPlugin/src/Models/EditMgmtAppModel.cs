/*
 * Exposes one management application to an edit view and turns the edits back into a new
 * application object. Reload copies the application's values into bindable properties and rebuilds
 * the menu, translation, scheduled-action, virtual-group and counter submodels. HasChanges
 * compares those properties with the loaded application, and GetApplication builds a modified copy
 * from them. Cache events for scheduled actions and counters are merged into the held application
 * while the model lives, and Dispose detaches them. The exported-function commands and the
 * root-directory commands act on the bindable state through dialogs hosted by the parent's helper
 * service.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.MenuEditor;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using DevExpress.CodeParser;
using DevExpress.CodeParser.JavaScript;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.PropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using C = MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models {
    /// <summary>
    /// View model that edits one application; it keeps the last loaded application as the baseline
    /// for change detection.
    /// </summary>
    internal class EditMgmtAppModel : ViewModelBase, IDisposable {

        /// <summary>
        /// Last loaded application. Reload replaces it, and read-only properties and HasChanges
        /// read it directly.
        /// </summary>
        private MgmtApplication m_app;
        /// <summary>
        /// Extended configuration as it stood after the menu model's Update, used by HasChanges as
        /// the baseline for ExtConfiguration.
        /// </summary>
        private String m_extConfig = null;
        private MgmtCache m_elementCache;
        private MgmtEditAppModel m_parent;
        /// <summary>
        /// Action types offered in the add menu, filled once in the constructor.
        /// </summary>
        private C.MgmtScriptActionType[] m_SupportedActionTypes;
        /// <summary>
        /// Set by any ListChanged event of ExportedFunctions after a load; Reload clears it.
        /// </summary>
        private bool m_exportedFunctionsChanged = false;
        /// <summary>
        /// Remembers that the user confirmed the root-directory warning, so it is asked at most
        /// once per load.
        /// </summary>
        private bool m_rootDirWarnShown = false;
        private bool disposedValue;

        #region Constructor

        /// <summary>
        /// CredModel and ConfigurationTemplateModel are created before Reload because Reload writes
        /// into both. Reload must also run before the add buttons are built, because their
        /// can-execute checks read ExportedFunctions.
        /// </summary>
        public EditMgmtAppModel(MgmtEditAppModel parent, MgmtCache elementCache, MgmtApplication app) {

            m_parent = parent;
            m_elementCache = elementCache;

            CredModel = new CredEditModel(elementCache.Addon, CredPermissionInfo.ApplicationManagementInfo, false) {
                WithInheritance = true,
                CreateEntityPickerModel = delegate () {
                    // The picker is scoped with the id of the application passed to the
                    // constructor; a later Reload with another application does not change it.
                    return new EntityPickerModelEx(elementCache.Addon, new[] { "$app/" + app.Id });
                }
            };

            ConfigurationTemplateModel = new AppConfigurationTemplateModel(elementCache.Addon);

            EditExportedFunction = new DelegateCommand(DoEditExportedFunction, () => CanEditExportedFunction());
            RemoveExportedFunction = new DelegateCommand(DoRemoveExportedFunction, () => CanRemoveExportedFunction());
            SelectRootDirCommand = new DelegateCommand(SelectFolder);
            // Reset is only enabled while a root directory is set.
            ResetRootDirCommand = new DelegateCommand(ClearRootdir, () => !string.IsNullOrEmpty(RootDir));

            Reload(app);

            m_SupportedActionTypes = GetSupportedActionTypes(elementCache.Addon.ERPConnection);

            AddExportedFunctionItems = new ObservableBindingList<BarItem>();


            // One add button per supported type, in the order of GetSupportedActionTypes; each
            // lambda captures its own loop variable, so every button adds its own type.
            foreach (var type in m_SupportedActionTypes) {
                AddExportedFunctionItems.Add(new BarButtonItem() {
                    Content = ExportedFunction.GetActionTypeString(type),
                    Command = new DelegateCommand(() => DoAddExportedFunction(type), () => CanAddAxportedFunction(type))
                });
            }

            // Weak subscriptions keep the cache from holding this model alive; Dispose removes
            // them.
            WeakEventManager<MgmtCache, EventArgs<C.MgmtApplication>>.AddHandler(elementCache, nameof(MgmtCache.AppScheduledActionsChanged), ElementCache_AppScheduledActionsChanged);
            WeakEventManager<MgmtCache, EventArgs<C.MgmtApplication>>.AddHandler(elementCache, nameof(MgmtCache.AppCountersChanged), ElementCache_AppCountersChanged);
        }

        /// <summary>
        /// Ignores events for other applications. If the event carries another instance of the same
        /// application, its scheduled actions are copied into the held one. The submodel update is
        /// posted through the helper service when one is available, otherwise it runs on the
        /// calling thread.
        /// </summary>
        private void ElementCache_AppScheduledActionsChanged(object sender, EventArgs<C.MgmtApplication> e) {
            if (e.Data.ApplicationId != m_app.ApplicationId) {
                return;
            }

            if(e.Data != m_app) {
                m_app.ScheduledActions = e.Data.ScheduledActions;
            }

            if(HelperService!= null) {
                HelperService.InvokeAsync(() => {
                    ScheduledActions.UpdateActions(m_app.ScheduledActions);
                });
            }else {
                ScheduledActions.UpdateActions(m_app.ScheduledActions);
            }


        }

        /// <summary>
        /// Same pattern as the scheduled-action handler, applied to counters.
        /// </summary>
        private void ElementCache_AppCountersChanged(object sender, EventArgs<C.MgmtApplication> e) {
            if (e.Data.ApplicationId != m_app.ApplicationId) {
                return;
            }

            if (e.Data != m_app) {
                m_app.Counters = e.Data.Counters;
            }
            if (HelperService != null) {
                HelperService.InvokeAsync(() => {
                    AppCounters.UpdateCounters(m_app.Counters);
                });
            } else {
                AppCounters.UpdateCounters(m_app.Counters);
            }

        }

        /// <summary>
        /// Taken from the parent on each access and may be null, which the cache handlers check
        /// for.
        /// </summary>
        public ISMEHelperService HelperService => m_parent.HelperService;
        public MgmtCache ElementCache => m_elementCache;

        #endregion

        #region Properties

        public CredEditModel CredModel { get; private set; }

        public IMenuRootModel MenuModel {
            get { return GetValue<IMenuRootModel>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The root directory is always reported as supported.
        /// </summary>
        public bool IsAppRootDirSupported {
            get {
                return true;
            }
        }

        public bool PermissionDenied => m_app.PermissionDenied;


        public DelegateCommand SelectRootDirCommand { get; }
        public DelegateCommand ResetRootDirCommand { get; }
        public AppConfigurationTemplateModel ConfigurationTemplateModel { get; private set; }

        #endregion

        #region General methods

        /// <summary>
        /// Re-reads the held application and discards all unsaved edits.
        /// </summary>
        public void Reload() {
            Reload(m_app);
        }

        /// <summary>
        /// Resets every editable property and submodel from the given application, which becomes
        /// the new change baseline.
        /// </summary>
        public void Reload(MgmtApplication app) {
            m_app = app;

            DisplayName = m_app.DisplayName;
            Copyright = m_app.Copyright;
            RootDir = m_app.RootDir;
            Description = m_app.Description;
            Changelog = m_app.Changelog;
            Version = m_app.Version;
            IconName = m_app.IconName;
            Script = m_app.Script;
            ConfigurationTemplateModel.IsReadOnly = m_app.IsReadOnly;
            ConfigurationTemplateModel.Parse(m_app.ConfigurationTemplate);
            Configuration = m_app.Configuration;
            CredModel.SetCredRules(m_app.CredRules, !m_app.StopInheritance);
            // Only a read-only application whose menu is non-null and empty gets the legacy menu
            // model. A null menu makes the null-conditional yield null rather than false, so it
            // gets the regular model, as does every writable application.
            if (IsReadOnly) {
                if (app.Menu?.Any() == false) {
                    MenuModel = new MenuRootModelLegacy(m_elementCache, app.Id, app.IsReadOnly);
                } else {
                    MenuModel = new MenuRootModel(m_elementCache, app.Id, app.IsReadOnly);
                }
            }
            else {
                MenuModel = new MenuRootModel(m_elementCache, app.Id, app.IsReadOnly);
            }
            // MenuModel.Update may rewrite the application's extended configuration. The rewritten
            // value becomes the baseline and the edit value, and the application's own field is
            // put back to what it was.
            var current = m_app.ExtendedConfiguration;
            MenuModel.Update(m_app);
            m_extConfig = m_app.ExtendedConfiguration;
            m_app.ExtendedConfiguration = current;


            Translations = new MgmtAppTranslationsModel(this, m_app);
            ExtConfiguration = m_extConfig;

            // The old list's handler is detached before a new list is built, so a replaced list
            // can no longer mark this model as changed. If the app has no exported functions, the
            // new list stays empty.
            if (ExportedFunctions != null) {
                ExportedFunctions.ListChanged -= ExportedFunctionsListChanged;
            }

            ExportedFunctions = new ObservableBindingList<ExportedFunction>();

            if (m_app.ExportedFunctions != null) {
                foreach (var f in m_app.ExportedFunctions) {
                    ExportedFunctions.Add(new ExportedFunction() { Name = f.Name, Method = f.Callback, ActionType = f.ActionType, Params = f.Parameters });
                }
            }

            ExportedFunctions.ListChanged += ExportedFunctionsListChanged;

            // Cleared after the list is filled and subscribed, so loading itself never counts as a
            // change.
            m_exportedFunctionsChanged = false;

            // A non-empty root directory is resolved to a display path; an empty one shows
            // nothing.
            if(!String.IsNullOrEmpty(RootDir)) {
                UpdateFolder();
            } else {
                RootDirName = String.Empty;
            }

            // IsExported is computed from the held application, so bindings are told to re-read it
            // after a load.
            RaisePropertiesChanged(nameof(IsExported), nameof(IsLocked));
            
            // A new load asks for confirmation again before the root directory is changed.
            m_rootDirWarnShown = false;

            // The submodels are rebuilt on every load, so their own change flags start clean.
            ScheduledActions = new MgmtScheduledActionsModel(this, m_app.ScheduledActions);
            VirtualGroups = new MgmtEditVirtualGroupsModel(this, m_app);
            AppCounters = new MgmtAppCountersModel(this, m_app.Counters);
        }
        #region Exported Functions

        /// <summary>
        /// Any change to the list marks the model as changed, even if a later change restores the
        /// original list.
        /// </summary>
        private void ExportedFunctionsListChanged(object sender, ListChangedEventArgs e) {
            m_exportedFunctionsChanged = true;
        }
        #endregion
        /// <summary>
        /// Builds a new application from the edited values, marked as modified. Id, name, read-only
        /// flag, configuration id and the export and import information are copied from the loaded
        /// application. Credential rules, scheduled actions and virtual groups are set only when
        /// their submodels report changes. Exported functions and counters are always written.
        /// </summary>
        public MgmtApplication GetApplication() {
            MgmtApplication newApp = new MgmtApplication() {
                Changelog = Changelog,
                Copyright = Copyright,
                RootDir = RootDir,
                Description = Description,
                DisplayName = DisplayName,
                IconName = IconName,
                ExportInformation = m_app.ExportInformation,
                ImportInformation = m_app.ImportInformation,
                Id = m_app.Id,
                IsReadOnly = m_app.IsReadOnly,
                Name = m_app.Name,
                Version = Version,
                Script = Script,
                Configuration = ConfigurationTemplateModel.CheckConfiguration(this.Configuration),
                ConfigurationTemplate = ConfigurationTemplateModel.GetTemplateString(),
                ConfigurationId = m_app.ConfigurationId,
                State = MgmtChangeState.Modified
            };
            // The extended configuration is set before the menu model saves, so SaveChanges
            // receives an object that already holds the edited value.
            newApp.ExtendedConfiguration = ExtConfiguration;
            MenuModel.SaveChanges(newApp);

            newApp.TranslationConfiguration = Translations.GetConfiguration();
            if (CredModel.HasChanges) {
                newApp.CredRules = CredModel.GetCredRules();
                // The submodel stores inheritance as a positive flag, and the application stores
                // its inverse.
                newApp.StopInheritance = !CredModel.InheritRules;
            }

            if(ScheduledActions?.HasChanges == true) {
                newApp.ScheduledActions = ScheduledActions.GetActions();
            }
            if (VirtualGroups?.HasChanges == true) {
                newApp.VirtualGroups = VirtualGroups.GetGroups();
            }
            // Each ExportedFunction is mapped back to a script action, with Method becoming
            // Callback and Params becoming Parameters.
            if (ExportedFunctions != null) {
                newApp.ExportedFunctions = ExportedFunctions.Select(a => new MgmtScriptAction() {
                    Name = a.Name,
                    Callback = a.Method,
                    ActionType = a.ActionType,
                    Parameters = a.Params
                }).ToArray();
            }

            if(AppCounters != null) {
                newApp.Counters = AppCounters.GetCounters();
            }

            return newApp;
        }

        /// <summary>
        /// Checks in sequence and stops at the first difference. Strings are compared by value, so
        /// a null and an empty string count as different. Submodels that are null count as
        /// unchanged.
        /// </summary>
        public bool HasChanges {
            get {
                if (m_exportedFunctionsChanged) { return true; }
                if (CredModel.HasChanges) { return true; }
                if (DisplayName != m_app.DisplayName) { return true; }
                if (IconName != m_app.IconName) { return true; }
                if (ConfigurationTemplateModel.HasChanges) { return true; }
                if (Configuration != m_app.Configuration) { return true; }
                if (Script != m_app.Script) { return true; }
                if (Changelog != m_app.Changelog) { return true; }
                if(ExtConfiguration != m_extConfig) { return true; }
                if (Copyright != m_app.Copyright) { return true; }
                if (RootDir != m_app.RootDir) { return true; }
                if (Description != m_app.Description) { return true; }
                if (Version != m_app.Version) { return true; }
                if (MenuModel.HasChanges) { return true; }
                if (ScheduledActions?.HasChanges == true) { return true; }
                if (VirtualGroups?.HasChanges == true) { return true; }
                if (Translations?.HasChanges == true) { return true; }
                if(AppCounters?.HasChanges == true) { return true; }
                return false;
            }
        }


        /// <summary>
        /// Clears both the id and its display name, but only after the warning is confirmed.
        /// </summary>
        private void ClearRootdir() {
            if (ShowWarnMessageRootDir()) {
                RootDir = null;
                RootDirName = null;
            }
        }

        /// <summary>
        /// Returns true without asking if the user already confirmed in this load or no root
        /// directory is set. Otherwise it shows a yes/no warning, and a Yes is remembered until the
        /// next Reload.
        /// </summary>
        private bool ShowWarnMessageRootDir() {
            if (m_rootDirWarnShown || String.IsNullOrEmpty(RootDir)) {
                return true;
            }
            var res = HelperService.ShowMessage(tr._("Das Basisverzeichnis wird nur noch aus Kompatiblitätsgründen unterstützt und sollte nicht mehr verwendet werden.\r\n" +
                                                    "Sind Sie sicher, dass das Basisverzeichnis wirklich geändert / gelöscht werden soll?"), tr._("Änderung bestätigen"), DevExpress.Mvvm.MessageButton.YesNo, DevExpress.Mvvm.MessageIcon.Warning);

            if (res == MessageResult.Yes) {
                m_rootDirWarnShown = true;
            }
            return res == MessageResult.Yes;
        }

        /// <summary>
        /// Opens a folder picker rooted at the document connection, starting at the current root
        /// directory, and converts the chosen folder link into an id.
        /// </summary>
        private void SelectFolder() {
            if (ShowWarnMessageRootDir()) {
                String currentRootDir = DMSHelper.ToValidLink(m_elementCache.DMSConnection, RootDir);
                var result = Helper.MelveVo.OpenFile(new OpenFileRequest() {
                    MultiSelection = false,
                    RootConnection = m_elementCache.DMSConnection.URI.ToString(),
                    InitialDirectory = currentRootDir,
                    SelectFolder = true,
                    ParentWindow = HelperService
                });
                // A non-null selection is expected to contain at least one entry, because its
                // first element is dereferenced.
                if (result.SelectedFiles != null) {
                    var id = DMSHelper.LinkToId(m_elementCache.DMSConnection, result.SelectedFiles.FirstOrDefault().FileLink, m_elementCache.Addon.ERPConnection);

                    // An empty id is stored as null, so an unresolved link clears the root
                    // directory instead of keeping an empty string.
                    if (id == "") {
                        id = null;
                    }

                    RootDir = id;
                    UpdateFolder();
                }
            }
        }

        /// <summary>
        /// Sets the display text to the folder's path and name, or to a placeholder message when
        /// the folder cannot be resolved.
        /// </summary>
        private void UpdateFolder() {

            if (String.IsNullOrEmpty(RootDir)) {
                RootDirName = string.Empty;
                return;
            }

            // überprüfen, ob das Ziel-Directory noch existiert.
            var folder = DMSHelper.GetFolderFromDMSLink(m_elementCache.DMSConnection, RootDir);
            if (folder != null) {
                RootDirName = folder.Path + "/" + folder.Name;
            } else {
                RootDirName = tr._("<Verzeichnis existiert nicht oder gehört User nicht.>");
            }
        }

        public string RootDirName {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string DisplayName {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExtConfiguration {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string IconName {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsLocked {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool WithData {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string Copyright {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string RootDir {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public MgmtExportInformation ExportInformation => m_app.ExportInformation;

        public MgmtImportInformation ImportInformation => m_app.ImportInformation;

        public bool IsReadOnly => m_app.IsReadOnly;

        /// <summary>
        /// True only when the export history has entries and its highest version equals the import
        /// version. For example, history versions 1 and 3 with import version 3 give true, and
        /// import version 2 gives false.
        /// </summary>
        public bool IsExported {
            get {
                return m_app.ExportInformation?.History?.Any() == true
                    && m_app.ExportInformation.History.Max(a => a.Version) == m_app.ImportInformation.Version;
            }
        }
        public bool IsProtected => m_app.IsProtected;

        public int RootViewGroupId => m_app.RootViewGroupId;

        public string Description {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Changelog {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Only Reload sets the version; the editor cannot change it.
        /// </summary>
        public int Version {
            get { return GetValue<int>(); }
            private set { SetValue(value); }
        }


        /// <summary>
        /// When the script actually changes, the ScriptFunctions notification is deferred by 500
        /// ms, so the script is not re-parsed on every change.
        /// </summary>
        public string Script {
            get {
                return GetValue<string>();
            }
            set {
                if (SetValue(value)) {
                    DevExpress.Data.DelayedExecutionExtension.DelayedExecute(this, 500, () => RaisePropertyChanged(nameof(ScriptFunctions)));
                }
            }
        }

        public string Configuration {
            get {
                return GetValue<string>();
            }
            set {
                SetValue(value);
            }
        }

        #region Exported Functions

        public ObservableBindingList<ExportedFunction> ExportedFunctions {
            get { return GetValue<ObservableBindingList<ExportedFunction>>(); }
            set { SetValue(value); }
        }

        public ExportedFunction SelectedExportedFunction {
            get { return GetValue<ExportedFunction>(); }
            set { SetValue(value); }
        }

        public ObservableBindingList<BarItem> AddExportedFunctionItems {
            get { return GetValue<ObservableBindingList<BarItem>>(); }
            set { SetValue(value); }
        }

        public DelegateCommand EditExportedFunction {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand RemoveExportedFunction {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        #endregion

        public MgmtAppCountersModel AppCounters {
            get { return GetValue<MgmtAppCountersModel>(); }
            set { SetValue(value); }
        }

        public MgmtAppTranslationsModel Translations { get { return GetValue<MgmtAppTranslationsModel>(); } set { SetValue(value); } }

        #endregion

        public int Id => m_app.Id;
        public string Name => m_app.Name;

        #region Exported Functions

        /// <summary>
        /// Returns the same four types in fixed order, and that order is the order of the add menu.
        /// </summary>
        private C.MgmtScriptActionType[] GetSupportedActionTypes(C.ERPConnection connection) {
            return new List<C.MgmtScriptActionType>() {
                C.MgmtScriptActionType.Exported,
                C.MgmtScriptActionType.API_Startup,
                C.MgmtScriptActionType.SchedulerAction,
                C.MgmtScriptActionType.PreSaveValidator
            }.ToArray();
        }

        /// <summary>
        /// The new function is added to the list only when the dialog returns true; on cancel it is
        /// dropped.
        /// </summary>
        private void DoAddExportedFunction(C.MgmtScriptActionType actionType) {
            var nf = new ExportedFunction();
            nf.ActionType = actionType;
            var vm = new MgmtExportedFunctionModel(this, true, nf);
            EditExportedFunction dialog = new EditExportedFunction();
            dialog.DataContext = vm;

            if (HelperService.HostDialog(dialog) == true) {
                ExportedFunctions.Add(nf);
            }
        }

        /// <summary>
        /// Scheduler, startup and pre-save validator functions may each exist once, so their button
        /// disables once one is present; exported functions have no limit.
        /// </summary>
        private bool CanAddAxportedFunction(C.MgmtScriptActionType type) {

            switch (type) {
                case C.MgmtScriptActionType.SchedulerAction:
                case C.MgmtScriptActionType.API_Startup:
                case C.MgmtScriptActionType.PreSaveValidator:
                    return !ExportedFunctions.Any(a => a.ActionType == type);
            }
            return true;
        }

        /// <summary>
        /// Opens the editor on the selected function object; the dialog result is not checked.
        /// </summary>
        private void DoEditExportedFunction() {
            var parent = new MgmtExportedFunctionModel(this, false, SelectedExportedFunction);

            var dialog = new EditExportedFunction() {
                DataContext = parent
            };
            HelperService.HostDialog(dialog);
        }

        private bool CanEditExportedFunction() {
            return SelectedExportedFunction != null;
        }

        private void DoRemoveExportedFunction() {
            if (SelectedExportedFunction != null) {
                ExportedFunctions.Remove(SelectedExportedFunction);
            }
        }

        private bool CanRemoveExportedFunction() {
            return SelectedExportedFunction != null;
        }

        /// <summary>
        /// Lists the script functions that take exactly one parameter, for binding.
        /// </summary>
        public IEnumerable<string> ScriptFunctions => GetScriptFunctions(1);

        internal IEnumerable<string> GetScriptFunctions(int numOfParameters) {
            return GetScriptFunctions(numOfParameters, numOfParameters);
        }

        /// <summary>
        /// Parses the script and collects the names of top-level functions whose parameter count
        /// lies in the inclusive range. Only siblings of the root's first child are visited, so
        /// nested functions are not listed. For example, with a script that defines a(x) and b(x,
        /// y), the range 1 to 1 gives a, and 1 to 2 gives a and b. An empty script or a parse
        /// failure gives an empty sequence.
        /// </summary>
        internal IEnumerable<string> GetScriptFunctions(int minNumOfParameters, int maxNumOfParameters) {
            if (!string.IsNullOrWhiteSpace(Script)) {
                try {
                    var functions = new List<string>();
                    var parser = new JavaScriptParser();
                    var reader = new SourceStringReader(Script);
                    var root = parser.Parse(reader);
                    var el = root.FirstChild;
                    while (el != null) {
                        if (el is Method) {
                            var method = el as Method;

                            if (method.ParameterCount >= minNumOfParameters && method.ParameterCount <= maxNumOfParameters) {
                                functions.Add(method.Name);
                            }
                        }
                        el = el.NextSibling;
                    }
                    return functions;
                } catch {
                    // User Script ungültig oder unvollständig
                }
            }
            return Array.Empty<string>();
        }

        public MgmtScheduledActionsModel ScheduledActions { get { return GetValue<MgmtScheduledActionsModel>(); } set { SetValue(value); } }

        public MgmtEditVirtualGroupsModel VirtualGroups { get { return GetValue<MgmtEditVirtualGroupsModel>(); } set { SetValue(value); } }
        #endregion
        /// <summary>
        /// Detaches the cache handlers once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    WeakEventManager<MgmtCache, EventArgs<C.MgmtApplication>>.RemoveHandler(m_elementCache, nameof(MgmtCache.AppScheduledActionsChanged), ElementCache_AppScheduledActionsChanged);
                    WeakEventManager<MgmtCache, EventArgs<C.MgmtApplication>>.RemoveHandler(m_elementCache, nameof(MgmtCache.AppCountersChanged), ElementCache_AppCountersChanged);
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            // Ändere diesen Code nicht. Ordne Bereinigungscode in der Methode "Dispose(Boolean disposing)" ein.
            Dispose(disposing: true);
        }
    }
}
