/*
 * Exports ledger account master data as DATEV-style CSV files. DoExport checks each export entity
 * for client, consultant, fiscal-year start, account length and account number. It builds a
 * DatevAccount from each entity and groups the accounts under a header made from those settings.
 * After the exported date is set, Export renders one CSV text per group through
 * DatevAccountFormat, asks the user for a target folder on the dispatcher thread and writes each
 * text to its own file. A missing value stops the whole export with a message naming the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevAccount
{
    internal class DatevAccountFormatExporter : BaseExporter
    {
        public DatevAccountFormatExporter()
        {
        }

        /// <summary>
        /// Returns false with a message on the first entity that lacks a required value, so no file
        /// is written if any entity in ExportEntities is incomplete; when the export-status check
        /// fails, message is left null.
        /// </summary>
        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            // Only configuration versions up to 1 are handled; a higher version fails before any
            // entity is read.
            if (Action.ExportConfig.Version > 1)
            {
                message = tr._("Export-Version wird nicht unterstützt. Prüfen Sie die Konfiguration Ihres Exports.");
                return false;
            }

            message = null;

            WindowStatus.WaitMessage = tr._("Prüfe Exportstatus");
            if (!CheckExportedOrArchived(editModel))
            {
                return false;
            }

            WindowStatus.WaitMessage = tr._("Erfasse Buchungsstapel");

            Dictionary<DatevProHeaderInformation, List<DatevAccount>> accountCollection = new Dictionary<DatevProHeaderInformation, List<DatevAccount>>();

            foreach (ERPExportEntity exportEntity in ExportEntities)
            {
                // Used only as a prefix for the error messages below; when ExternalId is empty,
                // those messages carry no entity label.
                string entityDisplay = ExportHelper.GetStringValue(exportEntity, "ExternalId");

                if (!string.IsNullOrEmpty(entityDisplay))
                {
                    entityDisplay = tr._("Kontenstamm ") + " (Nr: " + entityDisplay + ") ";
                }

                int? clientId = exportEntity.GetValue<int?>("ExportClientId");

                if (!clientId.HasValue)
                {
                    message = entityDisplay + tr._("Der Exportmandant ist nicht gesetzt!");
                    return false;
                }

                int? consultantId = exportEntity.GetValue<int?>("ExportConsultantId");

                if (!consultantId.HasValue)
                {
                    message = entityDisplay + tr._("Die Exportberaternummer ist nicht gesetzt!");
                    return false;
                }

                DateTime? fYStart = exportEntity.GetValue<DateTime?>("ExportFYStart");

                if (!fYStart.HasValue)
                {
                    message = entityDisplay + tr._("Der Exportbeginn des WJ ist nicht gesetzt!");
                    return false;
                }

                int? ledgerAccountLength = exportEntity.GetValue<int?>("ExportAccAccLen");

                if (!ledgerAccountLength.HasValue)
                {
                    message = entityDisplay + tr._("Die Exportschluessel/Sachkontenlänge ist nicht gesetzt!");
                    return false;
                }

                var account = new DatevAccount();

                int? externalId = exportEntity.GetValue<int?>("ExternalId");

                if (!externalId.HasValue)
                {
                    message = entityDisplay + tr._("Die Kontonummer ist nicht gesetzt!");
                    return false;
                }
                account.AccountNo = externalId.Value;

                // The same DisplayName feeds both fields, cut at the end to 40 characters for Name
                // and 300 for LongName.
                account.Name = TrimString(ExportHelper.GetStringValue(exportEntity, "DisplayName"), 40, TrimMode.TrimEnd);
                account.LongName = TrimString(ExportHelper.GetStringValue(exportEntity, "DisplayName"), 300, TrimMode.TrimEnd);
                account.Language = ExportHelper.GetStringValue(exportEntity, "Country");

                DatevProHeaderInformation headerInformation =
                    new DatevProHeaderInformation
                    {
                        ClientID = clientId.Value,
                        ConsultantID = consultantId.Value,
                        FYBegin = fYStart.Value,
                        LedgerAccountLength = ledgerAccountLength.Value,
                        HeaderVersion = 700,
                        Category = 20,
                        FormatName = "Kontenstamm",
                        FormatVersion = 3
                    };

                List<DatevAccount> accounts;
                // An entity whose header compares equal to an existing key joins that key's list,
                // otherwise a new list is started; how entities are split into files therefore
                // depends on how DatevProHeaderInformation defines equality.
                if (accountCollection.ContainsKey(headerInformation))
                {
                    accounts = accountCollection[headerInformation];
                }
                else
                {
                    accounts = new List<DatevAccount>();
                    accountCollection[headerInformation] = accounts;
                }

                accounts.Add(account);
            }

            // The exported date is set before the folder dialog and the file writes. The records are
            // saved only after a successful export (ExportHelper.RunExport), so a cancel or a failed
            // write stores no date.
            if (!SetExportedDate(editModel, out message, true))
            {
                return false;
            }

            // Export returns false with a null message when no folder is chosen.
            return Export(accountCollection, out message);
        }

        /// <summary>
        /// All file contents are built in memory before the folder is asked for; if a write throws,
        /// files already written stay in place.
        /// </summary>
        private bool Export(Dictionary<DatevProHeaderInformation, List<DatevAccount>> accountCollection, out string errorMessage)
        {
            Dictionary<string, Tuple<string, Encoding>> results = new Dictionary<string, Tuple<string, Encoding>>();

            // The timestamp is taken once, so all files of one run share it; {1:000} takes the
            // running counter padded to three digits, e.g. the second group gives a name ending in
            // 002.csv.
            string template = "Stammdaten aus dem " + DateTime.Now.ToString("d.M.yyyyy HH-mm-ss") + " {1:000}.csv";

            int i = 0;

            DatevAccountFormat format = new DatevAccountFormat();

            // Groups are numbered in the order of their header's StartDate, so the counter i
            // follows that order.
            foreach (var account in accountCollection.OrderBy(a => a.Key.StartDate))
            {
                i++;
                string filename = string.Format(template, account.Key.ClientID, i);

                StringBuilder resultWriter = new StringBuilder();

                resultWriter.AppendLine(format.GetHeaderLine(account.Key));
                // The title line ends without a newline and each value line is preceded by one, so
                // the text has no trailing line break.
                resultWriter.Append(format.GetTitleLine());

                // Within each file, accounts are listed by ascending AccountNo.
                foreach (var bookingMaster in account.Value.OrderBy(a => a.AccountNo))
                {
                    resultWriter.AppendLine();
                    resultWriter.Append(format.GetValueLine(bookingMaster));
                }

                results[filename] = new Tuple<string, Encoding>(resultWriter.ToString(), Encoding.GetEncoding(1250)); // Formatdefinition verlangt ANSI
            }

            string exportPath = null;

            // The folder dialog runs through the dispatcher; Invoke waits for it to return, so
            // exportPath is set before the check below.
            HelperService.ThreadDispatcher.Invoke(() =>
            {
                exportPath = GetOutputPathByPathSelection();
            });

            errorMessage = null;

            if (String.IsNullOrEmpty(exportPath))
                return false;

            Logging.WriteInfo("Speichere Export '{0}' ({1}) Daten im Zielverzeichnis", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
            Logging.WriteInfo("  in '{0}'", exportPath);

            WindowStatus.WaitMessage = tr._("Erzeuge csv-Datei");

            int count = 0;
            foreach (var result in results)
            {
                string path = UtilityFunctions.PathFileCombine(exportPath, result.Key);

                // FileMode.Create replaces any existing file of the same name.
                using (var fileHandler = System.IO.File.Open(path, System.IO.FileMode.Create))
                {
                    using (var filewriter = new System.IO.StreamWriter(fileHandler, result.Value.Item2))
                    {
                        Logging.WriteInfo("  Datei '{0}' gespeichert", path);
                        filewriter.Write(result.Value.Item1);
                        count++;
                    }
                }
            }

            // Plural suffix: a count of 1 gives CSV-Datei, any other count gives CSV-Dateien.
            Logging.WriteInfo("Der Export umfasst {0} CSV-Datei{1}", count, count == 1 ? "" : "en");

            Logging.WriteInfo("Der Export wurde erfolgreich ausgeführt");

            return true;
        }

        /// <summary>
        /// Starts the dialog at the last saved folder and stores the new choice for the next run;
        /// returns null unless the dialog is confirmed with OK.
        /// </summary>
        private string GetOutputPathByPathSelection()
        {
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                string path = GetStringSetting("ExportPath_DATEV");

                if (!string.IsNullOrEmpty(path))
                {
                    fbd.SelectedPath = path;
                }

                if (fbd.ShowDialog(HelperService) == System.Windows.Forms.DialogResult.OK)
                {
                    if (fbd.SelectedPath != null)
                    {
                        SaveStringSetting("ExportPath_DATEV", fbd.SelectedPath);
                    }
                    return fbd.SelectedPath;
                }
            }
            return null;
        }

        protected override string ExportedAtField => "ExportedAt";
    }
}
