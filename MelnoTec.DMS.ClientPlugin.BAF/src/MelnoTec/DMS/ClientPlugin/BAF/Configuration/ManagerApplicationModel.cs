/*
 * View model for one BAF application row in the applications manager. It exposes the application's
 * state as bindable properties, lets the user set or reset the application's root directory, and
 * edits its credential rules. Root-directory changes are saved to the server at once and fed back
 * through Update. Credential edits are held in CredEditModel until Save, and Revert restores them
 * from a snapshot taken when the rules were loaded. The parent model supplies the connection
 * cache, editability and the message service.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using System.Linq;
using System.Windows;
using MelnoTec.Common.WPF;




namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration {
    internal class ManagerApplicationModel : ViewModelBase {
        /// <summary>
        /// Cloned snapshot of the rules as loaded from the server, which Revert copies back. It is
        /// emptied if loading fails.
        /// </summary>
        private BAFCredRule[] m_initialRules = Array.Empty<BAFCredRule>();
        /// <summary>
        /// Set once the user confirms the root-directory warning, so the prompt appears at most
        /// once per model.
        /// </summary>
        private bool m_rootDirWarnShown;

        public ManagerApplicationModel(ApplicationsManagerModel parent, BAFApplication app) {
            Parent = parent;
            // Parent must be assigned first, because the credential editor and every later call
            // reach the connection through Parent.Cache.
            CredEditModel = new CredEditModel(parent.Cache.Addon, CredPermissionInfo.ApplicationInfo);
            CredEditModel.IsEditable = Parent.IsEditable;
            // Update has to run before UpdateCredentials, which reads Application.Id.
            Update(app);
            UpdateCredentials();
        }

        public ApplicationsManagerModel Parent { get; }

        public BAFApplication Application { get; private set; }
        public Guid Id {
            get {
                return Application.Id;
            }
        }

        public string Name {
            get {
                return Application.Name;
            }
        }
        
        public string DisplayName {
            get {
                return Application.DisplayName;
            }
        }
       
        public bool Active {
            get {
                return !Application.Disabled;
            }
        }

        public CredEditModel CredEditModel { get; }
        
        public string Version {
            get {
                // A null version is treated as empty, so with Variant "x64" the result is " -
                // x64". Version "1.2" gives "1.2 - x64".
                string version = Application.Version ?? string.Empty;
                if (!string.IsNullOrEmpty(Application.Variant)) {
                    version += " - " + Application.Variant;
                }
                return version;
            }
        }
        
        public bool IsInstalled { 
            get {
                return !string.IsNullOrEmpty(Application.Version);
            }
        }
        
        public bool IsDistributed {
            get {
                return Application.IsDistributed;
            }
        }
        
        public string Status {
            get {
                // Created, Running and Stopped are all shown as Running or Stopped depending only
                // on Connected. Starting, Stopping and HasError are shown as the state itself.
                switch (Application.State) {
                case ProcessState.Created:
                    return Application.Connected ? Common.tr._("Running") : Common.tr._("Stopped");
                case ProcessState.Running:
                    return Application.Connected ? Common.tr._("Running") : Common.tr._("Stopped");
                case ProcessState.Starting:
                    return Common.tr._("Starting");
                case ProcessState.Stopped:
                    return Application.Connected ? Common.tr._("Running") : Common.tr._("Stopped");
                case ProcessState.Stopping:
                    return Common.tr._("Stopping");
                case ProcessState.HasError:
                    return Common.tr._("Error");
                default:
                    return string.Empty;
                }
            }
        }

        public void EditableChanged() {
            CredEditModel.IsEditable = Parent.IsEditable;
            // Refreshes all bindings, because properties such as CanEditRootDir depend on
            // Parent.IsEditable.
            RaisePropertiesChanged();
        }

        public string ErrorTooltip {
            get {
                return Application.State == ProcessState.HasError ? Application.Error : null;
            }
        }

        public bool IsAppRootDirSupported {
            get {
                // True for an application that is not installed, or for an installed one that
                // already has a root directory.
                return !IsInstalled || !string.IsNullOrEmpty(Application.RootDir);
            }
        }

        public bool CanEditRootDir {
            get {
                // Root directory is editable only while the application has no version, that is,
                // when it is not installed.
                return Parent.IsEditable && string.IsNullOrEmpty(Application.Version);
            }
        }

        public void UpdateCredentials() {
            // Fire-and-forget load of the application's rules for the permission names in
            // CredPermissionInfo.ApplicationInfo. Callers return before the rules arrive.
            Parent.Cache.Addon.BAFConnection
                                .GetCredRules(Application.Id.ToString(), CredPermissionInfo.ApplicationInfo.Select(a => a.Name).ToArray())
                                .ContinueWith(t => {
                                    if (t.IsFaulted) {
                                        m_initialRules = Array.Empty<BAFCredRule>();
                                        Logging.WriteException(t.Exception);
                                        return;
                                    }
                                    // Stores clones so later edits in CredEditModel cannot change
                                    // the snapshot Revert relies on.
                                    m_initialRules = t.Result.Select(a => a.Clone()).ToArray();
                                    CredEditModel.SetCredRules(t.Result, false);
                                }
                    );
        }

        public void Update(BAFApplication app) {
            Application = app;
            if (!string.IsNullOrEmpty(Application.RootDir)) {
                UpdateFolder();
            }
            else {
                RootDirName = string.Empty;
            }
            // Every derived property reads Application, so all bindings are refreshed after it is
            // replaced.
            RaisePropertiesChanged();
        }


        [Command]
        public void ResetRootDir() {
            if (ShowWarnMessageRootDir()) {                            
                try {
                    WaitWindow.Show(Common.tr._("Setting initial directory..."), Task.Run(
                            async () => {
                                // Works on a clone so Application changes only when the server's
                                // saved copy comes back through Update.
                                var app = Application.Clone();
                                app.RootDir = null;
                                var res = await Parent.Cache.Addon.BAFConnection.SaveApplication(app);
                                Update(res);
                            }
                       ),
                       Parent.HelperService
                    );
                }
                catch(Exception exc) {
                    // Errors surfacing from WaitWindow.Show are logged and reported with the
                    // unwrapped exception's message.
                    Logging.WriteException(exc);
                    Parent.HelperService.ShowMessage("There was an error setting root directory of {0}\n\n" + exc.Unwrap().Message, Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private bool ShowWarnMessageRootDir() {
            // No prompt is needed when the user has already agreed or when no root directory is
            // set.
            if (m_rootDirWarnShown || string.IsNullOrEmpty(Application.RootDir)) {
                return true;
            }
            bool res = Parent.HelperService.ShowMessage(Common.tr._("You have an initial directory set.\n" + "To have an application installed in the current directory please reset initial directory first to avoid any conflicts."),
                                          Common.tr._("Info"), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.Yes;
            if (res) {
                m_rootDirWarnShown = true;
            }
            return res;
        }

        [Command]
        public void SelectRootDir() {
            if (ShowWarnMessageRootDir()) {
                var res = MelveVoHolder.GetMelveVo().OpenFile(new OpenFileRequest {
                    MultiSelection = false,
                    RootConnection = Parent.Cache.Addon.DMSConnection.URI.ToString(),
                    InitialDirectory = Application.RootDir,
                    SelectFolder = true,
                    ParentWindow = Parent.HelperService
                });
                if (res.SelectedFiles != null) {
                    // Choosing the connection's root path is stored as null, the same as having no
                    // initial directory.
                    var rootDir = res.SelectedFiles.FirstOrDefault().FileId;
                    if (rootDir == App.Connect.Connection.ROOT_PATH) {
                        rootDir = null;
                    }
                    try {
                        WaitWindow.Show(Common.tr._("Setting initial directory..."), Task.Run(
                                async () => {
                                    var app = Application.Clone();
                                    app.RootDir = rootDir;
                                    var save = await Parent.Cache.Addon.BAFConnection.SaveApplication(app);
                                    Update(save);
                                }
                           ),
                           Parent.HelperService
                        );
                    }
                    catch(Exception exc) {
                        Logging.WriteException(exc);
                        Parent.HelperService.ShowMessage("There was an error setting root directory of {0}\n\n" + exc.Unwrap().Message, Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void UpdateFolder() {
            if (string.IsNullOrEmpty(Application.RootDir)) {
                RootDirName = string.Empty;
                return;
            }
            // Resolves the folder Id synchronously against the DMS connection. Path "/Projects"
            // and Name "Alpha" give "/Projects/Alpha".
            var folder = Parent.Cache.Addon.DMSConnection.GetFolders(new[] { Application.RootDir }).FirstOrDefault();
            if (folder != null) {
                RootDirName = folder.Path + "/" + folder.Name;
            }
            else {
                // The Id points to no folder the connection returns, so a placeholder is shown
                // instead of the raw Id.
                RootDirName = Common.tr._("<unknown>");
            }
        }

        public string RootDirName {
            // Backed by ViewModelBase storage, so setting it raises property-change notification
            // for the binding.
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool HasChanges {
            get {
                // Reflects only credential edits, because root-directory changes are saved
                // immediately.
                return CredEditModel.HasChanges;
            }
        }
       
        public bool CanSave {
            get {
                return true;
            }
        }

        public void Revert() {
            // Clones again so the snapshot stays intact for any later Revert.
            CredEditModel.SetCredRules(m_initialRules.Select(a => a.Clone()), false);
        }

        public Task Save() {
            // Nothing is sent when there are no changes. Otherwise the full current rule set
            // replaces the rules for this application's Id and permission names.
            if (!HasChanges) return Task.CompletedTask;
            return Parent.Cache.Addon.BAFConnection.SetCredRules(Application.Id.ToString(), CredPermissionInfo.ApplicationInfo.Select(a=>a.Name).ToArray(), CredEditModel.GetCredRules()) ;
        }            
    }
}
