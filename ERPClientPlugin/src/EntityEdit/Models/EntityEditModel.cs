/*
 * View model for a dialog that edits, creates or only displays one or more ERP entities that share
 * one dialog action reference. The constructor resolves that reference from the entity container,
 * loads or takes the dialog configuration, takes entity locks, builds the field list and
 * subscribes to session loss; if any step fails it disposes itself and rethrows. Models can be
 * nested: a child reads its parent for the path, for new-entity ids and for checks on which
 * entities are already open. The toolbar is built lazily from the dialog's actions and rebuilt
 * after UpdateButtons. Helper methods turn values from several entities into one display text,
 * either a shared value or a placeholder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal partial class EntityEditModel : ViewModelBase, IDialogModel, System.IDisposable
    {
        /// <summary>
        /// Shared by every instance. HideScheduler on both creation and continuation options makes
        /// tasks started from inside these tasks see the default scheduler as current rather than
        /// this one.
        /// </summary>
        private static System.Threading.Tasks.TaskFactory m_fildListSchedulerFactory =
            new System.Threading.Tasks.TaskFactory(CancellationToken.None, TaskCreationOptions.HideScheduler,
                TaskContinuationOptions.HideScheduler,
                new MelnoTec.Common.WPF.StaTaskScheduler(1));

        /// <summary>
        /// Hash set of data types, used for fast membership checks: numeric, boolean, text and
        /// date/time kinds.
        /// </summary>
        private static readonly HashSet<ERPDataType> TypesForPreviewActions = new HashSet<ERPDataType>()
        {
            ERPDataType.Decimal,
            ERPDataType.Currency,
            ERPDataType.Percent,
            ERPDataType.Boolean,
            ERPDataType.Integer,
            ERPDataType.Text,
            ERPDataType.String,
            ERPDataType.DateTime,
            ERPDataType.Time,
            ERPDataType.Double,
            ERPDataType.Date
        };

        public System.Collections.Generic.Dictionary<string, MelnoTec.DMS.ClientPlugin.ERP.Scripting.IJSControlWrapper> Controls { get; } =
            new System.Collections.Generic.Dictionary<string, MelnoTec.DMS.ClientPlugin.ERP.Scripting.IJSControlWrapper>();

        /// <summary>
        /// Assigned in the constructor as the ChildActions of FolderPreviewAction; that action
        /// reports child actions only while this collection is not empty.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MelnoTec.DMS.ClientPlugin.API.IFolderPreviewAction> FolderSubPreviewActions { get; } =
            new System.Collections.ObjectModel.ObservableCollection<MelnoTec.DMS.ClientPlugin.API.IFolderPreviewAction>();

        public System.Collections.Generic.IEnumerable<string> Path
        {
            get
            {
                // Builds a new list on each call, so callers can change the result without
                // touching the parent's path.
                List<string> path = this.ParentModel == null
                    ? new List<string>()
                    : new List<string>(this.ParentModel.Path);
                // A container adds its element only when it is a child container. For example,
                // parent path ["A"] plus a child container with element "B" gives ["A", "B"]; a
                // root model without a child container gives an empty list.
                if (this.EntityContainer?.IsChildContainer ?? false)
                    path.Add(this.EntityContainer.PathElement);
                return path;
            }
        }

        public NGettext.ICatalog TranslationCatalog
        {
            get
            {
                // Loaded lazily and cached; while TranslationInfo is null it stays null and the
                // lookup is tried again on the next access.
                if (this.m_translationCatlog == null)
                {
                    if (this.EntityContainer?.TranslationInfo != null)
                        this.m_translationCatlog =
                            this.Addon.TranslationCache.GetTranslationCatalog(this.EntityContainer?.TranslationInfo);
                }

                return this.m_translationCatlog;
            }
        }

        public System.Globalization.CultureInfo Culture
        {
            get
            {
                // Cached after the first read. EntityContainer must be set by then; a missing
                // TranslationInfo passes a null culture code.
                if (this.m_culture == null)
                {
                    this.m_culture =
                        TranslationCache.GetCulture(this.EntityContainer.TranslationInfo?.CultureCode);
                }

                return this.m_culture;
            }
        }

        /// <summary>
        /// Parameter passed by the action that opened this model
        /// </summary>
        public object ActionParameter { get; private set; }

        /// <summary>
        /// Dialog action reference resolved in the constructor; all edited entities must share it.
        /// </summary>
        private int m_refPath;
        private int m_sourceId;
        private string m_sourceName;
        private string m_defaultButtonText;
        private int[] m_createdLock;
        private bool m_noUpdatePreview;
        private bool m_noSwitchPreview;
        private object m_previewInitQueue = new object();
        private object m_updatePreviewQueue = new object();
        private bool m_previewLoaded;
        private int? m_previewRefPath;
        private bool m_readonly;
        private bool m_entitesChanged;
        private int? m_prevEntityId;
        private int? m_nextEntityId;
        private bool? m_dialogResult;
        private bool m_InEdit;
        private bool m_disposeLockDict;
        private MelnoTec.ERP.Connection.ERPDialogAction m_prevAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_nextAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_newAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_saveAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_saveAndNewAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_saveAndCloseAction;
        private MelnoTec.ERP.Connection.ERPDialogAction m_scanAction;
        private NGettext.ICatalog m_translationCatlog;
        private System.Globalization.CultureInfo m_culture;
        private bool? m_hasPreviewSupport;
        private bool m_LayoutChanged;
        private bool disposedValue;
        /// <summary>
        /// Keyed by string; one child model per key.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, EntityEditModel> m_childDict =
            new System.Collections.Generic.Dictionary<string, EntityEditModel>();

        /// <summary>
        /// Unsubscribes first so the handler runs at most once per model. It sets a false result
        /// only when none exists yet, so an earlier result is kept.
        /// </summary>
        private void SessionLost(object sender, EventArgs e)
        {
            Addon.SessionLost -= this.SessionLost;
            this.ReleaseEntityLock();
            if (!this.DialogResult.HasValue)
                this.DialogResult = false;
        }

        public event System.EventHandler ContentUpdated;

        public EntityEditModel(ConnectionAddon addon, Dispatcher dispatcher, ERPLockDictionary lockDict, bool isCreate,
            ERPEntity[] entities, IEntityContainer entityContainer, EntityEditModel parentModel = null,
            ERPDialogConfig dialog = null, bool readOnly = false, bool noAsyncLoad = false,
            bool enforceCreateScriptContext = false, object actionParam = null)
        {
            Helper.Checkpoint("EntityEditModel.ctor begin");

            this.EnforceCreateScriptContext = enforceCreateScriptContext;
            this.NoAsyncLoad = noAsyncLoad;

            // Moves the next new id below the smallest existing id so generated negative ids
            // cannot clash. For ids {-3, 5}: Min(-1, -4) = -4; for ids {5, 7}: Min(-1, 4) stays
            // -1.
            if (entities.Any())
            {
                m_nextNewId = Math.Min(m_nextNewId, entities.Min(e => e.Id) - 1);
            }

            this.Addon = addon;
            this.Dispatcher = dispatcher;

            // With no lock dictionary from the caller, the model creates its own and records that
            // it owns it.
            if (lockDict == null)
            {
                lockDict = new ERPLockDictionary(addon);
                m_disposeLockDict = true;
            }

            this.EntityLockDict = lockDict;
            this.EntityContainer = entityContainer;
            this.ParentModel = parentModel;
            this.ActionParameter = actionParam;

            this.LockDict = new DMSLockDictionary(addon.Connection);

            this.IsCreate = isCreate;
            this.m_readonly = readOnly;
            this.HasSaved = false;
            Helper.Checkpoint("EntityEditModel.ctor script context");
            this.ScriptContext = new JSModelContext(this);
            Helper.Checkpoint("EntityEditModel.ctor script context created");
            // Any failure below leads to the catch block, which disposes the half-built model
            // before rethrowing.
            try
            {
                int? refPath;
                // Create mode asks the container for the action reference with no entity; edit
                // mode needs at least one entity.
                if (this.IsCreate)
                {
                    refPath = this.EntityContainer.GetActionRef(null);
                    if (!refPath.HasValue)
                    {
                        throw new Exception(tr._("Der Erstellung ist nicht möglich!"));
                    }
                }
                else
                {
                    if (entities.Length == 0)
                    {
                        throw new Exception(tr._("Der Bearbeitung ist nicht möglich!"));
                    }

                    refPath = this.EntityContainer.GetActionRef(entities.First());
                    if (!refPath.HasValue)
                    {
                        throw new Exception(tr._("Der Bearbeitung ist nicht möglich!"));
                    }

                    // Every entity must resolve to the same reference. An entity that resolves to
                    // null also counts as different, because null != value is true for nullable
                    // ints.
                    if (entities.Any(a => this.EntityContainer.GetActionRef(a) != refPath))
                    {
                        throw new Exception(tr._("Das Bearbeiten von mehreren Entitäten mit unterschiedlichen Aktionen ist nicht möglich"));
                    }
                }

                this.m_refPath = refPath.Value;

                this.m_sourceId = this.EntityContainer.SourceId;
                this.m_sourceName = this.EntityContainer.SourceName;

                this.CancelCommand = new DelegateCommand(() => DoCancel());
                this.ButtonClickCommand = new DevExpress.Mvvm.DelegateCommand<string>(this.OnButtonClick);

                // Dialog kann von außen vorgegeben werden
                if (dialog == null)
                {
                    Helper.Checkpoint("EntityEditModel.ctor load dialog");
                    this.DialogConfig = this.Addon.ERPConnection.GetDialog(this.m_refPath);
                    Helper.Checkpoint("EntityEditModel.ctor dialog loaded");
                }
                else
                {
                    this.DialogConfig = dialog;
                }

                this.SetIcon();
                this.PreviewModels =
                    new System.Collections.ObjectModel.ObservableCollection<MelnoTec.DMS.ClientPlugin.ERP.Models.PreviewModelBase>();

                this.Entities = entities;
                this.m_defaultButtonText =
                    MelnoTec.Common.tr._("Speichern");
                // Runs after Entities is assigned and before the field list is built.
                this.AcquireEntityLock(false);

                this.FolderPreviewAction = new MelnoTec.DMS.ClientPlugin.ERP.FolderPreviewAction(
                       MelnoTec.Common.tr._("Datei öffnen"),
                       null,
                       param =>
                       {
                           // Opening a file is offered only when both entity and document locks
                           // are held and exactly one openable document or document reference is
                           // selected.
                           if (this.NoEntityLock || this.NoDocumentLock) return false;
                           if (param.SelectedItems == null ||
                               param.SelectedItems.Count != 1) return false;
                           if (param.SelectedItems[0].ItemType !=
                               MelnoTec.DMS.ClientPlugin.API.SystemItemType.Document &&
                               param.SelectedItems[0].ItemType !=
                               MelnoTec.DMS.ClientPlugin.API.SystemItemType.DocumentReference)
                               return false;
                           if (!param.SelectedItems[0].CanOpen) return false;
                           return true;
                       },
                       childParam => FolderSubPreviewActions.Count > 0)
                { ChildActions = FolderSubPreviewActions };

                this.UpdateFields(false, false);

                if (isCreate)
                {
                    // In create mode the field list is marked as changed from the start, so the
                    // new record counts as having unsaved changes.
                    this.FieldList.HasChanges = true;
                }

                // Subscribed only after all steps succeeded, so a failed construction leaves no
                // handler on the addon.
                this.Addon.SessionLost += this.SessionLost;
            }
            catch (Exception ex)
            {
                // Errors from Dispose are swallowed so that the original exception is logged and
                // rethrown; the bare throw keeps its stack trace.
                try
                {
                    this.Dispose(true);
                }
                catch
                {
                    // ignore exceptions
                }

                Logging.WriteException(ex);
                throw;
            }
        }

        //--> interface methods

        public event System.EventHandler OnSave;

        public bool InEdit
        {
            get { return this.m_InEdit; }
            // EditorClosed is raised on every assignment of false, even when the value was already
            // false.
            set
            {
                this.m_InEdit = value;

                if (!this.m_InEdit)
                    this.EditorClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public event System.EventHandler EditorClosed;

        public System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

        // Called on click on a toolbar action button
        private void OnButtonClick(string command)
        {
            // Passes the toolbar command name to the script context with false as the second
            // argument; nothing happens when there is no script context.
            this.ScriptContext?.EvaluateAction(command, false);
        }

        public MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel ParentModel { get; private set; }

        public bool NoAsyncLoad { get; private set; }
        public bool EnforceCreateScriptContext { get; private set; }

        public string HelpText => this.DialogConfig.HelpText;


        /// <summary>
        /// Asks the user to save the changes
        /// </summary>
        /// <returns>true if the user cancelled or no message box is available, else false</returns>
        public bool AskForSaveIfChanged()
        {
            // Asks only when saving is possible. Yes saves and returns false whatever the save
            // does, No returns false and keeps the changes unsaved, and Cancel returns true.
            if (this.CanSaveEntity())
            {
                var result = this.MessageBoxService?.ShowMessage(
                    tr._("Ungespeicherte Änderungen gefunden, möchten Sie diese speichern?"),
                    tr._("Speichern"),
                    DevExpress.Mvvm.MessageButton.YesNoCancel,
                    DevExpress.Mvvm.MessageIcon.Warning) ?? DevExpress.Mvvm.MessageResult.Cancel;

                if (result == DevExpress.Mvvm.MessageResult.Yes)
                {
                    this.SaveInternalDialog();
                }

                if (result == DevExpress.Mvvm.MessageResult.Cancel)
                {
                    return true;
                }
            }

            return false;
        }

        public MelnoTec.DMS.ClientPlugin.ERP.Scripting.JSModelContext ScriptContext { get; private set; }

        private System.Collections.ObjectModel.ObservableCollection<MelnoTec.Common.WPF.Toolbar.IToolbarItem> m_buttons;
        public System.Collections.ObjectModel.ObservableCollection<MelnoTec.Common.WPF.Toolbar.IToolbarItem> Buttons
        {
            get
            {
                // Built once under a lock on the instance and cached; UpdateButtons clears the
                // cache so the next read rebuilds it. The action fields are read directly, so they
                // must be set before the first read.
                lock (this)
                {
                    if (this.m_buttons == null)
                    {
                        this.m_buttons =
                            new System.Collections.ObjectModel.ObservableCollection<MelnoTec.Common.WPF.Toolbar.IToolbarItem>();
                        // Order: back, forward, separator, new, save, save and new, save and
                        // close, then scan if available, then extra actions from the dialog, and
                        // finally cancel aligned to the right.
                        this.m_buttons.Add(this.GetFAButton(this.m_prevAction.DisplayName ?? MelnoTec.Common.tr._("Zurück"),
                            "far|arrow-left", this.m_prevAction, this.MoveBackward, this.CanMoveBackward));
                        this.m_buttons.Add(this.GetFAButton(this.m_nextAction.DisplayName ?? MelnoTec.Common.tr._("Vor"),
                            "far|arrow-right", this.m_nextAction, this.MoveForeward, this.CanMoveForeward));
                        this.m_buttons.Add(new BarButtonSeparator());
                        this.m_buttons.Add(this.GetFAButton(this.m_newAction.DisplayName ?? MelnoTec.Common.tr._("Neu"),
                            "far|plus-circle", this.m_newAction, this.DoCreate, this.CanCreate));
                        this.m_buttons.Add(this.GetFAButton(this.m_saveAction.DisplayName ?? MelnoTec.Common.tr._("Speichern"),
                            "far|save", this.m_saveAction, this.DoSaveAction, this.CanSave));
                        this.m_buttons.Add(this.GetFAButton(this.m_saveAndNewAction.DisplayName ?? MelnoTec.Common.tr._("Speichern && Neu"),
                            "far|plus-circle", this.m_saveAndNewAction, this.DoSaveAndNew, this.CanSaveAndNew));
                        this.m_buttons.Add(this.GetFAButton(this.m_saveAndCloseAction.DisplayName ?? MelnoTec.Common.tr._("Speichern && Schließen"),
                            "far|save", this.m_saveAndCloseAction, this.DoSaveAndClose, this.CanSaveAndClose));

                        if (this.ScanAvailable(true))
                            this.m_buttons.Add(this.GetFAButton(
                                 this.m_scanAction.DisplayName ??
                                 MelnoTec.Common.tr._("Scannen && Hochladen"), "fas|scanner-image", this.m_scanAction, () =>
                                 {
                                     this.DoScan(true);
                                 }, () => this.CanScan(true)));

                        foreach (var action in DialogActionHelper.GetAdditionalActions(DialogConfig.Actions))
                        {
                            this.m_buttons.Add(this.GetActionButton(action, this.DoExecuteAction, this.CanExecuteAction));
                        }

                        // Cancel has no dialog action, so GetFAButton gives it no internal name
                        // and makes it always visible.
                        var cancelButton = this.GetFAButton(Common.tr._("Abbrechen"), "far|times", null, () =>
                        {
                            this.DoCancel();
                        });
                        cancelButton.AlignRight = true;
                        this.m_buttons.Add(cancelButton);
                    }
                }

                return m_buttons;
            }
        }

        private ButtonModel GetFAButton(string text, string image,
            MelnoTec.ERP.Connection.ERPDialogAction action, Action execute, Func<bool> canExecute = null)
        {
            // A null action yields a null internal name and a visible button; otherwise the
            // action's toolbar flag decides visibility.
            return new ButtonModel() { IntName = action?.Name, Name = text, IconName = image, IsVisible = action?.ShowInToolbar ?? true, Command = new DelegateCommand(execute, canExecute) };
        }

        private ButtonModel GetActionButton(ERPDialogAction action, Action<ERPDialogAction> execute, Func<ERPDialogAction, bool> canExecute = null)
        {
            // The action must not be null, because its display name, icon and visibility are read
            // from it. A null canExecute makes the command always executable.
            return new ButtonModel() { IntName = action?.Name, Name = action.DisplayName, IconName = action.IconName, IsVisible = action.ShowInToolbar, Command = new DelegateCommand(() => execute(action), () => canExecute == null || canExecute(action)) };
        }

        private void UpdateButtons()
        {
            // Resolves each standard action from the dialog configuration, then drops the cached
            // buttons and raises a change notification so bound views read a rebuilt collection.
            m_prevAction = DialogActionHelper.GetPrevAction(DialogConfig.Actions);
            m_nextAction = DialogActionHelper.GetNextAction(DialogConfig.Actions);
            m_newAction = DialogActionHelper.GetNewAction(DialogConfig.Actions);
            m_saveAction = DialogActionHelper.GetSaveAction(DialogConfig.Actions);
            m_saveAndNewAction = DialogActionHelper.GetSaveAndNewAction(DialogConfig.Actions);
            m_saveAndCloseAction = DialogActionHelper.GetSaveAndCloseAction(DialogConfig.Actions);
            m_scanAction = DialogActionHelper.GetScanAction(DialogConfig.Actions);
            this.m_buttons = null;
            RaisePropertyChanged("Buttons");
        }

        private bool m_close;

        /// <summary>
        /// Starts at -1 and counts down; the constructor may move it lower.
        /// </summary>
        private int m_nextNewId = -1;

        public int GetNextNewEntityId()
        {
            // Nested models defer to the root, so every model in one tree draws from a single
            // counter.
            if (this.ParentModel != null)
            {
                return this.ParentModel.GetNextNewEntityId();
            }

            // Returns the current value, then decrements it: -1, then -2, and so on.
            return m_nextNewId--;
        }

        public bool IsEntityInPath(int sourceId, int[] ids)
        {
            // Matches when this model edits an entity from the same source whose id is in ids;
            // otherwise the check moves up the parent chain. Empty ids never match.
            if (sourceId == m_sourceId && this.Entities.Any(e => ids.Contains(e.Id)))
            {
                return true;
            }

            return this.ParentModel?.IsEntityInPath(sourceId, ids) ?? false;
        }

        private byte[] m_icon;

        private void SetIcon()
        {
            // Clears the cached icon so the Icon getter renders it again on next access.
            m_icon = null;
        }

        public int SourceId
        {
            get
            {
                return this.m_sourceId;
            }
        }

        public string GetCommonDate(IEnumerable<ERPEntity> source, Func<ERPEntity, DateTime> func)
        {
            // No entities gives an empty string. Otherwise the checks go from fine to coarse and
            // return the first level at which all dates agree.
            if (!source.Any())
                return string.Empty;
            var dates = source.Select(a => func(a)).ToArray();
            if (AllEqual(dates, a => a.ToLongDateString() + " " + a.ToLongTimeString()))
                return dates[0].ToLongDateString() + " " + dates[0].ToLongTimeString();
            if (AllEqual(dates, a => a.ToLongDateString() + " " + a.ToShortTimeString()))
                return dates[0].ToLongDateString() + " " + dates[0].ToShortTimeString();
            if (AllEqual(dates, a => a.ToLongDateString()))
                return dates[0].ToLongDateString();
            // Month and year packed into one key. March 2024 becomes 2024 + 3 * 10000 = 32024.
            // Years below 10000 cannot collide with another month.
            if (AllEqual(dates, a => a.Year + a.Month * 10000))
                return dates[0].ToString("MMMM yyyy");
            if (AllEqual(dates, a => a.Year))
                return dates[0].ToString("yyyy");
            // Dates differing even in year give the translated "various" placeholder.
            return MelnoTec.Common.tr._("--verschiedene--");
        }

        public string GetCommonString(IEnumerable<ERPEntity> source, Func<ERPEntity, string> func,
            string defaultValue)
        {
            // No entities, or only null or empty values, give an empty string.
            if (!source.Any())
                return string.Empty;
            var text = source.Select(a => func(a)).ToArray();
            if (!text.Any(a => !string.IsNullOrEmpty(a)))
                return string.Empty;
            // AllEqual fails on any null value, so a mix such as ["a", null] returns defaultValue,
            // as do differing values.
            if (AllEqual(text, a => a))
                return text[0];
            return defaultValue;
        }

        private string CalcTime(double numDays)
        {
            // Uses an average year of 365.2425 days and a month of one twelfth of that, 30.436875
            // days, and rounds each unit to one decimal.
            var numYears = Math.Round(numDays / 365.2425, 1);
            var numMonths = Math.Round(numDays / 30.436875, 1);
            var numDaysRounded = Math.Round(numDays, 1);
            var numHours = Math.Round(numDays * 24, 1);
            var numMinutes = Math.Round(numDays * 24 * 60, 1);
            // Picks the largest unit whose rounded value is at least 1. Example: 45 days gives 0.1
            // years but 1.478 months, which rounds to 1.5, so the month text is used; the plural
            // form is chosen from the truncated count (long)1.5 = 1.
            if (numYears >= 1)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Jahre", (long) numYears, numYears);
            if (numMonths >= 1)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Monate", (long) numMonths, numMonths);
            if (numDaysRounded >= 1)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0} Tag|{0} Tage", (long)numDaysRounded,
                    numDaysRounded);
            if (numHours >= 1)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Stunden", (long) numHours, numHours);
            if (numMinutes == 1)
                return MelnoTec.Common.tr._("vor einer Minute");
            // Below one hour the minute count is shown with its one decimal, for example 0.0005
            // days gives 0.72 minutes, rounded to 0.7.
            return MelnoTec.Common.tr._("vor {0} Minuten", numMinutes);
        }

        private string CalcTime(double numDays1, double numDays2)
        {
            var numYears = Math.Round(numDays1 / 365.2425, 1);
            var numMonths = Math.Round(numDays1 / 30.436875, 1);
            var numDaysRounded = Math.Round(numDays1, 1);
            var numHours = Math.Round(numDays1 * 24, 1);
            var numMinutes = Math.Round(numDays1 * 24 * 60, 1);

            var numYears2 = Math.Round(numDays2 / 365.2425, 1);
            var numMonths2 = Math.Round(numDays2 / 30.436875, 1);
            var numDaysRounded2 = Math.Round(numDays2, 1);
            var numHours2 = Math.Round(numDays2 * 24, 1);
            var numMinutes2 = Math.Round(numDays2 * 24 * 60, 1);
            
            // One text is returned only when both values round to the same figure at the first
            // unit where the second value reaches 1. Example: 400 and 401 days both give 1.1
            // years.
            if (numYears2 >= 1 && numYears == numYears2)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Jahre", (long)numYears2, numYears2);
            if (numMonths2 >= 1 && numMonths == numMonths2)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Monate", (long)numMonths2, numMonths2);
            if (numDaysRounded2 >= 1 && numDaysRounded == numDaysRounded2)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0} Tag|{0} Tage", (long)numDaysRounded2,
                    numDaysRounded2);
            if (numHours2 >= 1 && numHours == numHours2)
                return MelnoTec.Common.tr.P_("eine vergangene Zeit", "{0:0.0} Stunden", (long)numHours2, numHours2);

            if (numMinutes == numMinutes2)
            {
                if (numMinutes2 == 1)
                    return MelnoTec.Common.tr._("vor einer Minute");
                return MelnoTec.Common.tr._("vor {0} Minuten", numMinutes2);
            }

            // Otherwise both durations are formatted on their own and joined. Example: 10 and 40
            // days match at no unit, so the result joins the day texts for 10 and 40.
            return MelnoTec.Common.tr.C_( "Eine vergangene Zeitspanne, m: sowohl als auch",  "{0} und {1}", this.CalcTime(numDays1), this.CalcTime(numDays2));
        }

        private bool AllEqual<T, U>(IEnumerable<T> source, Func<T, U> func)
        {
            // Compares each element's key with the key of the first element. An empty sequence is
            // true, and any null key makes the result false.
            bool first = true;
            U value = default(U);
            foreach (var item in source)
            {
                if (first)
                    value = func(item);
                first = false;
                func(item);
                var current = func(item);
                if (current == null || !current.Equals(value))
                    return false;
            }

            return true;
        }

        public byte[] Icon
        {
            get
            {
                // Rendered lazily at 16 by 16 from the dialog's icon name, or from a default icon
                // when the name is empty, and then cached.
                if (this.m_icon == null)
                {
                    if (!string.IsNullOrEmpty(this.DialogConfig?.IconName))
                    {
                        this.m_icon = MelnoTec.SME.GUI.IconRenderer.RenderIconToImageBytes(this.DialogConfig.IconName,
                            16, 16);
                    }
                    else
                    {
                        // Default icon
                        this.m_icon = MelnoTec.SME.GUI.IconRenderer.RenderIconToImageBytes("far|file-alt", 16, 16);
                    }
                }

                return this.m_icon;
            }
        }

        public IEntityContainer EntityContainer { get; private set; }

        /// <summary>
        /// true wenn die zu bearbeitenden Entities nicht bearbeitet werden dürfen
        /// </summary>
        public bool IsReadOnlyEntity
        {
            get { return this.GetValue<bool>("IsReadOnlyEntity"); }
            private set
            {
                // Dependent notifications and the field read-only refresh run only when SetValue
                // reports that the value actually changed.
                if (this.SetValue<bool>(value, "IsReadOnlyEntity"))
                {
                    this.RaisePropertyChanged("CanSaveEntity");
                    this.RaisePropertyChanged("UpdateToolbarBasedOnCanSaveEntity");
                    this.RaisePropertyChanged("UpdateToolbarBasedOnGUIChangesExist");
                    
                    this.FieldList?.UpdateReadOnly();
                }
            }
        }

        /// <summary>
        /// true when the dialog was opened to show the records only (read-only).
        /// </summary>
        public bool DisplayOnly => this.m_readonly;

        public MelnoTec.ERP.Connection.ERPScanProfile[] ScanProfiles
        {
            get
            {
                // Only direct scan profiles are kept; a missing container or profile list gives an
                // empty array instead of null.
                return this.EntityContainer?.ScanProfiles?.Where(e => e.IsDirectProfile)?.ToArray() ?? new ERPScanProfile[0];
            }
        }
       
        // The underlying connector
        public ConnectionAddon Addon { get; private set; }

#region IDialogModel
        private MelnoTec.SME.GUI.ISMEHelperService m_helperService;
        public MelnoTec.SME.GUI.ISMEHelperService HelperService
        {
            // A service found through GetService takes precedence over the value assigned through
            // the setter.
            get { return this.GetService<MelnoTec.SME.GUI.ISMEHelperService>() ?? this.m_helperService; }
            set { this.m_helperService = value; }
        }

        public DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get { return this.HelperService; }
        }

        public bool HasDialogGUI
        {
            get
            {
                // Looks only at a registered service and ignores a helper assigned through the
                // setter.
                if (this.GetService<MelnoTec.SME.GUI.ISMEHelperService>() != null)
                    return true;
                return false;
            }
        }

        public void BeginUpdate()
        {
            // Has an effect only when a dialog GUI service is registered; notifications stay
            // suppressed until EndUpdate.
            if (this.HasDialogGUI)
            {
                this.HelperService?.BeginUpdate();
                this.SurpressChangeNotifications = true;
            }
        }

        public void EndUpdate()
        {
            if (this.HasDialogGUI)
            {
                this.HelperService?.EndUpdate();
                // When the current thread has no access to the helper's dispatcher, the flag is
                // reset on that dispatcher's thread. A null dispatcher makes the pattern test
                // fail, because null is not false, so the flag is reset directly.
                if (this.HelperService?.ThreadDispatcher?.CheckAccess() is false)
                    this.HelperService?.ThreadDispatcher.Invoke(() => this.SurpressChangeNotifications = false);
                else
                this.SurpressChangeNotifications = false;
            }
        }
 
#endregion

    }
}
