/*
 * Holds the lock and state flags, the entity data, the display texts and the preview handling of
 * the entity edit dialog model. Setting Entities recomputes EntityArchived and IsReadOnlyEntity,
 * and the lock flag setters raise notifications so bindings re-read IsReadOnly. OCR may first ask
 * the user and save, then moves to the dispatcher thread and sends the first entity to the ERP
 * connection in a background task behind a wait window; the returned entities replace Entities.
 * Preview models are built from FieldList and the dialog layout only when the ref path has
 * changed, then initialised against the preview controller and updated on property changes. Child
 * models register under the last segment of their path, and their preview actions are appended to
 * every preview model of this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using DevExpress.Mvvm;
using DevExpress.Data;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;

using MelnoTec.SME.GUI;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes.Layout;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.Collections;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal partial class EntityEditModel : ViewModelBase, IDialogModel
    {
        #region Public Properties

        public DMSLockDictionary LockDict { get; private set; }
        public ERPLockDictionary EntityLockDict { get; private set; }

        /// <summary>
        /// Only a real change raises the extra notifications, for IsReadOnly and both lock flags,
        /// so bindings on those flags are refreshed together.
        /// </summary>
        public Boolean EntityArchived { get => GetValue<Boolean>(); private set { if (SetValue(value)) { RaisePropertyChanged("IsReadOnly"); RaisePropertyChanged("NoDocumentLock"); RaisePropertyChanged("NoEntityLock"); } } }
        public Boolean NoEntityLock { get => GetValue<Boolean>(); private set { if (SetValue(value)) { RaisePropertyChanged("IsReadOnly"); RaisePropertyChanged("NoDocumentLock"); RaisePropertyChanged("NoEntityLock"); } } }
        /// <summary>
        /// Unlike the other lock flags, a change here re-raises only the two lock flags and not
        /// IsReadOnly.
        /// </summary>
        public Boolean EntityOwnLock { get => GetValue<Boolean>(); private set { if (SetValue(value)) { RaisePropertyChanged("NoDocumentLock"); RaisePropertyChanged("NoEntityLock"); } } }
        public Boolean NoDocumentLock { get => GetValue<Boolean>(); private set { if (SetValue(value)) { RaisePropertyChanged("IsReadOnly"); RaisePropertyChanged("NoDocumentLock"); RaisePropertyChanged("NoEntityLock"); } } }


        /// <summary>
        /// With canUpdate and a savable entity, the entity is saved before OCR. With askForSave,
        /// any answer but Yes ends the call, including a null answer when no MessageBoxService
        /// exists. OCR runs without a save when canUpdate is false or there is nothing to save.
        /// </summary>
        public void PerformOcr(string fieldName, bool canUpdate, bool askForSave)
        {
            if (canUpdate && CanSaveEntity())
            {
                if (askForSave)
                {
                    MessageResult? answer;
                    // Off the UI thread, the whole call is re-run through the dispatcher so the
                    // message box is shown there, and the return stops this thread from running it
                    // twice. A null HelperService or dispatcher gives null rather than false, so
                    // the call continues on the current thread.
                    if (HelperService?.ThreadDispatcher?.CheckAccess() == false)
                    {
                        HelperService.ThreadDispatcher.Invoke(() =>
                        {
                            PerformOcr(fieldName, canUpdate, askForSave);
                        });
                        return;
                    }
                    else
                    {
                        answer = MessageBoxService?.ShowMessage(tr._("You have unsaved data, which needs to be saved for the OCR operation to proceed.\nDo you want to save your changes and process now?"), tr._("Save changes before proceeding?"), MessageButton.YesNo, MessageIcon.Warning);
                    }
                    if (answer != MessageResult.Yes) { return; }
                }
                // The save comes first because the prompt states that unsaved data must be saved
                // for OCR to proceed.
                DoSaveInternalWithAction(true);
            }
            // This is reached after a save, or directly when canUpdate is false or nothing needs
            // saving; in the latter case canUpdate later also blocks applying the result.
            PerformOCRInternal(fieldName, canUpdate, askForSave);
        }

        private void PerformOCRInternal(string fieldName, bool canUpdate, bool askForSave)
        {
            // The method hops to the dispatcher the same way as PerformOcr, because the wait
            // window, the message box and the update of Entities follow.
            if (HelperService?.ThreadDispatcher?.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.Invoke(() =>
                {
                    PerformOCRInternal(fieldName, canUpdate, askForSave);
                });
                return;
            }
            try
            {
                WaitWindowStatus windowStatus = new WaitWindowStatus();
                windowStatus.WaitMessage = tr._("Waiting for the OCR Task to finish!");
                // The task sets this captured variable, and it is read only after WaitWindow.Show
                // returns; it stays null when the task caught an ERPException.
                ERPEntity[] erpEntities = null;
                var waitTask = Task.Run(async () =>
                {
                    try
                    {
                        // This needs at least one entity; only the first entity is sent.
                        erpEntities = await Addon.ERPConnection.ProcessOCR(m_refPath, new[] { Entities[0] }, fieldName);
                    }
                    catch (ERPException)
                    {
                        // An OCR the server could not perform (no result, several results, not
                        // possible) leaves the dialog as it is.
                    }
                });

                WaitWindow.Show(windowStatus, waitTask, HelperService);
                // The OCR result replaces the dialog data only when updating is allowed and the
                // server returned entities; otherwise the fields keep their current values.
                if (canUpdate && erpEntities != null)
                {
                    // Setting Entities recomputes EntityArchived and IsReadOnlyEntity and marks
                    // the entities as changed before UpdateFields refreshes the fields.
                    Entities = erpEntities;
                    UpdateFields(true, false);
                }
            }
            catch (Exception ex)
            {
                // Failures while setting up the task, showing the wait window or applying the
                // result are logged and reported with the message of the unwrapped exception.
                Logging.WriteException(ex);
                MessageBoxService?.ShowMessage(tr._("An error occured while trying to start OCR!\n{0}", new object[] { ex.Unwrap().Message }), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }
        
        /// <summary>
        /// Any one source makes the dialog read-only: for example, NoDocumentLock false,
        /// NoEntityLock true and IsReadOnlyEntity false gives true.
        /// </summary>
        public bool IsReadOnly { get => NoDocumentLock || NoEntityLock || IsReadOnlyEntity; }
        public bool IsCreate { get => GetValue<bool>(); private set => SetValue(value); } 
        /// <summary>
        /// On a real change, EntityArchived becomes true if any entity is Archived, and
        /// IsReadOnlyEntity becomes true for an empty array. For example, two entities, one of them
        /// Archived, give EntityArchived true and IsReadOnlyEntity false.
        /// </summary>
        public ERPEntity[] Entities { get => GetValue<ERPEntity[]>(); private set { if (SetValue(value)) { EntityArchived = Entities.Any(e => e.State == EntityState.Archived); IsReadOnlyEntity = !Entities.Any(); m_entitesChanged = true; } } }
        public string CreatedText { get => GetValue<string>(); private set => SetValue(value); }
        public string CreatedByText { get => GetValue<string>(); private set => SetValue(value); }
        public string ModifiedText { get => GetValue<string>(); private set => SetValue(value); }
        public string ModifiedByText { get => GetValue<string>(); private set => SetValue(value); }
        /// <summary>
        /// The Has… flag is derived from this text, so it is raised here whenever the text changes.
        /// </summary>
        public string ModifiedOnBehalfText { get => GetValue<string>(); private set { if (SetValue(value)) RaisePropertyChanged("HasModifiedOnBehalf"); } }
        public string CreatedOnBehalfText { get => GetValue<string>(); private set { if (SetValue(value)) RaisePropertyChanged("HasCreatedOnBehalf"); } }
        public string ArchivedOnBehalfText { get => GetValue<string>(); private set { if (SetValue(value)) RaisePropertyChanged("HasArchivedOnBehalf"); } }
        /// <summary>
        /// These are computed on every read with no storage; an empty or null text counts as
        /// absent.
        /// </summary>
        public bool HasModifiedOnBehalf { get => !string.IsNullOrEmpty(ModifiedOnBehalfText); }
        public bool HasCreatedOnBehalf { get => !string.IsNullOrEmpty(CreatedOnBehalfText); }
        public bool HasArchivedOnBehalf { get => !string.IsNullOrEmpty(ArchivedOnBehalfText); }
        public bool IsModified { get => GetValue<bool>(); private set => SetValue(value); }
        public bool IsArchived { get => GetValue<bool>(); private set => SetValue(value); }
        public string ExpirationDateText { get => GetValue<string>(); private set => SetValue(value); }
        public string ExpirationDurationText { get => GetValue<string>(); private set => SetValue(value); }
        public string ArchivedText { get => GetValue<string>(); private set => SetValue(value); }
        public string ArchivedByText { get => GetValue<string>(); private set => SetValue(value); }
        /// <summary>
        /// A changed dialog configuration rebuilds the buttons through UpdateButtons.
        /// </summary>
        public ERPDialogConfig DialogConfig { get => GetValue<ERPDialogConfig>(); private set { if(SetValue(value)) { UpdateButtons(); } } }

        public EntityPropertyList FieldList { get => GetValue<EntityPropertyList>(); private set => SetValue(value); }
        public IDictionary<string, IEntityPropertyFieldInfo> Fields { get => GetValue<IDictionary<string, IEntityPropertyFieldInfo>>(); private set => SetValue(value); }

        public bool SurpressChangeNotifications { get => GetValue<bool>(); private set => SetValue(value); }

        public DelegateCommand<string> ButtonClickCommand { get; }
        public DelegateCommand CancelCommand { get; private set; }

        public ObservableCollection<PreviewModelBase> PreviewModels { get => GetValue<ObservableCollection<PreviewModelBase>>(); private set => SetValue(value); }

        public bool ShowFullScreen { get => GetValue<bool>(); private set => SetValue(value); }

        /// <summary>
        /// A preview exists only for a single entity when the client supports previews. Fields in
        /// Read show mode are skipped. A document, folder or OCR field with no preview flag counts
        /// as previewable. A reference field counts if it has document columns and no false flag,
        /// as CreatePreviewModels creates its preview.
        /// </summary>
        public bool HasPreview
        {
            get
            {
                // With several entities, no preview support, or no field list yet, the getter
                // returns false without looking at any field.
                if (Entities.Length == 1 && HasPreviewSupport && FieldList != null)
                {
                    foreach (var field in FieldList.OfType<EntityDialogPropertyModelBase>())
                    {
                        if (field.IsVisibleServer)
                        {
                            if (field.Field.DataType == ERPDataType.Directory || field.Field.DataType == ERPDataType.Document || field.Field.DataType == ERPDataType.OCRData)
                            {
                                string previewAtt = field.Field.Config.GetStringValue(FieldConfig.k_allowPreviewFlag);
                                // A missing show mode defaults to Modifiable, so only an explicit
                                // Read mode skips the field; reference fields are not checked for
                                // show mode.
                                if (field.Field.Config.GetIntValue(FieldConfig.k_showModeFlag, (int)FieldGridTabPageType.Modifiable) == (int)FieldGridTabPageType.Read)
                                {
                                    continue;
                                }
                                // An empty flag counts as previewable at once here, while
                                // CreatePreviewModels substitutes a DRMFlag value before ToBool;
                                // the two decisions must stay in step.
                                if (string.IsNullOrEmpty(previewAtt))
                                {
                                    return true;
                                }
                                if (previewAtt.ToBool())
                                {
                                    return true;
                                }
                            }
                            else if (field.Field.DataType == ERPDataType.Entity || field.Field.DataType == ERPDataType.EntityList)
                            {
                                if (field is EntityReferencePropertyModelBase && (field as EntityReferencePropertyModelBase).HasDocumentColumns)
                                {
                                    string previewAtt = field.Field.Config.GetStringValue(FieldConfig.k_allowPreviewFlag);
                                    if (string.IsNullOrEmpty(previewAtt) || previewAtt.ToBool())
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        private bool HasPreviewSupport
        {
            get
            {
                // The helper is asked once, and the answer is cached in the nullable field for
                // every later read.
                if (!m_hasPreviewSupport.HasValue)
                {
                    m_hasPreviewSupport = Helper.MelveVo.HasPreviewSupport();
                }
                return m_hasPreviewSupport.Value;
            }
        }

        /// <summary>
        /// Each preview model is reset in place; the collection itself and the controller are kept.
        /// </summary>
        public void ResetPreview()
        {
            foreach (var model in PreviewModels)
            {
                model.Reset();
            }
        }

        /// <summary>
        /// Any queued delayed preview update is cancelled first so it cannot run after this
        /// initialisation. Models without an item collection are initialised, and every model is
        /// updated. m_previewLoaded is set even when no controller exists.
        /// </summary>
        public void InitPreview(bool keepSelectedPreview = false)
        {
            if (PreviewController != null)
            {
                m_updatePreviewQueue.RemoveDelayedExecute();
                foreach (var model in PreviewModels)
                {
                    if (model.PreviewItemCollection == null)
                    {
                        model.Init(PreviewController);
                    }
                    model.Update();
                }
                // The selection is kept only when asked and the current item is visible. A null
                // selection makes the test true, so a new item is chosen.
                if (!keepSelectedPreview || PreviewController.SelectedItem?.Visible != true)
                {
                    // This picks the first visible collection in PreviewModels order, or null when
                    // none is visible.
                    PreviewController.SelectedItem = PreviewModels.FirstOrDefault(a => a.PreviewItemCollection.Visible)?.PreviewItemCollection;
                }
            }
            m_previewLoaded = true;
        }

        public void InitPreviewController(IParentWindow wnd)
        {
            // Without preview support, no controller is created and no models are prepared.
            if (HasPreviewSupport)
            {
                // The controller is created once per model; later calls only re-initialise the
                // models.
                if (PreviewController == null)
                {
                    PreviewController = Helper.MelveVo.GetPreviewController(wnd);
                    PreviewController.InfoText = tr._("No document available for preview.");
                }
                PreparePreview();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Models are rebuilt only when the ref path differs from the one they were built for, and
        /// the old models are disposed first. A second call for the same path does nothing.
        /// </summary>
        private void CreatePreviewModels()
        {
            if (HasPreviewSupport)
            {
                if (m_previewRefPath != m_refPath)
                {
                    DisposePreviewModels();
                    foreach (var field in FieldList.OfType<EntityDialogPropertyModelBase>())
                    {
                        if (field.IsVisibleServer)
                        {
                            if (field.Field.DataType == ERPDataType.Directory)
                            {
                                string preview = field.Field.Config.GetStringValue(FieldConfig.k_allowPreviewFlag);
                                // An empty flag falls back to the integer of
                                // DRMFlag.EnabledFlags.FolderPreview as text, which ToBool then
                                // judges like a configured flag.
                                if (string.IsNullOrEmpty(preview))
                                {
                                    preview = ((int)DRMFlag.EnabledFlags.FolderPreview).ToString();
                                }
                                if (preview.ToBool())
                                {
                                    PreviewModelBase prevModel = new DirectoryPreviewModel(field,
                                        new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                    prevModel.SetActions(GetPreviewActions(prevModel));
                                    PreviewModels.Add(prevModel);
                                }
                            }
                            else if (field.Field.DataType == ERPDataType.Document || field.Field.DataType == ERPDataType.OCRData)
                            {
                                string preview = field.Field.Config.GetStringValue(FieldConfig.k_allowPreviewFlag);
                                if (string.IsNullOrEmpty(preview))
                                {
                                    preview = ((int)DRMFlag.EnabledFlags.DocumentPreview).ToString();
                                }
                                if (preview.ToBool())
                                {
                                    // One document field can produce up to four models, added in
                                    // this order: attached document, main document, standard
                                    // attachments, preview attachments. For example,
                                    // ShowMainDocument and ShowAdditionalAttachments alone give
                                    // three models: main, standard and preview attachments. This
                                    // order decides which one InitPreview selects first.
                                    PreviewConfig config = PreviewConfig.FromConfig(field.Field.Config);
                                    PreviewModelBase prevModel;
                                    if (config.ShowAttachedDocument)
                                    {
                                        prevModel = new DocumentPreviewModel(field,
                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction }, AttachmentType.Order, config);
                                        prevModel.SetActions(GetPreviewActions(prevModel));
                                        PreviewModels.Add(prevModel);
                                    }

                                    if (config.ShowMainDocument)
                                    {
                                        prevModel = new DocumentPreviewModel(field,
                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction }, null, config);
                                        prevModel.SetActions(GetPreviewActions(prevModel));
                                        PreviewModels.Add(prevModel);
                                    }

                                    if (config.ShowAdditionalAttachments)
                                    {
                                        prevModel = new DocumentPreviewModel(field,
                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction }, AttachmentType.StandardAttachments, config);
                                        prevModel.SetActions(GetPreviewActions(prevModel));
                                        PreviewModels.Add(prevModel);
                                        prevModel = new DocumentPreviewModel(field,
                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction }, AttachmentType.PreviewAttachments, config);
                                        prevModel.SetActions(GetPreviewActions(prevModel));
                                        PreviewModels.Add(prevModel);
                                    }
                                }
                            }
                            else if (field.Field.DataType == ERPDataType.Entity || field.Field.DataType == ERPDataType.EntityList)
                            {
                                // A reference field gets a preview only when it has document
                                // columns; the pattern variable gives the typed field.
                                if (field is EntityReferencePropertyModelBase refField && refField.HasDocumentColumns)
                                {
                                    string preview = field.Field.Config.GetStringValue(FieldConfig.k_allowPreviewFlag);
                                    if (string.IsNullOrEmpty(preview))
                                    {
                                        preview = ((int)DRMFlag.EnabledFlags.DocumentPreview).ToString();
                                    }
                                    if (preview.ToBool())
                                    {
                                        PreviewModelBase prevModel = new ReferencePreviewModel(field, 
                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                        prevModel.SetActions(GetPreviewActions(prevModel));
                                        PreviewModels.Add(prevModel);
                                    }
                                }
                            }
                        }
                    }

                    // HasPreview depends on the rebuilt models, so bindings are told to re-read
                    // it.
                    RaisePropertyChanged(nameof(HasPreview));

                    // Fields listed in the layout Preview section get a model if they exist in
                    // FieldList and have none yet. Here visibility and the preview flag are not
                    // checked, and any other data type gets a PrimitivePreviewModel.
                    if (DialogLayout.Preview?.Count > 0)
                    {
                        foreach (var filed in DialogLayout.Preview)
                        {
                            EntityPropertyModelBase model = FieldList.FirstOrDefault(a => a.FieldName == filed.FieldName);
                            if (model != null && !PreviewModels.Any(a => a.PropertyModel == model))
                            {
                                // The layout name is used as the caption when set; otherwise the
                                // field name is used.
                                string name = string.IsNullOrWhiteSpace(filed.Name) ? filed.FieldName : filed.Name;
                                PreviewModelBase prevModel = null;
                                if (model.DataType == ERPDataType.Directory)
                                {
                                    prevModel = new DirectoryPreviewModel(model, name,
                                                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                }
                                else if (model.DataType == ERPDataType.Document || model.DataType == ERPDataType.OCRData)
                                {
                                    prevModel = new DocumentPreviewModel(model, name,
                                        new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                }
                                else if (model.DataType == ERPDataType.Entity || model.DataType == ERPDataType.EntityList)
                                {
                                    prevModel = new ReferencePreviewModel(model, name,
                                                                            new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                }
                                else
                                {
                                    prevModel = new PrimitivePreviewModel(model, name,
                                        new ObservableCollection<IFolderPreviewAction>() { FolderPreviewAction });
                                }
                                prevModel.SetActions(GetPreviewActions(prevModel));
                                PreviewModels.Add(prevModel);
                            }
                        }
                    }
                    // Recording the path makes the next call for the same path a no-op until
                    // m_refPath changes.
                    m_previewRefPath = m_refPath;
                    // Without a controller, the models are initialised later by PreparePreview in
                    // InitPreviewController.
                    if (PreviewController != null)
                    {
                        PreparePreview();
                    }
                }
            }
        }

        /// <summary>
        /// Every model is initialised again, even one that already has an item collection, unlike
        /// InitPreview, which skips those.
        /// </summary>
        private void PreparePreview()
        {
            foreach (var model in PreviewModels)
            {
                model.Init(PreviewController);
            }
        }

        private ObservableCollection<PreviewAction> GetPreviewActions(PreviewModelBase prevModel) => new ObservableCollection<PreviewAction>(GetPreviewActions(this, prevModel));

        /// <summary>
        /// Actions come from the given model's fields whose data type is in TypesForPreviewActions,
        /// with a separator placed in front when there is at least one. For example, two matching
        /// fields give three items: the separator and two actions. No matching field gives an empty
        /// list with no separator.
        /// </summary>
        private IEnumerable<PreviewAction> GetPreviewActions(EntityEditModel model, PreviewModelBase prevModel)
        {
            List<PreviewAction> actions = new List<PreviewAction>();
            foreach (var field in model.FieldList.OfType<EntityDialogPropertyModelBase>())
            {
                if (TypesForPreviewActions.Contains(field.DataType))
                {
                    actions.Add(GetPreviewAction(model, field, prevModel));
                }
            }
            if (actions.Any())
            {
                actions.Insert(0, PreviewAction.GetSeparator(model));
            }
            return actions;
        }

        /// <summary>
        /// The same instance is placed in the action collection of every preview model created
        /// here.
        /// </summary>
        private IFolderPreviewAction FolderPreviewAction { get; set; }

        public IPreviewController PreviewController { get => GetValue<IPreviewController>(); private set => SetValue(value); }

        /// <summary>
        /// The preview of the dialog this one is nested in (its own for the outermost dialog).
        /// </summary>
        private IPreviewController MainPreviewController => ParentModel?.MainPreviewController ?? PreviewController;

        /// <summary>
        /// Nothing happens while m_noUpdatePreview is set or when the property is null. Scan
        /// options are refreshed for every other change, even when no preview model is bound to the
        /// property.
        /// </summary>
        public void OnPropertyChanged(EntityPropertyModelBase property, bool noSwitch, int milliseconds = 1000)
        {
            if (!m_noUpdatePreview && property is not null)
            {
                // Only models bound to this exact property model trigger an update; all models are
                // updated once one matches.
                List<PreviewModelBase> prevModels = PreviewModels.Where(a => a.PropertyModel == property).ToList();
                if (prevModels?.Any() == true)
                {
                    Action action = () =>
                    {
                        // The bitwise or evaluates both flags and gives the same result as a
                        // logical or.
                        bool shouldNotSwitch = m_noSwitchPreview | noSwitch;
                        IPreviewItemCollection mpr_c = MainPreviewController.SelectedItem;
                        bool found = false;
                        foreach (var model in PreviewModels)
                        {
                            model.Update();
                            // found records whether the main controller currently shows one of
                            // this model's previews. If it does not, for example when a child
                            // dialog changes a field while the outer preview shows the parent's
                            // own document, the first affected preview is selected.
                            if (!found && model.PreviewItemCollection == mpr_c) { found = true; }
                        }
                        var pm = prevModels.FirstOrDefault();
                        if (!found && !shouldNotSwitch && pm is not null)
                        {
                            MainPreviewController.SelectedItem = pm.PreviewItemCollection;
                        }
                    };

                    // The action runs through HelperService only when it is an IParentWindow
                    // reporting that an invoke is required; otherwise it runs inline.
                    if ((HelperService as IParentWindow)?.InvokeRequired == true)
                    {
                        HelperService.Invoke(action);
                    }
                    else
                    {
                        action.Invoke();
                    }
                }
                RefreshScanOptions(false);
            }
        }

        /// <summary>
        /// The child is stored under the last segment of its path, so a second child with the same
        /// name replaces the first. A child with no name is not stored but still adds its preview
        /// actions, each group led by its own separator.
        /// </summary>
        private void RegisterChildModel(EntityEditModel child)
        {
            string name = child.Path.LastOrDefault();
            if (!string.IsNullOrEmpty(name))
            {
                m_childDict[name] = child;
            }
            foreach (var prevModel in PreviewModels)
            {
                foreach (var action in GetPreviewActions(child, prevModel))
                {
                    prevModel.PreviewActions.Add(action);
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty name and for names never registered.
        /// </summary>
        public EntityEditModel GetChildModel(string fieldName)
        {
            if (!string.IsNullOrEmpty(fieldName) && m_childDict.ContainsKey(fieldName))
            {
                return m_childDict[fieldName];
            }
            return null;
        }

        /// <summary>
        /// This reverses RegisterChildModel: the name entry is removed and every action whose Model
        /// is this child is taken out of each preview model.
        /// </summary>
        private void UnregisterChildModel(EntityEditModel child)
        {
            string name = child.Path.LastOrDefault();
            if (!string.IsNullOrEmpty(name))
            {
                m_childDict.Remove(name);
            }
            foreach (var prevModel in PreviewModels)
            {
                // The actions are picked by matching their model to the child, and
                // copied with ToList so the collection can be changed while iterating.
                foreach (var action in prevModel.PreviewActions.OfType<PreviewAction>().Where(a => a.Model == child).ToList())
                {
                    prevModel.PreviewActions.Remove(action);
                }
            }
        }

        #endregion Public Properties
    }
}
