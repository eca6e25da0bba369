/*
 * Backs a WPF dialog that creates a new version of one or more DMS files at one shared version
 * number, with metadata editing and optional PDF preview generation. The constructor does all the
 * setup. It counts the files whose extension can be converted to PDF and works out which ones are
 * in m_forcePdfCreation. It then builds the attached-files tree, loads field definitions in
 * parallel into a metadata list, and derives the lowest allowed version. The view binds to the
 * version numbers and PDF options, calls ValidateDisplayedVersion, and runs Save, which converts
 * and uploads PDFs and then calls CreateVersion for each file under a progress window. While the
 * window is open, lock notifications and session loss are watched so the dialog closes when a file
 * loses its edit lock or can no longer be read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using TorroNix.PropertiesManagement.Models;
using TorroNix.PropertiesManagement.Models.Editors;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using static TorroNix.MainActions;

namespace TorroNix.Models
{
    /// <summary>
    /// Derives from the DevExpress ViewModelBase, so the GetValue/SetValue properties raise change
    /// notifications and the [Command] methods are exposed as commands, with CanSave acting as the
    /// can-execute check for Save by that library's naming convention.
    /// </summary>
    class NewVersionModel : ViewModelBase
    {
        private IParentWindow m_parentWindow;
        /// <summary>
        /// Every file the dialog versions, main and dependent alike; fixed in the constructor and
        /// read by Save, the lock handler, the metadata builder and the attachment tree.
        /// </summary>
        private VersionData[] m_data;
        private SystemConnection m_connection;
        /// <summary>
        /// Cache for GetMinimumVersion; null until first computed.
        /// </summary>
        private CKVersion m_minVersion;
        /// <summary>
        /// Boolean result of the Increment call in the constructor; ValidateInitialState reports
        /// its negation.
        /// </summary>
        private bool m_maxVersionReached;
        /// <summary>
        /// Set as soon as the window starts closing, so error dialogs queued by notification
        /// handlers neither appear nor close the window a second time.
        /// </summary>
        private bool m_closing;

        private PDFConversionSource m_PDFConversionSource;
        /// <summary>
        /// Ids of files picked in the constructor by the state of their PDF attachment;
        /// UpdatePdfCreationSettings compares its length with the counts below, and Save leaves
        /// these files out of its own conversion pass.
        /// </summary>
        private string[] m_forcePdfCreation = Array.Empty<string>();
        /// <summary>
        /// Number of files whose extension OfficeHelper can convert to PDF with the chosen
        /// conversion source.
        /// </summary>
        private int m_numPdfSupported;
        /// <summary>
        /// How many of those supported files had an attachment flagged PrevFormat on their last
        /// version.
        /// </summary>
        private int m_numPdfEnabled;
        /// <summary>
        /// Set when MarkInvalidFields has colored labels, so the next passing check clears them
        /// once instead of on every call.
        /// </summary>
        private bool m_colorUpdateNeeded;

        /// <summary>
        /// Resolved from the DevExpress service container on every access; callers null-check it
        /// before use.
        /// </summary>
        public IHelperService HelperService { get { return GetService<IHelperService>(); } }

        public bool KeepDateAvailable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool ImportKeepDateAvailable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Passed to CreateVersion in Save and part of the PDF condition there; a change re-runs
        /// UpdatePdfCreationSettings through the SetValue callback.
        /// </summary>
        public bool KeepDate
        {
            get { return GetValue<bool>(); }
            set { SetValue(value, UpdatePdfCreationSettings); }
        }


        /// <summary>
        /// Recomputes the PDF options from the counts gathered in the constructor; it runs once at
        /// the end of construction and again whenever KeepDate changes.
        /// </summary>
        private void UpdatePdfCreationSettings()
        {
            if (KeepDate)
            {
                // With KeepDate on, conversion is checked only when every supported file is also
                // in m_forcePdfCreation: 2 supported with 2 forced gives true, 2 with 1 gives
                // false. PdfConversionRequired keeps whatever value it had.
                PerformPdfConversion = m_numPdfSupported == m_forcePdfCreation.Length;
            }
            else
            {
                // With no supported file both options are left exactly as they are.
                if (m_numPdfSupported > 0)
                {
                    // Example with 3 supported files: 3 enabled gives true, 1 enabled gives null
                    // (some but not all), 0 enabled leaves PerformPdfConversion unchanged.
                    if (m_numPdfSupported == m_numPdfEnabled)
                    {
                        PerformPdfConversion = true;
                    }
                    else if (m_numPdfEnabled > 0)
                    {
                        PerformPdfConversion = null;
                    }
                    // Conversion becomes mandatory only when the supported, enabled and forced
                    // counts all match, e.g. 3, 3 and 3; with 3, 3 and 2 it is false.
                    PdfConversionRequired = m_numPdfSupported == m_numPdfEnabled && m_numPdfEnabled == m_forcePdfCreation.Length;
                }
            }
        }

        /// <summary>
        /// Returns false when the Increment call in the constructor returned true.
        /// </summary>
        public bool ValidateInitialState()
        {
            return !m_maxVersionReached;
        }
        public bool PdfConversionAvailable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Three-valued; Save treats true as every convertible file, null as only files whose last
        /// version had a PDF attachment, and false as none unless PdfConversionRequired is set.
        /// </summary>
        public bool? PerformPdfConversion
        {
            get { return GetValue<bool?>(); }
            set { SetValue(value); }
        }
        public bool PdfConversionRequired
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public uint MajorNumber
        {
            get { return GetValue<uint>(); }
            set { SetValue(value); }
        }
        public uint MinorNumber
        {
            get { return GetValue<uint>(); }
            set { SetValue(value); }
        }
        public uint PatchNumber
        {
            get { return GetValue<uint>(); }
            set { SetValue(value); }
        }
        public uint BuildNumber
        {
            get { return GetValue<uint>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Set by ValidateDisplayedVersion; CanSave requires it to be true.
        /// </summary>
        public bool ValidVersion
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Set by OnWindowSizeChanged from the metadata list layout.
        /// </summary>
        public double VersionColumnWidth
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Names of the main files only, one per line; dependent files are left out.
        /// </summary>
        public string FilenameDisplay { get; private set; }

        /// <summary>
        /// Counts dependent files too, so one main file plus one dependent file already gives true.
        /// </summary>
        public bool MultipleInputFiles { get; private set; }

        /// <summary>
        /// Two-level tree built by CreateAttachedFileData, or null when no main file has group
        /// links.
        /// </summary>
        public List<TreeListItem> AttachedFiles { get; private set; }

        public MetadataListModel MetaListModel { get; private set; }

        /// <summary>
        /// Shortcut to the metadata rows; null when GetMetadata found no field.
        /// </summary>
        public ObservableCollection<MetadataWrapper> MetaFields
        {
            get { return MetaListModel.LineItems; }
        }

        /// <summary>
        /// The four Display flags follow DisplayedVersionFields and are set once in the
        /// constructor.
        /// </summary>
        public bool DisplayMajor { get; private set; }

        public bool DisplayMinor { get; private set; }

        public bool DisplayPatch { get; private set; }

        public bool DisplayBuild { get; private set; }

        /// <summary>
        /// Optional hooks Save calls with the file id directly before and after each CreateVersion.
        /// </summary>
        public Action<string> BevoreVersionAction { get; set; }

        public Action<string> AfterVersionAction { get; set; }

        /// <summary>
        /// When true, Cancel asks for confirmation before closing.
        /// </summary>
        public bool WarnIfCancel {get; set;}    

        /// <summary>
        /// All dialog state is computed here, in this order: PDF counts and forced ids, PDF option
        /// values, file name text, attached-file tree, metadata rows, minimum version and the
        /// displayed version fields. The files sequence is materialized with ToArray right away, so
        /// a lazy source is enumerated only once.
        /// </summary>
        public NewVersionModel(IParentWindow pwin, SystemConnection connection, IEnumerable<VersionData> files, PDFConversionSource pdfConversionSource, Dictionary<string,string> additionalMetadata = null)
        {
            m_parentWindow = pwin;
            m_connection = connection;
            m_data = files.ToArray();
            m_forcePdfCreation = Array.Empty<string>();
            m_PDFConversionSource = pdfConversionSource;

            // The PDF analysis runs only when the configuration lacks the
            // NO_META_DATA_TYPE_DATETIME permission; otherwise all counts stay zero and PDF
            // conversion is reported unavailable.
            if(!Helper.HasPermission(m_connection.Configuration, DMSConnection.NO_META_DATA_TYPE_DATETIME))
            {
                // A file counts as supported when OfficeHelper can convert its extension with the
                // chosen conversion source.
                VersionData[] supportedFiles = m_data.Where(f => OfficeHelper.CanConvertToPdf(m_PDFConversionSource, new string[] { Path.GetExtension(f.File.Name) })).ToArray();
                m_numPdfSupported = supportedFiles.Length;
                // Keeps supported files whose last version carries a PrevFormat attachment; files
                // with no last version or no attachment list are excluded. This query is lazy and
                // is evaluated again by Count and by each filter below.
                IEnumerable<VersionData> enabledPdfConversion = supportedFiles.Where((VersionData b) => {
                    if(b.LastVersion == null)
                    {
                        return false;
                    }
                    if (b.LastVersion.AttachmentData == null)
                    {
                        return false;
                    }
                    return b.LastVersion.AttachmentData.Any(a => a.Flags.HasFlag(SubfileFlags.PrevFormat));
                });
                m_numPdfEnabled = enabledPdfConversion.Count();
                // With synced previews, a file is picked when its current record has a PrevFormat
                // attachment flagged RenderOutdated and without the ShowIcon bit.
                if (Helper.HasPermission(m_connection.Configuration, DMSConnection.SYNCED_PDF_PREVIEWS))
                {
                    m_forcePdfCreation = enabledPdfConversion.Where(f => f.File.AttachmentData.Any(a =>
                                               a.Flags.HasFlag(SubfileFlags.PrevFormat) &&
                                               a.Flags.HasFlag(SubfileFlags.RenderOutdated) &&
                                               (a.Flags & SubfileFlags.ShowIcon) == 0)
                                               ).Select(a => a.File.Id).ToArray();
                }
                else
                {
                    // Otherwise the candidates are enabled files that have a binary version, each
                    // paired with the first PrevFormat attachment of its last version.
                    Dictionary<VersionData, GroupData> syncedFiles = enabledPdfConversion.Where(f => !string.IsNullOrEmpty(f.File.BinaryVersion)).ToDictionary(
                        a => a,
                        a => a.LastVersion.AttachmentData.First(b => b.Flags.HasFlag(SubfileFlags.PrevFormat)
                    ));

                    if (syncedFiles.Count > 0)
                    {
                        // the following lines request prev file infos in a bulk query from the client
                        // this should improve performance while still protecting against version sync errors
                        FileDataInfo[] prevFiles = Array.Empty<FileDataInfo>();

                        // One GetFiles call for the distinct attachment ids runs under a pop-up
                        // progress window.
                        try
                        {
                            IParentWindow progressParent = m_parentWindow;
                            ProgressWrapper.RunJob(progressParent, tr._("Loading PDF conversion status"), (a) =>
                            {
                                prevFiles = m_connection.GetFiles(syncedFiles.Select((KeyValuePair<VersionData, GroupData> b) => {
                                    return b.Value.SubfileId; 
                                }).Distinct().ToArray());
                            }, ProgressWindow.Options.PopUp);

                        }
                        catch (Exception ex)
                        {
                            // A lost session, direct or wrapped in a ContainerException, ends
                            // construction at this point; any other error is only logged and
                            // leaves prevFiles empty.
                            if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                            {
                                return;
                            }
                            Logging.WriteError("MainWindow_Initialized", ex);
                        }
                        // A candidate stays only when its attachment came back with the same
                        // BinaryVersion as the main file. When prevFiles is empty, for example
                        // after a logged error, no candidate is removed.
                        if (prevFiles != null && prevFiles.Length > 0)
                        {
                            // Loops over a snapshot array so entries can be removed from the
                            // dictionary inside the loop.
                            var filesKvp = syncedFiles.ToArray();

                            for (int i = 0; i < filesKvp.Length; ++i)
                            {
                                var kvp = filesKvp[i];
                                var fileRequestResult = prevFiles.FirstOrDefault(a => String.Equals(a.Id, kvp.Value.SubfileId));
                                // compare file versions
                                if (fileRequestResult == null || !String.Equals(fileRequestResult.BinaryVersion, kvp.Key.File.BinaryVersion))
                                {
                                    syncedFiles.Remove(kvp.Key);
                                }
                            }
                        }
                    }

                    // Whatever candidates survived the comparison become the ids in
                    // m_forcePdfCreation.
                    m_forcePdfCreation = syncedFiles?.Keys.Select((VersionData a) => { return a.File.Id; }).ToArray() ?? Array.Empty<string>();
                }
            }
            // Starting values: conversion is offered when any file is supported, unchecked and not
            // required, and UpdatePdfCreationSettings then adjusts them.
            PdfConversionAvailable = m_numPdfSupported > 0;
            PerformPdfConversion = false;
            PdfConversionRequired = false;

            UpdatePdfCreationSettings();

            FilenameDisplay = string.Join(Environment.NewLine, m_data.Where(f => !f.IsDepFile).Select(f => f.File.Name));
            MultipleInputFiles = m_data.Length > 1;

            CreateAttachedFileData();

            // load metadata
            MetaListModel = new MetadataListModel(true);
            var metaList = GetMetadata(m_data, additionalMetadata);
            // An empty result leaves LineItems null rather than an empty collection.
            MetaListModel.LineItems = (metaList != null && metaList.Any()) ? new ObservableCollection<MetadataWrapper>(metaList) : null;

            // GetMinimumVersion returns a new CKVersion, so the Increment call below works on a
            // different object from the cached m_minVersion.
            var minVersion = GetMinimumVersion();
            var maxVersionIncrement = new CKVersion(m_connection.Configuration.DefaultVersionIncrement);
            // Increment's boolean result is stored in m_maxVersionReached, and the displayed
            // numbers below are read from minVersion after this call.
            m_maxVersionReached = minVersion.Increment(maxVersionIncrement, m_connection.Configuration.DisplayedVersionFields);

            // Initialize displayed Version
            BuildNumber = minVersion.Build;
            PatchNumber = minVersion.Patch;
            MinorNumber = minVersion.Minor;
            MajorNumber = minVersion.Major;

            // DisplayedVersionFields counts the visible parts from major downward: 2 shows major
            // and minor, 4 shows all four, and major is always shown.
            var displayFields = m_connection.Configuration.DisplayedVersionFields;
            DisplayBuild = displayFields >= 4;
            DisplayPatch = displayFields >= 3;
            DisplayMinor = displayFields >= 2;
            DisplayMajor = true;
        }

        /// <summary>
        /// ValidVersion follows IsHigher of the displayed version against the minimum; since
        /// CanSave needs it, the view must call this whenever the numbers change.
        /// </summary>
        [Command]
        public void ValidateDisplayedVersion()
        {
            ValidVersion = GetDisplayedVersion().IsHigher(GetMinimumVersion());
        }

        /// <summary>
        /// With WarnIfCancel set, it asks with a singular text for exactly one file and a plural
        /// text for any other count, and stays open on No; otherwise it closes with a false dialog
        /// result.
        /// </summary>
        [Command]
        public void Cancel()
        {
            if(WarnIfCancel)
            {
                string question;
                if(m_data?.Length == 1)
                {
                    question = tr._("Die Datei wurde noch in keinem Verzeichnis gespeichert\nNeue Version der Datei abbrechen?");
                }
                else
                {
                    question = tr._("Die Datei(en) wurde(n) noch in keinem Verzeichnis gespeichert\nNeue Versionen der Datei(en) abbrechen?");
                }

                if(Message.Question(m_parentWindow, MessageBoxImage.Warning, question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            Close(false);
        }

        /// <summary>
        /// Works in two phases. First it builds one VersionInfo per file on the calling thread,
        /// using the displayed version as a three-part string, its field values and group links,
        /// and records which files need a PDF. Then a progress job converts and uploads those PDFs
        /// and creates every version. The dialog closes with true on success and with false after
        /// an error; a lost session returns without closing.
        /// </summary>
        [Command]
        public void Save()
        {
            List<VersionInfo> versions = new List<VersionInfo>();
            List<Tuple<VersionData, VersionInfo, string>> tempGroupfiles = new List<Tuple<VersionData, VersionInfo, string>>();
            Dictionary<string, string> filenames = new Dictionary<string, string>();
            // Prefix shared by the log entries and error boxes of this method.
            string errorSourceString = tr._("Würde neue Version erstellen");
            var version = GetDisplayedVersion();
            foreach (var file in m_data)
            {
                VersionInfo versionInfo = new VersionInfo();
                versionInfo.Id = file.File.Id;
                versionInfo.Version = version.ToString(3);
                List<FieldData> fieldData = new List<FieldData>();
                // Fields come from the file's folder; a field is written only when its metadata
                // row exists and has no errors.
                foreach (FolderField field in file.Parent.Fields)
                {
                    MetadataWrapper wrapper = MetaFields?.FirstOrDefault(a => a.Id.Equals(field.FieldId));
                    if(wrapper != null && !wrapper.HasErrors)
                    {
                        // A valid row that does not list this file aborts the whole save: the
                        // error is logged and shown, and the dialog closes before any version is
                        // created.
                        if (!wrapper.Files.Contains(file.File.Id))
                        {
                            string productError = tr._("MelveVo");
                            Logging.WriteError(errorSourceString + ": " + productError);
                            Message.ErrorBox(m_parentWindow, errorSourceString + "\n" + productError);
                            Close(true);
                            return;
                        }

                        string data = null;
                        // Edited or invalid rows write the editor's current value, the same for
                        // every file; untouched rows keep each file's own stored value.
                        if(wrapper.HasChanges || wrapper.HasInvalidFieldData)
                        {
                            data = wrapper.GetCurrentData();
                        }
                        else
                        {
                            data = wrapper.FilesWithData[file.File.Id];
                        }

                        // A null value adds no FieldData entry for this field.
                        if(data != null)
                        {
                            var fitem = new FieldData();
                            fitem.Data = data;
                            fitem.FieldId = wrapper.Id;
                            fitem.FileId = versionInfo.Id;
                            fitem.Version = versionInfo.Version;
                            fieldData.Add(fitem);
                        }
                    }
                }
                versionInfo.FieldData = fieldData.ToArray();

                // Group links are copied only for main files; links marked Deleted are dropped and
                // each copy is stamped with the new version.
                if (!file.IsDepFile && file.File.GroupData != null && file.File.GroupData.Length != 0)
                {
                    List<GroupData> groups = new List<GroupData>();
                    foreach (GroupData group in file.File.GroupData)
                    {
                        if (group.Deleted != null)
                        {
                            continue;
                        }
                        GroupData groupdata = new GroupData();
                        groupdata.FileId = file.File.Id;
                        groupdata.Version = version.ToString(3);
                        groupdata.SubfileId = group.SubfileId;
                        groupdata.SubfileVersion = group.SubfileVersion;
                        // Links flagged NotVersioned or BinaryNotVersioned are kept only when the
                        // linked file is itself versioned in this dialog, and then point at the
                        // same new version; other links keep their recorded subfile version.
                        if (group.Flags.HasFlag(SubfileFlags.NotVersioned) || group.Flags.HasFlag(SubfileFlags.BinaryNotVersioned))
                        {
                            if (m_data.Any(a => a.File.Id == group.SubfileId))
                            {
                                groupdata.SubfileVersion = versionInfo.Version;
                                groups.Add(groupdata);
                            }
                        }
                        else
                        {
                            groups.Add(groupdata);
                        }
                    }
                    versionInfo.GroupData = groups.ToArray();
                }

                // A file gets a PDF when conversion is on (KeepDate off and the checkbox not
                // false, or PdfConversionRequired), its extension is convertible, and either the
                // checkbox is true or its last version had a PDF attachment. Example: KeepDate off
                // and checkbox null, a convertible file with a previous PrevFormat attachment
                // qualifies, one without does not.
                if (
                    ((!KeepDate && PerformPdfConversion != false) || PdfConversionRequired) &&
                    OfficeHelper.CanConvertToPdf(m_PDFConversionSource, new[] { Path.GetExtension(file.File.Name) }) &&
                    (PerformPdfConversion == true || (file.LastVersion?.AttachmentData?.Any(a => a.Flags.HasFlag(SubfileFlags.PrevFormat)) ?? false))
                    )
                {
                    List<GroupData> prevData = new List<GroupData>();
                    // An existing PrevFormat attachment on the current record is carried into the
                    // new version, and its id in the tuple makes the job overwrite that binary; a
                    // null id makes it upload a new file.
                    GroupData prevFile = file.File.AttachmentData?.FirstOrDefault(a => a.Flags.HasFlag(SubfileFlags.PrevFormat));
                    if (prevFile != null)
                    {
                        prevData.Add(prevFile);
                        tempGroupfiles.Add(new Tuple<VersionData, VersionInfo, string>(file, versionInfo, prevFile.SubfileId));
                    }
                    else
                    {
                        tempGroupfiles.Add(new Tuple<VersionData, VersionInfo, string>(file, versionInfo, null));
                    }

                    versionInfo.AttachmentData = prevData.ToArray();
                }

                // Dependent files go to the front so their versions are created before the main
                // files; each later dependent file lands before the earlier ones.
                if(file.IsDepFile)
                {
                    versions.Insert(0, versionInfo);
                }
                else
                {
                    versions.Add(versionInfo);
                }

                // Names by id, used for the progress messages in the job.
                filenames[file.File.Id] = file.File.Name;
            }

            // Progress job body; all conversion and version creation run inside
            // RequestDelayedUpdates, which is released when the using block ends.
            Action<IProgressParentWindow> action = (a) =>
            {
                using (this.m_connection.RequestDelayedUpdates())
                {
                 if (tempGroupfiles.Count > 0 && m_forcePdfCreation.Length > 0)
                 {
                    // remove m_forcePdfCreation files from automatic checked files list
                    foreach(var item in tempGroupfiles.Where(b => m_forcePdfCreation.Contains(b.Item1.File.Id)).ToArray())
                    {
                        tempGroupfiles.Remove(item);
                    }
                 }

                 // The PDF phase takes the first 50 percent only when some file still needs
                 // conversion; otherwise version creation spans 0 to 100.
                 int documentUpdatePercent = 0;
                 if(tempGroupfiles.Count > 0)
                 {
                    documentUpdatePercent = 50;
                    using (IProgressStatusRange pdfRange = a.Progress.GetProgressRange(0.0, documentUpdatePercent))
                    {
                   // Each file gets an equal slice of the PDF range, e.g. with 4 files the third
                   // one covers 50 to 75 of that range.
                   double percentage = 100.0 / tempGroupfiles.Count;
                   for (int i = 0; i < tempGroupfiles.Count; i++)
                   {
                    var item = tempGroupfiles[i];

                    IProgressStatusRange fileRange = pdfRange.GetProgressRange(i * percentage, (i + 1) * percentage);

                    BaseItem bitem = m_connection.GetItem(item.Item1.File.Id);

                    // Per file: download the current binary, convert it, then upload it within 90
                    // to 100 percent of the file's slice; the download is given a way to read the
                    // job's cancel state.
                    string filename = Singleton<DownloadManager, DownloadManager>.Instance.DownloadFile(fileRange, bitem, () => a.Progress.Cancel);
                    ProgressStatusExt.Status(fileRange, 30.0, tr._("{0} wird in PDF umgewandelt", bitem.Name));
                    string pdfFile = OfficeHelper.ConvertToPdf(a, filename);
                    IProgressStatusRange prevFileProgress = fileRange.GetProgressRange(90.0, 100.0, tr._("PDF-Datei wird hochgeladen..."));
                    // Item3 is the PrevFormat subfile id chosen in the first phase.
                    if (string.IsNullOrEmpty(item.Item3))
                    {
                     // No PDF file saved in the binary of the file.
                        string subfileId = m_connection.UploadNewFile(prevFileProgress, item.Item1.File.Id, pdfFile, subfileType: null);
                        // The uploaded PDF is registered twice: on the file record itself with
                        // version zero, saved through ModifyFile, and on the pending VersionInfo
                        // with the new version string.
                        FileDataInfo file = m_connection.GetFile(item.Item1.File.Id);

                        List<GroupData> newAttachments;
                        // A record without attachments gets a one-element array; otherwise the new
                        // entry is appended to a copy of the existing list.
                        if (file.AttachmentData == null)
                        {
                            file.AttachmentData = new GroupData[] { new GroupData()
                            {
                              FileId = file.Id,
                              Version = CKVersion.Zero.ToString(3),
                              SubfileId = subfileId,
                              SubfileVersion = CKVersion.Zero.ToString(3),
                              Flags = SubfileFlags.PrevFormat | SubfileFlags.Rendered
                            }};
                        }
                        else
                        {
                         newAttachments = new List<GroupData>(file.AttachmentData);
                                                newAttachments.Add(new GroupData()
                                                {
                                                  FileId = file.Id,
                                                  Version = CKVersion.Zero.ToString(3),
                                                  SubfileId = subfileId,
                                                  SubfileVersion = CKVersion.Zero.ToString(3),
                                                  Flags = SubfileFlags.PrevFormat | SubfileFlags.Rendered
                                                });
                         file.AttachmentData = newAttachments.ToArray();
                        }

                        m_connection.ModifyFile(file);

                        newAttachments = new List<GroupData>();
                        if(item.Item2.AttachmentData != null)
                        {
                            newAttachments.AddRange(item.Item2.AttachmentData);
                        }
                     
                        newAttachments.Add(new GroupData()
                        {
                         FileId = file.Id,
                         Version = item.Item2.Version,
                         SubfileId = subfileId,
                         SubfileVersion = CKVersion.Zero.ToString(3),
                         Flags = SubfileFlags.PrevFormat | SubfileFlags.Rendered
                        });
                        item.Item2.AttachmentData = newAttachments.ToArray();
                    }
                    else
                    {
                     // Save file to existing file binary as group data
                     m_connection.UpdateFile(prevFileProgress, item.Item3, pdfFile);;
                    }
                    ProgressStatusExt.Status(fileRange, 90.0, tr._("PDF erstellt"));
                   }
                 }
                }

                using (IProgressStatusRange uploadRange = a.Progress.GetProgressRange(documentUpdatePercent, 100.0))
                {
                    // Each version gets an equal share of the remaining range; the status text
                    // shows the file name looked up by id.
                    double versionPercentage = 100.0 / versions.Count;
                    for (int j = 0; j < versions.Count; j++)
                    {
                        ProgressStatusExt.Status(uploadRange, versionPercentage * j, tr._("{0} wird aktualisiert", filenames[versions[j].Id]), false);
                        if (BevoreVersionAction != null)
                        {
                            BevoreVersionAction(versions[j].Id);
                        }

                        // Versions are created in list order, dependent files first, with KeepDate
                        // passed through.
                        m_connection.CreateVersion(versions[j], KeepDate);
                        
                        if (AfterVersionAction != null)
                        {
                            AfterVersionAction(versions[j].Id);
                        }
                    }
                }
                }

                ProgressStatusExt.Status(a.Progress, 100.0, tr._("Abschließen"), true);
            };
            bool success = true;
            try
            {
                IParentWindow progressParent = m_parentWindow;
                ProgressWrapper.RunJob(progressParent, tr._("Version wird erstellt"), action, ProgressWindow.Options.PopUp);
            }
            catch (Exception ex)
            {
                // A lost session, direct or inside a ContainerException, returns without reporting
                // or closing; other errors are logged, shown with the unwrapped message, and close
                // the dialog with false.
                if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                {
                    return;
                }

                Logging.WriteError(errorSourceString + ": " + ex.Message);
                Message.ErrorBox(m_parentWindow, errorSourceString + "\n" + ExceptionExtensions.Unwrap(ex).Message);
                success = false;
            }

            Close(success);
        }

        /// <summary>
        /// Both gates the Save command and, through MarkInvalidFields, recolors the field labels
        /// each time it is evaluated.
        /// </summary>
        public bool CanSave()
        {
            return !MarkInvalidFields() && ValidVersion;
        }

        private bool MarkInvalidFields()
        {
            // A row is invalid when it reports IsInvalid, or when it is required, has no data, and
            // is either not mixed or has some file with an empty value; mixed data with a value
            // for every file passes.
            IEnumerable<MetadataWrapper> invalid = MetaFields?.Where(a => a.IsInvalid || (!a.IsOptional && !a.HasData && (!a.MixedData || a.FilesWithData.Any(b => String.IsNullOrEmpty(b.Value)))));
            if (invalid != null && invalid.Any())
            {
                // Invalid labels get a fixed highlight color string.
                m_colorUpdateNeeded = true;
                foreach(MetadataWrapper md in invalid)
                {
                    md.LabelColor = "#FFFC662F";
                }
                // Rows outside the invalid set lose any earlier highlight; invalid is a lazy
                // query, so it is evaluated again here.
                foreach (MetadataWrapper md in MetaFields.Except(invalid))
                {
                    md.LabelColor = string.Empty;
                }
                return true;
            }
            else
            {
                // Clears highlights only once after a failing check.
                if(m_colorUpdateNeeded)
                {
                    foreach (var md in MetaFields)
                    {
                        md.LabelColor = string.Empty;
                    }
                    m_colorUpdateNeeded = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets DialogResult on the current window, when there is one, before closing it through
        /// the helper service.
        /// </summary>
        private void Close(bool success = true)
        {
            if (HelperService?.CurrentWindow != null)
            {
                HelperService.CurrentWindow.DialogResult = success;
            }
            HelperService?.CloseWindow();
        }

        #region Window events
        /// <summary>
        /// Subscribes to connection events for the dialog's lifetime; OnWindowClosing removes the
        /// same handlers.
        /// </summary>
        [Command]
        public void OnWindowLoaded()
        {
            m_connection.SessionLost += m_connection_SessionLost;
            m_connection.ItemNotifications += ConnectionItemNotifications;
            OnWindowSizeChanged();
        }

        [Command]
        public void OnWindowClosing()
        {
            // Set before unsubscribing so callbacks already queued on the dispatcher see it and
            // skip their dialogs.
            m_closing = true;
            m_connection.SessionLost -= m_connection_SessionLost;
            m_connection.ItemNotifications -= ConnectionItemNotifications;
        }

        [Command]
        public void OnWindowSizeChanged()
        {
            // NaN, which WPF reads as automatic width, when there is no metadata list; in wide
            // mode the column matches label plus multi-edit width, otherwise a fixed 50.
            if(MetaListModel == null)
            {
                VersionColumnWidth = double.NaN;
                return;
            }
            if (MetaListModel.WideDisplayMode)
            {
                VersionColumnWidth = MetaListModel.LabelWidth + MetaListModel.MultiEditWidth;
            }
            else
            {
                VersionColumnWidth = 50.0;
            }
        }
        #endregion

        private CKVersion GetDisplayedVersion()
        {
            return new CKVersion(MajorNumber, MinorNumber, PatchNumber, BuildNumber);
        }

        /// <summary>
        /// Highest Helper.GetMaxVersion among all files, starting from zero, computed once and
        /// cached; each call returns a new CKVersion built from the cached value.
        /// </summary>
        private CKVersion GetMinimumVersion()
        {
            if(m_minVersion != null)
            {
                return new CKVersion(m_minVersion);
            }

            CKVersion minVersion = CKVersion.Zero;
            if(m_data?.Any() ?? false)
            {
                foreach (VersionData file in m_data)
                {
                    // With no files, or none above zero, the result stays CKVersion.Zero.
                    if (Helper.GetMaxVersion(file.File).IsHigher(minVersion))
                    {
                        minVersion = Helper.GetMaxVersion(file.File);
                    }
                }
            }

            m_minVersion = minVersion;
            return new CKVersion(minVersion);
        }

        /// <summary>
        /// Only locking notifications are passed on.
        /// </summary>
        private void ConnectionItemNotifications(Object sender, DMSItemNotificationEventArgs e)
        {
            ConnectionItemLockChanged(e.Notifications.Where(a => a.Type == DMSItemNotification.NotificationType.Locking));
        }

        /// <summary>
        /// Called from the connection's notification event; UI work is marshalled through the
        /// dispatcher when the window reports InvokeRequired.
        /// </summary>
        private void ConnectionItemLockChanged(IEnumerable<DMSItemNotification> notifications)
        {
            if (notifications == null || !notifications.Any())
            {
                return;
            }
            IEnumerable<FileSystemEntry> entries = null;
            bool shouldClose = false;
            try
            {
                // Keeps only ids of files in this dialog; notifications for other items are
                // ignored.
                var ids = notifications.Select(a => a.ItemId)
                    .Where(id => m_data.Any(a => a.File.Id == id))
                    .ToArray();

                if(ids == null || !ids.Any())
                {
                    return;
                }

                // A failure to fetch the entries is treated as the file having been deleted or
                // moved, and closes the dialog.
                entries = m_connection.GetEntries(ids).ToArray();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Action errorShow = new Action(() =>
                {
                    if (!m_closing)
                    {
                        Message.ErrorBox(m_parentWindow, tr._("Die Datei wurde während der Neue Version-Dialog geöffnet war, gelöscht oder verschoben."));
                        Close();
                    }
                });
                if (HelperService?.IWindow?.InvokeRequired ?? false)
                {
                    HelperService.ThreadDispatcher.Invoke(errorShow);
                }
                else
                {
                    errorShow.Invoke();
                }
                return;
            }
            // For each dialog file with an entry, a missing lock or a lock with no type bits means
            // the edit lock is gone. Notifications are detached first so no further one repeats
            // the message, then the message is shown and the dialog closes. An exception during
            // the check leads to the same result.
            for (int i = 0; i < m_data.Length; i++)
            {
                var vData = m_data[i];
                FileSystemEntry entry = entries.FirstOrDefault(a => a.Id == vData.File.Id);
                if (entry != null)
                {
                    Action lockChanged = new Action(() =>
                    {
                        if (!m_closing)
                        {
                            Message.ErrorBox(m_parentWindow, tr._("Die Datei {0} ist nicht mehr zur Bearbeitung gesperrt.", vData.File.Name));
                            Close();
                        }
                    });
                    try
                    {
                        if (entry.Lock == null || (entry.Lock.Flags & LockFlags.LockTypeMask) == 0)
                        {
                            shouldClose = true;
                            m_connection.ItemNotifications -= ConnectionItemNotifications;
                            if (HelperService?.IWindow?.InvokeRequired ?? false)
                            {
                                HelperService.ThreadDispatcher.Invoke(lockChanged);
                            }
                            else
                            {
                                lockChanged.Invoke();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        shouldClose = true;
                        m_connection.ItemNotifications -= ConnectionItemNotifications;
                        if (HelperService?.IWindow?.InvokeRequired ?? false)
                        {
                            HelperService.ThreadDispatcher.Invoke(lockChanged);
                        }
                        else
                        {
                            lockChanged.Invoke();
                        }
                    }
                }

                // Stops after the first file that closes the dialog, or once the window is
                // closing.
                if (m_closing || shouldClose)
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Re-posts itself to the UI thread when called from another thread, then only removes its
        /// own subscription.
        /// </summary>
        private void m_connection_SessionLost(object sender, SessionLostEventArgs e)
        {
            if (HelperService?.IWindow?.InvokeRequired ?? false)
            {
                HelperService.ThreadDispatcher.BeginInvoke(new EventHandler<SessionLostEventArgs>(m_connection_SessionLost), sender, e);
                return;
            }
            m_connection.SessionLost -= m_connection_SessionLost;
        }

        /// <summary>
        /// Builds one metadata row per distinct field of the files' folders. Field definitions are
        /// requested in parallel, one GetFieldAsync per field id, and handled as each finishes.
        /// Definitions that fail or come back null are logged and skipped. Rows are sorted by the
        /// smallest position the field has in any folder.
        /// </summary>
        private MetadataWrapper[] GetMetadata(IEnumerable<VersionData> files, Dictionary<string, string> additionalMetadata = null)
        {
            if(m_connection == null)
            {
                return null;
            }
            var metadata = new List<MetadataWrapper>();
            var fieldFiles = new Dictionary<string, List<VersionData>>();
            var fieldPositions = new Dictionary<string, int>();
            var tasks = new List<Task<MetaField>>();
            foreach (var file in files)
            {
                foreach (var field in file.Parent.Fields)
                {
                    // The first sighting of a field starts its request; later files only join that
                    // field's file list.
                    if (!fieldFiles.ContainsKey(field.FieldId))
                    {
                        tasks.Add(m_connection.GetFieldAsync(field.FieldId));
                        fieldFiles.Add(field.FieldId, new List<VersionData>());
                    }

                    fieldFiles[field.FieldId].Add(file);
                    // Example: a field at position 3 in one folder and 1 in another sorts as 1.
                    if (fieldPositions.ContainsKey(field.FieldId)) {
                        fieldPositions[field.FieldId] = Math.Min(fieldPositions[field.FieldId], field.Position);
                    }
                    else
                    {
                        fieldPositions.Add(field.FieldId, field.Position);
                    }
                }
            }

            while (tasks.Count > 0)
            {
                // WhenAny yields whichever request finishes first; that task is removed so the
                // loop ends once all are handled.
                var finishedTask = Task.WhenAny(tasks);
                Task<MetaField> task = null;
                try
                {
                    finishedTask.Wait();
                    task = finishedTask.Result;
                }
                catch (AggregateException ex)
                {
                    if (ex.InnerExceptions?.Any() ?? false)
                    {
                        foreach (Exception e in ex.InnerExceptions)
                        {
                            Logging.WriteException(e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                if (task != null) {
                    tasks.Remove(task);
                }

                // Faulted, cancelled or null results add no row.
                if (task == null || task.Status != TaskStatus.RanToCompletion || task.Result == null)
                {
                    Logging.WriteWarn("Could not load field definition, will not be displayed.");
                    continue;
                }

                MetaField field = task.Result;

                if (fieldFiles.ContainsKey(field.Id))
                {
                    // add metadata wrapper for every file container a this field
                    foreach (var file in fieldFiles[field.Id])
                    {
                        // Each file contributes its own flags and value; the first file creates
                        // the row and later files are added to it.
                        FolderField folderField = file.Parent.Fields.Where(a => a.FieldId.Equals(field.Id)).FirstOrDefault();
                        if (folderField != null)
                        {
                            // The folder field's Optional flag becomes IsOptional, and Continue holds unless
                            // NoContinue is set.
                            bool read_only = (folderField.Flags & FieldFlags.SystemReadOnly) > 0;
                            bool isOptional = (folderField.Flags & FieldFlags.Optional) > 0;
                            bool continues = (folderField.Flags & FieldFlags.NoContinue) == 0;
                            FieldData fData = null;
                            // A non-empty value in additionalMetadata overrides the stored one.
                            // When additionalMetadata is null, kvp is null; when the key is
                            // missing, the default pair has a null value; both cases fall back to
                            // the file's FieldData.
                            var kvp = additionalMetadata?.Where(a => a.Key.Equals(field.Id))?.FirstOrDefault();
                            if (kvp == null || !kvp.HasValue || string.IsNullOrEmpty(kvp.Value.Value))
                            {
                                fData = file.File.FieldData?.Where(a => a.FieldId == field.Id)?.FirstOrDefault();
                            }
                            else
                            {
                                fData = new FieldData();
                                fData.Data = kvp.Value.Value;
                            }
                            
                            var metaItem = metadata.Where(a => a.Id.Equals(field.Id)).FirstOrDefault();
                            if (metaItem != null)
                            {
                                metaItem.AddFileData(file.File.Id, fData?.Data, read_only);
                            }
                            else
                            {
                                // New rows start not deleted, in archive mode, with the optional
                                // and continue settings of the first file that brings the field.
                                metaItem = MetadataWrapper.Create(file.File.Id, field, fData?.Data, read_only);
                                metaItem.IsDeleted = false;
                                metaItem.IsOptional = isOptional;
                                metaItem.Continue = continues;
                                metaItem.ArchiveMode = true;

                                metadata.Add(metaItem);
                            }
                        }
                    }
                }
            }

            // Every key in additionalMetadata must match a loaded field; a key without a row
            // aborts construction with InvalidOperationException.
            if (additionalMetadata != null && additionalMetadata.Any(a => metadata.All(b => !b.Field.Id.Equals(a.Key))))
            {
                throw new InvalidOperationException(tr._("Für manche Datei existiert keine Metadatenfeld"));
            }

            return metadata.Count > 0 ? metadata.OrderBy((MetadataWrapper a) => fieldPositions[a.Id]).ToArray() : Array.Empty<MetadataWrapper>();
        }

        /// <summary>
        /// Builds the attached-files tree from the group links of all main files: one item per
        /// distinct attachment, grouped under two root items by whether it shows a version.
        /// </summary>
        private void CreateAttachedFileData()
        {
            // Without any main document that has group links there is nothing to show; several
            // such documents are merged below.
            var root = m_data?.FirstOrDefault(a => !a.IsDepFile && a.File.GroupData != null && a.File.GroupData.Length > 0);
            if (root == null)
            {
                AttachedFiles = null;
                return;
            }

            int baseId = 10;
            int offset = 0;

            Dictionary<string, TreeListItem> attachments = new Dictionary<string, TreeListItem>();

            foreach (var groupData in m_data.Where(a => !a.IsDepFile && a.File.GroupData != null && a.File.GroupData.Length > 0).SelectMany(a => a.File.GroupData))
            {
                // Links flagged BinaryNotVersioned are not shown at all.
                if (groupData.Flags.HasFlag(SubfileFlags.BinaryNotVersioned))
                {
                    continue;
                }

                // Versioned links are keyed by subfile id plus version, so two versions of one
                // subfile become two items; NotVersioned links are keyed by id alone and merge.
                string key = groupData.SubfileId;
                if (!groupData.Flags.HasFlag(SubfileFlags.NotVersioned))
                {
                    key += groupData.SubfileVersion;
                }

                if (!attachments.ContainsKey(key))
                {
                    string label = groupData.LastName;
                    string version = (groupData.Flags.HasFlag(SubfileFlags.NotVersioned) ?
                                        null :
                                        (new CKVersion(groupData.SubfileVersion)).ToString(1, m_connection.Configuration.DisplayedVersionFields));
                    // Ids run 10, 20, 30 in order of first appearance, clear of the root ids 0 and
                    // 1.
                    int id = baseId * (++offset);
                    ImageSource icon = MainActions.IconWrapper.getSystemIconForExtension(System.IO.Path.GetExtension(label));

                    // Falls back to the constructor without an icon when no system icon is found
                    // for the extension.
                    TreeListItem item = icon != null ? new TreeListItem(id, icon, label, version) : new TreeListItem(id, label, version);
                    attachments.Add(key, item);
                }
            }

            List<TreeListItem> attachmentsDisplay = new List<TreeListItem>();

            // NotVersioned items carry an empty version, since TreeListItem stores null as empty,
            // and go under root 0; versioned items go under root 1; each group is sorted by name.
            if (attachments.Any(a => string.IsNullOrWhiteSpace(a.Value.Version)))
            {
                string rootLabel = tr._("Zu ergänzende Datei(en):");
                // Root items use the constructor that leaves ParentId at RootParentId; children
                // get their ParentId assigned afterwards.
                attachmentsDisplay.Add(new TreeListItem(0, rootLabel));
                List<TreeListItem> subitems = attachments.Values.Where(a => 
                            string.IsNullOrWhiteSpace(a.Version)).OrderBy(a => a.DisplayText).ToList();
                subitems.ForEach(a =>
                {
                    a.ParentId = 0;
                });
                attachmentsDisplay.AddRange(subitems);
            }

            if (attachments.Any(a => !string.IsNullOrWhiteSpace(a.Value.Version)))
            {
                string rootLabel = tr._("Ausgewählte Datei(en):");
                attachmentsDisplay.Add(new TreeListItem(1, rootLabel));
                List<TreeListItem> subitems = attachments.Values.Where(a => 
                                        !string.IsNullOrWhiteSpace(a.Version)).OrderBy(a => a.DisplayText).ToList();
                subitems.ForEach(a => {
                    a.ParentId = 1;
                });
                attachmentsDisplay.AddRange(subitems);
            }

            if (attachmentsDisplay.Count > 0)
            {
                AttachedFiles = attachmentsDisplay;
            }
            else
            {
                AttachedFiles = null;
            }
        }

        /// <summary>
        /// One file to version: its current record, its last version (possibly null), and the
        /// folder whose fields define its metadata. IsDepFile is not set by the constructor and
        /// defaults to false; dependent files are versioned first and left out of the names and the
        /// attachment tree.
        /// </summary>
        public class VersionData
        {
            public FileDataInfo File;

            public VersionInfo LastVersion;

            public FolderInfo Parent;

            public bool IsDepFile;

            public VersionData(FileDataInfo file, VersionInfo lastVersion, FolderInfo parent)
            {
                this.File = file;
                this.LastVersion = lastVersion;
                this.Parent = parent;
            }
        }

        /// <summary>
        /// Flat list entry for a tree view: ParentId refers to another item's Id, and RootParentId
        /// marks a top-level item.
        /// </summary>
        public class TreeListItem
        {
            public const int RootParentId = -1;

            public int Id { get; set; }
            public int ParentId { get; set; }
            public ImageSource Icon { get; set; }
            public string DisplayText { get; set; }
            public string Version { get; set; }

            /// <summary>
            /// Creates a top-level item; rejects RootParentId as id and an empty text, and stores a
            /// null version as empty.
            /// </summary>
            public TreeListItem(int id, string text, string version = null)
            {
                if (id == RootParentId) throw new ArgumentException();
                Id = id;
                ParentId = RootParentId;
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException();
                DisplayText = text;
                Version = version ?? string.Empty;
            }
            public TreeListItem(int id, ImageSource icon, string text, string version = null)
                : this(id, text, version)
            {
                this.Icon = icon;
            }
            /// <summary>
            /// Adds a parent link on top of the basic checks; an item cannot be its own parent.
            /// </summary>
            public TreeListItem(int id, int parent, string text, string version = null)
                : this(id, text, version)
            {
                if (id == parent) throw new ArgumentException();
                this.ParentId = parent;
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException();
                DisplayText = text;
                Version = version ?? string.Empty;
            }
            public TreeListItem(int id, int parent, ImageSource icon, string text, string version = null)
                : this(id, parent, text, version)
            {
                this.Icon = icon;
            }
        }
    }
}
