/*
 * Saves the files that a script job produced, held in ExportEntitiesSets.MainSet.Files as relative
 * names mapped to bytes, into a place the user picks. DoExport first shows the job's question,
 * where any answer but Yes or OK aborts. It then shows at most one of the error, warning or info
 * texts. Next it lets the user pick a single target file or a target folder, and writes each file
 * while renaming it on name clashes. If any write fails, every file already written is deleted.
 * Both dialogs share the last used folder through the "exportDirectory" setting.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport
{
    internal class ScriptExporter : BaseExporter
    {
        /// <summary>
        /// Set only when the action's JSON is present and readable. Otherwise it keeps the value
        /// from an earlier call on this instance, which is null at first, and null counts as
        /// AskForSingleFilePath being false.
        /// </summary>
        ScriptAdditionalConfig? m_config = null;

        public ScriptExporter()
        { }

        protected override string? ExportedAtField => null;

        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            message = string.Empty;

            // Asked before anything else. Declining returns false with an empty message, so
            // nothing is written.
            if (!string.IsNullOrEmpty(ExportEntitiesSets?.MainSet?.Question))
            {
                Logging.WriteInfo(ExportEntitiesSets?.MainSet?.Question);
                if (!ShowMessageBox(ExportEntitiesSets?.MainSet?.Question, tr._("Question"), MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    return false;
                }
            }
            // Only the first non-empty text of Error, Warning and Info is shown. An error does not
            // stop the export, which goes on to the file check.
            if (!string.IsNullOrEmpty(ExportEntitiesSets?.MainSet?.Error))
            {
                Logging.WriteError(ExportEntitiesSets?.MainSet?.Error);
                ShowMessageBox(ExportEntitiesSets?.MainSet?.Error, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (!string.IsNullOrEmpty(ExportEntitiesSets?.MainSet?.Warning))
            {
                Logging.WriteWarn(ExportEntitiesSets?.MainSet?.Warning);
                ShowMessageBox(ExportEntitiesSets?.MainSet?.Warning, tr._("Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (!string.IsNullOrEmpty(ExportEntitiesSets?.MainSet?.Info))
            {
                Logging.WriteInfo(ExportEntitiesSets?.MainSet?.Info);
                ShowMessageBox(ExportEntitiesSets?.MainSet?.Info, tr._("Question"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Comparing with true makes a null set or a null file map count as no files.
            if (ExportEntitiesSets?.MainSet?.Files?.Any() != true)
            {
                message = tr._("Die Auftragsbearbeitung enthält keine Dateien als Ergebnis für den Export.");
                return false;
            }
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    m_config = JsonConvert.DeserializeObject<ScriptAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception e) { Logging.WriteException(e); }
            }

            var timestamp = DateTime.Now;
            var filename = string.Empty;
            var path = string.Empty;

            // An empty name is replaced by the source name plus the current time text. Every
            // result is passed through CreateValidFileSystemName, so the time text's separators
            // are handled there.
            string FormatFileName(string? name, DateTime timestamp)
            {
                string lname = name;
                if (string.IsNullOrEmpty(lname))
                {
                    lname = $"{Action.SourceName}_{DateTime.Now}";
                }
                return UtilityFunctions.CreateValidFileSystemName(lname);
            }

            // Exactly one result file plus the option gives a save dialog for a full path, and
            // that filename then overrides the file's own name. In every other case a folder is
            // picked, filename stays empty, and each file's key decides its name and subfolder.
            if (ExportEntitiesSets.MainSet.Files.Count == 1 && (m_config?.AskForSingleFilePath == true))
            {
                var file = string.Empty;
                // The dialog is seeded from the key's name and extension. For example,
                // "out/report.csv" suggests "report" with extension "csv". The leading dot is
                // removed because the dialog builds its filter from the bare extension.
                HelperService.Invoke(() => file = ShowFileSelectDialog(FormatFileName(Path.GetFileNameWithoutExtension(ExportEntitiesSets.MainSet.Files.First().Key), timestamp),
                        Path.GetExtension(ExportEntitiesSets.MainSet.Files.First().Key).TrimStart('.')));
                // A cancelled dialog returns false with an empty message.
                if (string.IsNullOrWhiteSpace(file))
                {
                    return false;
                }
                path = Path.GetDirectoryName(file);
                filename = Path.GetFileName(file);
            }
            else
            {
                HelperService.Invoke(() => path = ShowDirSelectDialog());
                if (string.IsNullOrWhiteSpace(path))
                    return false;
            }

            // Records the full path of each file written, so the catch block can remove them if a
            // later write fails.
            List<string> written = new();
            try
            {
                // Exportiere Ergebnisdateien.
                foreach (var item in ExportEntitiesSets.MainSet.Files)
                {
                    // A file with no data is skipped with a warning. It does not make the export
                    // fail.
                    if (item.Value == null)
                    {
                        Logging.WriteWarnWithSource(Action.SourceName, "Die Auftragsbearbeitung enthält die leere Datei {0} als Ergebnis für den Export.", !string.IsNullOrEmpty(item.Key) ? Path.GetFileName(item.Key) : "?");
                        continue;
                    }

                    var folder = path;
                    // Die Daten kommen als Dictionary string, byte[] in der Reihenfolge FileName, FileData.
                    // Der Filename enthält (evtl.) relative Pfade.
                    // Die Dateien müssen dann unterhalb des in der Konfiguration vorgegebenen Zielordners angelegt werden.
                    string fileName = string.Empty;
                    // With a user-chosen filename, the key's folder part is ignored and the file
                    // goes directly into the chosen folder.
                    if (!string.IsNullOrEmpty(filename))
                    {
                        fileName = UtilityFunctions.CreateValidFileSystemName(filename);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.Key))
                        {
                            // The key's folder is placed below the chosen folder. A key such as
                            // "..\a.txt" under "C:\Export" resolves to "C:\", which fails
                            // IsWithinFolder, so that file is skipped with a warning instead of
                            // being written outside.
                            folder = Path.Combine(folder, Path.GetDirectoryName(item.Key));
                            if (!IsWithinFolder(path, folder))
                            {
                                Logging.WriteWarnWithSource(Action.SourceName, "Die Auftragsbearbeitung enthält die Datei {0} mit einem Pfad außerhalb des Zielordners.", item.Key);
                                continue;
                            }
                        }
                        // The key "sub/report.csv" gives "report" (sanitized) plus ".csv". The
                        // "sub" part is already in folder.
                        fileName = FormatFileName(Path.GetFileNameWithoutExtension(item.Key), timestamp) + (Path.GetExtension(item.Key) ?? string.Empty);
                    }
                    Directory.CreateDirectory(folder);
                    var name = Path.GetFileNameWithoutExtension(fileName);
                    var ext = Path.GetExtension(fileName);
                    var counter = 0;
                    var outname = $"{name}{ext}";
                    // Existing files are never overwritten. If "report.csv" exists, the file
                    // becomes "report_1.csv", then "report_2.csv", and so on. This also applies to
                    // a path the user confirmed overwriting in the save dialog.
                    while (File.Exists(Path.Combine(folder, outname)))
                    {
                        outname = $"{name}_{++counter}{ext}";
                    }
                    var final = Path.Combine(folder, outname);
                    File.WriteAllBytes(final, item.Value);
                    written.Add(final);
                }
                // Returns true even when every file was skipped.
                return true;
            }
            catch (Exception e)
            {
                // Any failure while creating folders or writing files ends the loop. The message
                // is set, and every file written so far is deleted. A failed delete is only
                // logged, and the method then returns false.
                Logging.WriteExceptionWithSource(Action.SourceName, e);
                message = tr._("Die Datei konnte auf den Zielpfad nicht geschrieben werden!");

                foreach (var file in written)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { Logging.WriteWarnWithSource("export_file", file); }
                }
            }
            return false;
        }
        /// <summary>
        /// Both paths are made absolute and end in exactly one separator, so "C:\Export2\" does not
        /// count as inside "C:\Export\". The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string folder)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var root = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the box synchronously on the dispatcher thread. Because the result is true only
        /// for Yes or OK, a No or any other result reads as false.
        /// </summary>
        private bool ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return HelperService.ThreadDispatcher.Invoke(()
                => m_yesNoQuestion(message, caption, buttons, image));
        }

        private bool m_yesNoQuestion(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            MessageBoxResult mbr = HelperService.ShowMessage(message, title, buttons, image, MessageBoxResult.None);
            return (mbr == MessageBoxResult.Yes) || (mbr == MessageBoxResult.OK);
        }
        /// <summary>
        /// Preselects the last folder only if the stored value is non-empty, contains no invalid
        /// path characters and is rooted. A confirmed folder is saved back to the setting. Cancel
        /// or a blank choice gives an empty string, which DoExport treats as cancel.
        /// </summary>
        private string ShowDirSelectDialog()
        {
            {
                var dlg = new FolderBrowserDialog();

                var lastDir = GetStringSetting("exportDirectory")?.Trim();
                if (!string.IsNullOrEmpty(lastDir) && !lastDir.Intersect(Path.GetInvalidPathChars()).Any()
                    && Path.IsPathRooted(lastDir))
                {
                    dlg.SelectedPath = lastDir;
                }

                if (dlg.ShowDialog(HelperService) == DialogResult.OK)
                {
                    string path = dlg.SelectedPath;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        SaveStringSetting("exportDirectory", path);
                        return path;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// When an extension is given, its filter goes in front of "All Files", so that filter is
        /// the one preselected. For example, "csv" yields "*.csv" first. The chosen file's folder
        /// is saved to the shared setting, and an unconfirmed dialog gives null, which DoExport
        /// treats as cancel.
        /// </summary>
        private string ShowFileSelectDialog(string name, string extension)
        {
            SaveFileDialog dlg = new()
            {
                CreatePrompt = false,
                OverwritePrompt = true,
                DefaultExt = extension,
            };
            dlg.Filter = tr._("All Files (*.*)|*.*");
            if (!string.IsNullOrWhiteSpace(extension))
            {
                dlg.Filter = tr._("Files of type \"{0}\"", extension) + " (*." + extension + ")|*." + extension + "|" + dlg.Filter;
            }

            var lastDir = GetStringSetting("exportDirectory")?.Trim();
            if (!string.IsNullOrEmpty(lastDir) && !lastDir.Intersect(Path.GetInvalidPathChars()).Any() && Path.IsPathRooted(lastDir))
            {
                dlg.InitialDirectory = lastDir;
            }

            dlg.FileName = name;
            if (dlg.ShowDialog(HelperService) == DialogResult.OK)
            {
                string path = dlg.FileName;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    var dirName = Path.GetDirectoryName(path);
                    if (dirName != null)
                    {
                        SaveStringSetting("exportDirectory", dirName);
                    }
                }
                return path;
            }
            return null;
        }
    }
}
