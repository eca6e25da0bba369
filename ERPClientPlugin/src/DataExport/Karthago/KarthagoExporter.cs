/*
 * Turns the selected export entities into Karthago ledger files on disk in two phases. In the
 * first phase, DoExport checks the configuration version and export state. For each entity it then
 * resolves the document link to a DMS file, preferring an attachment subfile when the file is not
 * a PDF, and caches that file by id. It fills a KarthagoLedger with the header values and one
 * KarthagoBooking per booking entry; a missing link, token or booking list aborts the whole run.
 * It then records the export date and hands off to ExportLedgers. In the second phase,
 * ExportLedgers asks for a folder on the UI thread and writes each ledger's XML file and document
 * copy under year and mandant folders.
 */
using MelnoTec.ERP.Connection;
using System.Collections.Generic;
using MelnoTec.DMS.App.Connect;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Linq;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Karthago
{
    /// <summary>
    /// Runs the Karthago export; KarthagoExportType.Create names this class as ExporterType.
    /// </summary>
    internal class KarthagoExporter : BaseExporter
    {
        /// <summary>
        /// Maps a DMS file id to the file info found in DoExport, so that ExportLedgers can later
        /// find the document to download from a ledger's FileId. Entities pointing at the same file
        /// share one entry.
        /// </summary>
        private Dictionary<string, FileDataInfo> exportFiles = new Dictionary<string, FileDataInfo>();

        /// <summary>
        /// Tells the base which field holds the export timestamp; it matches the descriptor tied to
        /// StandardDMSFields.SingleExportedAt.
        /// </summary>
        protected override string ExportedAtField => KarthagoExportType.EXPORTED_AT_FIELD;

        /// <summary>
        /// Returns true only when every entity produced a ledger, the export date was set and
        /// ExportLedgers succeeded. Otherwise it returns false, and message holds the reason when
        /// one was set; it stays null after a failed CheckExportedOrArchived.
        /// </summary>
        public override bool DoExport(MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel editModel, out string message)
        {
            // KarthagoExportType.Create sets Version 1, so a configuration with a higher version
            // is refused before any entity is read.
            if (Action.ExportConfig.Version > 1)
            {
                message = Common.tr._("Export configuration does not match with exporter type!");
                return false;
            }

            message = null;
            WindowStatus.WaitMessage = Common.tr._("Create ledger entries...");

            if (!CheckExportedOrArchived(editModel))
            {
                return false;
            }

            WindowStatus.WaitMessage = Common.tr._("Generate export data...");

            // This loop only collects ledgers. No file is written until every entity has passed,
            // so a bad entity late in the list stops the run before anything reaches disk.
            var ledgers = new List<KarthagoLedger>();
            foreach (ERPExportEntity exportEntity in ExportEntities)
            {
                var ledger = new KarthagoLedger();
                ledger.InvoiceId = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.INVOICE_ID_FIELD, false);
                string invoiceText = string.Empty;
                // Error messages below are prefixed with the quoted invoice id so the user can see
                // which entity failed; an empty id gives no prefix.
                if (!string.IsNullOrEmpty(ledger.InvoiceId))
                {
                    invoiceText = Common.tr._("Invoice with id") + $" '{ledger.InvoiceId}' " + " - ";
                }
                var link = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.DOCUMENT_FIELD, false);
                if (string.IsNullOrEmpty(link))
                {
                    message = invoiceText + Common.tr._("No invoice link found");
                    return false;
                }
                // The raw link is passed through DMSHelper.GetLinkLink, and an empty result is
                // reported as an invalid authentication token.
                link = DMSHelper.GetLinkLink(Addon.Connection, link);
                if (string.IsNullOrEmpty(link))
                {
                    message = invoiceText + Common.tr._("Invalid authentification token in link");
                    return false;
                }
                var fileInfo = DMSHelper.GetFileFromDMSLink(Addon.Connection, link);
                // A file whose name does not end in .pdf (compared in lower case) is swapped for
                // its first subfile flagged as an attachment, if there is one. If the lookup
                // throws, the exception is logged and the export goes on with the original file.
                try
                {
                    if (!fileInfo.Name.ToLower().EndsWith(".pdf"))
                    {
                        var subFile = fileInfo.AttachmentData?.FirstOrDefault(a => a.Flags.HasFlag(SubfileFlags.Attachement));
                        if (subFile != null)
                        {
                            var pdfFile = Addon.Connection.GetFiles(new[] { subFile.SubfileId }).FirstOrDefault();
                            if (pdfFile != null)
                            {
                                fileInfo = pdfFile;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteException(ex);
                }


                // Only the file id goes into the ledger; the file info waits in exportFiles until
                // ExportLedgers downloads it.
                exportFiles[fileInfo.Id] = fileInfo;
                ledger.FileId = fileInfo.Id;
                ledger.Mandant = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.MANDANT_FIELD, false);
                ledger.WYear = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.YEAR_FIELD, false);
                ledger.InvoiceNumber = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.RE_NR_FIELD, false);
                ledger.Date = ExportHelper.GetValue<DateTime?>(exportEntity, KarthagoExportType.DATE_FIELD);
                ledger.ClientId = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.CLIENT_ID_FIELD, false);
                ledger.Kreditor = ExportHelper.GetValue<int?>(exportEntity, KarthagoExportType.KREDITOR_FIELD);
                ledger.BankAccountId = ExportHelper.GetValue<int?>(exportEntity, KarthagoExportType.BANK_ACCOUNT_FIELD);
                ledger.ObjectId = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.OBJECT_ID_FIELD, false);
                ledger.Description = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.DESCRIPTION_FIELD, false);
                ledger.Netto = ExportHelper.GetValue<double?>(exportEntity, KarthagoExportType.AMOUNT_NETTO_FIELD);
                ledger.Tax = ExportHelper.GetValue<double?>(exportEntity, KarthagoExportType.AMOUNT_TAX_FIELD);
                ledger.Brutto = ExportHelper.GetValue<double?>(exportEntity, KarthagoExportType.AMOUNT_BRUTTO_FIELD);
                ledger.SkontoDays = ExportHelper.GetValue<int?>(exportEntity, KarthagoExportType.SKONTO_DAYS_FIELD);
                ledger.SkontoPercentage = ExportHelper.GetValue<double?>(exportEntity, KarthagoExportType.SKONTO_PERCENTAGE_FIELD);
                ledger.Valuta = ExportHelper.GetValue<DateTime?>(exportEntity, KarthagoExportType.VALUTA_FIELD);
                ledger.WarrantyEnd = ExportHelper.GetValue<DateTime?>(exportEntity, KarthagoExportType.WARRANTY_END_FIELD);
                ledger.Reference = ExportHelper.GetStringValue(exportEntity, KarthagoExportType.REFERENCE_FIELD, false);
                ledger.FactualAccurate = ExportHelper.GetValue<bool?>(exportEntity, KarthagoExportType.FACTUAL_ACCURATE_FIELD);
                ledger.CalculationAccurate = ExportHelper.GetValue<bool?>(exportEntity, KarthagoExportType.CALULATION_ACCURATE_FIELD);
                // Each booking entry becomes one KarthagoBooking. An absent or empty list aborts
                // the run, because the bookings descriptor is a required field.
                var bookingFields = ExportHelper.GetEntityValues(exportEntity, KarthagoExportType.BOOKING_FIELDS);
                if (bookingFields == null || !bookingFields.Any())
                {
                    message = invoiceText + Common.tr._(" No booking tags found!");
                    return false;
                }
                foreach( var bookingField in bookingFields)
                {
                    KarthagoBooking booking = new KarthagoBooking();
                    booking.Netto = ExportHelper.GetValue<double?>(bookingField, KarthagoExportType.BOOKING_NETTO_FIELD);
                    booking.TaxId = ExportHelper.GetValue<int?>(bookingField, KarthagoExportType.BOOKING_TAX_ID_FIELD);
                    booking.AccountNo = ExportHelper.GetStringValue(bookingField, KarthagoExportType.BOOKING_ACCOUNT_NO_FIELD, false);
                    booking.BookingText = ExportHelper.GetStringValue(bookingField, KarthagoExportType.BOOKING_BOOKINGTEXT_FIELD, false);
                    booking.BillingCircle = ExportHelper.GetStringValue(bookingField, KarthagoExportType.BOOKING_BILLING_CIRCLE_FIELD, false);
                    booking.TenantId = ExportHelper.GetStringValue(bookingField, KarthagoExportType.BOOKING_TENANT_ID_FIELD, false);
                    booking.ValidFrom = ExportHelper.GetValue<DateTime?>(bookingField, KarthagoExportType.BOOKING_VALID_FROM_FIELD);
                    booking.ValidUntil = ExportHelper.GetValue<DateTime?>(bookingField, KarthagoExportType.BOOKING_VALID_UNIL_FIELD);
                    booking.CostId = ExportHelper.GetValue<int?>(bookingField, KarthagoExportType.BOOKING_COST_ID_FIELD);
                    booking.PerformanceDate = ExportHelper.GetValue<DateTime?>(bookingField, KarthagoExportType.BOOKING_PERFORMANCE_DATE_FIELD);
                    booking.LoanPart = ExportHelper.GetValue<double?>(bookingField, KarthagoExportType.BOOKING_LOAN_PART_FIELD);
                    booking.HDType = ExportHelper.GetStringValue(bookingField, KarthagoExportType.BOOKING_HD_TYPE_FIELD, false);
                    ledger.Bookings.Add(booking);
                }

                ledgers.Add(ledger);
                ledger.ToString();
            }

            // The export date is recorded before any file is written. The documents are saved only
            // after a successful export (ExportHelper.RunExport), so a cancelled folder dialog or a
            // write error stores no date.
            if (!SetExportedDate(editModel, out message, false))
                return false;
            // The result of writing the files is the overall result of the export.
            return ExportLedgers(ledgers, out message);
        }

        /// <summary>
        /// Returns false with a null message when the folder dialog is cancelled; otherwise it
        /// writes every ledger and returns true.
        /// </summary>
        private bool ExportLedgers(IEnumerable<KarthagoLedger> invoices, out string message)
        {
            message = null;

            string selectedPath = null;

            WindowStatus.WaitMessage = Common.tr._("Select export folder...");

            // The folder dialog must run on the UI thread, so SelectFolder is invoked through the
            // dispatcher, and its return value becomes selectedPath.
            selectedPath = HelperService.ThreadDispatcher.Invoke(() => selectedPath = SelectFolder());
            if (string.IsNullOrEmpty(selectedPath))
            {
                return false;
            }

            Common.Logging.WriteInfo("Karthago exporter running", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
            Common.Logging.WriteInfo("Export directory: {0}", selectedPath);

            int cnt = 0;
            foreach (var invoice in invoices)
            {
                // Both values are made file-system safe and nested as year then mandant. For
                // example, WYear "Y1" and Mandant "M2" give selectedPath\Y1\M2, and missing
                // folders are created.
                string yearFolderName = Common.UtilityFunctions.CreateValidFileSystemName(invoice.WYear);
                string mandantFolderName = Common.UtilityFunctions.CreateValidFileSystemName(invoice.Mandant);
                string yearFolderPath = Common.UtilityFunctions.PathCombine(selectedPath, yearFolderName);
                if (!Directory.Exists(yearFolderPath))
                {
                    Directory.CreateDirectory(yearFolderPath);
                }

                string mandantFolderPath = Common.UtilityFunctions.PathCombine(yearFolderPath, mandantFolderName);
                if (!Directory.Exists(mandantFolderPath))
                {
                    Directory.CreateDirectory(mandantFolderPath);
                }

                // The invoice id (for an empty id, the file id and running number) is the base name
                // for both files, so two ledgers with the same non-empty id in one folder overwrite
                // each other's XML and document.
                string baseFileName = string.IsNullOrEmpty(invoice.InvoiceId)
                    ? Common.UtilityFunctions.CreateValidFileSystemName(invoice.FileId + "_" + cnt)
                    : invoice.InvoiceId;
                // This is the path without an extension, shared by the XML file and the document
                // copy.
                string expotFilePath = Common.UtilityFunctions.PathFileCombine(mandantFolderPath, baseFileName);
                string filePath = expotFilePath + ".xml";
                // Written as UTF-8 without a byte order mark; an existing file of the same name is
                // replaced.
                File.WriteAllText(filePath, invoice.ToString(), new UTF8Encoding(false));
                string outputFilePath = string.Empty;
                // The document keeps the extension of its DMS file name, so a non-PDF that had no
                // attachment is copied as-is. FileMode.Create replaces an existing file.
                if (exportFiles.TryGetValue(invoice.FileId, out FileDataInfo file))
                {
                    string extension = Path.GetExtension(file.Name);
                    string documentFilePath = expotFilePath + extension;
                    using (FileStream fileStream = File.Open(documentFilePath, FileMode.Create))
                    {
                        Addon.Connection.DownloadToStream(file, fileStream);
                        outputFilePath = documentFilePath;
                    }
                }

                // cnt counts every ledger written, not only those without an id. So if the third
                // ledger has an empty id and file id "abc", its base name is "abc_2".
                cnt++;

                Common.Logging.WriteInfo("Karthago invoice xml-file created: {0} file: {1}", filePath, string.IsNullOrEmpty(outputFilePath) ? "without pdf" : outputFilePath);
            }

            // The count controls the plural: 1 gives "1 invoice exported", while 3 gives "3
            // invoices exported".
            Common.Logging.WriteInfo("{0} invoice{1} exported", cnt, cnt == 1 ? "" : "s");
            Common.Logging.WriteInfo("Export finished...");

            return true;
        }

        /// <summary>
        /// Opens the dialog at the folder remembered under the KARTHAGO_DIALOG setting, saves the
        /// new choice on OK, and returns null on cancel.
        /// </summary>
        private string SelectFolder()
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                string prevDialogPath = GetStringSetting("KARTHAGO_DIALOG");
                if (!string.IsNullOrEmpty(prevDialogPath))
                {
                    fbd.SelectedPath = prevDialogPath;
                }
                if (fbd.ShowDialog(HelperService) == DialogResult.OK)
                {
                    if (fbd.SelectedPath != null)
                    {
                        SaveStringSetting("KARTHAGO_DIALOG", fbd.SelectedPath);
                    }

                    return fbd.SelectedPath;
                }
            }
            return null;
        }
    }
}
