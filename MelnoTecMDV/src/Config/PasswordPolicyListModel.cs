/*
 * Holds the editable list of password policies shown in a grid and keeps it in step with the
 * server connection owned by the parent item. ReloadData fills the list from the server and wraps
 * each entry in a PasswordPolicyModel that tracks its own edits. Creating, deleting and saving go
 * through commands whose Can* methods switch them off when the parent holds no lock. Selection
 * changes are routed to AskForSave, so unsaved edits are saved, discarded or kept before the user
 * moves on, while m_updateInProgress silences that prompt during list changes made in code. Saves,
 * deletes and reloads raise PoliciesChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

namespace TorroNix.Config
{
    internal class PasswordPolicyListModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Raised with null event args after a reload, a save or the removal of a deleted policy,
        /// so listeners can refresh anything derived from the stored policy set.
        /// </summary>
        public event EventHandler? PoliciesChanged;

        /// <summary>
        /// Owner that supplies the connection, the dialog owner window and the edit lock; every
        /// server call goes through it.
        /// </summary>
        private PasswordPolicyItem m_parent;
        /// <summary>
        /// True while the list or selection is changed in code; AskForSave returns at once while it
        /// is set, so removing or refilling items does not prompt the user to save.
        /// </summary>
        private bool m_updateInProgress;
        /// <summary>
        /// Only Dispose(bool) reads or sets it.
        /// </summary>
        private bool disposedValue;

        public PasswordPolicyListModel(PasswordPolicyItem parent)
        {
            m_parent = parent;
            // The parent must be assigned first, since loading reads the connection and
            // permissions through it.
            ReloadData();
        }
        private void OnPoliciesChanged()
        {
            PoliciesChanged?.Invoke(this, null);
        }

        public SystemConnection? Connection => m_parent.Connection;
        internal IParentWindow? Window => m_parent.Window;

        protected IGridExtensionService GridExtensionService => GetService<IGridExtensionService>();

        public bool IsReadOnly
        {
            get
            {
                // Editing requires the parent's lock; without it the Can* methods, AskForSave and
                // HasChanges treat the list as read-only.
                return !m_parent.HasLock;
            }
        }
        public bool IsExternAuth
        {
            get
            {
                var configuration = Connection?.Configuration;
                // A missing connection or configuration counts as not external; when true,
                // ReloadDataInt skips fetching policies and leaves the list empty.
                return configuration != null && Helper.HasPermission(configuration, "ExternAuth");
            }
        }
        public ObservableCollection<PasswordPolicyModel> Policies
        {
            get => GetValue<ObservableCollection<PasswordPolicyModel>>();
            set => SetValue(value);
        }
        public PasswordPolicyModel? SelectedPolicy
        {
            get => GetValue<PasswordPolicyModel>();
            set => SetValue(value);
        }
        public bool HasChanges
        {
            get
            {
                // A read-only view never reports pending edits, even if a model differs from the
                // server.
                if (IsReadOnly)
                    return false;
                var prePasPol = Policies;
                if (prePasPol == null)
                    return false;
                // True when any policy differs from its stored state; a newly created, unsaved
                // policy always counts.
                return prePasPol.Any(x => x.HasChanges);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void CreatePolicy()
        {
            SelectedPolicy = null;
            var policy = new PasswordPolicyModel(this);
            Policies.Add(policy);
            SelectedPolicy = policy;
            GridExtensionService.Refresh();
        }
        public bool CanCreatePolicy() => !IsReadOnly;

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void DeletePolicy()
        {
            var selItem = SelectedPolicy;

            // A policy that was never saved exists only in the list, so it is dropped without
            // asking and without a server call.
            if (!selItem.IsNewPolicy)
            {
                string	 info = tr._("Sollen die Passworteigenschaften \"{0}\" unwiderruflich gelöscht werden?", SelectedPolicy.Name);
                var answer = Message.Question(m_parent.Window, MessageBoxImage.Exclamation, info);
                if (answer != MessageBoxResult.Yes)
                    return;
                try
                {
#pragma warning disable CS8604 // Mögliches Nullverweisargument.
                    // The server delete runs as a progress job; an exception from it lands in the
                    // catch below and leaves the policy in the list.
                    ProgressWrapper.RunJob(m_parent.Window, tr._("Passworteigenschaft wird gelöscht..."),
	              (_Worker) =>
	              {
	                  Connection.DeletePasswordPolicy(selItem.Name);
	              }, ProgressWindow.Options.ClosesSelf);
#pragma warning restore CS8604 // Mögliches Nullverweisargument.
                    RaisePropertyChanged(() => Policies);
                }
                catch (Exception ex)
                {
                    // Exceptions may arrive wrapped in a ContainerException; the inner one carries
                    // the real error.
                    if (ex is ContainerException)
                        ex = ex.InnerException;
                    string	message = ex.Message;
                    if (ex is MelnoTec.DMS.Connection.DMSException)
                    {
                        var	exception = ex as MelnoTec.DMS.Connection.DMSException;
                        // For these two result types the server's sub-message is shown instead of
                        // the generic exception text.
                        if (exception.Type == RequestResultType.IllegalArguments || exception.Type == RequestResultType.OperationFailed)
                            message = exception.SubMessage;
                    }
                    info = tr._("Die Passworteigenschaft \"{0}\" kann nicht aus der Datenbank entfernt werden.\n{1}",
                        selItem.Name, message);
                    Message.ErrorBox(m_parent.Window, info);
                    return;
                }
            }

            try
            {
                // Suppresses AskForSave while the selection moves off the removed row and onto the
                // first remaining one; the finally block clears the flag even if removal throws.
                m_updateInProgress = true;
                SelectedPolicy = null;
                Policies.Remove(selItem);
                // Selects the first remaining policy, or null if the list is now empty.
                SelectedPolicy = Policies.FirstOrDefault();
                OnPoliciesChanged();
            }
            finally
            {
                m_updateInProgress = false;
            }
        }
        /// <summary>
        /// Requires a selection, and the default policy can never be deleted.
        /// </summary>
        public bool CanDeletePolicy() => !IsReadOnly && SelectedPolicy != null && !SelectedPolicy.IsDefaultPolicy;

        /// <summary>
        /// Runs on each grid selection change: if the row being left has savable edits, the user is
        /// asked whether to save them. Yes saves and moves on, No discards the edits, and Cancel
        /// puts the selection back on the old row.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void AskForSave(SelectedItemChangedEventArgs e)
        {
            if (m_updateInProgress)
                return;
            if (!IsReadOnly)
            {
                var prePasPol = e.OldItem as PasswordPolicyModel;
                // CanSaveChanges needs both pending edits and a non-empty name, so a row with an
                // empty name is left without a prompt.
                if (prePasPol != null && prePasPol.CanSaveChanges())
                {
                    var result = Message.QuestionCancel(m_parent.Window, MessageBoxImage.Exclamation, tr._("Wollen Sie die Änderungen speichern?"));
                    if (result == MessageBoxResult.Yes)
                    {
                        // The target row's name is taken before saving so that row can be found
                        // again afterwards and re-selected.
                        var	item = (e.NewItem as PasswordPolicyModel)?.Name;
                        try
                        {
                            prePasPol.SaveChanges();
                            OnPoliciesChanged();
                            GridExtensionService.Refresh();
                        }
                        catch (Exception ex)
                        {
                            Message.ErrorBox(m_parent.Window, tr._("Die Änderungen konnten nicht gesichert werden.\n{0}", ex.Unwrap().Message));
                            // After a failed save the selection is pulled back to the old row so
                            // the user can correct the data.
                            SelectedPolicy = prePasPol;
                            return;
                        }
                        if (!string.IsNullOrEmpty(item))
                            SelectedPolicy = Policies.FirstOrDefault(a => string.Equals(a.Name, item));
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // Discarding an unsaved new policy removes it entirely; an existing one is
                        // reset to its stored values.
                        if (prePasPol.IsNewPolicy)
                        {
                            Policies.Remove(prePasPol);
                        }
                        else
                        {
                            prePasPol.Reload();
                        }
                    }
                    else
                        SelectedPolicy = prePasPol;
                }
            }
        }

        /// <summary>
        /// Saves the selected policy inside a progress job. With allowEx true any error is rethrown
        /// to the caller; otherwise it becomes an error box whose wording depends on whether the
        /// policy was being created or updated.
        /// </summary>
        public void SaveChanges(bool allowEx)
        {
            try
            {
#pragma warning disable CS8602 // Dereferenzierung eines möglichen Nullverweises.
                ProgressWrapper.RunJob(m_parent.Window, tr._("Passworteigenschaft werden gespeichert..."),
	              (_Worker) =>
	              {
	                  SelectedPolicy.SaveChanges();
	              }, ProgressWindow.Options.ClosesSelf);
#pragma warning restore CS8602 // Dereferenzierung eines möglichen Nullverweises.
                OnPoliciesChanged();
            }
            catch (Exception ex)
            {
                if (allowEx)
                    throw;
                if (ex is ContainerException)
                    ex = ex.InnerException;
                string message = ex.Message;
                if (ex is MelnoTec.DMS.Connection.DMSException)
                {
                    var exception = ex as MelnoTec.DMS.Connection.DMSException;
	              if (exception.Type == RequestResultType.IllegalArguments || exception.Type == RequestResultType.OperationFailed)
	                  message = exception.SubMessage;
                }
                string	info;
                // IsNewPolicy is still true here after a failed create, because the model stores
                // the new policy only once the server call returns.
                if (SelectedPolicy.IsNewPolicy)
                    info = tr._("Die Passworteigenschaft \"{0}\" kann nicht erzeugt werden.\n{1}", SelectedPolicy.Name, message);
                else
                    info = tr._("Die Passworteigenschaft \"{0}\" kann nicht aktualisiert werden.\n{1}", SelectedPolicy.Name, message);
                Message.ErrorBox(m_parent.Window, info);
            }
        }
        public bool CanSaveChanges() =>
            !IsReadOnly && (SelectedPolicy?.CanSaveChanges() ?? false);

        /// <summary>
        /// With doReload false only the bindings are refreshed, without a server call.
        /// </summary>
        internal void RefreshValues(bool doReload)
        {
            if (doReload)
                ReloadData();
            RaisePropertiesChanged();
        }

        internal void ReloadData()
        {
            // The flag stays set for the whole reload, so clearing and refilling the collection
            // does not trigger save prompts.
            m_updateInProgress = true;
            try
            {
                ReloadDataInt();
            }
            finally
            {
                m_updateInProgress = false;
                // Runs in finally, so listeners and bindings are updated even when ReloadDataInt
                // returns early after an error or a lost session.
                OnPoliciesChanged();
                RaisePropertiesChanged();
            }

        }
        private void ReloadDataInt()
        {
            // Remembers the selection by name, because the models are recreated and the old
            // instance will no longer be in the list.
            var selectedName = SelectedPolicy?.Name;
            SelectedPolicy = null;

            // An existing collection is cleared rather than replaced, so bindings keep the same
            // instance.
            if (Policies == null)
                Policies = new ObservableCollection<PasswordPolicyModel>();
            else
                Policies.Clear();

            var configuration = Connection?.Configuration;
            // Without a configuration or without both permissions, the list stays empty and
            // nothing is selected.
            if (configuration != null && Helper.HasPermission(configuration, "AllGroupsView") &&
	          Helper.HasPermission(configuration, "GroupRead"))
            {
                // Starts empty, so under external authentication the list stays empty and no
                // server call is made.
                var	allPolicy = new UserManagementPasswordPolicy[0];
                try
                {
                    if (!IsExternAuth)
                        allPolicy = Connection.GetAllPasswordPolicies();
                }
                catch (Exception ex)
                {
                    // A lost session, bare or wrapped, ends the reload silently with an empty
                    // list; any other error is logged and shown.
                    if (ex is DMSSessionLostException || ex is ContainerException && ex.InnerException is DMSSessionLostException)
                        return;
                    Logging.WriteException(ex);
#pragma warning disable CS8602 // Dereferenzierung eines möglichen Nullverweises.
                    Message.Error(m_parent.Window, 39,  ex, null,
	                  tr._("Das Auslesen der Daten ist fehlgeschlagen. Der Server meldet: {0}", ex.Unwrap().Message));
#pragma warning restore CS8602 // Dereferenzierung eines möglichen Nullverweises.
                    return;
                }
                foreach (var policy in allPolicy)
	              Policies.Add(new PasswordPolicyModel(this, policy));

                // Example: if policy "X" was selected before the reload and still exists, it is
                // selected again; otherwise the first policy is selected, or none when the list is
                // empty.
                PasswordPolicyModel? selected = !string.IsNullOrEmpty(selectedName) ? Policies.FirstOrDefault(a => string.Equals(a.Name, selectedName)) : null;
                SelectedPolicy = selected ?? Policies.FirstOrDefault() ;
            }
        }

        /// <summary>
        /// Only marks the instance as disposed; no resources are released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
