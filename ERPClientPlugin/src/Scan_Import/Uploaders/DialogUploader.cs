/*
 * Turns scanned pages into PDFs and writes them into document or image fields, either of the
 * owning edit dialog or of new dialogs created through its external reference fields. The
 * constructor builds the scan targets offered to the scan GUI from the owner's own scan profiles
 * and from the profiles of its external reference fields, and throws if none result.
 * GetTypedDataFromStream is called per scanned entry: it resolves the profile through the helper,
 * converts each image set to a PDF and queues the PDFs under a target edit model. PerformImport
 * uploads the queue, applies field assignments and saves and disposes created dialogs, while
 * AbortImport and Dispose drop the queue; none of them dispose the owner dialog.
 */
#define TRACE

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.Scanning.ScanGui;
using DocumentImportHelper = MelnoTec.DMS.ClientPlugin.ERP.Scan_Import.DocumentImportHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import.Uploaders
{
    /// <summary>
    /// Wraps the use of an <see cref="EntityEditModel"/>, all applicable <see cref="ERPScanProfile"/> and child <see cref="ERPScanConfig"/>
    /// through a mandatory <see cref="DocumentImportHelper"/> as an <see cref="IScanDataProvider"/> for a <see cref="ScanImportModel"/> 
    /// to be able to upload documents directly to an entity.<br/>
    /// Depending or the <see cref="ERPScanProfile"/> definition, several documents of one scan session may only be uploaded to a single, 
    /// designated edit dialog (<see cref="DirectScanConfig"/>), resulting in a multi-layer setup in which subordinate <see cref="DirectScanConfig"/> may share
    /// the same target model (<see cref="EntityEditModel"/>) according to their <see cref="ERPScanProfile"/>.
    /// </summary>
    internal class DialogUploader : IScanDataProvider, IDisposable
    {
        private ConnectionAddon _owner;
        private EntityEditModel _ownerDialogModel;
        private bool _includeExtRefs;
        private IHostingWindow _parentWin;
        private DocumentImportHelper _helper;
        private IEnumerable<IScanDataDefinition> _dataDefinitions;
        /// <summary>
        /// Profiles of the owner's own entity container; their documents always go into
        /// _ownerDialogModel itself.
        /// </summary>
        private List<ERPScanProfile> _noExtRefProfiles;
        /// <summary>
        /// Profiles offered through external reference fields, mapped to the field whose create
        /// action builds a fresh target dialog for them.
        /// </summary>
        private Dictionary<ERPScanProfile, EntityExtReferencePropertyModel> _extRefProfiles;
        /// <summary>
        /// Pending PDFs per target model, then per scan config. A model may hold only one queued
        /// set, and every model other than _ownerDialogModel is owned here and disposed after
        /// import, abort or Dispose.
        /// </summary>
        private Dictionary<EntityEditModel, Dictionary<DirectScanConfig, byte[]>> _unimportedDocuments;
        private Action _abortCallback;

        public event EventHandler ImportStarted;
        public event EventHandler ImportFinished;

        private bool _isDisposed;


        internal DialogUploader(ConnectionAddon addon, EntityEditModel dialogModel, DocumentImportHelper helper, Action abortCallback, 
            bool includeExtRefs = true, IHostingWindow parentWindow = null)
        {
            // Addon and dialog model are required; a null helper is accepted, but
            // GetTypedDataFromStream then always returns false because the exported types come
            // back null.
            _owner = addon ?? throw new ArgumentNullException();
            _ownerDialogModel = dialogModel ?? throw new ArgumentNullException();
            _helper = helper;

            _abortCallback = abortCallback;

            _includeExtRefs = includeExtRefs;
            _parentWin = parentWindow;
            _noExtRefProfiles = new List<ERPScanProfile>();
            _extRefProfiles = new Dictionary<ERPScanProfile, EntityExtReferencePropertyModel>();
            _unimportedDocuments = new Dictionary<EntityEditModel, Dictionary<DirectScanConfig, byte[]>>();
            // BuildDataDefinitions reads _includeExtRefs and _ownerDialogModel and fills both
            // profile collections, so every assignment above has to happen first.
            _dataDefinitions = BuildDataDefinitions();

            // BuildDataDefinitions returns null when no profile qualifies and an empty list when
            // every profile is filtered out later; both cases end construction here.
            if (!(_dataDefinitions?.Any() ?? false))
                throw new InvalidOperationException(tr._("Direct document uploader has not been set up for any profile specified in the configuration."));
        }


        public bool UserSuppliesInstanceNames => false;

        public bool OfferCreateVersion => false;

        public bool OfferOcr => false;

        public bool VersionReadOnly => false;

        public bool OcrReadOnly => false;

        public bool SingleDocumentOnly => false;

        /// <summary>
        /// A new empty dictionary is created on every read, so no name pattern elements are ever
        /// offered.
        /// </summary>
        public Dictionary<string, string> NamePatternElements => new Dictionary<string, string>();

        public IEnumerable<IScanDataDefinition> DataDefinitions => _dataDefinitions;


        public bool GetTypedDataFromStream(IScanDataType entry)
        {
            ERPScanProfile profileToImportTo = null;

            // The helper decides which profile the scanned entry belongs to through the out
            // parameter, and which typed parts of it are exported.
            List<IScanDataType> importedTypes = _helper?.GetExportedTypes(entry, out profileToImportTo)?.ToList();
            if (importedTypes == null || profileToImportTo == null)
            {
                Logging.WriteError("No direct import target or no data to import verified for this document or due to technical error.");
                return false;
            }

            // One PDF per DirectScanConfig of this entry; only after all of them succeed is the
            // set queued, so any early return leaves _unimportedDocuments untouched. Two parts
            // sharing one config make Add throw, which the catch below turns into false.
            var pdfDocuments = new Dictionary<DirectScanConfig, byte[]>();
            try
            {
                //convert image to pdf
                foreach (var importedType in importedTypes.ToArray())
                {
                    if (importedType.Images == null || !importedType.Images.Any())
                    {
                        Logging.WriteError("Erroneous image data entered – do not create any version.");
                        return false;
                    }

                    // A part whose assigned type is not a DirectScanConfig, or whose PDF comes
                    // back null (also when no creator is available), rejects the whole entry.
                    var scanTarget = importedType.AssignedType as DirectScanConfig;
                    if (scanTarget != null)
                        pdfDocuments.Add(scanTarget, _helper?.PdfCreator?.CreatePdf(importedType.Images));
                    if (scanTarget == null || pdfDocuments[scanTarget] == null)
                    {
                        Logging.WriteError("Erroneous image data entered – do not create any document.");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteError("Error creating PDF document: ", e);
                return false;
            }

            // Owner profiles target the owner dialog itself; external reference profiles get a new
            // dialog from the field's default create action, falling back to the
            // select-file-and-create action, and that dialog shares the owner's HelperService.
            EntityEditModel targetModel = null;
            if (_noExtRefProfiles.Contains(profileToImportTo))
                targetModel = _ownerDialogModel;
            else if (_extRefProfiles.ContainsKey(profileToImportTo))
            {
                targetModel = null;
                EntityExtReferencePropertyModel extRefModel = _extRefProfiles[profileToImportTo];
                ERPViewAction createAcion = extRefModel?.ViewActions?.GetDefaultCreateAction(_owner) ?? extRefModel?.ViewActions?.GetDefaultSelectFileAndCreateAction(_owner);
                if(createAcion != null)
                    try
                    {
                        // Failures while creating the model are only logged here; the null check
                        // below then decides whether the entry is rejected.
                        targetModel = extRefModel?.GetModel(createAcion, true);
                        targetModel.HelperService = _ownerDialogModel.HelperService;
                    }
                    catch (Exception e)
                    {
                        Logging.WriteError("Data of the document could not be transferred: ", e);
                    }
            }
            else
            {
                Logging.WriteError("Data of the document could not be transferred.");
                return false;
            }

            if (targetModel == null)
            {
                Logging.WriteError("Data of the document could not be transferred.");
                return false;
            }

            // Since every owner-profile entry targets the same _ownerDialogModel, a second such
            // entry in one session is refused until import or abort clears the queue.
            if(_unimportedDocuments.ContainsKey(targetModel))
            {
                Logging.WriteError("Multiple verified transfer of the same document to data editor.");
                return false;
            }

            _unimportedDocuments.Add(targetModel, pdfDocuments);
            return true;
        }

        public bool PerformImport()
        {
            // ImportFinished is raised in the finally block, so listeners see it even when
            // ImportDocuments throws.
            ImportStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                return ImportDocuments();
            }
            finally
            {
                ImportFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///		use connection to add or import documents of the client to or into the ERP server according to the define config profiles
        /// </summary>
        /// <returns>true if the import was successful, false if not</returns>
        private bool ImportDocuments()
        {
            // An empty queue counts as a successful import.
            if (!(_unimportedDocuments?.Any() ?? false))
                return true;
            bool succeeded = true;

            // Counts uploads per config across all target models, so the ordinal handed to
            // ImportDocument keeps rising: config C uploaded for dialog A and then dialog B gets 1
            // and then 2. The count is stored as soon as a task is created, even if that upload
            // then fails.
            var subordniateDocCounter = new Dictionary<DirectScanConfig, int>();
            foreach (EntityEditModel dialogModel in _unimportedDocuments.Keys)
            {
                bool allDocumentsOfThisDialogApplied = true;
                // The profile used for field assignments is taken from the parent definition of
                // the first queued config of this dialog.
                ERPScanProfile fieldProfile = _unimportedDocuments[dialogModel].FirstOrDefault().Key.Parent?.ScanProfile;
                // Keys are copied so the loop can overwrite values below while iterating;
                // TakeWhile stops this dialog's remaining documents after the first failure.
                foreach (DirectScanConfig documentType in _unimportedDocuments[dialogModel].Keys.ToArray().TakeWhile(docType => allDocumentsOfThisDialogApplied))
                {
                    int nthDocument = 0;
                    if (!subordniateDocCounter.ContainsKey(documentType))
                        subordniateDocCounter.Add(documentType, nthDocument);
                    else nthDocument = subordniateDocCounter[documentType];
                    nthDocument++;
                    EntityPropertyModelBase targetProp = _helper?.GetPropertyModel(dialogModel, documentType);
                    Task<bool> uploadTask = null;
                    // Only Document and Image properties are uploaded; any other type, or no
                    // matching property, leaves uploadTask null and marks this dialog as failed.
                    switch (targetProp?.DataType)
                    {
                        case ERPDataType.Document:
                        case ERPDataType.Image:
                            uploadTask = _helper?.ImportDocument(targetProp, _unimportedDocuments[dialogModel][documentType], nthDocument);
                            break;
                        default:
                            string dTypeString = targetProp?.DataType.ToString();
                            if (!string.IsNullOrWhiteSpace(dTypeString))
                                Logging.WriteError("Source or target property type {0} is not supported.", dTypeString);
                            else Logging.WriteError("Source data or target property type are not supported.");
                            break;
                    }

                    if (uploadTask == null)
                    {
                        allDocumentsOfThisDialogApplied = false;
                    }
                    else
                    {
                        subordniateDocCounter[documentType] = nthDocument;
                        // The helper's task has to be returned unstarted, since Start throws on a
                        // running task; WaitWindow shows progress while Result blocks until the
                        // upload ends.
                        uploadTask.Start();
                        WaitWindow.Show(tr._("Importing document..."), uploadTask, _parentWin);
                        allDocumentsOfThisDialogApplied = uploadTask.Result;

                        // The PDF bytes are released and the property model disposed after each
                        // attempt, whether the upload succeeded or not.
                        _unimportedDocuments[dialogModel][documentType] = null;
                        targetProp.Dispose();
                    }
                }

                // Field assignments run even when one of this dialog's uploads failed.
                if (fieldProfile != null)
                    _helper?.PerformFieldAssignments(dialogModel, fieldProfile);

                succeeded &= allDocumentsOfThisDialogApplied;
                // Created dialogs are saved only when all their documents applied and the
                // connection is absent or supports temporary uploads, but they are disposed either
                // way; the owner dialog is neither saved nor disposed here.
                if (dialogModel != _ownerDialogModel)
                {
                    if (allDocumentsOfThisDialogApplied)
                    {
                        if ((_owner.Connection == null) || DMSUploadHelper.IsTempUploadSupported(_owner.Connection))
                        {
                            if (dialogModel.CanSaveEntity())
                                dialogModel.SaveInternalDialog();
                            else Logging.WriteWarn("Could not save the dialog, data save operation is not permitted.");
                        }
                    }
                    dialogModel.Dispose();
                }
            }
            // The queue is emptied regardless of the outcome, so failed documents are not retried
            // by a later call.
            _unimportedDocuments.Clear();

            return succeeded;
        }

        /// <summary>
        /// Discards every queued PDF and disposes created dialogs; a Dispose that throws makes the
        /// result false but does not stop the remaining dialogs from being released.
        /// </summary>
        public bool AbortImport()
        {
            bool abortSucceded = true;
            if (_unimportedDocuments?.Any() ?? false)
            {
                foreach (EntityEditModel dialogModel in _unimportedDocuments.Keys)
                {
                    foreach (DirectScanConfig docType in _unimportedDocuments[dialogModel].Keys.ToArray())
                        _unimportedDocuments[dialogModel][docType] = null;
                    _unimportedDocuments[dialogModel].Clear();

                    if (dialogModel != _ownerDialogModel)
                        try
                        {
                            dialogModel.Dispose();
                        }
                        catch
                        {
                            abortSucceded = false;
                        }
                }
                _unimportedDocuments.Clear();
            }

            return abortSucceded;
        }

        /// <summary>
        /// Builds the scan targets: first the external reference profiles, then the owner's own
        /// profiles, each wrapped in a DirectScanProfile and flattened to its single config where
        /// only one exists.
        /// </summary>
        private IEnumerable<IScanDataDefinition> BuildDataDefinitions()
        {
            _extRefProfiles.Clear();
            var definitionsToReturn = new List<IScanDataDefinition>();

            if (_includeExtRefs)
            {
                // Entry fields that are not EntityExtReferencePropertyModel become null through
                // the cast and are skipped by the p == null check further down.
                IEnumerable<EntityExtReferencePropertyModel> extRefs = _ownerDialogModel.FieldList.Where(a => a.DataType == ERPDataType.Entry).Select(a => a as EntityExtReferencePropertyModel);
                foreach (EntityExtReferencePropertyModel p in extRefs)
                {
                    ERPViewAction createAction = null;
                    try
                    {
                        // A NullReferenceException from the lookup is swallowed silently, other
                        // exceptions are logged; either way createAction stays null and the
                        // fallback below is tried.
                        createAction = p?.ViewActions?.GetDefaultCreateAction(_owner);
                    }
                    catch (NullReferenceException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    try
                    {
                        // The select-file-and-create action is only a fallback when no create
                        // action was found above.
                        createAction = createAction ?? p?.ViewActions?.GetDefaultSelectFileAndCreateAction(_owner);
                    }
                    catch (NullReferenceException)
                    {
                        Logging.WriteInfo("No select action specified, external reference field will not be offered as direct scan target.");
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    // A field is offered only with a usable create action, when it is visible and
                    // writable, allows editing a dialog through that action and has at least one
                    // scan profile.
                    if ((createAction == null) || p == null || p.IsReadOnly || !p.IsVisible || !p.CanEditDialog(createAction) || !(p.ViewActions?.ScanProfiles?.Any() ?? false))
                        continue;

                    // Only direct profiles that create a new entry rather than add to an existing
                    // one apply to external reference fields.
                    IEnumerable<ERPScanProfile> extRefImportProfiles = p.ViewActions.ScanProfiles.Where(a => !a.AddToExistingEntry && a.IsDirectProfile);
                    foreach (ERPScanProfile scanProfile in extRefImportProfiles)
                        _extRefProfiles.Add(scanProfile, p);
                }
            }

            // Owner profiles must be direct and match the dialog mode: a create dialog takes
            // profiles with AddToExistingEntry false, an edit dialog those with true. They also
            // need at least one active config whose field exists in the dialog.
            _noExtRefProfiles = (_ownerDialogModel?.EntityContainer?.ScanProfiles?.Where(FilterProfileCreateLike).ToList())?.Where(FilterConfigsOnlyActive).ToList();

            var profilesExtRefAndNoExtRef = _noExtRefProfiles?.ToList();
            if (_extRefProfiles != null && _extRefProfiles.Any())
                profilesExtRefAndNoExtRef.AddRange(_extRefProfiles.Keys);
            if (!(profilesExtRefAndNoExtRef?.Any() ?? false))
            {
                Logging.WriteError("No direct scan profiles for the current edit dialog and/or to be scanned in field level!");
                return null;
            }
            foreach (ERPScanProfile scanProfile in profilesExtRefAndNoExtRef)
            {
                // External reference profiles are marked as targets for new entries, which allows
                // single export and same-type siblings; owner profiles forbid a second sibling of
                // the same type.
                bool isForNewOrExtRefEntry = _extRefProfiles.Keys.Contains(scanProfile);

                var directScanProfileDefinition = new DirectScanProfile(scanProfile, isForNewOrExtRefEntry);
                directScanProfileDefinition.NoSiblings = false;
                directScanProfileDefinition.NoSameSibling = !isForNewOrExtRefEntry;
                directScanProfileDefinition.AllowSingleExport = isForNewOrExtRefEntry;

                if (isForNewOrExtRefEntry)
                    directScanProfileDefinition.DisplayName = _extRefProfiles[scanProfile].DisplayName + ": " + directScanProfileDefinition.DisplayName;
                else
                {
                    foreach (var config in scanProfile.Configs)
                    {
                        if (!config.IsActive)
                            continue;

                        // A config becomes a target only if exactly one field of the owner dialog
                        // has its field name and that field is visible, writable and a Document or
                        // Image field.
                        IEnumerable<EntityPropertyModelBase> relatedModels = _ownerDialogModel.FieldList.Where(a => a.FieldName.Equals(config.Field.FieldName));
                        if (!(relatedModels?.Count() != 1) && relatedModels.First().IsVisible && !relatedModels.First().IsReadOnly &&
                            (relatedModels.First().DataType == ERPDataType.Document || relatedModels.First().DataType == ERPDataType.Image))
                        {
                            var importableConfig = new DirectScanConfig(directScanProfileDefinition, config);
                            importableConfig.DisplayName = config.Field.DisplayName;

                            directScanProfileDefinition.SubdefinitionsList.Add(importableConfig);
                        }
                    }

                    // An owner profile with no usable config is dropped with a warning instead of
                    // being offered empty.
                    if (!directScanProfileDefinition?.Subdefinitions?.Any() ?? true)
                    {
                        Logging.WriteWarn("Scan profile '{0}' has not enough import fields, scan profile will not be offered.",
                            scanProfile.DisplayName);
                        continue;
                    }
                }

                // Exactly one subdefinition is offered on its own after SetParamsToParent; more
                // than one offers the whole profile as a group; with none, nothing is added.
                if (directScanProfileDefinition.Subdefinitions.Count() == 1)
                {
                    IScanDataDefinition dataDefToAdd = directScanProfileDefinition.Subdefinitions.First();
                    (dataDefToAdd as DirectScanConfig)?.SetParamsToParent();

                    definitionsToReturn.Add(dataDefToAdd);
                }
                else if (directScanProfileDefinition.Subdefinitions.Count() > 1)
                    definitionsToReturn.Add(directScanProfileDefinition);
            }

            return definitionsToReturn;
        }

        /// <summary>
        /// For example, with IsCreate true this keeps only direct profiles whose AddToExistingEntry
        /// is false.
        /// </summary>
        private bool FilterProfileCreateLike(ERPScanProfile a) => (a.IsDirectProfile &&
            a.AddToExistingEntry != _ownerDialogModel.IsCreate);

        private bool FilterConfigsOnlyActive(ERPScanProfile a) => a.Configs.Any(FilterActives);
        /// <summary>
        /// The config's field must exist in the owner dialog's Fields, not merely in its FieldList.
        /// </summary>
        private bool FilterActives(ERPScanConfig a) => a.IsActive && _ownerDialogModel.Fields.ContainsKey(a.Field.FieldName);

        /// <summary>
        /// Disposes dialogs still queued except the owner dialog, ignoring their exceptions; the
        /// owner dialog and the helper are left to the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _extRefProfiles = null;
                    if (_unimportedDocuments != null)
                    {
                        foreach (var dialogToDispose in _unimportedDocuments.Where(a => a.Key != _ownerDialogModel))
                            try
                            {
                                dialogToDispose.Key.Dispose();
                            }
                            catch
                            {
                            }
                        _unimportedDocuments = null;
                    }
                }

                _dataDefinitions = null;
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
