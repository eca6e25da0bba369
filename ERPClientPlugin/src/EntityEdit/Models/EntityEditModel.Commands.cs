/*
 * Partial view model for the entity edit dialog: the save, save-and-close, save-and-new, scan,
 * dialog-action and navigation commands, each paired with a Can method. Every save path either
 * runs the configured script save action or goes through DoSaveInternal. DoSaveInternal applies
 * the field edits, stores them through EntityContainer, replaces Entities and switches to view
 * mode. Lock handling, the neighbour ids used for moving between records and the scan-profile
 * flags live on the shared instance state, so their order matters. The scan commands read flags
 * that RefreshScanOptions must have filled in first.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models {
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using MelnoTec.DMS.ClientPlugin.ERP.Models;
    using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import;
    using MelnoTec.ERP.Connection;
    using DevExpress.Mvvm;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    internal partial class EntityEditModel : ViewModelBase, IDialogModel {

        #region ScanProfile

        /// <summary>
        /// When the save action has a script function it replaces the built-in save; its result is
        /// not inspected here. Any exception is logged and shown, not rethrown.
        /// </summary>
        public void DoSaveAction() {
            try {
                if (!String.IsNullOrWhiteSpace(m_saveAction.Function)) {
                    this.ScriptContext?.EvaluateAction(m_saveAction.Function);
                } else {
                    this.DoSave();
                }
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.MessageBoxService?.ShowMessage(ex.Unwrap().Message, tr._("Fehlermeldung"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Reloads the fields only after a successful save that left at least one entity; the
        /// boolean comparison accepts the save's bool result.
        /// </summary>
        public void DoSave(bool waitForPending = true) {
            if (this.DoSaveInternal(true, waitForPending) == true) {
                if (this.Entities.Length == 0)
                    return;

                this.UpdateFields(true, false);
            }
        }

        /// <summary>
        /// Unlike CanSaveEntity, a dialog in create mode also needs the container to allow editing
        /// these entities.
        /// </summary>
        public bool CanSave() {
            if (this.disposedValue)
                return false;

            if (this.HasChanged()) {
                if (this.IsCreate && !this.EntityContainer.CanEditEntities(this.Entities))
                    return false;
                return this.FieldList.IsValid;
            }

            return false;
        }

        /// <summary>
        /// Used by DoSaveInternal and the ask-for-save helpers; it does not check container edit
        /// permissions.
        /// </summary>
        public bool CanSaveEntity() {
            if (this.disposedValue)
                return false;

            return this.HasChanged() && this.FieldList.IsValid;
        }

        /// <summary>
        /// Closes the dialog only on success, and releases the entity lock before setting
        /// DialogResult. With a script function but no ScriptContext, nothing happens.
        /// </summary>
        void DoSaveAndClose() {
            try {
                if (!String.IsNullOrWhiteSpace(m_saveAction.Function)) {
                    if (this.ScriptContext != null) {
                        // Result blocks until the script finishes. Only an explicit false counts
                        // as failure, so a null result (e.g. a script returning nothing) still
                        // closes the dialog.
                        bool success = this.ScriptContext.EvaluateAction<bool?>(m_saveAction.Function).Result != false;
                        if (success) {
                            this.ReleaseEntityLock();
                            this.DialogResult = true;
                        }
                    }
                } else {
                    // switchViewMode false: the dialog is about to close, so switching the layout
                    // would be wasted work.
                    bool success = this.DoSaveInternal(false);
                    if (success) {
                        this.ReleaseEntityLock();
                        this.DialogResult = true;
                    }
                }
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.MessageBoxService?.ShowMessage(ex.Unwrap().Message, tr._("Fehlermeldung"), MessageButton.OK, MessageIcon.Error);
            }
        }

        bool CanSaveAndClose() {
            if (this.disposedValue)
                return false;

            return this.HasChanged() && this.FieldList.IsValid;
        }

        /// <summary>
        /// Same success rule as DoSaveAndClose, but on success it starts a new record through
        /// DoCreate instead of closing.
        /// </summary>
        void DoSaveAndNew() {
            try {
                if (!String.IsNullOrWhiteSpace(m_saveAction.Function)) {
                    if (this.ScriptContext != null) {
                        bool success = this.ScriptContext?.EvaluateAction<bool?>(m_saveAction.Function).Result != false;
                        if (success) {
                            this.DoCreate();
                        }
                    }
                } else {
                    bool success = this.DoSaveInternal(false);
                    if (success) {
                        this.DoCreate();
                    }
                }
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.MessageBoxService?.ShowMessage(ex.Unwrap().Message, tr._("Fehlermeldung"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Additionally needs the container to allow creating entities, since success opens a new
        /// one.
        /// </summary>
        bool CanSaveAndNew() {
            if (this.disposedValue)
                return false;

            if (!this.EntityContainer.CanCreateEntities)
                return false;

            return this.HasChanged() && this.FieldList.IsValid;
        }




        #endregion

        #region ScanDocument Command

        /// <summary>
        /// Imports a scan directly into this dialog through DirectScanImporter; includeExtRefs lets
        /// the import also use external reference fields. Failures are logged under the tag DoScan
        /// and shown.
        /// </summary>
        public void DoScan(bool includeExtRefs = true) {
            try {
                DirectScanImporter scanImporter = new DirectScanImporter(HelperService, this.Addon, null, true);
                scanImporter.Import(this, includeExtRefs);
            } catch (Exception ex) {
                Logging.WriteError("DoScan", ex);
                this.MessageBoxService?.ShowMessage(tr._("Fehlermeldung: {0}", ex.Unwrap().Message), tr._("Fehlermeldung"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Only a single, writable entity can be scanned into. An existing record uses the
        /// add-to-existing profile, a new record the create profile; either way an external
        /// reference profile counts only when includeExtRefs is true. Example: two selected
        /// entities give false regardless of the flags.
        /// </summary>
        public bool CanScan(bool includeExtRefs = true) {
            if (this.Entities?.Length == 1 && !this.IsReadOnlyEntity) {
                if (!this.IsCreate)
                    return (this.AddProfileActive || (includeExtRefs && this.ExtProfileActive));

                return this.CreateProfileActive || (includeExtRefs && this.ExtProfileActive);
            }

            return false;
        }

        /// <summary>
        /// Same shape as CanScan, but reads the Has* flags, so it reports whether scanning is
        /// offered at all rather than usable right now.
        /// </summary>
        public bool ScanAvailable(bool includeExtRefs = true) {
            if (this.Entities?.Length == 1 && !this.IsReadOnlyEntity) {
                if (!this.IsCreate)
                    return this.HasAddProfile || (includeExtRefs && this.HasExtProfile);

                return this.HasCreateProfile || (includeExtRefs && this.HasExtProfile);
            }

            return false;
        }

        /// <summary>
        /// The flags are stored via ViewModelBase GetValue/SetValue under the property name, so
        /// bindings get change notifications. Only RefreshScanOptions sets them.
        /// </summary>
        public bool HasCreateProfile {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }

        public bool HasAddProfile {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }

        public bool HasExtProfile {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }

        /// <summary>
        /// The *Active flags are recomputed on every refresh. The Has* create/add flags only change
        /// when server permits are checked.
        /// </summary>
        public bool CreateProfileActive {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }
        public bool AddProfileActive {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }
        public bool ExtProfileActive {
            get { return base.GetValue<bool>(); }
            private set { base.SetValue(value); }
        }

        /// <summary>
        /// Recomputes the scan flags from the container's direct scan profiles and the external
        /// reference fields. Pass checkServerPermits to refresh the Has* create/add flags as well;
        /// otherwise they keep their previous value.
        /// </summary>
        private void RefreshScanOptions(bool checkServerPermits = false) {
            // Without a field list the Has* flags are cleared and the *Active flags are left
            // unchanged.
            if (this.FieldList == null) {
                this.HasCreateProfile = false;
                this.HasAddProfile = false;
                this.HasExtProfile = false;
                return;
            }

            // If reading the profiles throws, profiles stays null, and the ?? false fallbacks
            // below turn every create/add flag off.
            ERPScanProfile[] profiles = null;
            try {
                profiles = this.EntityContainer?.ScanProfiles?.Where(p => p.IsDirectProfile)?.ToArray();
            } catch (Exception ex) {
                Logging.WriteException(ex);
            }
            // A profile counts only if at least one active config goes into a field of this
            // dialog.
            ERPScanProfile[] serverProfiles = checkServerPermits
                ? profiles?.Where(p => p.Configs.Any(c => c.IsActive && this.Fields.ContainsKey(c.Field.FieldName)))
                          ?.ToArray()
                : null;
            // Uses the same field filter as serverProfiles, but is always computed, because the
            // *Active flags depend on it.
            ERPScanProfile[] editFilteredProfiles = profiles
                ?.Where(p => p.Configs.Any(c => c.IsActive && this.Fields.ContainsKey(c.Field.FieldName))).ToArray();

            try {
                // AddToExistingEntry false marks a profile that creates a new record; true, below,
                // marks one that adds to an existing record.
                this.HasCreateProfile = checkServerPermits ? serverProfiles?.Any(a => a.AddToExistingEntry == false) ?? false : this.HasCreateProfile;
                this.CreateProfileActive = editFilteredProfiles?.Any(a => a.AddToExistingEntry == false) ?? false;
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.HasCreateProfile = false;
                this.CreateProfileActive = false;
            }

            try {
                this.HasAddProfile = checkServerPermits ? serverProfiles?.Any(a => a.AddToExistingEntry == true) ?? false : this.HasAddProfile;
                this.AddProfileActive = editFilteredProfiles?.Any(a => a.AddToExistingEntry == true) ?? false;
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.HasAddProfile = false;
                this.AddProfileActive = false;
            }

            // Looks for a visible, writable external reference field that can scan with its
            // default create action, falling back to the select-file-and-create action. The first
            // match sets both ext flags and stops the search.
            try {
                this.ExtProfileActive = false;
                foreach (EntityExtReferencePropertyModel extRefFieldModel in this.FieldList.Where(a => a.DataType == ERPDataType.ExternalReference && !a.IsReadOnly && a.IsVisible).ToArray()) {
                    if (extRefFieldModel != null) {
                        try {
                            var viewActions = extRefFieldModel.ViewActions;
                            var action = viewActions?.GetDefaultCreateAction(this.Addon) ?? viewActions?.GetDefaultSelectFileAndCreateAction(this.Addon);
                            if (action != null && extRefFieldModel.CanScan(action)) {
                                this.HasExtProfile = true;
                                this.ExtProfileActive = true;
                                break;
                            }
                        } catch (Exception ex) {
                            Logging.WriteException(ex);
                        }
                    }

                    this.HasExtProfile = false;
                }
            } catch (Exception ex) {
                Logging.WriteException(ex);
                this.HasExtProfile = false;
            }
        }

        #endregion

        #region Action_Command

        /// <summary>
        /// Runs the action's script function through the script's ExecuteAction entry, with the
        /// second argument passed as true. The continuation closes the dialog only when the script
        /// returns true, the action asks to close, and a dialog GUI exists.
        /// </summary>
        public void DoExecuteAction(ERPDialogAction action) {
            this.ScriptContext?.EvaluateAction($"ExecuteAction('{action.Function}', arguments[0])", true).ContinueWith(a => {
                if (a.Result) {
                    if (action.CloseDialog && this.HasDialogGUI) {
                        this.ReleaseEntityLock();
                        this.DialogResult = true;
                    }
                }
            });
        }

        /// <summary>
        /// Looks an action up by Name. It throws when no action has that name or when the action is
        /// not marked ExportAction.
        /// </summary>
        public void DoExecuteAction(string actionName) {
            var action = this.DialogConfig.Actions.FirstOrDefault(a => a.Name == actionName);
            if (action == null)
                throw new Exception(tr._("Benannte Aktion nicht gefunden"));
            if (!action.ExportAction)
                throw new Exception(tr._("Benannte Aktion kann nicht ausgeführt werden"));

            this.DoExecuteAction(action);
        }

        /// <summary>
        /// Multi-entity edits may run an action unless it is flagged SingleEntityOnly; read-only
        /// entities never can.
        /// </summary>
        public bool CanExecuteAction(ERPDialogAction action) {
            return (!this.IsReadOnlyEntity && (this.Entities.Length == 1 || !action.SingleEntityOnly));
        }

        #endregion

        /// <summary>
        /// Builds the entities from the current field values; performCommit is passed straight to
        /// ApplyChanges.
        /// </summary>
        public ERPEntity[] GetCurrentEntities(bool performCommit = true) {
            return this.FieldList.ApplyChanges(performCommit);
        }

        /// <summary>
        /// Saves without a wait window, script action or OnSave event. It stamps the modification
        /// data itself and keeps the locks in step with the stored entities.
        /// </summary>
        public void PerformSave(bool switchViewMode = true) {
            var entities = this.FieldList.ApplyChanges(true);

            this.m_noUpdatePreview = true;

            bool isEdit = this.Entities.Any(a => a.State == EntityState.Edit);
            try {
                ERPEntity[] storedEntities = null;
                int refPath = this.m_refPath;

                storedEntities = this.EntityContainer.SaveEntities(this.m_refPath, entities, null);
                // Only entities that came back in View state get the local time and the
                // connection's user as modifier.
                DateTime modified = DateTime.Now;
                string userLogin = this.Addon.Connection.UserName;
                string userDisplayName = this.Addon.Connection.UserDisplayName;
                foreach (var entity in storedEntities) {
                    if (entity.State == EntityState.View) {
                        entity.Modified = modified;
                        entity.ModifiedBy = userLogin;
                        entity.ModifiedByDisplay = userDisplayName;
                    }
                }

                // The container may map the first stored entity to a different reference path; a
                // null result keeps the current one.
                if (switchViewMode) {
                    var virtualRef = this.EntityContainer.GetActionRef(storedEntities.FirstOrDefault());
                    refPath = virtualRef ?? this.m_refPath;
                }

                // A child container holds no own lock, so only the created-lock reference is
                // dropped. Otherwise every lock except those for refPath and the created one is
                // released, and edited entities are locked again.
                if (this.EntityContainer.IsChildContainer) {
                    this.m_createdLock = null;
                } else {
                    this.EntityLockDict.ReleaseExcept(refPath, this.m_createdLock);
                    if (isEdit)
                        this.AcquireEntityLock(storedEntities, true, refPath);
                }

                this.Entities = storedEntities;

                // A changed reference path needs the dialog config, icon and fields for that path
                // to be reloaded.
                if (refPath != this.m_refPath) {
                    this.m_refPath = refPath;

                    this.DialogConfig = this.Addon.ERPConnection.GetDialog(this.m_refPath);
                    this.SetIcon();
                    this.UpdateFields(false, false);
                }

                // After the first save the record is no longer new, so the display-name bindings
                // are refreshed.
                if (this.IsCreate) {
                    this.IsCreate = false;

                    this.RaisePropertyChanged("Name");
                    this.RaisePropertyChanged("FullDisplayName");
                }
            } finally {
                this.m_noUpdatePreview = false;
            }
        }


        /// <summary>
        /// Resets the cached neighbour ids, re-entering itself on the dispatcher thread when called
        /// from another thread.
        /// </summary>
        private void ClearNeighborEntities() {
            if (this.HelperService?.ThreadDispatcher.CheckAccess() == false) {
                this.HelperService.ThreadDispatcher.Invoke(() => this.ClearNeighborEntities());
                return;
            }

            this.m_prevEntityId = null;
            this.m_nextEntityId = null;
        }

        /// <summary>
        /// Caches the container's previous and next entity ids; like ClearNeighborEntities, it
        /// always runs on the dispatcher thread.
        /// </summary>
        private void GetNeighborEntities() {
            if (this.HelperService?.ThreadDispatcher.CheckAccess() == false) {
                this.HelperService.ThreadDispatcher.Invoke(() => this.GetNeighborEntities());
                return;
            }

            m_prevEntityId = this.EntityContainer?.GetPrevEntityId();
            m_nextEntityId = this.EntityContainer?.GetNextEntityId();
        }

        /// <summary>
        /// True for the whole of DoSaveInternal, including the early returns and the error path.
        /// </summary>
        public bool IsInSave { get; private set; } = false;

        /// <summary>
        /// Same save-action rule as DoSaveAndClose: a missing ScriptContext means failure, and only
        /// an explicit false result from the script fails.
        /// </summary>
        private bool DoSaveInternalWithAction(bool switchViewMode = true) {
            if (!String.IsNullOrWhiteSpace(m_saveAction.Function)) {
                if (this.ScriptContext == null)
                    return false;

                return this.ScriptContext?.EvaluateAction<bool?>(m_saveAction.Function).Result != false;
            }
            return this.DoSaveInternal(switchViewMode);
        }

        /// <summary>
        /// Core save path. It optionally flushes delayed script actions and rechecks validity, then
        /// saves on a background task behind a wait window. Afterwards it replaces Entities, raises
        /// OnSave and switches the view mode. Returns false on a failed check or a caught
        /// exception.
        /// </summary>
        private bool DoSaveInternal(bool switchViewMode = true, bool waitForPendingActions = true) {
            this.IsInSave = true;
            try {
                if (waitForPendingActions) {
                    this.ScriptContext?.ProcessDelayedActionsSync();
                    // Delayed script actions can change field values, so validity is checked again
                    // after they run.
                    if (!this.CanSaveEntity())
                        return false;
                }

                var entities = this.FieldList.ApplyChanges(true);

                this.m_noUpdatePreview = true;

                bool isEdit = this.Entities.Any(a => a.State == EntityState.Edit);
                // BeginUpdate is paired with EndUpdate in the finally below, so the GUI update
                // block is closed even when the save throws.
                if (this.HasDialogGUI) {
                    this.HelperService?.BeginUpdate();
                }

                try {
                    ERPEntity[] storedEntities = null;
                    int refPath = this.m_refPath;

                    // Captures the neighbour ids before the save replaces Entities.
                    GetNeighborEntities();

                    var status = new Common.WPF.Models.WaitWindowStatus() { WaitMessage = tr._("Datensatz wird gespeichert...") };
                    // The background task writes storedEntities, which is read only after
                    // WaitWindow.Show returns.
                    var task = Task.Run(() => {
                        storedEntities = this.EntityContainer.SaveEntities(this.m_refPath, entities, null);
                    });
                    WaitWindow.Show(status, task, this.HelperService);

                    // An action entity container keeps a cache that is reset after each save.
                    if (this.EntityContainer is ActionEntityContainer)
                        (this.EntityContainer as ActionEntityContainer).ResetCache();

                    this.Entities = storedEntities;

                    OnSave?.Invoke(this, EventArgs.Empty);

                    this.HasSaved = true;

                    this.SwitchViewMode(refPath, false);

                } catch (Exception ex) {
                    // Errors are shown here rather than rethrown, so callers only see false.
                    Logging.WriteException(ex);
                    this.MessageBoxService?.ShowMessage(ex.Unwrap().Message, tr._("Fehlermeldung"), MessageButton.OK, MessageIcon.Error);
                    return false;
                } finally {
                    this.m_noUpdatePreview = false;
                    if (this.HasDialogGUI) {
                        this.HelperService?.EndUpdate();
                    }
                }
            } finally {
                this.IsInSave = false;
            }
            return true;
        }

        /// <summary>
        /// Navigation needs exactly one unchanged entity that is the container's current one.
        /// </summary>
        private bool CanNavigate() {
            if (this.Entities.Length != 1)
                return false;

            if (this.HasChanged())
                return false;

            return this.EntityContainer?.IsCurrentEntity(this.Entities.First()) ?? false;
        }

        /// <summary>
        /// A cached previous id allows moving back even when CanNavigate fails; CanMoveForeward
        /// follows the same rule with the next id.
        /// </summary>
        private bool CanMoveBackward() {
            if (this.disposedValue)
                return false;

            return (this.CanNavigate() && (this.EntityContainer?.HasPrevEntity ?? false)) || this.m_prevEntityId != null;
        }

        private bool CanMoveForeward() {
            if (this.disposedValue)
                return false;

            return (this.CanNavigate() && (this.EntityContainer?.HasNextEntity ?? false)) || this.m_nextEntityId != null;
        }

        private void MoveBackward() {
            this.Move(false);
        }

        private void MoveForeward() {
            this.Move(true);
        }

        #region Helper

        /// <summary>
        /// Returns false only when the user cancels, or when there is no message service to ask
        /// while there are savable changes. Yes runs DoSaveAction, whose own errors are shown and
        /// not reported here.
        /// </summary>
        private bool AskForSave() {
            if (this.CanSaveEntity()) {
                var save = this.MessageBoxService?.ShowMessage(tr._("Datensatz speichern?"), tr._("Speichern"), MessageButton.YesNoCancel, MessageIcon.Warning);
                if (save == MessageResult.Yes) {
                    this.DoSaveAction();
                } else if (save != MessageResult.No) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a after a successful save, or b (default a) when nothing has to be saved. Returns
        /// whether the chosen action ran.
        /// </summary>
        public bool AskForSaveAndExecute(Action a, Action b = null, bool askIfEdit = false) {
            if (b == null)
                b = a;
            // Entities in edit state must be saved before going on. Child containers and
            // non-editable entities are refused with a message, and answering No aborts without
            // running either action.
            if (this.Entities.Any(e => e.State == EntityState.Edit)) {
                if (this.EntityContainer.IsChildContainer) {
                    this.MessageBoxService?.ShowMessage(tr._("Der Datensatz kann nicht bearbeitet werden, da es sich um eine abhängiger Datensatz handelt."), tr._("Speichern"), MessageButton.OK, MessageIcon.Warning);
                    return false;
                }
                if (!this.EntityContainer.CanEditEntities(this.Entities)) {
                    this.MessageBoxService?.ShowMessage(tr._("Der gewünschte Datensatz kann nicht bearbeitet werden."), tr._("Speichern"), MessageButton.OK, MessageIcon.Warning);
                    return false;
                }

                var res = this.MessageBoxService?.ShowMessage(tr._("Datensatz speichern?"), tr._("Speichern"), MessageButton.YesNo, MessageIcon.Warning);
                if (res == MessageResult.Yes) {
                    if (!this.DoSaveInternalWithAction())
                        return false;
                    if (this.Entities.Length == 0)
                        return false;

                    this.UpdateFields(true, false);
                    a?.Invoke();
                    return true;
                } else {
                    return false;
                }
            }
            else if (askIfEdit && this.CanSaveEntity()) {
                // With askIfEdit, unsaved changes outside edit state (e.g. a new record) get the
                // same prompt, except that child containers are refused outright.
                if (this.EntityContainer.IsChildContainer) {
                    this.MessageBoxService?.ShowMessage(tr._("Der neue Datensatz kann nicht erstellt werden, da es sich um eine abhängiger Datensatz handelt."), tr._("Speichern"), MessageButton.OK, MessageIcon.Warning);
                    return false;
                }

                var res = this.MessageBoxService?.ShowMessage(tr._("Datensatz speichern?"), tr._("Speichern"), MessageButton.YesNo, MessageIcon.Warning);
                if (res == MessageResult.Yes) {
                    if (!this.DoSaveInternalWithAction())
                        return false;
                    if (this.Entities.Length == 0)
                        return false;

                    this.UpdateFields(true, false);
                    a?.Invoke();
                    return true;
                } else {
                    return false;
                }
            } else {
                // Nothing to save, so the alternative action runs directly.
                b?.Invoke();
                return true;
            }
        }
        #endregion
    }
}
