/*
 * Exports the sets of an entity edit model either as semicolon-separated text files in a new dated
 * folder or as one PAC container file, depending on the ExportFormat in the additional JSON
 * config. DoExport reads that config, asks the user for the target on the UI thread and opens a
 * PAC when needed. It then writes the main set and each subset through ExportDataSet and finally
 * saves the PAC in FinalizeResult. Cell values pass through GetConverted, which formats numbers
 * and dates and copies linked DMS files into the same target. Every file reaches disk or container
 * through _WriteToDataDest, which shares _destinationFolder, _pacFile and _folderDic with the rest
 * of the export.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base.CSV;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WF = System.Windows.Forms;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericExporter : BaseExporter
    {
        /// <summary>
        /// Parsed from the export config's additional JSON in DoExport; it keeps its previous value
        /// when that JSON is empty or fails to parse, and while it is null the readers fall back to
        /// CSV output, the current UI culture and no read-only marking.
        /// </summary>
        private GenericAdditionalConfig _addConfig;
        /// <summary>
        /// In CSV mode this is the new numbered subfolder that receives all files; in PAC mode it
        /// is the full path of the file chosen in the save dialog, which FinalizeResult saves to.
        /// </summary>
        private string _destinationFolder;
        /// <summary>
        /// Open container from CreatePac in DoExport until FinalizeResult saves, disposes and
        /// clears it; used only in PAC mode.
        /// </summary>
        private PACFile _pacFile;
        /// <summary>
        /// Maps a folder path relative to the container root, such as Orders\2021, to the folder id
        /// CreateFolder returned, so each folder in the PAC is created only once.
        /// </summary>
        private Dictionary<string, string> _folderDic = new Dictionary<string, string>();

        public GenericExporter() :
            base()
        {
        }

        /// <summary>
        /// Returns null, so this exporter names no field for an export timestamp.
        /// </summary>
        protected override string ExportedAtField => null;

        /// <summary>
        /// Saving is requested only when the export config declares a post-operation; a missing
        /// action or config counts as false.
        /// </summary>
        public override bool ShouldSave => Action?.ExportConfig?.HasPostOperation ?? false;

        /// <summary>
        /// Ordinal, case-sensitive match against PAC_EXPORT; any other value, or no config at all,
        /// means CSV output.
        /// </summary>
        private bool ExportToPAC() => string.Equals(_addConfig?.ExportFormat, GenericAdditionalConfig.PAC_EXPORT);

        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            message = string.Empty;
            // A parse failure is only logged, so broken JSON does not stop the export and it runs
            // with whatever _addConfig already holds.
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    _addConfig = JsonConvert.DeserializeObject<GenericAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            // The target has to be chosen after the config is parsed, because ExportToPAC decides
            // whether a folder or a PAC file is asked for. An empty result means the user
            // cancelled or no free name was found, and the export stops with an empty message.
            _destinationFolder = SelectFolder();
            if (string.IsNullOrWhiteSpace(_destinationFolder))
            {
                return false;
            }
            Logging.WriteInfo("GenericExporter.DoExport() - Exportkonfiguration '{0} ({1})', Zielformat '{2}'", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName, ExportToPAC() ? GenericAdditionalConfig.PAC_EXPORT : GenericAdditionalConfig.CSV_EXPORT);
            Logging.WriteInfo("GenericExporter.DoExport() - (neuer) Zielpfad/pac gewählt: '{0}'", _destinationFolder);
            if (ExportToPAC())
            {
                // The PAC's project name is the chosen file name without extension, e.g.
                // C:\Out\Sales_001.pac gives Sales_001; a blank name makes CreatePac return null.
                _pacFile = CreatePac(Path.GetFileNameWithoutExtension(_destinationFolder));
                if (_pacFile == null)
                {
                    Logging.WriteError("GenericExporter.DoExport() - PAC konnte nicht erzeugt werden");
                    message = tr._("PAC konnte nicht erzeugt werden");
                    return false;
                }
            }
            WindowStatus.WaitMessage = tr._("Daten werden exportiert ...");
            int setCount = 0;
            try
            {
                if (ExportEntitiesSets?.MainSet != null)
                {
                    // Each set becomes its own table named after its display name plus _Main, and
                    // the display name is also the subfolder for any DMS files its cells link to.
                    ExportDataSet(ExportEntitiesSets.MainSet.DisplayName + "_Main", ExportEntitiesSets.MainSet.Entities, ExportEntitiesSets.MainSet.Properties, ExportEntitiesSets.MainSet.DisplayName, editModel);
                    setCount++;
                }
                if (ExportEntitiesSets?.SubSets != null)
                {
                    foreach (var subset in ExportEntitiesSets.SubSets)
                    {
                        ExportDataSet(subset.DisplayName + "_Main", subset.Entities, subset.Properties, subset.DisplayName, editModel);
                        setCount++;
                    }
                }
                // Must run after all sets are written, since in PAC mode nothing reaches disk
                // until this call saves the container; in CSV mode it does nothing.
                FinalizeResult();
                Logging.WriteInfo("GenericExporter.DoExport() - {0} Datasets {1} exportiert", setCount, setCount == 1 ? "Datenset" : "Datensets");
                Logging.WriteInfo("GenericExporter.DoExport() - Exportvorgang erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                // Any failure from writing, downloading or saving, including an already existing
                // target file in CSV mode, ends the export with the exception message as result.
                Logging.WriteException(ex);
                message = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores one stream under a relative path, either inside the PAC or below
        /// _destinationFolder. logIt is false for linked DMS files, so only the table files are
        /// logged.
        /// </summary>
        private void _WriteToDataDest(string relpath, MemoryStream ms, bool logIt)
        {
            if (ExportToPAC())
            {
                string filename = Path.GetFileName(relpath);
                // #root# is the parent id for top-level folders and the target for files whose
                // path has no directory part.
                string folder = "#root#";
                if (filename != relpath)
                {
                    string dir = Path.GetDirectoryName(relpath);
                    // Directory names are collected from the innermost outward and popped in
                    // reverse, so parents are created before children: for Sales\Docs\a.pdf the
                    // stack gets Docs then Sales, and popping yields Sales, then Sales\Docs.
                    Stack<string> stack = new Stack<string>();
                    while (!string.IsNullOrEmpty(dir))
                    {
                        stack.Push(Path.GetFileName(dir));
                        dir = Path.GetDirectoryName(dir);
                    }
                    string folderPath = string.Empty;
                    while (stack.Count > 0)
                    {
                        dir = stack.Pop();
                        folderPath = Path.Combine(folderPath, dir);
                        // Each new or cached folder id becomes the parent for the next level, so
                        // two files in the same folder share one container folder.
                        if (!_folderDic.ContainsKey(folderPath))
                        {
                            folder = _pacFile.CreateFolder(folder, dir, new PacFolderField[0], new PacStringKeyValue[0]);
                            _folderDic.Add(folderPath, folder);
                        }
                        else
                        {
                            folder = _folderDic[folderPath];
                        }
                    }
                }
                _pacFile.CreateFile(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, folder, filename, ms, new PacFieldData[0]);
                if (logIt)
                {
                    Logging.WriteInfo("GenericExporter._WriteToDataDest() - Datei '{0}' in PAC gespeichert", filename);
                }
            }
            else
            {
                // Subfolders of the relative path are created on demand below the export folder.
                relpath = Path.Combine(this._destinationFolder, relpath);
                var destFolder = Path.GetDirectoryName(relpath);
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }
                // FileMode.CreateNew throws if the file already exists, and that exception ends
                // the whole export in DoExport's catch.
                using (FileStream ofs = File.Open(relpath, FileMode.CreateNew))
                {
                    // Rewinds first, since the caller may hand over a stream whose position is not
                    // at the start.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.CopyTo(ofs);
                    if (logIt)
                    {
                        Logging.WriteInfo("GenericExporter._WriteToDataDest() - Datei '{0}' gespeichert", relpath);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in PAC mode: saves the container to the chosen path, marks it read-only when
        /// PerformReadOnlyExport is set, then disposes it; clearing _pacFile keeps later code from
        /// reaching the disposed object.
        /// </summary>
        private void FinalizeResult()
        {
            if (string.Equals(_addConfig?.ExportFormat, GenericAdditionalConfig.PAC_EXPORT))
            {
                Logging.WriteInfo((_addConfig?.PerformReadOnlyExport ?? false) ? "GenericExporter.FinalizeResult() - Nur Lese-Daten nach PAC exportieren" : "GenericExporter.FinalizeResult() - Lese-/Schreibdaten nach PAC exportieren");
                _pacFile.SaveTo(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, _destinationFolder);
                if (_addConfig?.PerformReadOnlyExport ?? false)
                {
                    _pacFile.MakeReadOnly();
                }
                _pacFile.Dispose();
                _pacFile = null;
            }
        }

        /// <summary>
        /// Runs the dialog through the helper's dispatcher so it opens on the UI thread; the lambda
        /// writes into the captured selection, which is read after Invoke returns.
        /// </summary>
        private string SelectFolder()
        {
            string selection = null;
            HelperService.ThreadDispatcher.Invoke(() =>
            {
                return selection = ExportToPAC() ? this.SelectPAC() : this.SelectOutputFolder();
            });
            return selection;
        }

        /// <summary>
        /// Lets the user pick a parent folder and returns a fresh numbered subfolder path inside
        /// it, e.g. picking C:\Out gives C:\Out\&lt;name&gt;_001, or _002 if that already exists;
        /// the subfolder itself is created later by _WriteToDataDest.
        /// </summary>
        private string SelectOutputFolder()
        {
            var fbd = new WF.FolderBrowserDialog();
            string lastFolder = GetStringSetting(nameof(SelectOutputFolder))?.Trim();
            // The stored folder is offered only if it is a rooted path without invalid path
            // characters, so a damaged setting never reaches the dialog.
            if (!string.IsNullOrEmpty(lastFolder) && !lastFolder.Intersect(Path.GetInvalidPathChars()).Any() && Path.IsPathRooted(lastFolder))
            {
                fbd.SelectedPath = lastFolder;
            }
            if (fbd.ShowDialog(HelperService) == WF.DialogResult.OK)
            {
                string retval = fbd.SelectedPath;
                if (!string.IsNullOrWhiteSpace(retval))
                {
                    string selectedFile = _GetModifiedFileName(retval, null);
                    if (retval != null)
                    {
                        // The picked parent, not the generated subfolder, is stored, so the next
                        // export starts in the same place.
                        SaveStringSetting(nameof(SelectOutputFolder), retval);
                    }
                    return selectedFile;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks for the target PAC file; the proposal is the plain generated name, or, when the
        /// stored last folder is usable, a numbered name not yet taken in that folder.
        /// </summary>
        private string SelectPAC()
        {
            var sfd = new WF.SaveFileDialog
            {
                CreatePrompt = false,
                OverwritePrompt = true,
                DefaultExt = ".pac",
                Filter = tr._("PAC-Dateien sind Daten-Container-Dateien|*.pac")
            };
            string proposedFilename = _GetModifiedFileName();
            // Shares the SelectOutputFolder setting key with folder mode, so both modes start in
            // the last place used by either.
            string lastFolder = GetStringSetting(nameof(SelectOutputFolder))?.Trim();
            if (!string.IsNullOrEmpty(lastFolder) && !lastFolder.Intersect(Path.GetInvalidPathChars()).Any() && Path.IsPathRooted(lastFolder))
            {
                sfd.InitialDirectory = lastFolder;
                proposedFilename = Path.GetFileName(_GetModifiedFileName(lastFolder, sfd.DefaultExt));
            }
            sfd.FileName = proposedFilename;
            if (sfd.ShowDialog(HelperService) == WF.DialogResult.OK)
            {
                string selectedFile = sfd.FileName;
                if (!string.IsNullOrWhiteSpace(selectedFile))
                {
                    string newLastFolder = Path.GetDirectoryName(selectedFile);
                    if (newLastFolder != null)
                    {
                        SaveStringSetting(nameof(SelectOutputFolder), newLastFolder);
                    }
                }
                // The path is returned even when blank, and DoExport then stops as if cancelled.
                return selectedFile;
            }
            return null;
        }

        /// <summary>
        /// Builds the base name from the action's trimmed display name with each whitespace
        /// character turned into an underscore, or the translated default when there is none,
        /// followed by the current date and time: Monthly Report gives
        /// Monthly_Report_yyyy.MM.dd_hh.mm.ss filled with the current values. The hh pattern is the
        /// 12-hour hour.
        /// </summary>
        private string _GetModifiedFileName()
        {
            string appName = tr._("DMSExportGeneric");
            if (!string.IsNullOrWhiteSpace(Action?.DisplayName))
            {
                StringBuilder sb = new StringBuilder();
                string displayName = Action.DisplayName.Trim();
                for (int n = 0; n < displayName.Length; n++)
                {
                    char ch = displayName[n];
                    if (char.IsWhiteSpace(ch))
                    {
                        sb.Append('_');
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                appName = sb.ToString();
            }
            string date = DateTime.Now.ToString("yyyy.MM.dd");
            string time = DateTime.Now.ToString("hh.mm.ss");
            return $"{appName}_{date}_{time}";
        }

        /// <summary>
        /// Finds the first free name in baseFolder by appending a three-digit counter; with no ext
        /// it tests for a directory, otherwise for a file. After 1000 taken names it logs a warning
        /// and returns an empty string, which SelectOutputFolder passes on so DoExport stops.
        /// </summary>
        private string _GetModifiedFileName(string baseFolder, string ext)
        {
            int maxtries = 1000;
            int i = 0;
            string modName = _GetModifiedFileName();
            string targetPath = null;
            // The callback both sets targetPath and reports whether it is taken, so after the loop
            // targetPath holds the last candidate tested.
            var existCB = new Func<bool>((() =>
            {
                if (string.IsNullOrWhiteSpace(ext))
                {
                    targetPath = Path.Combine(baseFolder, string.Format("{0}_{1}", modName, i.ToString("D3")));
                    return Directory.Exists(targetPath);
                }
                else
                {
                    targetPath = Path.Combine(baseFolder, string.Format("{0}_{1}.{2}", modName, i.ToString("D3"), ext));
                    return File.Exists(targetPath);
                }
            }));
            bool exists = true;
            while (exists && i < maxtries)
            {
                // i is raised before the test, so the first candidate ends in _001 and the last in
                // _1000.
                i++;
                exists = existCB();
            }
            if (exists)
            {
                Logging.WriteWarn("GenericExporter._GetModifiedFileName() - Zielname kann nicht gebildet werden.");
                return string.Empty;
            }
            return targetPath;
        }

        /// <summary>
        /// Returns null for a blank project name, which DoExport reports as a failed PAC creation.
        /// AutoSave is turned off; the container is written explicitly by SaveTo in FinalizeResult.
        /// </summary>
        private PACFile CreatePac(string project)
        {
            if (string.IsNullOrWhiteSpace(project))
            {
                return null;
            }
            var pac = PACFile.NewPac(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, string.Empty, true);
            pac.Project = project;
            pac.AutoSave = false;
            return pac;
        }

        /// <summary>
        /// Writes one set as a semicolon-separated table with double-quote escaping, one row per
        /// entity and one column per property in the entity's order. The header comes only from the
        /// first entity's field names, so later rows are expected to list the same fields in the
        /// same order; #FieldName# is shown as Datensatz. With no entities an empty file is still
        /// written.
        /// </summary>
        private void ExportDataSet(string name, ERPExportEntity[] entities, Dictionary<string, ERPExportEntityProperty> fileMap, string subpath, EntityEditModel editmodel)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder header = new StringBuilder();
            char delimiter = ';';
            char escapechar = '"';
            // nofirst marks that the next cell is the first of its row and so gets no leading
            // delimiter; it is set back to true before each row.
            bool nofirst = true;
            bool doHeader = true;
            foreach (var ee in entities)
            {
                if (nofirst == false)
                {
                    nofirst = true;
                }
                foreach (var prop in ee.Properties)
                {
                    string fieldname = string.Equals(prop.FieldName, "#FieldName#") ? "Datensatz" : prop.FieldName;
                    if (!nofirst)
                    {
                        sb.Append(delimiter);
                        if (doHeader)
                        {
                            header.Append(delimiter);
                        }
                    }
                    else
                    {
                        nofirst = false;
                    }
                    if (doHeader)
                    {
                        header.Append(CSVHelper.GetCSVString(fieldname, delimiter, escapechar, false));
                    }
                    // Every value goes through GetConverted, which may also write linked files as
                    // a side effect.
                    sb.Append(CSVHelper.GetCSVString(GetConverted(prop, fileMap, subpath, editmodel), delimiter, escapechar, false));
                }
                if (doHeader)
                {
                    header.AppendLine();
                    // Once the first row is complete the header line is put in front of it, and
                    // doHeader is cleared so later rows add no header text.
                    sb.Insert(0, header.ToString());
                    doHeader = false;
                }
                sb.AppendLine();
            }
            // Encoding.UTF8.GetBytes emits no byte order mark, so the file is UTF-8 without BOM.
            using (MemoryStream ofs = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())))
            {
                _WriteToDataDest(name, ofs, true);
            }
        }

        /// <summary>
        /// Turns a raw value into its output text using the set's property definition, looked up by
        /// field name; the optional format and basedir entries steer the conversion. Fields without
        /// a definition, other data types and values that fail to parse are returned unchanged.
        /// </summary>
        private string GetConverted(ERPExportProperty raw, Dictionary<string, ERPExportEntityProperty> fileMap, string subpath, EntityEditModel editModel)
        {
            string format = null;
            string basedir = null;
            if (fileMap.TryGetValue(raw.FieldName, out ERPExportEntityProperty valuedef))
            {
                valuedef.Properties?.TryGetValue("format", out format);
                valuedef.Properties?.TryGetValue("basedir", out basedir);
                switch (valuedef.DataType)
                {
                    case ERPDataType.Int:
                        if (!string.IsNullOrEmpty(format))
                        {
                            // Input is parsed with the invariant culture but formatted with the
                            // current culture, e.g. raw 1234 with format N0 under de-DE gives
                            // 1.234; without a format the raw text is kept.
                            if (int.TryParse(raw.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ival))
                            {
                                return ival.ToString(format);
                            }
                        }
                        break;
                    case ERPDataType.Double:
                        if (!string.IsNullOrEmpty(format))
                        {
                            if (double.TryParse(raw.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dval))
                            {
                                return dval.ToString(format);
                            }
                        }
                        break;
                    case ERPDataType.DMSLink:
                        if (!string.IsNullOrEmpty(raw.Value))
                        {
                            // The link is split into the file name used in the export and the part
                            // that identifies the document; an unresolved document falls through
                            // to the raw value.
                            DMSHelper.GetLinkParts(Addon.Connection, raw.Value, out string fileName, out string dmsLinkpart);
                            FileDataInfo fileDataInfo = DMSHelper.GetFileFromDMSLink(Addon.Connection, dmsLinkpart);
                            if (fileDataInfo != null)
                            {
                                // With basedir the relative path comes from RemoveBaseDir; without
                                // it the document's full stored path is used.
                                string refpath = string.IsNullOrEmpty(basedir) ? fileDataInfo.Path : DMSHelper.RemoveBaseDir(basedir, fileDataInfo.GuidPath, fileDataInfo.Path);
                                // The copy lands below the set's own folder, e.g. subpath Orders,
                                // refpath \Invoices\ and name a.pdf give Orders\Invoices\a.pdf,
                                // which is also returned as the cell value so the table points at
                                // the copy.
                                string pathname = Path.Combine(subpath, refpath.Trim('\\', '/'), fileName);
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    Addon.Connection.DownloadToStream(fileDataInfo, ms);
                                    // The downloaded bytes are copied into a fresh stream that
                                    // starts at position zero; only the file branch of
                                    // _WriteToDataDest rewinds by itself.
                                    using (MemoryStream msNew = new MemoryStream(ms.ToArray()))
                                    {
                                        _WriteToDataDest(pathname, msNew, false);
                                    }
                                }
                                return pathname;
                            }
                        }
                        break;
                    case ERPDataType.Date:
                    case ERPDataType.DateTime:
                        var cultureInfo = _GetCultureInfo(editModel);
                        // Surrounding quotes and backslashes are stripped and the value is parsed
                        // with the current culture. Output uses the culture from _GetCultureInfo,
                        // with the explicit format if given, otherwise the short date pattern d
                        // for Date and the general pattern g for DateTime.
                        if (DateTime.TryParse(raw.Value?.Trim('"', '\\'), out DateTime dtval))
                        {
                            if (!string.IsNullOrEmpty(format))
                            {
                                return dtval.ToString(format, cultureInfo);
                            }
                            else
                            {
                                if (valuedef.DataType != ERPDataType.Date)
                                {
                                    return dtval.ToString("g", cultureInfo);
                                }
                                else
                                {
                                    return dtval.ToString("d", cultureInfo);
                                }
                            }
                        }
                        break;
                }
            }
            return raw.Value;
        }

        /// <summary>
        /// Picks the culture for date output from DateTimeFormat: empty or UserSetting gives the
        /// current UI culture, Entity gives the edit model's culture, and any other text is taken
        /// as a culture name such as de-DE. A missing entity culture or an unknown name is logged
        /// and the UI culture is kept.
        /// </summary>
        private CultureInfo _GetCultureInfo(EntityEditModel editModel)
        {
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
            string dateTimeSetting = _addConfig?.DateTimeFormat;
            if (!string.IsNullOrWhiteSpace(dateTimeSetting))
            {
                if (string.Equals(dateTimeSetting, "UserSetting"))
                {
                    cultureInfo = CultureInfo.CurrentUICulture;
                }
                else if (string.Equals(dateTimeSetting, "Entity"))
                {
                    if (editModel?.Culture != null)
                    {
                        cultureInfo = editModel.Culture;
                    }
                    else
                    {
                        Logging.WriteWarn("GenericExporter._GetCultureInfo() - keine Kulturinformation der Entität vorhanden");
                    }
                }
                else
                {
                    try
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(dateTimeSetting);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            return cultureInfo;
        }
    }
}
