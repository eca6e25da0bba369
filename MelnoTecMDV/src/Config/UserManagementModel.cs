/*
 * Loads the users and groups of the parent's connection into an observable list and drives a
 * grid-and-tabs editor over them. Selection, tab and list are DevExpress view-model properties.
 * Save, delete, password change and second-factor reset run as progress jobs, and their failures
 * are shown in error boxes. When the grid's selection moves, AskForSave decides whether to save,
 * revert or switch back. The shared m_updateInProgress flag, set by WithGuiUpdatesPaused, silences
 * that prompt during programmatic list and selection changes. After entities are added or removed,
 * LoadDependencies runs again over the whole list.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TorroNix.Config
{
    /// <summary>
    /// Bindable properties are kept in ViewModelBase's GetValue/SetValue storage, which raises
    /// change notifications for the calling property name.
    /// </summary>
    class UserManagementModel : DevExpress.Mvvm.ViewModelBase, IDisposable
    {
        /// <summary>
        /// Source of the connection, the window and the lock state. Connection and ParentWindow
        /// tolerate a null parent, but IsReadOnly and the error boxes read it directly, so it must
        /// be set.
        /// </summary>
        private UserManagementItem m_parent;
        /// <summary>
        /// True only while WithGuiUpdatesPaused runs its action. AskForSave returns early while it
        /// is set, so code-driven removals and selections don't raise save prompts.
        /// </summary>
        private bool m_updateInProgress = false;

        #region Services

        /// <summary>
        /// Resolved from the attached view on each access. RefreshView uses it to redraw the grid
        /// after entities change.
        /// </summary>
        protected IGridExtensionService GridExtensionService => this.GetService<IGridExtensionService>();

        #endregion

        #region Dynamic Properties

        /// <summary>
        /// Created once by LoadFromServer and afterwards cleared and refilled, so bindings keep
        /// seeing the same collection instance.
        /// </summary>
        public ObservableCollection<AuthEntityModelBase> AuthEntityList
        {
            get => GetValue<ObservableCollection<AuthEntityModelBase>>();
            set => SetValue(value);
        }

        public AuthEntityModelBase SelectedEntity
        {
            get => GetValue<AuthEntityModelBase>();
            set
            {
                // SetValue returns true only when the value really changed. Leaving for a non-user
                // entity, or for null, moves the view from tab 3 back to tab 0.
                if (SetValue(value))
                {
                    if (SelectedEntity?.CredObjectType != CredentialObjectType.User && CurrentTab == 3)
                    {
                        CurrentTab = 0;
                    }
                }
            }
        }

        public int CurrentTab
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        #endregion

        #region Static Properties

        public SystemConnection Connection => m_parent?.Connection;

        public IParentWindow ParentWindow => m_parent?.Window;

        /// <summary>
        /// Editing is allowed only while the parent holds the lock. Every Can method and HasChanges
        /// start from this check.
        /// </summary>
        public bool IsReadOnly => !m_parent.HasLock;

        public bool IsExternAuth => Connection?.Configuration is ConnectionConfiguration config && Helper.HasPermission(config, "ExternAuth");

        public bool IsCloudConnection => Connection?.IsCloudConnection ?? false;

        public bool IsServerConnection => Connection?.IsServerConnection ?? false;

        /// <summary>
        /// Enabling needs the second-factor permission and neither IsRemoteServer nor
        /// IgnoreSecondFactor. Disabling, below, only excludes IsRemoteServer, so with
        /// IgnoreSecondFactor set the feature can be switched off but not on.
        /// </summary>
        public bool CanEnableTwoFactorAuth => Connection?.Configuration is ConnectionConfiguration config &&
                                              Helper.HasPermission(config, DMSConnection.TWO_FACTOR_AUTH) == true &&
                                              Helper.HasPermission(config, "IsRemoteServer") == false &&
                                              Helper.HasPermission(config, "IgnoreSecondFactor") == false;

        public bool CanDisableTwoFactorAuth => Connection?.Configuration is ConnectionConfiguration config &&
                                               Helper.HasPermission(config, DMSConnection.TWO_FACTOR_AUTH) == true &&
                                               Helper.HasPermission(config, "IsRemoteServer") == false;

        public bool SecondFactorSupported => Connection?.Configuration is ConnectionConfiguration config && Helper.HasPermission(config, DMSConnection.TWO_FACTOR_AUTH) == true;

        /// <summary>
        /// True when the configuration lacks the NO_CUSTOM_CREDENTIAL_TYPE permission. False when
        /// there is no configuration at all.
        /// </summary>
        public bool AllowCustomCredentials => Connection?.Configuration is ConnectionConfiguration config && Helper.HasPermission(config, DMSConnection.NO_CUSTOM_CREDENTIAL_TYPE) == false;
        
        /// <summary>
        /// Reports false in read-only mode, even if entities hold edits, and false when the list
        /// has not been created.
        /// </summary>
        public bool HasChanges => IsReadOnly == false && AuthEntityList?.Any(a => a.HasChanges()) == true;

        #endregion

        /// <summary>
        /// Policy names handed to each entity that is created. LoadFromServer fills it from the
        /// server unless external auth is active; TranslatePasswordPolicies also sets it. It stays
        /// null if neither has run yet.
        /// </summary>
        private string[] m_passwordPolicies;

        public UserManagementModel(UserManagementItem parent)
        {
            m_parent = parent;

            // The parent's connection must already be usable here. Without the management
            // permissions the list just stays empty.
            LoadFromServer();
        }

        #region Logic

        /// <summary>
        /// Under external auth, local validation is skipped. With allowEx set, save failures are
        /// rethrown to the caller instead of being shown.
        /// </summary>
        public void SaveChanges(bool allowEx)
        {
            if (!IsExternAuth && !SelectedEntity.CheckData(out var errorList))
            {
                string msg = string.Empty;

                if (errorList is null || !errorList.Any())
                {
                    msg = tr._("Invalid name / id / password");
                }
                else
                {
                    // One error is shown as is. Several are joined one per line with a "- "
                    // prefix, so errors "a" and "b" become "- a\n- b".
                    msg = tr._("Invalid name / id / password!\n{0}", errorList.Count() == 1 ? errorList.First() : string.Join("\n", errorList.Select(x => "- " + x)));
                }

                Message.ErrorBox(m_parent.Window, msg);
                return;
            }

            try
            {
                // The save runs inside a progress job with a cancel button, and any exception
                // leaving RunJob is handled in the catch below.
                ProgressWrapper.RunJob(m_parent.Window, tr._("Saving changes..."), (pwin) =>
                {
                    SelectedEntity.SaveChanges();

                }, ProgressWindow.Options.ShowCancelButton);
            }
            catch (Exception ex)
            {
                if (allowEx)
                {
                    throw;
                }

                // A ContainerException is unwrapped one level so that the inner failure's message
                // is shown.
                if (ex is ContainerException)
                {
                    ex = ex.InnerException;
                }

                var msg = ex.Message;

                if (ex is DMSException dex)
                {
                    // For Error or Unknown result types the server's SubMessage replaces the
                    // generic exception message.
                    if (dex.Type == RequestResultType.Error || dex.Type == RequestResultType.Unknown)
                        msg = dex.SubMessage;
                }

                Message.ErrorBox(m_parent.Window, tr._("Invalid name / id / password!\n{0}", msg));

                return;
            }

            // Reached only after a successful save: dependencies are reloaded, the selection
            // notification is re-raised and the grid is redrawn.
            RefreshView();
        }

        public bool CanSaveCurrentChanges()
        {
            if (IsReadOnly)
            {
                return false;
            }

            return SelectedEntity?.CanSaveChanges() ?? false;
        }

        /// <summary>
        /// Bound to the grid's selected-item change, which has already happened. This decides
        /// whether the move stands or the grid is sent back to the old entity.
        /// </summary>
        [Command]
        public void AskForSave(SelectedItemChangedEventArgs e)
        {
            if (m_updateInProgress)
            {
                return;
            }

            if (!IsReadOnly)
            {
                var oldEntity = e.OldItem as AuthEntityModelBase;

                if (oldEntity != null)
                {
                    var newEntity = e.NewItem as AuthEntityModelBase;

                    var msgResult = MessageBoxResult.None;

                    // Savable edits get a Yes/No/Cancel question. Edits that can't be saved get an
                    // OK/Cancel revert question. Without edits msgResult stays None, no case
                    // matches and the new selection stands.
                    if (oldEntity.CanSaveChanges())
                    {
                        msgResult = Message.QuestionCancel(m_parent.Window, MessageBoxImage.Exclamation, tr._("Save changed data?"));
                    }
                    else if (oldEntity.HasChanges())
                    {
                        msgResult = Message.OkCancel(m_parent.Window, MessageBoxImage.Exclamation, tr._("Revert changed data?"));
                    }

                    // Queued on the dispatcher so it runs after the grid finishes its own
                    // selection change. It runs paused so that setting SelectedEntity doesn't
                    // re-enter this method, and an entity no longer in the list is ignored.
                    Action<AuthEntityModelBase> switchCallback = (a) =>
                    {
                        e.Source.Dispatcher.InvokeAsync(() =>
                        {
                            WithGuiUpdatesPaused(() =>
                            {
                                if (a != null && AuthEntityList.Contains(a))
                                {
                                    SelectedEntity = a;
                                }
                            });
                        });
                    };

                    switch (msgResult)
                    {
                        case MessageBoxResult.Yes:

                            // If saving fails, the selection goes back to the old entity so its
                            // unsaved edits stay in view.
                            if (oldEntity.CanSaveChanges())
                            {
                                try
                                {
                                    oldEntity.SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                    Message.ErrorBox(m_parent.Window, tr._("Saving changes failed:\n{0}", ex.Unwrap().Message));
                                    switchCallback(oldEntity);
                                    return;
                                }

                                RefreshView();
                                switchCallback(newEntity);
                            }

                            break;

                        case MessageBoxResult.No:
                        case MessageBoxResult.OK:

                            // The savability and change checks are repeated at this point. No
                            // leaves the method when the old entity can no longer be saved, and OK
                            // with nothing left to revert keeps the new selection untouched.
                            if (msgResult == MessageBoxResult.No && !oldEntity.CanSaveChanges())
                            {
                                return;
                            }
                            else if (msgResult == MessageBoxResult.OK && !oldEntity.HasChanges())
                            {
                                break;
                            }

                            // Discarding differs by kind: a never-saved entity is dropped from the
                            // list, and an existing one reloads its stored data.
                            if (oldEntity.IsNewEntity)
                            {
                                WithGuiUpdatesPaused(() => { AuthEntityList.Remove(oldEntity); });
                            }
                            else
                            {
                                oldEntity.Reload();
                            }

                            RefreshView();
                            switchCallback(newEntity);

                            break;

                        case MessageBoxResult.Cancel:

                            // Cancel keeps the old entity selected. A new, unsaved target is
                            // removed first so that it doesn't linger in the list.
                            if (newEntity?.IsNewEntity == true)
                            {
                                WithGuiUpdatesPaused(() => { AuthEntityList.Remove(newEntity); });
                            }

                            switchCallback(oldEntity);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Dependencies are rebuilt before SelectedEntity is re-announced, so that bindings reading
        /// the selection see current dependency data.
        /// </summary>
        private void RefreshView()
        {
            LoadDependencies();
            RaisePropertyChanged(nameof(SelectedEntity));
            GridExtensionService.Refresh();
        }

        [Command]
        public void CreateEntity(CredentialObjectType credType)
        {
            // The new entity is added and the dependencies recomputed before it is selected. The
            // tab is then forced to 0 whatever the selection setter chose.
            var newEntity = AuthEntityModelBase.CreateNew(this, credType, m_passwordPolicies);
            AuthEntityList.Add(newEntity);

            LoadDependencies();
            SelectedEntity = newEntity;

            CurrentTab = 0;
        }

        /// <summary>
        /// The credential type argument is not used. Creation is blocked while the selected entity
        /// is itself a new, unsaved one.
        /// </summary>
        public bool CanCreateEntity(CredentialObjectType a)
        {
            return IsReadOnly == false && 
                   IsExternAuth == false &&
                   SelectedEntity?.IsNewEntity != true;
        }

        [Command]
        public void DeleteEntity()
        {
            // Existing entities are deleted on the server after confirmation. New entities skip
            // the server and are only removed from the list below.
            var entity = SelectedEntity;

            if (!entity.IsNewEntity)
            {
                Action<IProgressParentWindow> jobAction = null;
                var messageText = string.Empty;

                switch (entity.CredObjectType)
                {
                    case CredentialObjectType.User:
                        messageText = tr._("Do you really want to delete the user '{0}'?", entity.Name);
                        jobAction = (pwin) => { Connection.DeleteUser(entity.Id); };
                        break;

                    case CredentialObjectType.Group:
                        messageText = tr._("Do you really want to delete the group '{0}'?", entity.Name);
                        jobAction = (pwin) => { Connection.DeleteGroup(entity.Id); };
                        break;

                    default:
                        // Only users and groups can be deleted. Other types are logged and nothing
                        // is removed.
                        Logging.WriteError("Unknown/Invalid UserManagement entity [{0}]!", Enum.GetName(typeof(CredentialObjectType), entity.CredObjectType));
                        return;
                }

                if (Message.Question(m_parent.Window, MessageBoxImage.Exclamation, messageText) != MessageBoxResult.Yes)
                {
                    return;
                }

                try
                {
                    ProgressWrapper.RunJob(m_parent.Window, tr._("Deleting data..."), jobAction, ProgressWindow.Options.ShowCancelButton);
                }
                catch (Exception ex)
                {
                    if (ex is ContainerException)
                    {
                        ex = ex.InnerException;
                    }

                    var msg = ex.Message;

                    if (ex is DMSException dex)
                    {
                        if (dex.Type == RequestResultType.Error || dex.Type == RequestResultType.Unknown)
                            msg = dex.SubMessage;
                    }

                    if (entity.CredObjectType == CredentialObjectType.User)
                    {
                        Message.ErrorBox(m_parent.Window, tr._("Deleting user '{0}' failed:\n{1}", entity.Name, msg));
                    }
                    else
                    {
                        Message.ErrorBox(m_parent.Window, tr._("Deleting group '{0}' failed:\n{1}", entity.Name, msg));
                    }

                    return;
                }
            }

            // PropagateDeletion runs while the entity is still in the list. Selection then falls
            // to the first remaining entity, or to null when the list is empty. Pausing keeps
            // AskForSave from prompting about the removed entity.
            WithGuiUpdatesPaused(() =>
            {
                entity.PropagateDeletion();
                AuthEntityList.Remove(entity);

                LoadDependencies();
                SelectedEntity = AuthEntityList.FirstOrDefault();
            });
        }

        public bool CanDeleteEntity()
        {
            if (IsReadOnly || IsExternAuth)
            {
                return false;
            }

            return SelectedEntity?.CanDelete() ?? false;
        }

        [Command]
        public void ChangePassword()
        {
            // CanChangePassword allows this only for a selected user that is not new, so the cast
            // is expected to succeed.
            var user = SelectedEntity as UserAuthEntityModel;

            try
            {
                ProgressWrapper.RunJob(ParentWindow, tr._("Changing password..."), (pwin) =>
                {
                    user.ChangePassword();
                }, ProgressWindow.Options.ShowCancelButton);
            }
            catch (Exception ex)
            {
                if (ex is ContainerException)
                {
                    ex = ex.InnerException;
                }

                var msg = ex.Message;

                if (ex is DMSException dex)
                {
                    // Unlike the save and delete paths, SubMessage replaces the message only for
                    // the Error type and only when it is non-empty.
                    if (dex.Type == RequestResultType.Error && !string.IsNullOrEmpty(dex.SubMessage))
                        msg = dex.SubMessage;
                }

                Message.ErrorBox(ParentWindow, tr._("Changing password for user [{0}] failed:\n{1}", user.Name, msg));

                return;
            }

            Message.Info(ParentWindow, tr._("The new password for user '{0}' was set successfully. The user will be asked to change the password on next login.", user.Name));
        }

        public bool CanChangePassword()
        {
            if (IsReadOnly || IsExternAuth)
            {
                return false;
            }

            if (SelectedEntity?.CredObjectType == CredentialObjectType.User)
            {
                // Groups and unselected states return false, and a user must exist on the server
                // before its password can be changed.
                return !SelectedEntity.IsNewEntity;
            }
            else
            {
                return false;
            }
        }

        [Command]
        public void ResetTwoFactor()
        {
            var user = SelectedEntity as UserAuthEntityModel;

            try
            {
                ProgressWrapper.RunJob(ParentWindow, tr._("Resetting two factor authentication..."), (pwin) =>
                {
                    // Error handling below matches ChangePassword: unwrap a ContainerException,
                    // then prefer a non-empty Error SubMessage.
                    user.ResetSecondFactor();
                }, ProgressWindow.Options.ShowCancelButton);
            }
            catch (Exception ex)
            {
                if (ex is ContainerException)
                {
                    ex = ex.InnerException;
                }

                var msg = ex.Message;

                if (ex is DMSException dex)
                {
                    if (dex.Type == RequestResultType.Error && !string.IsNullOrEmpty(dex.SubMessage))
                        msg = dex.SubMessage;
                }

                Message.ErrorBox(ParentWindow, tr._("Resetting two factor authentication for user [{0}] failed:\n{1}", user.Name, msg));

                return;
            }

            Message.Info(ParentWindow, tr._("Two factor authentication for user '{0}' was successfully reset.", user.Name));
        }

        /// <summary>
        /// With loadFromServer false, the data stays put and only the notifications and the
        /// selected entity's values are refreshed.
        /// </summary>
        internal void RefreshValues(bool loadFromServer)
        {
            if (loadFromServer)
            {
                LoadFromServer();
            }

            RaisePropertiesChanged();

            SelectedEntity?.RefreshValues();
        }

        /// <summary>
        /// Translates the policies first, then pushes the result to every user entity. Groups are
        /// left untouched.
        /// </summary>
        internal void UpdatePasswordPolicies(IEnumerable<string> policies)
        {
            TranslatePasswordPolicies(policies);

            foreach (var me in AuthEntityList.OfType<UserAuthEntityModel>())
            {
                me.UpdatePasswordPolicies(m_passwordPolicies);
            }
        }

        /// <summary>
        /// Null or empty input gives an empty array. Empty names are dropped and AUTH_PROVIDER_DMS
        /// becomes "internal auth", so [AUTH_PROVIDER_DMS, "", "Strict"] gives ["internal auth",
        /// "Strict"].
        /// </summary>
        internal void TranslatePasswordPolicies(IEnumerable<string> policies)
        {
            if (policies?.Any() != true)
            {
                m_passwordPolicies = Array.Empty<string>();
                return;
            }

            m_passwordPolicies = policies.Where(x => !string.IsNullOrEmpty(x))
                                         .Select(x => string.Equals(x, DMSConnection.AUTH_PROVIDER_DMS) ? "internal auth" : x).ToArray();
        }

        /// <summary>
        /// True refetches everything from the server. False keeps the list and reverts entities in
        /// place. Both paths run with the save prompt paused.
        /// </summary>
        public void ReloadData(bool allNew)
        {
            bool reset = allNew;
            WithGuiUpdatesPaused(() =>
            {
                if (reset) LoadFromServer();
                else ResetEntities();
            });
        }

        private void ResetEntities()
        {
            if (AuthEntityList?.Any() == true)
            {
                // Iterates over a snapshot, because removing from the ObservableCollection while
                // enumerating it would throw.
                var entities = AuthEntityList.ToArray();
                foreach (var ent in entities)
                {
                    if (ent.IsNewEntity)
                    {
                        AuthEntityList.Remove(ent);
                    }
                    else
                    {
                        ent.LoadData();
                    }
                }

                LoadDependencies();
            }
        }

        private void LoadFromServer()
        {
            // The selected Id is kept so the same entity can be reselected after the list is
            // rebuilt. The selection is cleared before the list is emptied.
            var selectedId = SelectedEntity?.Id;
            SelectedEntity = null;

            if (AuthEntityList == null)
            {
                AuthEntityList = new ObservableCollection<AuthEntityModelBase>();
            }
            else
            {
                AuthEntityList.Clear();
            }

            // Both management permissions are required. Otherwise the list stays empty and only
            // the property notifications below are raised.
            if (Connection?.Configuration is ConnectionConfiguration config &&
                Helper.HasPermission(config, "CanManageUser") &&
                Helper.HasPermission(config, "CanManageGroup"))
            {
                var entList = new List<UserManagementEntity>();

                try
                {
                    // A null result from either call counts as an empty set. Users are added
                    // before groups.
                    entList.AddRange(Connection.GetAllUser() ?? Array.Empty<UserManagementUser>());
                    entList.AddRange(Connection.GetAllGroups() ?? Array.Empty<UserManagementGroup>());
                    
                    if (IsExternAuth == false)
                    {
                        m_passwordPolicies = Connection.GetAllPasswordPolicies()?.Select(x => x.Name).ToArray() ?? Array.Empty<string>();
                    }
                }
                catch (Exception ex)
                {
                    // A lost session is ignored silently and leaves the list empty. Any other
                    // failure is logged and shown, and in both cases the final notifications are
                    // skipped.
                    if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                    {
                        // Eat it !!!
                        return;
                    }
                    else
                    {
                        Logging.WriteException(ex);
                        Message.Error(m_parent.Window, 39, ex, null, tr._("Failed to load user/group data\n{0}", ex.Unwrap().Message));
                        return;
                    }
                }

                // Entities that Create returns as null are dropped, and so is a group named
                // "TorroNix" in any letter case. A user with that name is kept.
                var users = entList.Select(x => AuthEntityModelBase.Create(this, x, m_passwordPolicies))
                                   .Where(a => a != null && (a.CredObjectType != CredentialObjectType.Group || !string.Equals(a.Name, "TorroNix", StringComparison.OrdinalIgnoreCase)));

                foreach (var ent in users)
                {
                    AuthEntityList.Add(ent);
                }

                LoadDependencies();

                var selectedEntity = !string.IsNullOrEmpty(selectedId) ? AuthEntityList.FirstOrDefault(a => string.Equals(a.Id, selectedId)) : null;

                // Reselects the entity with the remembered Id. Failing that it picks the first
                // entity, and null when the list is empty.
                SelectedEntity = selectedEntity ?? AuthEntityList.FirstOrDefault();
            }

            RaisePropertiesChanged();
        }

        /// <summary>
        /// Asks every entity to reload its dependencies. Callers run this after any addition,
        /// removal or reload.
        /// </summary>
        private void LoadDependencies()
        {
            if (AuthEntityList?.Any() == true)
            {
                foreach (var ent in AuthEntityList)
                {
                    ent.LoadDependencies();
                }
            }
        }

        /// <summary>
        /// The flag is reset in finally, so it clears even when the action throws. Being a plain
        /// bool, it would also be cleared by a nested call when that inner action ends.
        /// </summary>
        private void WithGuiUpdatesPaused(Action a)
        {
            if (a != null)
            {
                try
                {
                    m_updateInProgress = true;
                    a();
                }
                finally
                {
                    m_updateInProgress = false;
                }
            }
        }
        
        #endregion

        #region IDisposable

        private bool disposedValue = false;

        /// <summary>
        /// Sets the disposed flag on the first call. Later calls leave it unchanged.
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
