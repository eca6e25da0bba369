/*
 * Presents the applications known to a BAF connection as a list of editable models and drives
 * start, stop, enable, disable, uninstall, delete, reset, install, save and revert actions on the
 * selected one. Refresh fetches the application list asynchronously and SyncApplications
 * reconciles it into the bound collection by id, normally on the UI thread through the helper
 * service. Server notifications on the DMS connection trigger debounced refreshes through two
 * one-shot timers. Each Can method gates its command, while UpdateButtons recomputes the Show
 * flags whenever the selection or the list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Input;

using MelnoTec;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.BAF.Models;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration
{
    internal class ApplicationsManagerModel
        : ViewModelBase
        , IDisposable
    {

        #region Constructors

        /// <summary>
        /// Builds the empty collection before calling Refresh, because the asynchronous sync writes
        /// into it. The notification handler is attached through WeakEventManager, so the
        /// connection does not keep this model alive; Dispose removes it again.
        /// </summary>
        public ApplicationsManagerModel(ConfCache cache)

        {
            this.Cache = cache;

            // The collection is created once and never replaced; it is also the lock object shared
            // by SyncApplications and PermissionsRefresh.
            this.Applications = new ObservableCollection<ManagerApplicationModel>();

            // load apps
            Refresh();

            // events
            WeakEventManager<MelnoTec.DMS.ClientPlugin.Base.MelveVoConnection,
                MelnoTec.DMS.App.Connect.CustomNotificationEventArgs>.AddHandler(this.Cache.Addon.DMSConnection,
                "CustomNotification", DMSConnection_CustomNotification);
        }

        /// <summary>
        /// Debounce timers for the two notification kinds. A non-null field means a refresh is
        /// already scheduled, and the field is only read or written under lock(this).
        /// </summary>
        Timer m_refreshTimer;
        Timer m_permRefreshTimer;
        /// <summary>
        /// Only notifications whose Source is "APPS" are handled. "REFRESH" reloads the list;
        /// "PERMREFRESH" reloads it and then updates the credentials of every model.
        /// </summary>
        private void DMSConnection_CustomNotification(object sender, MelnoTec.DMS.App.Connect.CustomNotificationEventArgs e)
        {
            // DMS tells us something changed...

            if (e.Source == "APPS" && e.Name == "REFRESH")
            {
                // Let's wait half a second. Perhaps multiple changes will happen at the same time.
                lock (this)
                {
                    // The timer fires once, 500 ms after the first notification, because its
                    // period is Timeout.Infinite. Further notifications in that window find the
                    // field set and are absorbed. For example, three REFRESH events within 200 ms
                    // lead to a single Refresh call.
                    if (m_refreshTimer == null)
                        m_refreshTimer = new Timer(_ =>
                        {
                            // The field is cleared before Refresh runs, so a notification arriving
                            // during or after the reload schedules a new timer instead of being
                            // dropped.
                            lock (this)
                            {
                                m_refreshTimer?.Dispose();
                                m_refreshTimer = null;
                            }
                            Refresh();
                        }, null, 500, Timeout.Infinite);
                }
            }
            // Update of permissions
            if (e.Source == "APPS" && e.Name == "PERMREFRESH")
            {
                // Let's wait half a second. Perhaps multiple changes will happen at the same time.
                lock (this)
                {
                    if (m_permRefreshTimer == null)
                        m_permRefreshTimer = new Timer(_ =>
                        {
                            lock (this)
                            {
                                m_permRefreshTimer?.Dispose();
                                m_permRefreshTimer = null;
                            }
                            // Refresh only starts an asynchronous load and returns, so
                            // PermissionsRefresh runs against the models already in the
                            // collection, not against the reloaded list.
                            Refresh();
                            PermissionsRefresh();
                        }, null, 500, Timeout.Infinite);
                }
            }

        }

        #endregion

        #region Properties

        public ConfCache Cache
        {
            get;
        }

        /// <summary>
        /// Resolved through the DevExpress service container on every access. It can be null when
        /// no ISMEHelperService is registered, for example after Detach has cleared the container,
        /// and Refresh checks for that case.
        /// </summary>
        internal ISMEHelperService HelperService =>
            this.GetService<ISMEHelperService>();


        public ObservableCollection<ManagerApplicationModel> Applications
        {
            get;
        }

        /// <summary>
        /// Clears every registered service, so later UI marshalling in Refresh falls back to
        /// running the sync on the continuation thread.
        /// </summary>
        public void Detach()
        {
            this.ServiceContainer?.Clear();
        }

        public ManagerApplicationModel SelectedApplication
        {
            get => GetValue<ManagerApplicationModel>();
            // SetValue returns true only when the value actually changes, so UpdateButtons runs
            // once per real change of selection.
            set
            {
                if (SetValue(value))
                {
                    this.UpdateButtons();
                }
            }
        }


        public bool IsEditable
        {
            get => GetValue<bool>();
            // Each model is told about the change so it can update its own editability state, and
            // only when the flag really flips.
            set
            {
                if (SetValue(value))
                {
                    foreach (var app in this.Applications) app.EditableChanged();
                }
            }
        }

        /// <summary>
        /// Starts the load and returns immediately; the result is applied in a continuation. On
        /// failure the exception is logged and the collection keeps its previous contents. The
        /// callers in this class rely on that fire-and-forget behaviour, as it never blocks the UI.
        /// </summary>
        public void Refresh()
        {
            Cache.Addon.BAFConnection.GetApplications().ContinueWith(x =>
            {
                if (x.IsFaulted)
                {
                    Logging.WriteException(x.Exception);
                    return;
                }
                // Prefers the helper service's InvokeAsync so the ObservableCollection is changed
                // on the UI thread. Without the service, the sync runs on the continuation's
                // thread under the collection lock.
                if (HelperService != null)
                {
                    // prefers ui execution 
                    HelperService.InvokeAsync(() =>
                    {
                        SyncApplications(x.Result);
                    });
                }
                else
                {
                    SyncApplications(x.Result);
                }
            });
        }

        /// <summary>
        /// Copies the collection under its lock so that UpdateCredentials runs outside the lock and
        /// is unaffected if SyncApplications adds or removes models meanwhile.
        /// </summary>
        public void PermissionsRefresh()
        {
            ManagerApplicationModel[] apps;
            lock (this.Applications)
            {
                apps = this.Applications.ToArray();
            }
            foreach (ManagerApplicationModel app in apps)
            {
                app.UpdateCredentials();
            }
        }

        /// <summary>
        /// Reconciles by Guid. For example, existing ids {A, B} and incoming {B, C}: C is not in
        /// the set, so a new model is added. B is found and updated in place, then removed from the
        /// set. A stays in the set and is removed from the collection afterwards. An empty input
        /// therefore empties the collection.
        /// </summary>
        private void SyncApplications(BAFApplication[] apps)
        {
            lock (this.Applications)
            {
                // Get list of existing ids
                var idSet = new HashSet<Guid>(Applications.Select(a => a.Id));

                // sync
                foreach (var app in apps)
                {
                    // Ids are added to neither the set nor the existing list when a new model is
                    // created, so an id that appears twice in the input is matched twice.
                    if (!idSet.Contains(app.Id))
                    {
                        Applications.Add(new ManagerApplicationModel(this, app));
                    }
                    else
                    {
                        // Updating the existing model in place keeps its object identity, so a
                        // SelectedApplication that is still present stays selected.
                        Applications.First(a => a.Id == app.Id).Update(app);
                        idSet.Remove(app.Id);
                    }
                }

                foreach (var id in idSet)
                {
                    // The selection is cleared before its model is removed, so UpdateButtons never
                    // reads a model that is no longer in the list.
                    if (SelectedApplication?.Id == id)
                    {
                        SelectedApplication = null;
                    }
                    Applications.Remove(Applications.First(a => a.Id == id));
                }

                // Runs even when nothing changed, because the selected model's state or installed
                // flag may have been changed by Update.
                UpdateButtons();
            }
        }


        /// <summary>
        /// Sets visibility from the selection's state alone, while the Can methods decide
        /// enablement and also check IsEditable and UNKNOWN. Example: installed, RUNNING, not
        /// disabled, not distributed gives Stop, Disable and Uninstall shown and Start, Enable,
        /// Reset and Delete hidden.
        /// </summary>
        private void UpdateButtons()
        {
            if (this.SelectedApplication != null)
            {
                if (SelectedApplication.IsInstalled)
                {
                    ShowStart = SelectedApplication.Application.State == ProcessState.STOPPED 
                        || SelectedApplication.Application.State == ProcessState.STOPPING 
                        || SelectedApplication.Application.State == ProcessState.ERROR;

                    ShowEnable = SelectedApplication.Application.Disabled;

                    // Stop is shown for every installed state that does not show Start, including
                    // STARTING, RUNNING and UNKNOWN.
                    ShowStop = !ShowStart;

                    ShowDisable = !ShowEnable;

                    // Distributed applications are removed through Reset instead of Uninstall,
                    // matching CanResetApplication and CanUninstallApplication.
                    if (SelectedApplication.IsDistributed)
                    {
                        ShowReset = true;
                        ShowUninstall = false;
                    }
                    else
                    {
                        ShowUninstall = true;
                        ShowReset = false;
                    }
                    ShowDelete = false;

                }
                else
                {
                    // An application that is not installed can only be deleted, so every other
                    // action is hidden.
                    ShowStart = false;
                    ShowStop = false;
                    ShowEnable = false;
                    ShowDisable = false;
                    ShowUninstall = false;
                    ShowReset = false;
                    ShowDelete = true;
                }
            }
            else
            {
                ShowStart = false;
                ShowStop = false;
                ShowEnable = false;
                ShowDisable = false;
                ShowUninstall = false;
                ShowReset = false;
                ShowDelete = false;
            }
            // Asks WPF to re-query CanExecute of all commands, so buttons pick up the new state
            // right away and not on the next input event.
            CommandManager.InvalidateRequerySuggested();
        }


        public bool ShowStart
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool ShowStop
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool ShowEnable
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool ShowDisable
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool ShowUninstall
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool ShowReset
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool ShowDelete
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        #endregion

        #region Operations
        /// <summary>
        /// The DevExpress view model pairs this with the [Command] method StartApplication by the
        /// Can prefix convention. Start is allowed from STOPPED, STOPPING and ERROR, only when
        /// editing is on and the application is installed and not in UNKNOWN state.
        /// </summary>
        public bool CanStartApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }

            if (SelectedApplication == null)
            {
                return false;
            }
            if (SelectedApplication.Application.State == ProcessState.UNKNOWN)
            {
                return false;
            }
            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            if (SelectedApplication.Application.State == ProcessState.STOPPED
                || SelectedApplication.Application.State == ProcessState.STOPPING
                || SelectedApplication.Application.State == ProcessState.ERROR)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The continuation refreshes first and then waits on the original task, so the list is
        /// reloaded whether or not the start succeeded, and a failure is rethrown as the
        /// continuation's fault.
        /// </summary>
        [Command()]
        public void StartApplication()
        {
            try
            {
                WaitWindow.Show(
                    tr._("Start Application..."),
                    this.Cache.Addon.BAFConnection.StartApplication(this.SelectedApplication.Id).ContinueWith(t =>
                   {
                       this.Refresh();
                       t.Wait();
                   })
                   , this.HelperService);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.Show(tr._("Application could not be started: {0}", ex.Message),
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stopping is allowed only from RUNNING or STARTING. STOPPING and ERROR fall through to
        /// false.
        /// </summary>
        public bool CanStopApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }

            if (SelectedApplication == null)
            {
                return false;
            }
            if (SelectedApplication.Application.State == ProcessState.UNKNOWN)
            {
                return false;
            }
            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            if (SelectedApplication.Application.State == ProcessState.RUNNING
                || SelectedApplication.Application.State == ProcessState.STARTING)
            {
                return true;
            }

            return false;
        }

        [Command()]
        public void StopApplication()
        {
            try
            {
                // Same pattern as StartApplication: the list is refreshed after the server call
                // completes, and then any fault of that call is surfaced.
                WaitWindow.Show(
                    tr._("Stop Application..."),
                    this.Cache.Addon.BAFConnection.StopApplication(this.SelectedApplication.Id).ContinueWith(t =>
                    {
                        this.Refresh();
                        t.Wait();
                    })
                   , this.HelperService);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.Show(tr._("Application could not be stopped: {0}", ex.Message),
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the Disabled flag itself once the common checks pass, so it is always the
        /// opposite of CanDisableApplication for an installed application in a known state.
        /// </summary>
        public bool CanEnableApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }

            if (SelectedApplication == null)
            {
                return false;
            }

            if (SelectedApplication.Application.State == ProcessState.UNKNOWN)
            {
                return false;
            }

            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            return SelectedApplication.Application.Disabled;
        }

        [Command()]
        public void EnableApplication()
        {
            try
            {
                // The wait message tells the user that enabling also starts the application; the
                // list is refreshed afterwards to show the resulting state.
                WaitWindow.Show(
                    tr._("Enable Application (starts automatically)..."),
                    this.Cache.Addon.BAFConnection.EnableApplication(this.SelectedApplication.Id).ContinueWith(t =>
                    {
                        this.Refresh();
                        t.Wait();
                    })
                   , this.HelperService);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.Show(tr._("Application could not be be enabled: {0}", ex.Message),
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool CanDisableApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }

            if (SelectedApplication == null)
            {
                return false;
            }
            if (SelectedApplication.Application.State == ProcessState.UNKNOWN)
            {
                return false;
            }
            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            // Mirrors CanEnableApplication; it is true only for an installed, known-state
            // application that is currently enabled.
            return !SelectedApplication.Application.Disabled;
        }

        [Command()]
        public void DisableApplication()
        {
            try
            {
                // Disabling is a single server call that also stops the application; Refresh in
                // the continuation shows the new state.
                WaitWindow.Show(
                    tr._("Disable Application (stops immediately)..."),
                    this.Cache.Addon.BAFConnection.DisableApplication(this.SelectedApplication.Id).ContinueWith(t =>
                    {
                        this.Refresh();
                        t.Wait();
                    })
                   , this.HelperService);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.Show(tr._("Application could not be be disabled: {0}", ex.Message),
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Installing needs no selection, only edit mode.
        /// </summary>
        public bool CanInstallApplication()
        {
            return this.IsEditable;
        }

        [Command()]
        public void InstallApplication()
        {
            // The dialog gets its own model built from the add-on, not this model; HostDialog
            // shows it through the helper service.
            var dialog = new ImportDialog();
            var ctx = new ImportDialogModel(this.Cache.Addon);
            dialog.DataContext = ctx;
            HelperService.HostDialog(dialog);
        }

        /// <summary>
        /// Uninstall needs an installed, non-distributed application that is STOPPED, UNKNOWN or
        /// ERROR, is not connected and reports CanDelete. Distributed ones go through Reset.
        /// </summary>
        public bool CanUninstallApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }
            if (SelectedApplication == null)
            {
                return false;
            }

            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            if (SelectedApplication.IsDistributed)
            {
                // must be reset
                return false;
            }

            if (SelectedApplication.Application.State != ProcessState.STOPPED
                && SelectedApplication.Application.State != ProcessState.UNKNOWN
                && SelectedApplication.Application.State != ProcessState.ERROR)
            {
                return false;
            }

            if (SelectedApplication.Application.Connected)
            {
                return false;
            }
            if (!SelectedApplication.Application.CanDelete)
            {
                return false;
            }

            return true;
        }

        [Command()]
        public void UninstallApplication()
        {
            // The prompt uses the display name, and any answer other than Yes returns before the
            // try block, so declining does not trigger a Refresh.
            var msg = tr._("Uninstall application {0} ?",
                          SelectedApplication.DisplayName);

            if (HelperService.ShowMessage(msg, "Question", System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.None) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                ProgressWrapper.RunJob(HelperService,
                    tr._("Uninstallation in progress..."),
                    (progress) =>
                    {
                        // The connection call returns a task that raises Progress events; each
                        // event is forwarded to the progress window as a percentage and status
                        // text.
                        var t = this.Cache.Addon.BAFConnection.DeleteApplication(SelectedApplication.Id);

                        t.Progress += (a, e) =>
                        {
                            progress.Progress.Status(e.Progress, e.Status);
                        };

                        // Blocks the job delegate until the server operation finishes, so RunJob
                        // sees its completion or failure. A failure arrives wrapped, hence Unwrap
                        // when building the message.
                        Task.Run(async () =>
                        {
                            await t;
                        }).Wait();

                    }, ProgressWindow.Options.UserCanCancel);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.ShowMessage(tr._("Uninstallation failed: ") +
                    ex.Unwrap().Message,
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            finally
            {
                Refresh();
            }


        }


        /// <summary>
        /// Delete applies only to applications that are not installed, so it is exclusive with
        /// Uninstall and Reset; the connected and CanDelete checks still apply.
        /// </summary>
        public bool CanDeleteApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }
            if (SelectedApplication == null)
            {
                return false;
            }

            if (SelectedApplication.IsInstalled)
            {
                return false;
            }

            if (SelectedApplication.Application.Connected)
            {
                return false;
            }
            if (!SelectedApplication.Application.CanDelete)
            {
                return false;
            }

            return true;
        }

        [Command()]
        public void DeleteApplication()
        {
            var msg = tr._("Delete application {0} ?",
                          SelectedApplication.DisplayName);

            if (HelperService.ShowMessage(msg, "Question", System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.None) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                ProgressWrapper.RunJob(HelperService,
                    tr._("Deletion in progress..."),
                    (progress) =>
                    {
                        // Same progress forwarding and blocking wait as the uninstall job.
                        var t = this.Cache.Addon.BAFConnection.DeleteApplication(SelectedApplication.Id);

                        t.Progress += (a, e) =>
                        {
                            progress.Progress.Status(e.Progress, e.Status);
                        };

                        Task.Run(async () =>
                        {
                            await t;
                        }).Wait();
                    }, ProgressWindow.Options.UserCanCancel);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.ShowMessage(tr._("Deletion failed: ") +
                    ex.Unwrap().Message,
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            finally
            {
                Refresh();
            }
        }


        /// <summary>
        /// Reset mirrors CanUninstallApplication except that the application must be distributed.
        /// One of the two is therefore possible for a given installed application, never both.
        /// </summary>
        public bool CanResetApplication()
        {
            if (!this.IsEditable)
            {
                return false;
            }
            if (SelectedApplication == null)
            {
                return false;
            }

            if (!SelectedApplication.IsInstalled)
            {
                return false;
            }

            if (!SelectedApplication.IsDistributed)
            {
                return false;
            }

            if (SelectedApplication.Application.State != ProcessState.STOPPED
                && SelectedApplication.Application.State != ProcessState.UNKNOWN
                && SelectedApplication.Application.State != ProcessState.ERROR)
            {
                return false;
            }

            if (SelectedApplication.Application.Connected)
            {
                return false;
            }
            if (!SelectedApplication.Application.CanDelete)
            {
                return false;
            }

            return true;
        }

        [Command()]
        public void ResetApplication()
        {
            var msg = tr._("Reset application {0} ?",
                          SelectedApplication.DisplayName);

            if (HelperService.ShowMessage(msg, "Question", System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.None) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                ProgressWrapper.RunJob(HelperService,
                    tr._("Reset in progress..."),
                    (progress) =>
                    {
                        // The job forwards progress and waits for completion like the uninstall
                        // job, and errors are reported the same way.
                        var t = this.Cache.Addon.BAFConnection.DeleteApplication(SelectedApplication.Id);

                        t.Progress += (a, e) =>
                        {
                            progress.Progress.Status(e.Progress, e.Status);
                        };

                        Task.Run(async () =>
                        {
                            await t;
                        }).Wait();

                    }, ProgressWindow.Options.UserCanCancel);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.ShowMessage(tr._("Deletion failed: ") +
                    ex.Unwrap().Message,
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            finally
            {
                Refresh();
            }
        }


        /// <summary>
        /// Only the notification subscription is undone here; it must use the same connection
        /// instance as the constructor.
        /// </summary>
        public void Dispose()
        {
            WeakEventManager<MelnoTec.DMS.ClientPlugin.Base.MelveVoConnection,
            MelnoTec.DMS.App.Connect.CustomNotificationEventArgs>.RemoveHandler(this.Cache.Addon.DMSConnection,
            "CustomNotification", DMSConnection_CustomNotification);
        }

        /// <summary>
        /// True as soon as one model reports changes. It is computed on each read and is not raised
        /// as a property change.
        /// </summary>
        public bool HasChanges => this.Applications.Any(a=> a.HasChanges);

        /// <summary>
        /// Saving is allowed only when every model can be saved; an empty collection yields true.
        /// </summary>
        public bool CanSave => this.Applications.All(a => a.CanSave);

        /// <summary>
        /// Models are saved one after another inside a single background task, so one failure stops
        /// the remaining saves. The wait window is shown without a hosting window. Refresh in
        /// finally reloads server state after success or failure.
        /// </summary>
        public void Save()
        {
            try
            {
                WaitWindow.Show(new Common.WPF.Models.WaitWindowStatus()
                {
                    WaitMessage = tr._("Applications are saved...")
                }, Task.Run(async () =>
                {
                    foreach (var app in this.Applications)
                    {
                        await app.Save();
                    }
                }), (IHostingWindow)null);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                this.HelperService.ShowMessage(tr._("Applications could not be be saved: ") +
                    ex.Unwrap().Message,
                    tr._("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            finally
            {
                Refresh();
            }
        }

        /// <summary>
        /// Each model reverts its own pending edits; no server call or Refresh is made.
        /// </summary>
        public void Revert()
        {
            foreach (var app in this.Applications)
            {
                app.Revert();
            }
        }

        #endregion
    }
}
