/*
 * Builds one zip per export archive in memory and then writes them into a folder the user picks.
 * Each zip holds the serialized document set and, for each ledger entry, a serialized ledger file
 * plus the downloaded source document when the entry has one. ExportInternal drives the flow: it
 * records the export date, fills the zips, shows the folder dialog, gives each zip a free
 * timestamp name in its sanitized subdirectory and saves. CreateArchive supplies each archive's
 * subdirectory from the entity's directory field. The zips are disposed in a finally block, and
 * the collected error text is returned through message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelveVoCommon.DatevOnlineExport;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using Ionic.Zip;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    internal class DatevOnlineExporter : DatevOnlineExporterBase
    {
        /// <summary>
        /// Name of the document set in each zip (as in the upload, see ExportArchiveWrapper).
        /// </summary>
        private const string FILENAME = "document.xml";

        private const string EXTENSION_ZIP_ARCHIVE = "zip";

        protected override int Versionlimit => 8;

        protected override bool ExportInternal(IEnumerable<ExportArchive> archives, EntityEditModel editModel, out string message)
        {
            // This returns before the try block, so no zips exist yet and message carries whatever
            // SetExportedDate reported.
            if (!this.SetExportedDate(editModel, out message, false))
            {
                return false;
            }

            WindowStatus.WaitMessage = tr.P_("progress", "ExportArchiveProgress", archives.Count());
            // The version is computed once and passed to every archive and ledger, so all entries
            // of one run are named and serialized for the same version.
            string maxVersion = this.GetMaxVersion(Addon);

            // The list is created before the try block so the finally block can dispose every zip,
            // including partly filled ones left by an early return.
            List<ZipFile> zipFiles = new List<ZipFile>();
            string error = string.Empty;
            try
            {
                foreach (ExportArchive archive in archives)
                {
                    ZipFile archiveZipFile = new ZipFile();
                    zipFiles.Add(archiveZipFile);
                    string originalDirectory = archive.Directory ?? string.Empty;
                    // Each backslash segment is sanitized and rejoined. For example
                    // "\Kunden\Nord\" splits into "Kunden" and "Nord" and rejoins as
                    // "Kunden\Nord", which differs from the original. The warning is therefore
                    // logged even when no segment changed.
                    string[] parts = originalDirectory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    string validatedDirectory = string.Empty;
                    foreach (string part in parts)
                    {
                        string validatedPart = part.CreateValidFileSystemName();
                        validatedDirectory = Path.Combine(validatedDirectory, validatedPart);
                    }
                    if (!string.Equals(validatedDirectory, originalDirectory))
                    {
                        Logging.WriteWarn("Verzeichnisname {0} entspricht nicht den Dateibenennungskonventionen, wurde zu {1} geändert.", originalDirectory, validatedDirectory);
                    }
                    // Name holds only the relative directory for now. It is replaced with the full
                    // target file path once the user has chosen a folder.
                    archiveZipFile.Name = validatedDirectory;
                    // A failure here leaves the reason in error, which the finally block copies
                    // into message.
                    if (!this.ExportArchive(archive, archiveZipFile, maxVersion, out error))
                    {
                        return false;
                    }

                    foreach (ExportLedger ledger in archive.Ledger)
                    {
                        if (!this.ExportLedger(ledger, archiveZipFile, this.Addon, maxVersion, out string ledgerError))
                        {
                            // ledgerError is embedded into the translated text as the file hint
                            // for the failing invoice.
                            error = tr._("Die Ledger-Zeile für Rechnungsnr {0} konnte nicht erstellt werden. (Datei: {1})", ledger.InvoiceId, ledgerError);
                            return false;
                        }
                    }
                }

                // Export-Ordner-Dialog muss im STA-Thread laufen
                string directory = null;
                // The dialog's result reaches this thread through the captured local. Cancelling
                // leaves it null and aborts with an empty message, so no file is written.
                this.HelperService.ThreadDispatcher.Invoke(() => (directory = this.ChooseDirectory()));
                if (string.IsNullOrEmpty(directory))
                {
                    return false;
                }

                Logging.WriteInfo("Test - Export: {0}{1}", this.Action.ExportConfig.DisplayName, this.Action.ExportConfig.InternalName);
                Logging.WriteInfo("Test - Path: {0}", directory);

                // The set tracks full paths already assigned in this run. The zips are not on disk
                // yet, so the existence check alone would hand two zips in the same folder and
                // second the same name. Case is ignored when comparing paths.
                HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (ZipFile zipFile in zipFiles)
                {
                    // An archive without a directory goes straight into the chosen folder.
                    string currentDirectory = string.IsNullOrWhiteSpace(zipFile.Name) ? directory : UtilityFunctions.PathCombine(directory, zipFile.Name);
                    string filename = this.CreateZipFilename(currentDirectory, usedNames);
                    if (string.IsNullOrWhiteSpace(filename))
                    {
                        error = tr._("Ermittlung eines freien Dateinamens im Verzeichnis {0} für die Exportdatei fehlgeschlagen", currentDirectory);
                        return false;
                    }
                    zipFile.Name = UtilityFunctions.PathFileCombine(currentDirectory, filename);
                    usedNames.Add(zipFile.Name);
                }

                for (int i = 0; i < zipFiles.Count; ++i)
                {
                    WindowStatus.WaitMessage = tr.P_("progress", "CreateZipMessage", zipFiles.Count, i + 1, zipFiles.Count);
                    // Save writes to the full path set above. If it throws, the exception
                    // propagates after the finally block has disposed all zips.
                    zipFiles[i].Save();
                    Logging.WriteInfo("Die Exportdatei {0} wurde erzeugt.", zipFiles[i].Name);
                }
                Logging.WriteInfo("Der Export konnte in die {0} {1} durchgeführt werden.", zipFiles.Count, zipFiles.Count == 1 ? "Datei" : "Dateien");
                Logging.WriteInfo("DATEV-Export wurde erfolgreich beendet");
                return true;
            }
            finally
            {
                // Assigning message here means every exit path from the try block reports the last
                // error, including empty on success or cancel.
                message = error;
                foreach (ZipFile zipFile in zipFiles)
                {
                    try
                    {
                        // Dispose failures are swallowed so one zip cannot stop the others from
                        // being disposed or replace the method's result.
                        zipFile?.Dispose();
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
            }
        }

        private string ChooseDirectory()
        {
            using (FolderBrowserDialog browserDialog = new FolderBrowserDialog())
            {
                // The last folder the user chose is stored under this setting and used to
                // preselect the dialog.
                string initiallySelectedPath = this.GetStringSetting("dialogs.decc878a-ae89-48da-a53a-67526698b3df.filteFolderPath");
                if (!string.IsNullOrEmpty(initiallySelectedPath))
                {
                    browserDialog.SelectedPath = initiallySelectedPath;
                }
                if (browserDialog.ShowDialog(this.HelperService) == DialogResult.OK)
                {
                    if (browserDialog.SelectedPath != null)
                    {
                        this.SaveStringSetting("dialogs.decc878a-ae89-48da-a53a-67526698b3df.filteFolderPath", browserDialog.SelectedPath);
                    }
                    return browserDialog.SelectedPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Erzeugt ein ExportArchive, welches für die Datei genutzt wird. Die Properties für das Archive werden hier definiert
        /// </summary>
        protected override ExportArchive CreateArchive(ERPExportEntity entity, ExportLedger ledger, out string message)
        {
            message = string.Empty;

            // Forward slashes become backslashes so the split in ExportInternal handles both
            // separators. A missing value yields an empty directory.
            string directoryValue = ExportHelper.GetStringValue(entity, DatevOnlineExportType.DIRECTORY_FIELD, false)?.Trim()?.Replace('/', '\\') ?? string.Empty;

            return new ExportArchive
            {
                Date = this.ArchieDate,
                Directory = directoryValue
            };
        }

        private string CreateZipFilename(string folder, ICollection<string> taken)
        {
            // The base name is the local time to the second, so zips saved to the same folder in
            // one run usually share it and need suffixes.
            string name = System.DateTime.Now.ToString(@"yyyyMMdd_HHmmss");
            string extension = UtilityFunctions.DOT + EXTENSION_ZIP_ARCHIVE;
            if (!string.IsNullOrWhiteSpace(folder))
            {
                DirectoryInfo dirInfo = null;
                try {

                    // This creates the folder and any missing parents. If it fails, the method
                    // returns null and the caller turns that into an error message.
                    dirInfo = Directory.CreateDirectory(folder);
                } catch(Exception ex) {
                    Logging.WriteError("\"" + folder + "\" bitte manuell erstellen lassen" + "oder an den Support wenden" + "(evtl Zugriffsberechtigung am Ordner nicht vorhanden)", ex);
                    return null;
                }

                string checkname = name + extension;
                int index = 0;
                // The probe tries name, then name_1, name_2 and so on until one is free on disk and
                // not already given to another zip of this export.
                while (dirInfo.GetFiles(checkname).Length != 0 || taken.Contains(UtilityFunctions.PathFileCombine(folder, checkname)))
                {
                    // The second zip in a folder within the same second becomes the base name,
                    // then UtilityFunctions.UUD, then "1", then the extension. The third gets "2"
                    // instead.
                    checkname = $"{name}{UtilityFunctions.UUD}{(++index)}{extension}";
                }
                // The returned name is rebuilt to match the free candidate the loop found.
                if (index > 0)
                {
                    name = name + UtilityFunctions.UUD + index.ToString();
                }
            }
            // A blank folder skips both the existence and the taken checks, so the bare timestamp
            // name is returned.
            return name + extension;
        }

        private bool ExportLedger(ExportLedger ledgerEntity, ZipFile archiveZipFile, ConnectionAddon addon, string version, out string message)
        {
            using (MemoryStream ledgerStream = new MemoryStream())
            {
                if (!this.Serialize(ledgerEntity, ledgerStream, out message))
                {
                    return false;
                }
                // The ledger entry is named by the ledger itself for the given version.
                archiveZipFile.AddEntry(ledgerEntity.GetExportFilename(version), ledgerStream.ToArray());
            }

            // The source document is attached only when the ledger has a document extension. It is
            // looked up by file id in the base's file dictionary and downloaded into memory before
            // being added.
            if (!string.IsNullOrEmpty(ledgerEntity.DocumentExtension))
            {
                using (MemoryStream documentStream = new MemoryStream())
                {
                    FileDataInfo file = base.FilesDict[ledgerEntity.FileId];
                    addon.Connection.DownloadToStream(file, documentStream);
                    archiveZipFile.AddEntry(ledgerEntity.GetDocumentFilename(version), documentStream.ToArray());
                }
            }
            return true;
        }

        private bool ExportArchive(ExportArchive entity, ZipFile archiveZipFile, string version, out string message)
        {
            using (MemoryStream archiveStream = new MemoryStream())
            {
                if (!this.Serialize(entity, version, archiveStream, out message))
                {
                    return false;
                }
                // Each zip gets exactly one document-set entry under this fixed name, alongside
                // the ledger entries added later.
                archiveZipFile.AddEntry(FILENAME, archiveStream.ToArray());
            }

            return true;
        }
    }
}
