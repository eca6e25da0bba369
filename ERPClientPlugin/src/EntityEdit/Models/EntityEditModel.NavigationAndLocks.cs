/*
 * Manages the dialog result and sizing, steps a single-entity editor to its next or previous
 * entity, and takes and releases the entity locks that guard editing. Navigation first asks to
 * save, then finds the neighbor through the entity container or by a stored id from the ERP
 * connection. A background task then releases the old locks, switches the reference path if
 * needed, swaps Entities and locks the new entity. Fields are refreshed with notifications and
 * preview updates suppressed, and the preview is rebuilt. m_createdLock holds the ids this model
 * locked itself, so only those are released.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Native;
using Microsoft.Win32;
using NGettext;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Controls;
using Validator = System.Windows.Controls.Validation;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    using Connection = MelnoTec.DMS.App.Connect.Connection;
    internal partial class EntityEditModel : ViewModelBase, IDialogModel, IDisposable
    {
        private const string ComponentName = "ERP";

        public bool? DialogResult
        {
            get
            {
                return m_dialogResult;
            }
            set
            {
                // The value is stored before the window closes, so anything reading DialogResult
                // during the close sees the new value.
                m_dialogResult = value;
                if (HasDialogGUI)
                {
                    HelperService?.CloseWindow();
                }
            }
        }

        public double DialogWidth { get { return GetValue<double>(); } set { SetValue<double>(value); } }
        public double MinDialogWidth { get { return GetValue<double>(); } private set { SetValue<double>(value); } }
        public IWindowSurrogate? EmbeddedDialog { get; set; }
        public int RefPath { get { return m_refPath; } }
        /// <summary>
        /// A null container also counts as root, because null != true.
        /// </summary>
        public bool IsRootModel { get { return EntityContainer?.IsChildContainer != true; } }
        public bool HasSaved { get; private set; }
        public bool MultiEdit { get { return Entities.Length > 1; } }

        /// <summary>
        /// Null or empty text is returned unchanged. Without a catalog the arguments are only
        /// formatted with Culture. With one, the lookup is scoped to the dialog's translation
        /// context.
        /// </summary>
        public string Translate(string text, params object[] args)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (TranslationCatalog == null)
            {
                return string.Format(Culture, text, args);
            }

            return TranslationCatalog.GetParticularString(DialogConfig.TranslationContext, text, args);
        }

        private async Task<ERPEntity?> MoveInternal(bool foreward)
        {
            // The container is used only for a single entity that may navigate. If it has no
            // neighbor in that direction, the code falls through to the stored neighbor ids.
            if (Entities.Length == 1 && CanNavigate())
            {
                if (foreward && EntityContainer?.HasNextEntity == true)
                {
                    return EntityContainer.MoveToNextEntity();
                }
                else if (!foreward && EntityContainer?.HasPrevEntity == true)
                {
                    return EntityContainer.MoveToPrevEntity();
                }
            }

            if (foreward && m_nextEntityId.HasValue)
            {
                return await GetEntity(m_nextEntityId);
            }
            else if (!foreward && m_prevEntityId.HasValue)
            {
                return await GetEntity(m_prevEntityId);
            }
            else
            {
                // The warning is logged only when neither path yields a neighbor, and null is
                // returned.
                Logging.WriteWarn("No neigbor entities exists for {0} operation", foreward ? "next" : "previous");
            }

            return null;
        }

        private async Task<ERPEntity?> GetEntity(int? id)
        {
            // id.Value throws when id is null, so callers check HasValue first. The query runs off
            // the calling thread and yields the first match or null.
            return (await Task.Run(() => Addon.ERPConnection.GetEntities(m_refPath, id.Value))).FirstOrDefault();
        }

        /// <summary>
        /// As an async void method, nothing can reach the caller, so every failure is handled in
        /// the catch below.
        /// </summary>
        private async void Move(bool foreward)
        {
            try
            {
                // Returns without any change if the user cancels the save prompt.
                if (!AskForSave()) return;

                Helper.ResetTimers(true);
                Helper.Checkpoint("Moving to neighbor", ComponentName, 2996, this.GetType().FullName);

                // Cancels a pending delayed preview initialization so it cannot run against the
                // entity being left.
                m_previewInitQueue.RemoveDelayedExecute();

                ERPEntity? entityToShow = await MoveInternal(foreward);

                if (entityToShow == null)
                {
                    throw new Exception(tr._("Fehler beim Laden des nachfolgenden Eintrags"));
                }

                Helper.Checkpoint("Moving to neighbor", ComponentName, 3003, this.GetType().FullName);
                // The neighbor may belong to a different reference path. Without one it cannot be
                // displayed, so this case is also reported as an error.
                int? newRefId = EntityContainer.GetActionRef(entityToShow);

                if (!newRefId.HasValue)
                {
                    throw new Exception(tr._("Konnte Anzeigeinformationen zu Eintrag nicht finden."));
                }

                Task task = Task.Run(() =>
                {
                    Helper.Checkpoint("Moving to neighbor", ComponentName, 3010, this.GetType().FullName);
                    // Neue ERP-Locks setzen
                    ReleaseLocks();
                    // Both releases must run before SwitchViewMode, because ReleaseEntityLock uses
                    // m_refPath and would otherwise release under the new path.
                    ReleaseEntityLock();
                    Helper.Checkpoint("Moving to neighbor", ComponentName, 3013, this.GetType().FullName);
                    if (newRefId.Value != m_refPath)
                    {
                        SwitchViewMode(newRefId.Value, false);
                    }
                    Helper.Checkpoint("Moving to neighbor", ComponentName, 3016, this.GetType().FullName);

                    Entities = new ERPEntity[] { entityToShow };

                    // Runs after Entities and m_refPath are updated, so the lock covers the new
                    // entity under its own path.
                    AcquireEntityLock(false);
                    Helper.Checkpoint("Moving to neighbor", ComponentName, 3019, this.GetType().FullName);
                });

                WaitWindow.Show(tr._("Navigiere zu den nachfolgenden Eintrag"), task, HelperService);

                // Fields are set in bulk without notifications, and m_noUpdatePreview keeps field
                // changes from triggering preview refreshes in this pass.
                SurpressChangeNotifications = true;
                try
                {
                    m_noUpdatePreview = true;
                    UpdateFields(false, false);
                    ClearNeighborEntities();
                }
                finally
                {
                    m_noUpdatePreview = false;
                }
                SurpressChangeNotifications = false;

                //Nach dem erstellen werden die Felder effizienter ohne notifications gesetzt, dann sollte es nach dem Umstellen wieder an sein
                //In diesem durchgang soll kein vorschau update nach dem umstellen der felder vorgenommen werden, hierzu werden über verschiedene Wege zunähst die vorschau aktualisierungen und der Trigger in den Skripten unterbunden

                Helper.Checkpoint("Moving to neighbor", ComponentName, 3035, this.GetType().FullName);
                CreatePreviewModels();
                ResetPreview();
                ContentUpdated?.Invoke(this, EventArgs.Empty);
                // Individual preview information is initialized only after 2000 ms. Because of the
                // RemoveDelayedExecute call above, a quick second move cancels it.
                m_previewInitQueue.DelayedExecute(2000, () => InitPreview(true));
                //Nach 2s wird der trigger für die individuellen vorschauinformationen wieder zugelassen dazu wird das queue objekt und dessen eigenshaften genruzt.
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBoxService?.ShowMessage(ex.Unwrap().Message, tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
                // On failure the preview is still initialized, but with false instead of the
                // delayed true used on success.
                InitPreview(false);
            }

            Helper.Checkpoint("Moving to neighbor", ComponentName, 3047, this.GetType().FullName);
            Helper.LogMessageQueue();
        }

        private void AcquireEntityLock(bool afterSave)
        {
            AcquireEntityLock(Entities, afterSave, m_refPath);
        }

        /// <summary>
        /// EntityOwnLock is reset on every call. NoEntityLock ends true whenever no lock is held
        /// for editing, except in create mode before the first save.
        /// </summary>
        private void AcquireEntityLock(ERPEntity[] entities, bool afterSave, int refPath)
        {
            EntityOwnLock = false;
            // A read-only dialog returns before m_createdLock is cleared.
            if (m_readonly)
            {
                NoEntityLock = true;
                return;
            }
            m_createdLock = null;
            if (entities.Any(p => p.State == EntityState.Readonly))
            {
                NoEntityLock = true;
            }
            else if (afterSave || !IsCreate)
            {
                int[] lockIds = (from p in entities select p.Id).ToArray();
                // If the dictionary already holds this lock, nothing changes. m_createdLock stays
                // null, so this model will not release a lock it did not take.
                if (!EntityLockDict.HasLock(refPath, lockIds))
                {
                    try
                    {
                        EntityLockDict.AcquireLock(refPath, m_sourceId, lockIds);
                        m_createdLock = lockIds;
                        NoEntityLock = false;
                    }
                    catch (ERPException ex) when (ex.Type == RequestResultType.TransactionExists || ex.Type == RequestResultType.LockExceeded)
                    {
                        NoEntityLock = true;
                    }
                    catch (ERPException ex) when (ex.Type == RequestResultType.ItemOwnLocked)
                    {
                        NoEntityLock = true;
                        EntityOwnLock = true;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        NoEntityLock = true;
                    }
                }
            }
            else
            {
                NoEntityLock = false;
            }
        }

        private void ReleaseEntityLock()
        {
            // Releases only ids this model locked, then clears the field so a second call does
            // nothing.
            if (m_createdLock != null)
            {
                EntityLockDict.ReleaseLock(m_refPath, m_createdLock);
                m_createdLock = null;
            }
        }

        private void SwitchViewMode(int refId, bool isCreate)
        {
            if (refId != m_refPath)
            {
                // The dialog configuration and icon are reloaded only when the path really
                // changes.
                m_refPath = refId;
                //Dialogeinstellungen\Dimensionen für die neue Refpath wieder herstellen
                DialogConfig = Addon.ERPConnection.GetDialog(m_refPath);

                SetIcon();
            }

            // Move calls this from a background task, so the IsCreate update and its notifications
            // are marshalled to the dispatcher thread when needed.
            Action action = () =>
            {
                if (IsCreate != isCreate)
                {
                    IsCreate = isCreate;
                    RaisePropertyChanged(nameof(IsCreate));
                    RaisePropertyChanged(nameof(Title));
                }
            };

            if (HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag is set first, so repeated Dispose calls do nothing.
                disposedValue = true;

                if (disposing)
                {
                    // Unsubscribes from session loss so the add-on no longer references this
                    // model.
                    Addon.SessionLost -= new EventHandler(SessionLost);
                    ParentModel?.UnregisterChildModel(this);
                    FieldList?.Dispose();
                    FieldList = null;
                    // Locks are released before LockDict and, if owned, EntityLockDict are
                    // disposed below.
                    ReleaseLocks();
                    ReleaseEntityLock();

                    DisposePreviewModels();
                    (PreviewController as IDisposable)?.Dispose();
                    PreviewController = null;
                    ScriptContext?.Dispose();
                    ScriptContext = null;

                    // The entity lock dictionary is disposed only when this model owns it.
                    if (m_disposeLockDict)
                    {
                        EntityLockDict?.Dispose();
                        EntityLockDict = null;
                    }

                    ParentModel = null;
                    EntityContainer = null;
                    LockDict?.Dispose();
                    LockDict = null;
                    Controls.Clear();
                }
            }
        }

        private void DisposePreviewModels()
        {
            if (PreviewModels?.Any() == true)
            {
                // Each model's pending delayed update is cancelled before the list is cleared, so
                // no queued preview work runs after disposal.
                foreach (PreviewModelBase? model in PreviewModels)
                {
                    model.RemoveDelayedExecute();
                }

                PreviewModels.Clear();
            }

            PreviewController?.ClearPreviews();
        }
    }
}
