/*
 * Turns scanned rows into new entries of an external reference's edit dialog. The constructor
 * works out which direct scan profiles fit that dialog. Each scan row is then turned into PDFs and
 * queued, and PerformImport writes each queued row into a fresh dialog entry of its own. The queue
 * of row key, scan config and PDF tuples is the state shared by GetTypedDataFromStream,
 * PerformImport and AbortImport. The definitions offered to the scanner are fixed at construction,
 * and an empty set makes the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.Scanning.ScanGui;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import.Uploaders
{
    internal class ExtRefDialogUploader : IScanDataProvider, IDisposable
    {
        private ConnectionAddon                                                                    _addon;
        private EntityExtReferencePropertyModel                                                    _extRefModel;
        private IParentWindow                                                                      _parentWindow;
        private DocumentImportHelper                                                               _helper;
        /// <summary>
        /// Holds the profiles that passed both filters in GetDataDefinitions; it starts empty and
        /// is replaced there.
        /// </summary>
        private List<ERPScanProfile>                                                               _scanProfiles;
        private List<IScanDataDefinition>                                                          _dataDefinitions;
        /// <summary>
        /// Queued work: Item1 is the row key shared by all entries of one scan row, Item2 the
        /// DirectScanConfig that received the images, Item3 the PDF bytes built from them.
        /// </summary>
        private List<Tuple<int, IScanDataDefinition, byte[]>>                                      _pendingImports;
        public  event  EventHandler                                                                ImportStarted;
        public  event  EventHandler                                                                ImportFinished;

        /// <summary>
        /// All six capability flags below are fixed to false, so this provider offers no instance
        /// names, versioning or OCR options and does not limit the scan to one document.
        /// </summary>
        public bool UserSuppliesInstanceNames
        {
            get { return false; }
        }

        public bool OfferCreateVersion
        {
            get { return false; }
        }

        public bool OfferOcr
        {
            get { return false; }
        }

        public bool VersionReadOnly
        {
            get { return false; }
        }

        public bool OcrReadOnly
        {
            get { return false; }
        }

        public bool SingleDocumentOnly
        {
            get { return false; }
        }

        /// <summary>
        /// A new empty dictionary is returned on each read, so anything a caller adds to it is not
        /// kept.
        /// </summary>
        public Dictionary<string, string> NamePatternElements
        {
            get { return new Dictionary<string, string>(); }
        }

        public IEnumerable<IScanDataDefinition> DataDefinitions
        {
            get { return _dataDefinitions; }
        }

        /// <summary>
        /// Null arguments throw ArgumentNullException with no parameter name.
        /// </summary>
        internal ExtRefDialogUploader(ConnectionAddon addon, EntityExtReferencePropertyModel extRefModel, DocumentImportHelper helper, IParentWindow parentWindow)
        {
            _addon            = addon ?? throw new ArgumentNullException();
            _extRefModel      = extRefModel ?? throw new ArgumentNullException();
            _parentWindow     = parentWindow ?? throw new ArgumentNullException();
            _helper           = helper ?? throw new ArgumentNullException();
            _scanProfiles     = new List<ERPScanProfile>();
            _pendingImports   = new List<Tuple<int, IScanDataDefinition, byte[]>>();
            // This must run after _addon and _extRefModel are set, since GetDataDefinitions reads
            // both to fetch the dialog's edit model.
            _dataDefinitions  = GetDataDefinitions();

            if (_dataDefinitions == null || !_dataDefinitions.Any())
                throw new InvalidOperationException(tr._("This data container does not have a suitable scan profile."));
        }

        public bool GetTypedDataFromStream(IScanDataType entry)
        {
            ERPScanProfile                        profile = null;
            List<IScanDataType>                   allResults;
            // The helper returns the typed results and, through the out parameter, the matching
            // profile; a null helper leaves allResults null, which rejects the row.
            allResults = _helper?.GetExportedTypes(entry, out profile).ToList();

            if (allResults == null || null == profile)
            {
                Logging.WriteError("This scan row could not be parsed correctly.");
                return false;
            }

            // The row key is the queue length when the row arrives. For example, a first row with
            // two results gets key 0, and the next row gets key 2. Entries sharing a key are later
            // grouped into one dialog entry.
            int                                   currentEntry = _pendingImports.Count;
            // The row's entries are queued only once all its results are valid, so a rejected row
            // leaves nothing in the pending list.
            var rowEntries = new List<Tuple<int, IScanDataDefinition, byte[]>>();

            try
            {
                foreach (IScanDataType result in allResults)
                {
                    // A result without images ends the row with false.
                    if (result.Images?.Any() != true)
                    {
                        Logging.WriteError("This scan row had no scans assigned.");
                        return false;
                    }

                    // Each result must carry a DirectScanConfig and yield a PDF from its images;
                    // otherwise the whole row is rejected.
                    if (result.AssignedType is not DirectScanConfig              config ||
                        (_helper?.PdfCreator?.CreatePdf(result.Images) is not { } pdf))
                    {
                        Logging.WriteError("The scan data was invalid.");
                        return false;
                    }

                    rowEntries.Add(Tuple.Create(currentEntry, (IScanDataDefinition)config, pdf));
                }
                _pendingImports.AddRange(rowEntries);
            }
            catch (Exception ex)
            {
                // Exceptions from the loop, such as those raised while building a PDF, reject the
                // row instead of escaping to the scanner.
                Logging.WriteError("The file content could not be parsed correctly.", ex);
                return false;
            }

            return true;
        }

        public bool PerformImport()
        {
            // ImportFinished is raised in the finally block, so listeners see it even when the
            // import throws.
            ImportStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                return PerformImportInternal();
            }
            finally
            {
                ImportFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool PerformImportInternal()
        {
            // An empty queue counts as a successful import.
            if (_pendingImports?.Any() != true)
                return true;

            // Grouping by row key makes each scanned row one new entry, with its PDFs as the
            // group's items.
            IEnumerable<IGrouping<int, Tuple<IScanDataDefinition, byte[]>>> groups = _pendingImports.GroupBy(a => a.Item1, a => Tuple.Create(a.Item2, a.Item3));
            Dictionary<int, bool>                 successDict      = new Dictionary<int, bool>();
            foreach (IGrouping<int, Tuple<IScanDataDefinition, byte[]>> group in groups)
            {
                ERPViewAction action = null;
                // The action is looked up again for every group. Unlike in GetDataDefinitions,
                // failures are caught here: a NullReferenceException is dropped silently and other
                // exceptions are logged before falling back to the select-file action.
                try
                {
                    action = _extRefModel?.ViewActions?.GetDefaultCreateAction(_addon);
                }
                catch (NullReferenceException)
                {
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
                if (action == null)
                {
                    try
                    {
                        action = _extRefModel?.ViewActions?.GetDefaultSelectFileAndCreateAction(_addon);
                    }
                    catch (NullReferenceException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                if (action == null)
                {
                    Logging.WriteError("mandatory action required. no dialog action defined");
                    // A group without an action is skipped and never added to successDict, so it
                    // does not make the overall result false.
                    continue;
                }
                // The edit model is disposed after each group, whether it was saved or abandoned.
                using (EntityEditModel editModel = _extRefModel?.GetModel(action, true))
                {
                    if (editModel == null)
                    {
                        Logging.WriteError("The root Entity Edit Model could not be fetched");
                        continue;
                    }

                    editModel.HelperService = _parentWindow.ToIWindow() as ISMEHelperService;
                    ERPScanProfile associatedProfile = null;
                    // The profile comes from the first item's config parent and is used later for
                    // field assignments on this entry.
                    associatedProfile = (group?.FirstOrDefault()?.Item1 as DirectScanConfig)?.Parent?.ScanProfile;
                    bool                          success            = true;
                    Dictionary<DirectScanConfig, int> importCounterDict  = new Dictionary<DirectScanConfig, int>();
                    // TakeWhile rechecks success before each item, so the first failed PDF stops
                    // the rest of the group from being imported.
                    foreach (Tuple<IScanDataDefinition, byte[]> item in group.TakeWhile(a => success))
                    {
                        // The counter is kept per target config. For example, three PDFs for
                        // config A and one for config B are numbered 1, 2, 3 and 1, and each
                        // number is passed to ImportDocument.
                        DirectScanConfig              config          = item.Item1 as DirectScanConfig;
                        int                           importCounter   = 0;
                        if (!importCounterDict.ContainsKey(config))
                            importCounterDict.Add(config, importCounter);
                        else
                            importCounter = importCounterDict[config];
                        importCounter++;

                        byte[]                        pdf             = item.Item2;
                        EntityPropertyModelBase       propertyModel   = _helper?.GetPropertyModel(editModel, config);
                        Task<bool>                    currentTask     = null;
                        switch (propertyModel?.DataType)
                        {
                            case ERPDataType.DmsDocument:
                            case ERPDataType.DmsOverview:
                                // Only DMS document and overview fields get a task; any other type
                                // leaves the task null and fails the group.
                                currentTask = _helper?.ImportDocument(propertyModel, pdf, importCounter);
                                break;
                            default:
                                Logging.WriteError("User should not be able to select fields of type '{0}'.", propertyModel.DataType.ToString());
                                break;
                        }
                        if (null == currentTask)
                        {
                            success = false;
                        }
                        else
                        {
                            importCounterDict[config] = importCounter;
                            // The returned task is started here, so it must come back unstarted,
                            // since Task.Start throws on a started task. WaitWindow shows
                            // progress, and Result blocks until the task ends.
                            currentTask.Start();
                            WaitWindow.Show(tr._("Importing documents"), currentTask, _parentWindow.ToIWindow());
                            success = currentTask.Result;
                        }
                    }

                    // Keys are unique because each group has its own row key, so Add cannot
                    // collide.
                    successDict.Add(group.Key, success);
                    // Only a fully imported group gets field assignments and is saved; a failed
                    // group's model is disposed unsaved.
                    if (success == true)
                    {
                        if (associatedProfile != null)
                        {
                            _helper?.PerformFieldAssignments(editModel, associatedProfile);
                        }
                        editModel.SaveInternalDialog();
                    }
                }
            }

            // The queue is cleared after all groups, including failed and skipped ones, so those
            // rows are not kept for another attempt.
            _pendingImports.Clear();
            // All returns true on an empty dictionary, for instance when every group was skipped
            // for lack of an action.
            return successDict.Values.All(a => a == true);
        }

        /// <summary>
        /// Drops every queued row without importing anything, and always reports true.
        /// </summary>
        public bool AbortImport()
        {
            _pendingImports.Clear();
            return true;
        }

        /// <summary>
        /// Builds the scanner's definitions from the dialog's scan profiles. It returns null when
        /// no action, no fitting profile or no usable field is found, and the constructor then
        /// throws.
        /// </summary>
        private List<IScanDataDefinition> GetDataDefinitions()
        {
            List<IScanDataDefinition> returnList = new List<IScanDataDefinition>();

            List<ERPScanProfile> profiles = new List<ERPScanProfile>();
            ERPViewAction action = null;
            // There is no try block here, so exceptions from the lookup propagate out of the
            // constructor.
            action = _extRefModel?.ViewActions?.GetDefaultCreateAction(_addon);
            if (action == null)
                action = _extRefModel?.ViewActions?.GetDefaultSelectFileAndCreateAction(_addon);
            if (action == null)
            {
                Logging.WriteError("mandatory action required. no dialog action defined");
                return null;
            }

            using (EntityEditModel editModel = _extRefModel.GetModel(action, true))
            {
                // Keeps only direct profiles that create new entries, not ones that add to an
                // existing entry.
                profiles = editModel?.EntityContainer?.ScanProfiles?.Where(a => !a.AddToExistingEntry && a.IsDirectProfile).ToList();
                if (profiles == null || !profiles.Any())
                {
                    Logging.WriteError("The dialog has no suitable scan profile");
                    return null;
                }

                // Then keeps profiles with at least one active config whose field exists in the
                // edit model.
                profiles = profiles.Where(a => a.Configs.Any(a => a.IsActive && editModel?.Fields?.ContainsKey(a.Field.FieldName) == true)).ToList();
                if (profiles.Count == 0)
                {
                    Logging.WriteError("The scan profile did not supply any target fields");
                    return null;
                }

                _scanProfiles = profiles.ToList();
                foreach (ERPScanProfile currentProfile in profiles)
                {
                    // Each surviving profile is wrapped so that its usable configs can be attached
                    // as subdefinitions.
                    DirectScanProfile newProfile = new DirectScanProfile(currentProfile, false);
                    newProfile.NoSiblings         = false;
                    newProfile.NoSameSibling      = false;
                    newProfile.AllowSingleExport  = true;

                    foreach (ERPScanConfig subProfile in currentProfile.Configs)
                    {
                        if (!subProfile.IsActive)
                            continue;

                        IEnumerable<EntityPropertyModelBase> propertyModels = editModel?.FieldList?.Where(a => a.FieldName.Equals(subProfile.Field.FieldName));

                        // A config is used only when its field name matches exactly one property
                        // model, and that model is visible and writable.
                        if (propertyModels?.Count() == 1 && propertyModels.First().IsVisible && !propertyModels.First().IsReadOnly)
                        {
                            switch (propertyModels.First().DataType)
                            {
                                case ERPDataType.DmsDocument:
                                case ERPDataType.DmsOverview:
                                    DirectScanConfig subHolder = new DirectScanConfig(newProfile, subProfile);
                                    subHolder.DisplayName = subProfile.Field.DisplayName;
                                    newProfile.SubdefinitionsList.Add(subHolder);
                                    break;
                            }
                        }
                    }
                    // This condition means the profile has at least one subdefinition; profiles
                    // with none contribute nothing.
                    if (!(newProfile.Subdefinitions?.Any() != true))
                    {
                        // A single usable config is offered on its own after copying its settings
                        // to the parent. Several configs are offered together as the wrapping
                        // profile.
                        if (newProfile.Subdefinitions.Count() == 1)
                        {
                            IScanDataDefinition inlineScanDefinition = newProfile.Subdefinitions.First();
                            (inlineScanDefinition as DirectScanConfig)?.SetParamsToParent();
                            returnList.Add(inlineScanDefinition);
                        }
                        else if (newProfile.Subdefinitions.Count() > 1)
                        {
                            returnList.Add(newProfile);
                        }
                    }
                }
                if (!returnList.Any())
                {
                    Logging.WriteError("The supplied scan profile did not match a input mask");
                    return null;
                }
            }

            return returnList;
        }

        /// <summary>
        /// Dispose releases nothing; the queue is emptied only by PerformImport or AbortImport.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
