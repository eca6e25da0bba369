/*
 * Saves one or more files handed over by a client plugin into a folder of a DMS connection and
 * reports back where each file ended up. Either constructor fixes the target folder. The
 * action-link constructor also reads four option flags from the link's parameter string, while the
 * other constructor falls back to a shared static set of defaults. PerformFileAction checks every
 * input file and may let the user pick a destination: a folder for several files, or a folder plus
 * a name or an existing item for one file. It then builds one upload operation per file, runs them
 * under a progress window, maps the created item ids back onto the results and opens the first
 * resulting link in the background.
 */
using TorroNix.IPC;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TorroNix
{
    /// <summary>
    /// ExtAction action "Speichern im MelveVo"
    /// </summary>
    class FolderSaveAction : ViewModelBase, IExtAction
    {
        /// <summary>The action's name in its action link (DMSActionLink.Action).</summary>
        public const string Action = "save_to_folder";

        /// <summary>
        /// Target folder; only the constructors assign it, and a save picks a different destination
        /// in local variables only.
        /// </summary>
        private BaseItem _parent;
        /// <summary>
        /// Options read from the action link; null when built with the single-argument constructor,
        /// in which case CurrentPrefs falls back to _defaultPrefs.
        /// </summary>
        private Prefs _prefs;

        public FolderSaveAction(BaseItem parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Param is read as a string of '0'/'1' characters: position 0 is the destination dialog, 1
        /// versioning, 2 archive and 3 default mail metadata. For example "1001" turns on only the
        /// dialog and mail metadata, and a shorter string such as "1" leaves the missing positions
        /// false, so doVersion ends up false even though Prefs defaults it to true.
        /// </summary>
        public FolderSaveAction(SystemConnection connection, DMSActionLink action)
        {
            #region Set saved parameters

            _prefs = new Prefs();
            _prefs.showDestinationDialog = ParamFlag(action.Param, 0);
            _prefs.doVersion = ParamFlag(action.Param, 1);
            _prefs.doArchive = ParamFlag(action.Param, 2);
            _prefs.addDefaultMailMetaData = ParamFlag(action.Param, 3);
            #endregion

            // Data holds the id of the target item; an id that does not resolve aborts
            // construction with an exception.
            BaseItem item = connection.GetItem(action.Data);
            if (item == null)
            {
                throw new Exception(tr._("Das Zielverzeichnis kann nicht aufgelöst werden."));
            }
            _parent = item;
        }
        /// <summary>
        /// Shared by every instance created without an action link, so changing a preference
        /// through one such instance changes it for all of them.
        /// </summary>
        private static Prefs _defaultPrefs = new Prefs();

        /// <summary>
        /// True only when a has a character at index b and that character is '1'; null, empty or
        /// too short strings give false.
        /// </summary>
        private bool ParamFlag(string a, int b)
        {
            return !string.IsNullOrEmpty(a) && a.Length > b && a[b] == '1';
        }

        private Prefs CurrentPrefs()
        {
            if (_prefs == null)
            {
                return _defaultPrefs;
            }
            return _prefs;
        }

        #region Preferences

        public bool ShowDestinationDialog
        {
            get
            {
                return CurrentPrefs().showDestinationDialog;
            }
            set
            {
                // SetProperty receives the Prefs field by reference, stores the value there and
                // raises change notification for the property named in the expression.
                base.SetProperty(ref CurrentPrefs().showDestinationDialog, value, () => ShowDestinationDialog);
            }
        }

        public bool DoVersion
        {
            get
            {
                // Versioning is on if the preferences say so; otherwise the folder itself may
                // request it through CreateVersionCreate, and a parent that is not an IActionItem
                // yields false.
                if (!CurrentPrefs().doVersion)
                {
                    return (_parent as IActionItem)?.CreateVersionCreate ?? false;
                }
                return true;
            }
            set
            {
                base.SetProperty(ref CurrentPrefs().doVersion, value, () => DoVersion);
            }
        }

        public bool DoArchive
        {
            get
            {
                return CurrentPrefs().doArchive;
            }
            set
            {
                base.SetProperty(ref CurrentPrefs().doArchive, value, () => DoArchive);
            }
        }

        public bool AddDefaultMailMetaDataToDestinationFolder
        {
            get
            {
                return CurrentPrefs().addDefaultMailMetaData;
            }
            set
            {
                base.SetProperty(ref CurrentPrefs().addDefaultMailMetaData, value, () => AddDefaultMailMetaDataToDestinationFolder);
            }
        }
        #endregion

        #region Plugin

        public string ParentId
        {
            get
            {
                return _parent.Id;
            }
        }

        /// <summary>
        /// Passed unchanged to every upload operation built below.
        /// </summary>
        public MelnoTec.DMS.Connection.Types.FileSystemEditOptions Options { get; set; }

        /// <summary>
        /// Implementation of IExtAction.PerformFileAction()
        /// </summary>
        public IExtActionMainFileDataReturn[] PerformFileAction(IParentWindow pwin, IExtActionMainFileData[] files)
        {
            // Reruns the whole call on the window's UI thread and returns that call's result,
            // because dialogs and progress windows are created further down.
            if (pwin.InvokeRequired)
            {
                return pwin.Invoke(() => PerformFileAction(pwin, files));
            }

            // One result per input file, in the same order, each carrying only its SourceId until
            // links are filled in after the upload.
            var ret = files.Select(f => new ExtActionMainFileDataReturn() { SourceId = f.SourceId }).ToArray();

            #region Check data
            // Every file is checked before anything is uploaded, so one bad file aborts the whole
            // batch.
            foreach (IExtActionMainFileData data in files)
            {
                if (!System.IO.File.Exists(data.SourceFile))
                    throw new System.Exception(tr._("Kann nicht auf Quelldatei \"{0}\" zugreifen.", data.SourceFile));

                // Splitting yields more than one part only when the name contains a directory
                // separator, e.g. "a\b.txt" gives two parts and is rejected.
                if (data.FileName.Split(Path.DirectorySeparatorChar).Length > 1)
                    throw new System.Exception(tr._("Ungültige Zeichen im Dateinamen."));

                if (!UtilityFunctions.ValidFileSystemName(data.FileName))
                {
                    throw new System.Exception(tr._("Der Dateiname \"{0}\" enthält ungültige Zeichen oder Schlüsselwörter.", data.FileName));
                }
            }
            #endregion

            #region Resolve destination folder

            BaseItem destItem = _parent;
            IActionItem actItem = destItem as IActionItem;
            if (actItem == null)
            {
                throw new Exception(tr._("Der Ordner '{0}' ist kein gültiges Zielverzeichnis."));
            }

            // Set only by the single-file dialog when the user chooses an existing item; it turns
            // the upload into an update of that item.
            BaseItem updateItem = null;

            ExtParentWindow prog = new ExtParentWindow(pwin);
            if (ShowDestinationDialog || DoVersion)
            {
                #region Show dialog with options

                if (pwin is IParentWindowEx)
                    ((IParentWindowEx)pwin).Activate();

                ProgressWrapper.RunJob<bool>(prog, tr._("Dokument wird gespeichert..."), p => true, ProgressWindow.Options.NoCancel);
                #endregion
            }
            #endregion

            BgJobs.UploadOperation[] ops = new BgJobs.UploadOperation[files.Length];

            // Several files go into one folder under their own names; the dialog here only picks
            // that folder.
            if (files.Length > 1)
            {
                #region Multiple files (no version)
                if (ShowDestinationDialog)
                {
                    #region If configured, open destination dialog

                    FileDialog saveFileDlg = new FileDialog("Speichern im MelveVo");

                    OpenFileDialogModel fm = new OpenFileDialogModel(saveFileDlg.Window, _parent.Connection, true, false);
                    fm.MultiSelection = false;
                    using (OpenFileDialogModel model = fm)
                    {
                        model.GotoItem = actItem.GotoPath;

                        // Cancelling the dialog raises OperationCanceledException, and so does
                        // confirming it without a selection.
                        if (!FileDialog.Show(prog, saveFileDlg, model).GetValueOrDefault())
                            throw new OperationCanceledException();

                        if (model.SelItems.Count() == 0)
                        {
                            throw new OperationCanceledException();
                        }

                        destItem = model.SelItems.First();

                        actItem = destItem as IActionItem;

                        if (actItem == null || !actItem.CanAddFiles)
                        {
                            throw new Exception(tr._("Der gewählte Ausgabeordner akzeptiert keine Unterelemente."));
                        }
                    }
                    #endregion
                }

                // Checked here as well because without the dialog actItem is still the parent,
                // which has not yet been tested for CanAddFiles.
                if (!actItem.CanAddFiles)
                {
                    throw new Exception(tr._("Der gewählte Ausgabeordner akzeptiert keine Unterelemente."));
                }

                for (int i = 0; i < files.Length; i++)
                {
                    #region Add upload job

                    BgJobs.UploadOperation job = new BgJobs.UploadOperation();
                    job.FileName = files[i].SourceFile;
                    job.NewName = files[i].FileName;
                    job.Type = BgJobs.OperationType.Rename;

                    if (files[i].FieldData != null && files[i].FieldData.Count > 0)
                    {
                        // Each metadata value passes through ConvertFieldValue so that date fields
                        // are sent in a fixed format.
                        job.Metadata = files[i].FieldData.Select(a => new FieldData() { FieldId = a.Key, Data = ConvertFieldValue(_parent.Connection, a.Key, a.Value) }).ToArray();
                    }
                    job.Options = Options;
                    ops[i] = job;
                    #endregion
                }
                #endregion
            }
            else
            {
                #region Single file
                IExtActionMainFileData data = files.First();
                string inFile = data.FileName;
                if (ShowDestinationDialog)
                {
                    #region If configured, open destination dialog

                    FileDialog saveFileDlg = new FileDialog("Speichern im MelveVo");

                    // The dialog is prefilled with the current versioning and archive choices and
                    // the incoming file name.
                    using (SaveAsFileDialogModel model = new SaveAsFileDialogModel(saveFileDlg.Window, _parent.Connection))
                    {
                        model.DoVersion = DoVersion;
                        model.DoArchive = DoArchive;
                        model.FileName = data.FileName;
                        // Limits the dialog to the file's own extension in lower case, e.g.
                        // "Report.PDF" allows only ".pdf"; a name without an extension leaves the
                        // allowed list as the model sets it.
                        if (Path.GetExtension(data.FileName).Length > 0)
                        {
                            model.AllowedExtensions = new string[] { Path.GetExtension(data.FileName).ToLowerInvariant() };
                        }
                        model.GotoItem = actItem.GotoPath;

                        if (!FileDialog.Show(pwin, saveFileDlg, model).GetValueOrDefault())
                        {
                            throw new OperationCanceledException();
                        }
                        // The user's choices go back through the setters, so they drive the upload
                        // flags below and are kept in the preferences object.
                        DoVersion = model.DoVersion;
                        DoArchive = model.DoArchive;

                        destItem = model.DestItem;
                        updateItem = model.UpdateItem;

                        actItem = destItem as IActionItem;
                        inFile = model.FileName;
                    }
                    #endregion
                }

                // DestItem from the dialog may not be an IActionItem, hence the null check next to
                // CanAddFiles.
                if (actItem == null || !actItem.CanAddFiles)
                {
                    throw new Exception(tr._("Der gewählte Ausgabeordner akzeptiert keine Unterelemente."));
                }

                #region Add upload job

                BgJobs.UploadOperation job = new BgJobs.UploadOperation();
                job.FileName = data.SourceFile;
                job.NewName = inFile;
                if (data.FieldData != null && data.FieldData.Count() > 0)
                {
                    job.Metadata = data.FieldData.Select(a => new FieldData() { FieldId = a.Key, Data = ConvertFieldValue(_parent.Connection, a.Key, a.Value) }).ToArray();
                }
                job.Options = Options;

                // An existing item chosen in the dialog is written as an update; otherwise a new
                // item named inFile is created.
                if (updateItem != null)
                {
                    job.UpdateItem = updateItem;
                    job.Type = BgJobs.OperationType.Update;
                }
                else
                {
                    job.Type = BgJobs.OperationType.Rename;
                }
                ops[0] = job;
                #endregion
                #endregion
            }

            // WaitForDialog is always set; Archive is added only together with CreateVersion, so
            // DoArchive has no effect while DoVersion is false.
            BgJobs.UploadFlags flags = BgJobs.UploadFlags.WaitForDialog;
            if (DoVersion)
            {
                flags = flags | BgJobs.UploadFlags.CreateVersion;
                if (DoArchive)
                {
                    flags = flags | BgJobs.UploadFlags.Archive;
                }
            }

            if (AddDefaultMailMetaDataToDestinationFolder)
            {
                flags = flags | BgJobs.UploadFlags.AddDefaultMailMetaDataToDestinationFolder;
            }

            List<string> created = new List<string>();
            // Runs without a cancel button; UploadFilesDirect adds the id of each created item to
            // created, and the job reports true only when at least one item was created.
            ProgressWrapper.RunJob<bool>(prog, tr._("Dokument wird gespeichert..."), p =>
            {
                BgJobs.UploadFilesDirect(p, destItem, ops, flags, created);

                if (created.Count == 0)
                {
                    return false;
                }
                return true;
            }, ProgressWindow.Options.NoCancel);

            // Created ids are matched to results by position, the i-th id filling the i-th result;
            // an id that does not resolve leaves that result without a link.
            if (created.Count > 0)
            {
                for (int i = 0; i < created.Count; i++)
                {
                    BaseItem x = _parent.Connection.GetItem(created[i]);
                    if (x != null)
                    {
                        ret[i].FileLink = MainActions.ToMelveVoURL(x, true);
                        ret[i].FileId = x.Id;
                    }
                }
            }
            else if (updateItem != null)
            {
                // When nothing new was created but an existing item was updated, the single result
                // points to the updated item.
                ret[0].FileLink = MainActions.ToMelveVoURL(updateItem, true);
                ret[0].FileId = updateItem.Id;
            }

            // Started on a thread-pool task and not awaited, so the caller gets the results
            // without waiting for the link to open.
            Task.Run(() => GotoFirstLink(ret));
            return ret;
        }

        private void GotoFirstLink(IEnumerable<ExtActionMainFileDataReturn> items)
        {
            // Only the first result that has a link is opened; if none has one, nothing happens.
            string link = items.FirstOrDefault(a => !string.IsNullOrEmpty(a.FileLink))?.FileLink;
            if (!string.IsNullOrEmpty(link))
            {
                MainService.GotoLink(link, OpenType.Goto);
            }
        }

        /// <summary>
        /// Returns c reformatted for date fields and otherwise unchanged, also when the field
        /// lookup throws, in which case the exception is logged.
        /// </summary>
        private string ConvertFieldValue(SystemConnection a, string b, string c)
        {
            try
            {
                var field = a.GetFields(new string[] { b }).FirstOrDefault();
                if (field != null)
                {
                    DateTime d;
                    string type = field.Type;
                    if (type == "datetime" || type == "om_date")
                    {
                        // Parsing uses the invariant culture; text that does not parse is returned
                        // as given.
                        if (DateTime.TryParse(c, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        {
                            // "datetime" becomes year-month-day, a literal T, then 24-hour hours,
                            // minutes and seconds, while "om_date" keeps only year-month-day. The
                            // T and the colons are escaped so they are written literally instead
                            // of being replaced by the current culture's separators.
                            var format = (field.Type == "datetime") ? @"yyyy-MM-dd\THH\:mm\:ss" : "yyyy-MM-dd";

                            c = d.ToString(format);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
            }
            return c;
        }
        #endregion

        private sealed class Prefs
        {
            public bool showDestinationDialog;
            public bool doArchive;
            public bool addDefaultMailMetaData;
            /// <summary>
            /// Matters only for _defaultPrefs, because the action-link constructor overwrites every
            /// field.
            /// </summary>
            public bool doVersion = true;
        }
    }
}
