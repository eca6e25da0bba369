/*
 * Builds and refreshes the edit dialog's field list, layout and status texts from the loaded
 * entities, and decides how closing, cancelling, saving and creating behave. UpdateFields is the
 * central path. It rebuilds the field list and then runs InitLayout, ResetFocus, InitLayoutCtrl
 * and the preview models when the structure changed; otherwise it updates the existing list in
 * place. It then re-initialises the script context and derives the creator, modifier and archive
 * texts. Remark and HasChanged read the lock, archive and change state this refresh leaves behind,
 * and DoCancel and CanCreate build on HasChanged. Field value changes reach the script context as
 * "on<FieldName>Change" actions.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes.Layout;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static MelnoTec.DMS.ClientPlugin.ERP.Scripting.JSControlWrapperHelper;
using Application = System.Windows.Application;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal partial class EntityEditModel : ViewModelBase, IDialogModel, IDisposable
    {
        #region IDialogModel Members

        public String Remark
        {
            // The branches are tried in order: own lock, then locks by others, then pending
            // expiration, then expired archives, then read-only, then a plain lock. When one of
            // the four flags is set but no branch matches, for example because the dialog itself
            // is read-only, the result is still empty.
            get
            {
                if (this.NoEntityLock || this.NoDocumentLock || this.IsReadOnlyEntity || this.EntityArchived)
                {
                    if (this.EntityOwnLock)
                    {
                        return tr._("The Archived Entity is currently locked by yourself.");
                    }
                    else if (this.Entities.Any(a => !string.IsNullOrEmpty(a.LockedBy)))
                    {
                        // Collects the lock holders of every locked entity, joined by commas, so
                        // entities locked by X and Y produce "user(s) X, Y".
                        var users = this.Entities.Where(a => !string.IsNullOrEmpty(a.LockedBy)).Select(a => a.LockedBy);
                        return "The Archived Entity is currently locked by user(s) " + String.Join(", ", users);
                    }
                    else if (this.Entities.Any(a=> a.ExpirationDate.HasValue && !(a.Archived.HasValue && a.ExpirationDate <= DateTime.Now)))
                    {
                        if(this.Entities.Length == 1)
                        {
                            // {1} is the whole storage span from archiving to expiration and {0}
                            // is the time left until expiration, both in days through CalcTime.
                            // Archived 100 days ago with 265 days left gives 365 for {1} and 265
                            // for {0}.
                            return tr._("The Archived Entity is stored until {1} and may be destroyed until {0}", this.CalcTime((this.Entities[0].ExpirationDate.Value - this.Entities[0].Archived.Value).TotalDays), this.CalcTime((this.Entities[0].ExpirationDate.Value - DateTime.Now).TotalDays));
                        }
                        else if(this.Entities.Count(a=> a.ExpirationDate.HasValue) == 1)
                        {
                            return tr._("At least one of the Archived Entities is stored some time and may be destroyed some time");
                        }
                        else
                        {
                            return tr._("The Archived Entities are stored some time and may be destroyed some time");
                        }
                    }
                    else if (this.Entities.Any(a=> (a.Archived.HasValue && a.ExpirationDate.HasValue) && (a.ExpirationDate <= DateTime.Now)))
                    {
                        if (this.Entities.Length == 1)
                        {
                            // Shows the full storage span from archiving to expiration, not the
                            // time remaining.
                            return tr._("The Archived Entity is marked destroyed and will be destroyed in {0}", this.CalcTime((this.Entities[0].ExpirationDate.Value - this.Entities[0].Archived.Value).TotalDays));
                        }
                        else if (this.Entities.Count(a => (a.Archived.HasValue && a.ExpirationDate.HasValue) && (a.ExpirationDate <= DateTime.Now)) == 1)
                        {
                            return tr._("At least one of the Archived Entities is marked destroyed");
                        }
                        else
                        {
                            return tr._("At least on Archived Entity is marked destroyed");
                        }
                    }
                    else if (this.IsReadOnlyEntity)
                    {
                        return tr._("The Archived Entity cannot be modified.");
                    }
                    else if (!this.m_readonly)
                    {
                        if (this.NoDocumentLock)
                        {
                            return tr._("The Entity has been updated. Therefore, open document is read-only.");
                        }
                        return tr._("The Entity is currently locked");
                    }
                }
                return String.Empty;
            }
        }
        #endregion

        private string FallbackTitle
        {
            get
            {
                var action = this.IsCreate ? tr._("Create") : tr._("Edit");

                // Produces the action word followed by the quoted source name, for example Create
                // "Order" in create mode.
                return String.Format(@"{0} ""{1}""", action, this.m_sourceName);
            }
        }

        public String DefaultButtonText
        {
            get { return this.m_defaultButtonText; }
        }

        public void Close(String message)
        {
            // The flag is set before anything else so that a later DoCancel returns true without
            // asking to save.
            m_close = true;
            // Off the UI thread the call re-posts itself through the dispatcher and returns at
            // once, and the posted call then shows the message. Without a GUI or message service,
            // the message reaches the caller as an exception.
            if (this.HasDialogGUI && HelperService?.ThreadDispatcher?.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.BeginInvoke(new Action(() => Close(message)));
            }
            else if (this.HasDialogGUI && this.MessageBoxService != null)
            {
                this.MessageBoxService.ShowMessage(message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
                DialogResult = false;
            }
            else
            {
                throw new Exception(message);
            }
        }

        public void OnValueChanged(EntityPropertyModelBase prop)
        {
            // A field named "Amount" triggers "onAmountChange". Direct changes run the handler
            // immediately and all others go through delayed evaluation. Nothing happens when there
            // is no script context.
            if (prop.ValueChangedDirect)
            {
                ScriptContext?.EvaluateAction("on" + prop.FieldName + "Change", false);
            }
            else
            {
                ScriptContext?.EvaluateActionDelayed("on" + prop.FieldName + "Change");
            }
        }

        private void InitLayout()
        {
            // Must run after FieldList is built, because the fallback layout, the validation and
            // the dialog fields are all derived from it.
            DialogLayout layout = null;

            if (!string.IsNullOrEmpty(DialogConfig?.LayoutConfig))
            {
                try
                {
                    layout = LayoutParsing.GetDialogFromString(DialogConfig?.LayoutConfig);
                }
                catch (Exception e)
                {
                    // A parse failure is logged and rethrown with a translated message, which the
                    // catch in UpdateFields then reports.
                    Logging.WriteException(e);
                    throw new Exception(tr._("Invalid dialog layout"), e);
                }
            }

            // The generated layout receives the names of the server-visible fields and whether any
            // external reference field exists.
            if (layout == null)
                layout = DialogLayoutManagement.CreateFallbackLayout(this.FieldList.Where(a => a.IsVisibleServer).Select(a => a.FieldName), this.FieldList.Any(a => a is EntityExtReferencePropertyModel));

            try
            {
                // Validation uses the same server-visible field names, and any failure is wrapped
                // in a translated exception.
                layout.Validate(this.FieldList.Where(a => a.IsVisibleServer).Select(a => a.FieldName), true);
            }
            catch(Exception e)
            {
                throw new Exception(tr._("Failed to validate dialog layout"), e);
            }

            // Dialog fields defined only by the layout are appended to FieldList. Null results are
            // skipped.
            foreach (var field in layout.DialogFields)
            {
                var dlgField = DialogLayoutManagement.CreateDialogField(field, this.FieldList);
                if (dlgField != null)
                    this.FieldList.Add(dlgField);
            }

            // Built after the dialog fields are added so they are included. ToDictionary throws on
            // a duplicate FieldName, so a dialog field that shares its name with an entity field
            // fails here.
            this.Fields = this.FieldList.Cast<IEntityPropertyFieldInfo>().ToDictionary(a => a.FieldName);

             DialogLayoutManagement.InitFieldActionsAndTranslate(layout, this, this.FieldList);

            DialogLayoutManagement.AssignStableElementNames(layout);

            // Assigned only after names and actions are set, since the setter updates the
            // layout-changed flag.
            this.DialogLayout = layout;

            // Builds the script-side control wrappers from the finished layout and this model.
            MelnoTec.DMS.ClientPlugin.ERP.Scripting.JSControlWrapperHelper.GetJSControlWrapper(this.DialogLayout, this);
        }

        public void InitLayoutCtrl()
        {
            // Does nothing without a GUI, a helper service or a layout, so headless use never
            // computes sizes.
            if (HasDialogGUI && HelperService != null && this.DialogLayout != null)
            {
                this.DialogLayoutConfig = new DialogLayoutConfig(this.DialogLayout, this.Fields.Values, this.MultiEdit, false);
                // The width comes from the layout size and the window handle, or a zero handle
                // when none exists. The same call reports whether the dialog should open
                // fullscreen.
                this.MinDialogWidth = DialogLayoutManagement.ComputeLayoutWidth(this.DialogLayout.Size, this.m_helperService?.Handle ?? IntPtr.Zero, this.HasPreview, out bool fullscreen);
                this.ShowFullScreen = fullscreen;
            }
        }

        public DialogLayoutConfig DialogLayoutConfig
        {
            get { return this.GetValue<DialogLayoutConfig>(); }
            // Only InitLayoutCtrl assigns this.
            private set
            {
                this.SetValue<DialogLayoutConfig>(value);
            }
        }

        public Boolean HasTranslations
        {
            get
            {
                // Multi-edit and empty selections never offer translations.
                if (this.Entities.Length != 1)
                    return false;
                // True when any property of the single entity has an option key equal to
                // "translations", ignoring case.
                return this.Entities.First().Properties.Any(a => a.Options.Any(b => string.Equals(b.Key, "translations", StringComparison.OrdinalIgnoreCase)));
            }
        }

        public MelnoTec.SME.SharedTypes.Layout.DialogLayout DialogLayout
        {
            get { return this.GetValue<MelnoTec.SME.SharedTypes.Layout.DialogLayout>(); }
            set
            {
                // Captured before assignment. The flag becomes true only when a layout already
                // existed and the value actually changed, so the first assignment sets it to
                // false.
                bool raiseChanged = this.DialogLayout != null;
                if (this.SetValue<MelnoTec.SME.SharedTypes.Layout.DialogLayout>(value))
                    m_LayoutChanged = raiseChanged;
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first, yielding each matching child before descending into
        /// it. A null root yields nothing.
        /// </summary>
        private IEnumerable<T> GetChildrenOfType<T>(DependencyObject depObj) where T : class
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return child as T;
                    }

                    foreach (T childOfChild in GetChildrenOfType<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void ResetFocus()
        {
            if (this.FieldList?.Any() == true && this.DialogLayout != null)
            {
                // Focuses the first visible, editable field in layout order and sets IsFocussed to
                // false on every later one. Errors are logged and do not stop the refresh.
                var focus = true;
                try
                {
                    foreach (var prop in DialogLayoutManagement.GetSortedFields(this.DialogLayout, this.FieldList))
                    {
                        if (prop.IsVisible && !prop.IsReadOnly)
                        {
                            prop.IsFocussed = focus;
                            focus = false;
                        }
                    }
                }
                catch(Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        /// <summary>
        /// Updates Ui and prepared Fields which are read from the Entity
        /// </summary>
        public void UpdateFields(bool preparePreview, bool resetFocus)
        {
            try
            {
                Helper.Checkpoint(null, "ERP", 2147, "UpdateFields()");
                // Clears cached action data so the refresh reads current values.
                if (this.EntityContainer is ERP.Models.ActionEntityContainer)
                    (this.EntityContainer as ERP.Models.ActionEntityContainer).ResetCache();

                foreach (ERP.Models.PreviewModelBase doc in this.PreviewModels)
                {
                    doc.DropSelections();
                }

                bool structureChanged;
                // A full rebuild happens when no list exists or the reference path changed. The
                // old list is disposed before it is replaced.
                if (this.FieldList == null || FieldList.RefPath != m_refPath)
                {
                    structureChanged = true;
                    this.FieldList?.Dispose();

                    // The list is built through the scheduler factory and waited on synchronously,
                    // so construction failures surface here and are handled by the outer catch.
                    this.FieldList = m_fildListSchedulerFactory.StartNew<EntityPropertyList>(
                        () => new EntityPropertyList(this, DialogConfig.Fields, this.Entities, m_refPath)).Result;

                    // The order matters: InitLayout needs the new list, ResetFocus needs
                    // DialogLayout, and InitLayoutCtrl needs Fields.
                    this.InitLayout();

                    if (resetFocus)
                        this.ResetFocus();

                    this.InitLayoutCtrl();
                    CreatePreviewModels();
                }
                else
                {
                    // Same structure, so existing fields take the new entity values and every
                    // control reloads.
                    this.FieldList.Update(this.Entities);
                    foreach (var ctrl in this.Controls)
                        ctrl.Value.Reload();

                    if (resetFocus)
                        this.ResetFocus();

                    // Replaced entities force a reset of fields and controls and count as a
                    // structural change, so the script context is fully re-initialised.
                    if (m_entitesChanged)
                    {
                        structureChanged = true;

                        this.FieldList?.Reset();
                        foreach (var dlg in this.Controls.Values)
                            dlg.Reset();
                    }
                    else
                    {
                        structureChanged = false;
                    }
                }

                // With no entities the method returns early. m_entitesChanged stays set, the
                // status texts keep their old values and the closing checkpoint is skipped.
                if (this.Entities?.Any() != true) return;

                m_entitesChanged = false;
                // The child registration is removed and re-added around rebuilding the folder
                // preview actions.
                ParentModel?.UnregisterChildModel(this);

                FolderSubPreviewActions.Clear();
                foreach (var prop in this.FieldList.OfType<EntityDialogPropertyModelBase>())
                {
                    // Only document fields get a folder preview action, excluding those whose data
                    // type is FolderPath.
                    if (prop is EntityDocumentPropertymodel && prop.DataType != ERPDataType.FolderPath)
                        AddFolderPreviewAction(prop);
                }

                ParentModel?.RegisterChildModel(this);
                RefreshScanOptions(true);

                try
                {
                    var timer = new Stopwatch();
                    timer.Start();
                    // Timed and logged. A script engine failure sends its details to the debug
                    // console, and any failure is rethrown with a translated message for the outer
                    // catch.
                    this.ScriptContext.Init(structureChanged);
                    timer.Stop();
                    Logging.WriteInfo($"Init Script Context took {timer.ElapsedMilliseconds}ms");
                }
                catch (Exception ex)
                {
                    if (ex is Microsoft.ClearScript.ScriptEngineException scriptException)
                        Addon.Debug?.ClientDebugMessage(DebugMessageLevel.Error, "ClientScript", this.Title, scriptException.ErrorDetails);
                    else
                        Addon.Debug?.ClientDebugMessage(DebugMessageLevel.Error, "ClientScript", this.Title, "Unknown exception occured: " + ex.Message);
                    throw new Exception(tr._("An error occured while initializing the Client Script context for the owner document. {0}", ex));
                }

                if (preparePreview)
                    InitPreview(true);

                // Any locked document field makes the open document read-only, and Remark reports
                // it.
                this.NoDocumentLock = this.FieldList.OfType<EntityDocumentPropertymodel>().Any(a => a.IsLocked);
                this.CreatedByText = this.GetCommonString(this.Entities, a => a.CreatedByDisplay, tr._("Unknown"));
                this.CreatedOnBehalfText = this.GetCommonString(this.Entities, a => a.CreatedOnBehalfOfDisplay, tr._("Unknown"));
                // Only entities with a Created date take part.
                this.CreatedText = GetCommonDate(this.Entities.Where(a => a.Created.HasValue), a => a.Created.Value);

                if (this.Entities.Any(a => a.Modified != null))
                {
                    this.ModifiedByText = this.GetCommonString(this.Entities, a => a.ModifiedByDisplay, tr._("Unknown"));
                    // For each entity the display name is preferred over the raw value. Entities
                    // that were never modified contribute their creation values instead.
                    this.ModifiedOnBehalfText = this.GetCommonString(this.Entities, a =>
                    {
                        if(a.Modified.HasValue)
                        {
                            if(!string.IsNullOrEmpty(a.ModifiedOnBehalfOfDisplay))
                                return a.ModifiedOnBehalfOfDisplay;
                            else
                                return a.ModifiedOnBehalfOf;
                        }
                        else
                        {
                            if(!string.IsNullOrEmpty(a.CreatedOnBehalfOfDisplay))
                                return a.CreatedOnBehalfOfDisplay;
                            else
                                return a.CreatedOnBehalfOf;
                        }
                    }, tr._("Unknown"));
                    // Only entities that have a Modified date are covered.
                    this.ModifiedText = GetCommonDate(this.Entities.Where(a => a.Modified.HasValue), a => a.Modified.Value);
                    this.IsModified = true;
                }
                else
                {
                    this.ModifiedText = String.Empty;
                    this.ModifiedByText = String.Empty;
                    this.ModifiedOnBehalfText = String.Empty;
                    this.IsModified = false;
                }

                // Archive texts are set only when every entity has an expiration date. Otherwise
                // IsArchived is false and the archive texts are left unchanged.
                if (this.Entities.All(a => a.ExpirationDate != null))
                {
                    this.IsArchived = true;
                    this.ExpirationDateText = this.GetCommonDate(this.Entities, a => a.ExpirationDate ?? DateTime.MinValue);
                    // Storage spans from archiving to expiration, in days across all entities.
                    // Spans of 30 and 90 give CalcTime(30, 90).
                    var min = this.Entities.Min(a => (a.ExpirationDate.Value - a.Archived.Value).TotalDays);
                    var max = this.Entities.Max(a => (a.ExpirationDate.Value - a.Archived.Value).TotalDays);
                    var storageText = tr._("The Entity is stored between {0}.", CalcTime(min, max));
                    var destructionText = String.Empty;
                    min = this.Entities.Min(a => (a.ExpirationDate.Value - DateTime.Now).TotalDays);
                    max = this.Entities.Max(a => (a.ExpirationDate.Value - DateTime.Now).TotalDays);
                    // A minimum at or below zero means at least one entity has expired. If others
                    // are still pending, the text names the longest remaining time; if all have
                    // expired, it is plain. Otherwise the remaining times are given as a range.
                    if (min <= 0)
                    {
                        if (max > 0)
                            destructionText = tr.C_("Neutral", "The Entity can be destroyed within {0}.", CalcTime(max));
                        else
                            destructionText = tr.C_("Neutral", "The Entity can be destroyed.");
                    }
                    else
                    {
                       destructionText = tr.C_("Neuter", "The Entity may be destroyed between {0}.", CalcTime(min, max));
                    }
                    this.ExpirationDurationText = storageText + ", " + destructionText;
                    this.ArchivedText = this.GetCommonDate(this.Entities, a => a.Archived.Value);
                    this.ArchivedByText = this.GetCommonString(this.Entities, a => a.ArchivedByDisplay, tr._("Unknown"));
                    this.ArchivedOnBehalfText = this.GetCommonString(this.Entities, a =>
                        {
                            if(!string.IsNullOrEmpty(a.ArchivedOnBehalfOfDisplay))
                                return a.ArchivedOnBehalfOfDisplay;
                            else
                                return a.ArchivedOnBehalfOf;
                    }, tr._("Unknown"));
                }
                else
                {
                    this.IsArchived = false;
                }
            }
            catch (Exception e)
            {
                // With a GUI the error is logged, its innermost message is shown and the window
                // closes. Without one, it is rethrown as a ContainerException.
                if (this.HasDialogGUI && HelperService != null)
                {
                    Logging.WriteException(e);
                    this.HelperService.ShowMessage(e.Unwrap().Message, tr._("Error"), MessageButton.OK);
                    HelperService?.CloseWindow();
                }
                else
                {
                    throw new ContainerException(e);
                }
            }
            Helper.Checkpoint(null, "ERP", 2302, "UpdateFields()");
        }

        private void ReleaseLocks()
        {
            // Releases every lock held in the lock dictionary.
            LockDict.ReleaseAllLocks();
        }
        public bool HasChanged()
        {
            // A disposed model never reports changes, which also stops CanCreate and DoCancel from
            // using its field list.
            if (this.disposedValue) return false;
            if (!this.IsReadOnly)
            {
                // New entities count as a change only in a top-level container. Edits with
                // validation errors, or values the container rejects, never count as a savable
                // change.
                if (this.FieldList.HasChanges ||
                    (!this.EntityContainer.IsChildContainer && this.Entities.Any(a => a.State == EntityState.New)))
                {
                    if (this.FieldList.HasValidationErrors == false)
                    {
                        return this.EntityContainer?.HasValidValues(this.FieldList) ?? true;
                    }
                }
            }
            return false;
        }

        public bool DoCancel()
        {
            // After Close has run, or once DialogResult is set, closing proceeds without asking.
            if (!m_close)
            {
                if (!DialogResult.HasValue)
                {
                    bool? result = false;
                    if (HasChanged() && this.FieldList.IsValid)
                    {
                        // Without a message service the answer is null, which leads to the cancel
                        // branch and keeps the dialog open.
                        var ask = this.MessageBoxService?.ShowMessage(tr._("The information has changed.\n\nDo you want to save it?"), tr._("Question"), MessageButton.YesNoCancel, MessageIcon.Warning);
                        if (ask == MessageResult.Yes)
                        {
                            try
                            {
                                // If saving fails, the error is shown and the result becomes null,
                                // so the dialog stays open.
                                DoSaveAction();
                                result = true;
                            }
                            catch (Exception e)
                            {
                                Logging.WriteException(e);
                                this.MessageBoxService?.ShowMessage(e.Unwrap().Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
                                result = null;
                            }

                        }
                        else if ((ask == MessageResult.No))
                        {
                            result = false;
                        }
                        else
                        {
                            result = null;
                        }
                    }

                    // The entity lock is released and DialogResult set only when the user chose
                    // Yes with a successful save, or No.
                    if (result.HasValue)
                    {
                        ReleaseEntityLock();
                        if (!DialogResult.HasValue)
                            DialogResult = result;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void DoCreate()
        {
            // The steps run in this order: create the new entity, switch to its default action
            // view, rebuild the fields with preview and focus, then clear the neighbour entities.
            this.Entities = new ERPEntity[] { EntityContainer.CreateNewEntity() };
            this.SwitchViewMode(EntityContainer.GetActionRef(null).Value, true);
            this.UpdateFields(true, true);
            ClearNeighborEntities();
        }

        private Boolean CanCreate()
        {
            if (this.disposedValue) return false;
            // Creating is blocked while in create mode, while unsaved changes exist, or when the
            // container does not allow new entities.
            return this.IsCreate == false && HasChanged() == false && this.EntityContainer.CanCreateEntities;
        }

        public void SaveInternalDialog()
        {
            // The entity lock is released only when the internal save reports success.
            if (DoSaveInternalWithAction(false))
                ReleaseEntityLock();
        }
    }
}
