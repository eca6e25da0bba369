/*
 * Turns the selected export entities into booking batch files and, when documents are attached, a
 * document manifest with the document files themselves. DoExport validates each entity's header
 * fields and builds one DatevProLedger per entity. It clones that ledger once for every booking
 * line with a non-zero amount, groups the lines under DatevProHeaderInformation keys and checks
 * that the line sum matches the document total. It then marks the export date and hands the
 * grouped batches to CreateBookingFile. CreateBookingFile builds all file contents in memory, asks
 * for an output folder on the UI thread, and writes the files only after a folder is chosen.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    internal class DatevFormatExporter : BaseExporter
    {
        /// <summary>
        /// Matches double-quote characters. CleanDatevValue uses it to strip them from the document
        /// and reference numbers before they are put into the booking lines.
        /// </summary>
        public static readonly Regex DATEV_INVALID_CHAR_REGEX = new Regex(@"[\""]");

        /// <summary>
        /// Returns the resource string Resources.DatevExportedField as this exporter's
        /// ExportedAtField.
        /// </summary>
        protected override string ExportedAtField
        {
            get
            {
                return Resources.DatevExportedField;
            }
        }

        public DatevFormatExporter()
        {

        }

        /// <summary>
        /// Returns true only when every entity passed validation and the files were written. Any
        /// failure returns false at once, with message naming the failing entity's docno where one
        /// exists, and no files are written.
        /// </summary>
        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            DatevAdditionalConfig additionalConfig;

            // Versions above 7 are rejected before any check runs, so nothing is marked or written
            // for them.
            if (Action.ExportConfig.Version > 7)
            {
                message = tr._("Es können derzeit nur Buchungsexporte mit maximal Version 7 erstellt werden. Version 8 können noch nicht erzeugt werden.");
                return false;
            }

            message = null;
            WindowStatus.WaitMessage = tr._("Prüfe Belege");

            // If this check fails, the method returns false while message is still null.
            if (!CheckExportedOrArchived(editModel))
            {
                return false;
            }

            WindowStatus.WaitMessage = tr._("Erstelle Buchungsstapel");

            additionalConfig = null;
            // A missing or unparsable additional config is logged and replaced by a default
            // instance, so every flag read below through ToBool falls back to that instance's
            // values.
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    additionalConfig = JsonConvert.DeserializeObject<DatevAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            if (additionalConfig == null)
            {
                additionalConfig = new DatevAdditionalConfig();
            }

            
            var exportAsLink = additionalConfig.ExportDocAsLink.ToBool();

            // allDocs holds only the ledgers that carry a document, for the manifest and
            // downloads. headers maps each batch header to its booking lines, and each key becomes
            // one CSV file.
            var allDocs = new List<DatevProLedger>();
            var headers = new Dictionary<DatevProHeaderInformation, List<DatevProLedger>>();

            foreach (var exportEntity in ExportEntities)
            {
                // docno is read here only to build the message prefix. It is read again below for
                // the invoice number.
                var idText = ExportHelper.GetStringValue(exportEntity, "docno", false);
                var prefix = string.Empty;
                if (!string.IsNullOrEmpty(idText))
                {
                    prefix = $"{tr._("Vorgang")} '{idText}': ";
                }

                DateTime? batchBegin = ExportHelper.GetValue<DateTime?>(exportEntity, "validfrom");
                DateTime? batchEnd = ExportHelper.GetValue<DateTime?>(exportEntity, "validuntil");
                string batchName = TrimString(ExportHelper.GetStringValue(exportEntity, "describtion", false), 30, TrimMode.TrimEnd);
                int? clientId = ExportHelper.GetValue<int?>(exportEntity, "consultautsnr");
                if (!clientId.HasValue)
                {
                    message = prefix + tr._("Beratungsnummer auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                int? consultantId = ExportHelper.GetValue<int?>(exportEntity, "clientnr");
                if (!consultantId.HasValue)
                {
                    message = prefix + tr._("Mandantennummer auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                DateTime? fyBegin = ExportHelper.GetValue<DateTime?>(exportEntity, "startaccountyr");
                if (!fyBegin.HasValue)
                {
                    message = prefix + tr._("WJ Beginn auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                int? laLength = ExportHelper.GetValue<int?>(exportEntity, "ledgeraccountlength");
                if (!laLength.HasValue)
                {
                    message = prefix + tr._("Sachkontenlänge auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                string initials = ExportHelper.GetStringValue(exportEntity, "initials", false);

                var newDoc = new DatevProLedger();

                newDoc.SaveBPAccountAsAccount = additionalConfig.SaveBPAccountAsAccount.ToBool();


                // Version 1 reads a text flag and compares it, trimmed and lowercased, to the
                // lowercased EK and VK resources, so "ek " matches EK. Later versions read a
                // boolean IsEK field directly.
                if (Action.ExportConfig.Version == 1)
                {
                    var ekvkz = ExportHelper.GetStringValue(exportEntity, "ekvkz", false)?.ToLower()?.Trim();
                    if (ekvkz == Resources.EK.ToLower())
                    {
                        newDoc.IsEK = true;
                    }
                    else if (ekvkz == Resources.VK.ToLower())
                    {
                        newDoc.IsEK = false;
                    }
                    else
                    {
                        message = prefix + tr._("EK/VK Kennzeichen auf Kopfebene muss einen der Werte '{0}' oder '{1}' ({2}) enthalten!", Resources.EK, Resources.VK, "ekvkz");
                        return false;
                    }
                }
                else
                {
                    newDoc.IsEK = ExportHelper.GetValue<bool>(exportEntity, "IsEK");
                }
                var invAmount = ExportHelper.GetValue<decimal?>(exportEntity, "docamount");
                if (!invAmount.HasValue)
                {
                    message = prefix + tr._("Beleg-Gesamtbetrag auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                newDoc.Amount = invAmount.Value;
                // Only the first three characters are kept and uppercased; a shorter value is kept as it is.
                newDoc.CurrenyCode = TrimString(ExportHelper.GetStringValue(exportEntity, "CDSCUR", false), 3, TrimMode.TrimEnd)?.ToUpper();
                if (string.IsNullOrEmpty(newDoc.CurrenyCode))
                {
                    message = prefix + tr._("Währungscode auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                DateTime? primaryDate = ExportHelper.GetValue<DateTime?>(exportEntity, "CDSDT");
                if (!primaryDate.HasValue)
                {
                    message = prefix + tr._("Beleg-Datum auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                newDoc.Date = primaryDate.Value;

                // The receipt length comes from the config, then from the resource default, and
                // finally falls back to 12 when neither parses as an int.
                if (!int.TryParse(additionalConfig.MaxReceiptFieldLength, out int receiptLength))
                {
                    if (!int.TryParse(Resources.MaxReceiptFieldLengthDefault, out receiptLength))
                    {
                        receiptLength = 12;
                    }
                }
                // Quotes are stripped first, then the value is cut to receiptLength with
                // TrimBegin, unlike the TrimEnd used for the currency code.
                newDoc.InvoiceId = TrimString(CleanDatevValue(ExportHelper.GetStringValue(exportEntity, "docno", false)), receiptLength, TrimMode.TrimBegin);
                if (string.IsNullOrEmpty(newDoc.InvoiceId))
                {
                    message = prefix + tr._("Belegnummer wurde nicht angegeben!");
                    return false;
                }
                // The second reference is cut to a fixed 12 rather than to receiptLength, and it
                // may end up empty without an error.
                newDoc.InvoiceId2 = TrimString(CleanDatevValue(ExportHelper.GetStringValue(exportEntity, "other-ref", false)), 12, TrimMode.TrimBegin);

                int? bpAccount = ExportHelper.GetValue<int?>(exportEntity, "kdlief");
                // When EnforceAccounts is off, a missing business-partner account passes through
                // as null.
                if (!bpAccount.HasValue && additionalConfig.EnforceAccounts.ToBool())
                {
                    message = prefix + tr._("Debitoren/Kreditorenkontonummer auf Kopfebene wurde nicht angegeben!");
                    return false;
                }
                newDoc.BPAccountNo = bpAccount;

                var items = ExportHelper.GetEntityValues(exportEntity, "bookings");
                if (items == null || !items.Any())
                {
                    message = prefix + tr._("Zeilenebene wurde nicht gefüllt!");
                    return false;
                }
                newDoc.EUState_VatId = ExportHelper.GetStringValue(exportEntity, "BPVatId", false);

                newDoc.AssesmentYear = ExportHelper.GetValue<int?>(exportEntity, "vasi");


                // LinkAppId from the config, trimmed, takes precedence over the connection's
                // AppId. Either way, the value is cut to 4 characters.
                newDoc.DMSId = TrimString(string.IsNullOrEmpty(additionalConfig.LinkAppId) ? MelnoTec.DMS.App.Connect.Connection.AppId : additionalConfig.LinkAppId.Trim(), 4, TrimMode.TrimEnd);
                // SetDocument reports its own message, and the entity prefix is added in front of
                // it.
                if (!newDoc.SetDocument(Addon, ExportHelper.GetStringValue(exportEntity, "mediaid", false), exportAsLink, out message))
                {
                    message = prefix + message;
                    return false;
                }
                newDoc.DocumentName = ExportHelper.GetStringValue(exportEntity, "mbname", false);
                newDoc.DocumentStorage1 = ExportHelper.GetStringValue(exportEntity, "bn-betriebsnummer", false);
                newDoc.DocumentStorage2 = ExportHelper.GetStringValue(exportEntity, "bn-wf-klasse", false);
                newDoc.DocumentStorage2Id = ExportHelper.GetStringValue(exportEntity, "bn-wf-klasse-id", false);
                newDoc.DocumentStorage3 = ExportHelper.GetStringValue(exportEntity, "bn-wf-objekt-nr", false);
                newDoc.DocumentStorage4 = ExportHelper.GetStringValue(exportEntity, "bn-wf-objekt-media-nr", false);

                // Only ledgers that actually got a document take part in the manifest and the file
                // downloads.
                if (newDoc.HasDocument)
                {
                    allDocs.Add(newDoc);
                }

                var entriesAmount = 0m;

                var anyEntry = false;
                // Each booking line starts as a clone of the entity ledger, so header fields such
                // as InvoiceId, Date and BPAccountNo carry over, and Amount is then replaced by
                // the line amount.
                foreach (var entry in items)
                {
                    var tmpDoc = newDoc.Clone();

                    var entryAmount = ExportHelper.GetValue<decimal?>(entry, "BPamount");
                    message = string.Empty;

                    // Lines with a null or zero amount are skipped entirely. They count neither
                    // toward anyEntry nor toward the sum checked against the document total.
                    if (entryAmount.HasValue && entryAmount.Value != 0)
                    {
                        anyEntry = true;
                        entriesAmount += entryAmount.Value;
                        tmpDoc.Amount = entryAmount.Value;

                        tmpDoc.BookingText = TrimString(ExportHelper.GetStringValue(entry, "Btext", false), 60, TrimMode.TrimEnd);
                        tmpDoc.PerformanceDate = ExportHelper.GetValue<DateTime?>(entry, "serven");

                        tmpDoc.Kost1 = ExportHelper.GetStringValue(entry, "kost1", false);
                        tmpDoc.Kost2 = ExportHelper.GetStringValue(entry, "kost2", false);
                        tmpDoc.KostAmount = ExportHelper.GetValue<decimal?>(entry, "kost2value");
                        tmpDoc.KostDate = ExportHelper.GetValue<DateTime?>(entry, "kleandt");

                        int? accountNo;
                        // The account field name depends on the version: kdunver for version 1,
                        // sachkontonr otherwise.
                        if (Action.ExportConfig.Version == 1)
                        {
                            accountNo = ExportHelper.GetValue<int?>(entry, "kdunver");
                        }
                        else
                        {
                            accountNo = ExportHelper.GetValue<int?>(entry, "sachkontonr");
                        }
                        if (!accountNo.HasValue && additionalConfig.EnforceAccounts.ToBool())
                        {
                            message = prefix + tr._("Sachkontonummer wurde nicht angegeben!");
                            return false;
                        }
                        tmpDoc.AccountNo = accountNo;
                        tmpDoc.BuCode = ExportHelper.GetValue<int?>(entry, "bu");
                        tmpDoc.DiscountAmount = ExportHelper.GetValue<decimal?>(entry, "skontoamount");

                        DateTime? groupDate = null;
                        // With grouping on, the group date is read from the configured field on
                        // the entity first and then on the line. It falls back to the document
                        // date and is reduced to midnight.
                        if (additionalConfig.DoGroup.ToBool())
                        {
                            if (!string.IsNullOrEmpty(additionalConfig.GroupField))
                            {
                                if (exportEntity.Properties.Any(a => a.FieldName == additionalConfig.GroupField))
                                {
                                    groupDate = ExportHelper.GetValue<DateTime?>(exportEntity, additionalConfig.GroupField);
                                }
                                else if (entry.Properties.Any(a => a.FieldName == additionalConfig.GroupField))
                                {
                                    groupDate = ExportHelper.GetValue<DateTime?>(entry, additionalConfig.GroupField);
                                }

                            }
                            groupDate = (groupDate ?? tmpDoc.Date).Date;
                        }
                        // GroupDate always has a value, because without grouping it is the
                        // document date. It later sets the batch's MinDate and MaxDate.
                        tmpDoc.GroupDate = groupDate ?? tmpDoc.Date;

                        // Moves the group date to day 1 of its month: day 17 gives AddDays(-16).
                        // Without grouping, Month stays null, so lines from different months can
                        // share one header.
                        if (groupDate != null)
                        {
                            groupDate = groupDate.Value.AddDays(-1 * (groupDate.Value.Day - 1));
                        }

                        var header = new DatevProHeaderInformation
                        {
                            BatchBegin = batchBegin,
                            BatchEnd = batchEnd,
                            BatchName = batchName,
                            ClientID = clientId.Value,
                            ConsultantID = consultantId.Value,
                            FYBegin = fyBegin.Value,
                            LedgerAccountLength = laLength.Value,
                            Initials = initials,
                            Month = groupDate,
                            HeaderVersion = 700, //BItte beachten, dass hier der Header-Version genommen wird, und nicht die Datev-Version aus Action.ExportConfig.Version kommt!
                            Category = 21,
                            FormatName = "Buchungsstapel",
                            FormatVersion = 13 //BItte beachten, dass hier der Datev-Versions-Version genommen wird!
                        };
                            
                        List<DatevProLedger> entries;
                        // Whether this line joins an existing batch or starts a new one depends on
                        // how DatevProHeaderInformation compares as a dictionary key. Lines whose
                        // header fields and Month agree end up in one list and so in one file.
                        if (headers.ContainsKey(header))
                        {
                            entries = headers[header];
                        }
                        else
                        {
                            entries = new List<DatevProLedger>();
                            headers[header] = entries;
                        }
                        // With aggregation on, a line that matches an earlier line of the same
                        // batch is merged into it instead of being added as its own row.
                        if (additionalConfig.DoAggregate.ToBool())
                        {
                            AddAdAggregate(entries, tmpDoc);
                        }
                        else
                        {
                            entries.Add(tmpDoc);
                        }
                    }
                }

                // An entity whose booking lines all have null or zero amounts is rejected.
                if (!anyEntry)
                {
                    message = prefix + tr._("Mindestens eine Zeile muss für den Export zum Debitor/Kreditor vorhanden sein!");
                    return false;
                }

                // The tolerance is new decimal(5, 0, 0, false, 3), which is 0.005. For a total of
                // 100.00 with lines of 60.00 and 39.99, the difference is 0.01, so the entity is
                // rejected.
                var totalDifference = newDoc.Amount - entriesAmount;
                if (Math.Abs(totalDifference) > new decimal(5, 0, 0, false, 3))
                {
                    message = prefix + tr._("Summe der Zeilen muss mit der Belegsumme übereinstimmen! Aktuell beträgt der Unterschied '{0}'", totalDifference);
                    return false;
                }

            }

            // Each batch's date range is taken from the GroupDate of its lines and is filled in
            // only after all entities are processed, since lines from later entities can still
            // join a batch.
            foreach (var header in headers)
            {
                if (header.Value.Any())
                {
                    header.Key.MinDate = header.Value.Min(a => a.GroupDate);
                    header.Key.MaxDate = header.Value.Max(a => a.GroupDate);
                }
            }

            if (!SetExportedDate(editModel, out message, false))  //Datum muss vor Dateierstellung gesetzt werden, dass die Datei-Version stimmt
            {
                return false;
            }

            // AddLinkToDatev is what reaches CreateBookingFile's exportAsLink parameter, not the
            // ExportDocAsLink flag used for SetDocument.
            return CreateBookingFile(headers, allDocs, additionalConfig.AddLinkToDatev.ToBool(), out message);
        }

        /// <summary>
        /// Null or empty input becomes string.Empty, so TrimString and the IsNullOrEmpty check
        /// after it see an empty string rather than null.
        /// </summary>
        private string CleanDatevValue(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return DATEV_INVALID_CHAR_REGEX.Replace(input, string.Empty);
        }

        /// <summary>
        /// Merges newDoc into the first entry that AggregateAgainstDoc accepts, or appends it when
        /// there is none. Amounts are summed, and a null DiscountAmount or KostAmount counts as
        /// absent, so null plus 2.50 gives 2.50 rather than null.
        /// </summary>
        private void AddAdAggregate(List<DatevProLedger> docs, DatevProLedger newDoc)
        {
            var agDoc = docs.FirstOrDefault(a => AggregateAgainstDoc(a, newDoc));
            if (agDoc != null)
            {
                agDoc.Amount += newDoc.Amount;
                if (newDoc.DiscountAmount != null)
                {
                    if (agDoc.DiscountAmount == null)
                    {
                        agDoc.DiscountAmount = newDoc.DiscountAmount;
                    }
                    else
                    {
                        agDoc.DiscountAmount += newDoc.DiscountAmount.Value;
                    }
                }
                if (newDoc.KostAmount != null)
                {
                    if (agDoc.KostAmount == null)
                    {
                        agDoc.KostAmount = newDoc.KostAmount;
                    }
                    else
                    {
                        agDoc.KostAmount += newDoc.KostAmount.Value;
                    }
                }
            }
            else
            {
                docs.Add(newDoc);
            }
        }

        /// <summary>
        /// Two lines merge only when text, performance date, account, invoice id, BU code, both
        /// cost centers and cost date are equal and their amounts lie on the same side of zero. A
        /// credit and a debit on the same account therefore stay separate rows.
        /// </summary>
        private bool AggregateAgainstDoc(DatevProLedger a, DatevProLedger b)
        {
            if (a.BookingText == b.BookingText &&
                a.PerformanceDate == b.PerformanceDate &&
                a.AccountNo == b.AccountNo &&
                a.InvoiceId == b.InvoiceId &&
                (a.Amount > 0) == (b.Amount > 0) &&
                a.BuCode == b.BuCode &&
                a.Kost1 == b.Kost1 &&
                a.Kost2 == b.Kost2)
            {
                return a.KostDate == b.KostDate;
            }
            return false;
        }

        /// <summary>
        /// fileLines maps a path relative to the chosen folder to the file's content and encoding.
        /// All content is built before the folder dialog, so cancelling writes nothing.
        /// </summary>
        private bool CreateBookingFile(Dictionary<DatevProHeaderInformation, List<DatevProLedger>> headers, IEnumerable<DatevProLedger> allDocs, bool exportAsLink, out string message)
        {
            Dictionary<string, Tuple<string, Encoding>> fileLines = new Dictionary<string, Tuple<string, Encoding>>();

            var folder = @"ERP-Buchungsstapel-";
            // The timestamp prefix names the document subfolder and every CSV file of this run.
            // The CSV names are formed as prefix, ClientID, StartDate, running number and
            // BuchStapel.csv.
            var url = folder + DateTime.Now.ToString("yyyyMMdd-hhmmss");
            var fileNameBook = url + @"{0}{1}{2}BuchStapel.csv";

            // The manifest is serialized as UTF-8 XML with one entry per ledger that has a
            // document. Its key places it inside the timestamped subfolder, next to the downloaded
            // files.
            if (allDocs != null && allDocs.Any())
            {
                var uploadDef = new DocumentUploadDefinition();
                foreach (var doc in allDocs)
                {
                    uploadDef.AddDocument(doc.GetExportDoc(Addon, exportAsLink));
                }
                var serializer = new XmlSerializer(typeof(DocumentUploadDefinition));
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);

                using (var writer = new StringWriterUtf8())
                {
                    serializer.Serialize(writer, uploadDef);
                    fileLines[UtilityFunctions.PathFileCombine(url, "Dokumente.xml")] = new Tuple<string, Encoding>(writer.ToString(), Encoding.UTF8);
                }
            }

            var count = 0;
            var keys = new DatevProBelegFields();
            // Batches are numbered in StartDate order, and count keeps file names distinct even
            // when two batches share client and start date.
            foreach (var keyGrp in headers.OrderBy(a => a.Key.StartDate))
            {
                count++;
                string destPath = string.Format(fileNameBook, keyGrp.Key.ClientID, keyGrp.Key.StartDate, count);

                StringBuilder sb = new StringBuilder();
                // Each CSV file holds the header line, the title line and then one value line per
                // entry. The newline is written before each value line, so the file has no
                // trailing line break.
                sb.AppendLine(keys.GetHeaderLine(keyGrp.Key));
                sb.Append(keys.GetTitleLine());
                foreach (var docInfo in keyGrp.Value)
                {
                    sb.AppendLine();
                    sb.Append(keys.GetValueLine(docInfo));
                }

                // Booking files are written in code page 1250, unlike the UTF-8 manifest.
                fileLines[destPath] = new Tuple<string, Encoding>(sb.ToString(), Encoding.GetEncoding(1250));
            }

            string outFolder = null;
            // The folder dialog must run on the UI thread, so it goes through the dispatcher, and
            // the choice comes back through the captured outFolder.
            HelperService.ThreadDispatcher.Invoke(new Func<string>(() => outFolder = SelectOutputDir()));
            message = null;

            // A cancelled dialog returns false with message left null, so no error text is shown.
            if (string.IsNullOrEmpty(outFolder))
            {
                return false;
            }

            Logging.WriteInfo("Exportliste '{0}' ({1}) wird exportiert", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);


            Logging.WriteInfo("Schreibe Dateien in Ordner '{0}': ", outFolder);
            WindowStatus.WaitMessage = tr._("Schreibe Dateien");

            // The subfolder is created only when there are documents. This is the only case in
            // which the manifest key points into it, while CSV files go straight into outFolder.
            if (allDocs != null && allDocs.Any())
            {
                var dir = UtilityFunctions.PathCombine(outFolder, url);
                Directory.CreateDirectory(dir);
                foreach (var doc in allDocs)
                {
                    // FileMode.Create overwrites a file with the same name, and each document is
                    // streamed from the connection straight into it.
                    using (var stream = File.Open(UtilityFunctions.PathFileCombine(dir, doc.FileName), FileMode.Create))
                    {
                        Addon.Connection.DownloadToStream(doc.File, stream);
                    }
                }
            }

            WindowStatus.WaitMessage = tr._("Schreibe Dateien");
            var fileCount = 0;
            // Each file is written with the encoding stored beside its content, and existing files
            // are overwritten.
            foreach (var fileLine in fileLines)
            {
                string filePath = UtilityFunctions.PathFileCombine(outFolder, fileLine.Key);
                using (var stream = File.Open(filePath, FileMode.Create))
                {
                    using (var writer = new StreamWriter(stream, fileLine.Value.Item2))
                    {
                        Logging.WriteInfo("   Schreibe Datei '{0}'...", filePath);
                        writer.Write(fileLine.Value.Item1);
                        fileCount++;
                    }
                }
            }

            Logging.WriteInfo("{0} Datei{1} beschrieben ...", fileCount, fileCount == 1 ? "" : "en");
            Logging.WriteInfo("Export Liste abgeschlossen ...");

            return true;
        }

        /// <summary>
        /// Starts in the last folder the user chose, which is stored as a setting. It saves the new
        /// choice on OK and returns null when the dialog is cancelled.
        /// </summary>
        private string SelectOutputDir()
        {
            using (var fbd = new FolderBrowserDialog())
            {
                var currentDir = GetStringSetting("FolderBrowserDialog.InitialDirectory");
                if (!string.IsNullOrEmpty(currentDir))
                {
                    fbd.SelectedPath = currentDir;
                }

                if (fbd.ShowDialog(HelperService) == DialogResult.OK)
                {
                    if (fbd.SelectedPath != null)
                    {
                        SaveStringSetting("FolderBrowserDialog.InitialDirectory", fbd.SelectedPath);
                    }
                    return fbd.SelectedPath;
                }
            }
            return null;
        }
    }
}
