/*
 * Turns ERP entities into accounting export archives. DoExport checks the export version and the
 * entities' export state, then reads each entity and its booking rows into an ExportLedger,
 * validating every field and the row total along the way. It groups the ledgers into ExportArchive
 * objects of at most 100 MB each and passes them to the abstract ExportInternal. Derived exporters
 * create archives through CreateArchive. They turn ledgers and archives into schema-checked XML
 * through the two Serialize overloads. GetMaxVersion reads the FilesDict that DoExport's loop
 * fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelveVoCommon.DatevOnlineExport;
using MelveVoCommon.DatevOnlineExport.Dok;
using MelveVoCommon.DatevOnlineExport.Ledger;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.ERP.Util;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    /// <summary>
    /// Basis für die Exporte an Datev
    /// </summary>
    internal abstract class DatevOnlineExporterBase : BaseExporter
    {
        /// <summary>
        /// Der aktuelle Zerzeitpunkt
        /// </summary>
        readonly DateTime archieDate;

        /// <summary>
        /// Backing value for the virtual Versionlimit; a derived exporter can override the property
        /// instead of relying on this field.
        /// </summary>
        readonly int versionlimit;

        /// <summary>
        /// Liste der Archiv Dateien
        /// </summary>
        readonly Dictionary<string, FileDataInfo> filesDict = new Dictionary<string, FileDataInfo>();

        /// <summary>
        /// Stores the export time once, so every archive this instance produces sees the same
        /// ArchieDate.
        /// </summary>
        public DatevOnlineExporterBase()
        {
            archieDate = DateTime.Now;
        }

        /// <summary>
        /// Der aktuelle Zeitpunkt
        /// </summary>
        protected DateTime ArchieDate => archieDate;

        /// <summary>
        /// Dateiliste die versendet wird
        /// </summary>
        protected Dictionary<string, FileDataInfo> FilesDict => filesDict;


        /// <summary>
        /// Highest ExportConfig.Version this exporter accepts; DoExport refuses any configuration
        /// whose version is above it.
        /// </summary>
        protected virtual int Versionlimit => versionlimit;

        /// <summary>
        /// Export durchfüren
        /// </summary>
        /// <param name="editModel">EntityEditModel</param>
        /// <param name="message">Ausgabestring mit ev. Fehlermeldung</param>
        /// <returns>true/false</returns>
        public override bool DoExport(EntityEditModel editModel, out string message)
        {
            // The version gate runs before anything else, so no files are fetched and no state in
            // FilesDict is touched for a rejected configuration.
            if (Action.ExportConfig.Version > Versionlimit)
            {
                message = tr._("Export ist für diese Version nicht verfügbar. Bitte wählen Sie den aktuellen Export aus");
                return false;
            }

            message = null;

            WindowStatus.WaitMessage = tr._("Versionen werden geprüft");

            // CheckExportedOrArchived gets the chance to stop the export before any entity is
            // read; on false, DoExport returns with message still null.
            if (!CheckExportedOrArchived(editModel))
                return false;

            WindowStatus.WaitMessage = tr._("Export wird vorbereitet");

            DatevOnlineAdditionalConfig config = null;
            // The additional config is optional JSON. A parse error is only logged, and the code
            // falls back to a default config, so a broken JSON string never aborts the export.
            if (!string.IsNullOrEmpty(Action.ExportConfig.AdditioanlConfigJson))
            {
                try
                {
                    config = JsonConvert.DeserializeObject<DatevOnlineAdditionalConfig>(Action.ExportConfig.AdditioanlConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            if (config == null)
                config = new DatevOnlineAdditionalConfig();

            // Decides whether booking rows with identical booking data are merged
            // (AddAndAggregatRecord) or kept one by one.
            var Aggregate = UtilityFunctions.ToBool(config.DoAggregate);

            List<ExportArchive> archives = new List<ExportArchive>();
            
            // Each entity becomes one ExportLedger. The first validation failure returns false
            // with a message, so no partial set of archives ever reaches ExportInternal.
            foreach (var entity in ExportEntities)
            {
                var exportLedger = new ExportLedger();

                string strValueFileLink = ExportHelper.GetStringValue(entity, "att_Datamatrix");
                if (string.IsNullOrEmpty(strValueFileLink))
                {
                    message = tr._("Das Feld 'Datamatrix' ist leer.");
                    return false;
                }

                // The Datamatrix value is resolved to a DMS link first; only a resolvable link is
                // then turned into file data.
                strValueFileLink = DMSHelper.GetLinkLink(Addon.Connection, strValueFileLink);
                if (string.IsNullOrEmpty(strValueFileLink))
                {
                    message = tr._("Die Datei im Feld 'Datamatrix' ist nicht verfügbar");
                    return false;
                }

                FileDataInfo fileInfo = DMSHelper.GetFileFromDMSLink(Addon.Connection, strValueFileLink);

                exportLedger.Id = fileInfo.Id;
                exportLedger.FileId = fileInfo.Id;
                exportLedger.FileName = fileInfo.Name;
                exportLedger.FileSize = fileInfo.Size;
                // FilesDict is keyed by file Id, so a file shared by several entities is stored
                // once, and the last FileDataInfo read wins.
                FilesDict[fileInfo.Id] = fileInfo;

                // The value is lower-cased and trimmed before it is compared with the lower-cased
                // ERPValues constants, so case and surrounding spaces do not matter. Null or any
                // other text is rejected.
                var isEK = ExportHelper.GetStringValue(entity, "Is_for_which_books")?.ToLower()?.Trim();
                if (isEK == ERPValues.CashBook.ToLower())
                    exportLedger.IsEK = true;
                else if (isEK == ERPValues.AccountsReceivableLedger.ToLower())
                    exportLedger.IsEK = false;
                else
                {
                    message = tr._("Die Einstellung für das Feld '{2}' ist ungültig '{0}' oder '{1}'", ERPValues.CashBook, ERPValues.AccountsReceivableLedger, "Is_for_which_books");
                    return false;
                }

                exportLedger.Repository1 = ExportHelper.GetStringValue(entity, "att_Repository_ledger_position1");
                exportLedger.Repository2 = ExportHelper.GetStringValue(entity, "att_Repository_ledger_position2");
                exportLedger.Repository3 = ExportHelper.GetStringValue(entity, "att_Repository_ledger_position3");

                // The three repository levels follow an all-or-none rule: either all three are
                // filled or all three are empty, and any mix is an error.
                if (!string.IsNullOrEmpty(exportLedger.Repository1) || !string.IsNullOrEmpty(exportLedger.Repository2) || !string.IsNullOrEmpty(exportLedger.Repository3))
                {
                    if (string.IsNullOrEmpty(exportLedger.Repository1) || string.IsNullOrEmpty(exportLedger.Repository2) || string.IsNullOrEmpty(exportLedger.Repository3))
                    {
                        message = tr._("Repository Ebene 1,2 und 3 müssen angegeben werden oder alle leer");
                        return false;
                    }
                }

                var Amount = ExportHelper.GetValue<double?>(entity, "att_Amount");

                if (!Amount.HasValue)
                {
                    message = tr._("Es ist kein Wert im 'Betrag' enthalten");
                    return false;
                }

                // A present but zero amount is rejected separately from a missing one, so the user
                // gets a distinct message.
                if (Amount == 0)
                {
                    message = tr._("Der 'Betrag' darf nicht 0 sein");
                    return false;
                }

                exportLedger.Amount = Amount.Value;

                exportLedger.BookingPeriod = ExportHelper.GetStringValue(entity, "att_Booking_period");
                if (string.IsNullOrEmpty(exportLedger.BookingPeriod))
                {
                    message = tr._("Es ist keine 'Buchungsperiode' angegeben");
                    return false;
                }

                // Cut to 3 characters and upper-cased, so "eur" becomes "EUR"; an empty result
                // fails.
                exportLedger.CurrenyCode = TrimString(ExportHelper.GetStringValue(entity, "cmb_Currency"), 3, TrimMode.TrimEnd)?.ToUpper();
                if (string.IsNullOrEmpty(exportLedger.CurrenyCode))
                {
                    message = tr._("Es ist keine 'Währung' in 'auditinfo' angegeben");
                    return false;
                }

                var Date = ExportHelper.GetValue<DateTime?>(entity, "dat_Invoice_date");
                if (!Date.HasValue)
                {
                    message = tr._("Das Feld 'Belegdatum' darf nicht leer sein");
                    return false;
                }
                exportLedger.Date = Date.Value;

                // Characters matched by DatevFormatExporter's invalid-character regex are removed
                // first, then the number is cut to 36 characters with TrimMode.TrimBegin. If the
                // number is empty after cleaning, the export fails.
                exportLedger.InvoiceId = TrimString(TrimNotAllowdedDANTEVCharacters(ExportHelper.GetStringValue(entity, "att_Invoice_number")), 36, TrimMode.TrimBegin);
                if (string.IsNullOrEmpty(exportLedger.InvoiceId))
                {
                    message = tr._("Es ist noch keine 'Rechnungsnummer' angegeben.");
                    return false;
                }

                exportLedger.Folder = ExportHelper.GetStringValue(entity, "att_Folder");

                exportLedger.IBAN = ExportHelper.GetStringValue(entity, "IBAN", true); // wir exportieren das Feld IBAN, Da dort immer alle wichtigen Infos drinnen stehen
                if (!string.IsNullOrEmpty(exportLedger.IBAN))
                    exportLedger.IBAN = Regex.Replace(exportLedger.IBAN, @"[_ -]", string.Empty);

                // Country code is cut to 2 characters and upper-cased; unlike currency, an empty
                // value is not an error here.
                exportLedger.BankCountry = TrimString(ExportHelper.GetStringValue(entity, "att_IDN_country", true), 2, TrimMode.TrimEnd)?.ToUpper();

                exportLedger.SwiftCode = ExportHelper.GetStringValue(entity, "SWIFTCode", true);
                if (!string.IsNullOrEmpty(exportLedger.SwiftCode))
                    exportLedger.SwiftCode = Regex.Replace(exportLedger.SwiftCode, @"[_ -]", string.Empty);

                // The optional partner fields are only cut to their length limits (50, 30, 15, 12,
                // 15, 120 characters). Whether they are required is left to exportLedger.Check on
                // the next step.
                exportLedger.BPName = TrimString(ExportHelper.GetStringValue(entity, "att_Bank_account_holder_name", true), 50, TrimMode.TrimEnd);
                exportLedger.BPCity = TrimString(ExportHelper.GetStringValue(entity, "att_Bank_account_Holder_location", true), 30, TrimMode.TrimEnd);
                exportLedger.BPAccountNo = ExportHelper.GetValue<uint?>(entity, "ref_Account");
                exportLedger.DueDate = ExportHelper.GetValue<DateTime?>(entity, "dat_Due_date");
                exportLedger.DiscountPaymentDate = ExportHelper.GetValue<DateTime?>(entity, "dat_Skonto_date");
                exportLedger.PaidAt = ExportHelper.GetValue<DateTime?>(entity, "dat_Payment_Date");
                exportLedger.PartyId = TrimString(ExportHelper.GetStringValue(entity, "att_OurCustomerNumber", true), 15, TrimMode.TrimEnd);
                exportLedger.InternalInvoiceID = TrimString(ExportHelper.GetStringValue(entity, "att_InvoiceNumberExternal", true), 12, TrimMode.TrimEnd);
                exportLedger.VatId = TrimString(ExportHelper.GetStringValue(entity, "att_VAT_ID", true), 15, TrimMode.TrimEnd);
                exportLedger.Message = TrimString(ExportHelper.GetStringValue(entity, "att_Remark", true), 120, TrimMode.TrimEnd);

                // Header-level validation by the ledger itself; its message is passed straight
                // back to the caller.
                if (!exportLedger.Check(out message))
                    return false;

                // Booking rows come from the to_entRow relation, and an entity with no rows at all
                // is rejected.
                var receiptEntiteis = ExportHelper.GetEntityValues(entity, "to_entRow");
                if (receiptEntiteis == null || !receiptEntiteis.Any())
                {
                    message = tr._("Keine Buchungszeilen erkannt.");
                    return false;
                }

                var lineWithAmount = false;

                foreach (var recEntity in receiptEntiteis)
                {
                    // Rows whose amount is 0 are skipped and do not count as rows with an amount.
                    var part = ConvertToExportLedgerPart(recEntity, out message);
                    if (part.Amount != 0.0)
                    {
                        lineWithAmount = true;
                        if (part != null)
                        {
                            // Each row is checked against its ledger header before it is added.
                            if (!part.Check(exportLedger, out message))
                                return false;

                            lineWithAmount = true;

                            // When aggregating, a row that matches an earlier one is added into
                            // it; otherwise every row stays a separate part.
                            if (Aggregate)
                                AddAndAggregatRecord(exportLedger.Parts, part);
                            else
                                exportLedger.Parts.Add(part);
                        }
                        else
                            return false;
                    }
                }

                // Catches entities whose rows all had amount 0.
                if (!lineWithAmount)
                {
                    message = tr._("Es gibt keine Buchungszeike mit einem anderen Wert als 0");
                    return false;
                }

                if (exportLedger.Parts.Count == 0)
                {
                    message = tr._("Keine Buchungszeilen erkannt.");
                    return false;  
                }

                // Header amount and row sum may differ by at most 0.005. Example: header 100.00
                // with rows 60.00 and 39.99 gives delta 0.01 and fails, while rows summing to
                // 99.996 give 0.004 and pass.
                var DeltaAmount = exportLedger.Amount - exportLedger.Parts.Sum(a => a.Amount);
                if (Math.Abs(DeltaAmount) > 0.005)
                {
                    message = tr._("Summe der Buchungszeilen ist um {0} abweichend.", DeltaAmount);
                    return false;
                }

                // The ledger is added to an existing archive when one matches and has room;
                // otherwise it goes into a new one. A null result ends the export with the
                // archive's message.
                var archive = GetOrCreateArchive(entity, exportLedger, archives, out message);

                if (archive == null) 
                    return false;

                archive.Ledger.Add(exportLedger);
            }

            // Only when every entity passed does the derived exporter get the complete list of
            // archives.
            return ExportInternal(archives, editModel, out message);
        }

        /// <summary>
        /// Returns an empty string for null or empty input, so the caller's emptiness check catches
        /// both cases.
        /// </summary>
        string TrimNotAllowdedDANTEVCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return DatevFormatExporter.DATEV_INVALID_CHAR_REGEX.Replace(text, string.Empty);
        }

        /// <summary>
        /// Eieszelne Buchungszeilen können aggregiert werden(Gereichinhalte ersetzen durch aggregierten Wert) wenn dies gewünscht ist
        /// </summary>
        /// <param name="parts">Die bereits im export enthaltenen Buchungsteile</param>
        /// <param name="part">der zusätzliche zu aggregierende Buchungsteil</param>
        private void AddAndAggregatRecord(List<ExportLedgerPart> parts, ExportLedgerPart part)
        {
            //Aggregieren wenn ein bereits hinzugefügten Datensatz gleich ist
            var sameRecord = parts.FirstOrDefault(a => IsSameLedgerPart(a, part));
            // Amounts are added together. DiscountAmount is summed only when the new part has one,
            // and it is taken over directly when the kept part had none. Example: amounts 100 and
            // 50 with discounts null and 2 give one part with 150 and discount 2.
            if (sameRecord != null)
            {
                sameRecord.Amount += part.Amount;
                if (part.DiscountAmount != null)
                {
                    if (sameRecord.DiscountAmount == null)
                        sameRecord.DiscountAmount = part.DiscountAmount;
                    else
                        sameRecord.DiscountAmount += part.DiscountAmount.Value;
                }
            }
            else
                parts.Add(part);
        }

        /// <summary>
        /// Feststellen ob der zweite Record die gleichen Buchungsinformation hat wie der erste Datensatz
        /// </summary>
        /// <param name="firstRecord">Der bereits hinzugefügten Datensatz</param>
        /// <param name="secondRecord">der zusätzliche zu aggregierende Datensatz</param>
        /// <returns>true wenn die Buchungsinformationen gleich sind</returns>
        private bool IsSameLedgerPart(ExportLedgerPart firstRecord, ExportLedgerPart secondRecord)
        {
            // Parts are merged only when all booking data matches and both amounts have the same
            // sign: 100 and 50 merge, but 100 and -50 stay separate, so credits and debits are
            // never netted. A zero amount counts as non-positive.
            if ((firstRecord.BookingText == secondRecord.BookingText) &&
                (firstRecord.AccountNo == secondRecord.AccountNo) &&
                (firstRecord.DeliveryDate == secondRecord.DeliveryDate) &&
                (firstRecord.BuCode == secondRecord.BuCode) &&
                (firstRecord.Kost1 == secondRecord.Kost1) &&
                (firstRecord.Kost2 == secondRecord.Kost2) &&
                (firstRecord.KostAmount == secondRecord.KostAmount) &&
                (firstRecord.Tax == secondRecord.Tax) &&
                ((firstRecord.Amount > 0) == (secondRecord.Amount > 0)) &&
                (firstRecord.DiscountPercentage == secondRecord.DiscountPercentage))
                return true;

            return false;
        }

        /// <summary>
        /// Buchungszeilen Objekt erstellen
        /// </summary>
        /// <param name="recEntity">ERP-Connection Objekt</param>
        /// <param name="message">Ausgabestring für einen Fehlerabbruch</param>
        /// <returns>Buchungszeilenobjekt erzeugen</returns>
        private ExportLedgerPart ConvertToExportLedgerPart(ERPExportEntity recEntity, out string message)
        {
            // Builds one row part without validating it; validation happens in
            // ExportLedgerPart.Check, called from DoExport.
            var part = new ExportLedgerPart();

            var Amount = ExportHelper.GetValue<double?>(recEntity, "att_Amount");

            message = string.Empty;

            // A missing row amount becomes 0, which DoExport then treats as a row to skip.
            part.Amount = Amount.HasValue ? Amount.Value : 0;
            part.DeliveryDate = ExportHelper.GetValue<DateTime?>(recEntity, "dat_Delivery_date2");
            // Booking text is cut to ExportLedgerPart.BookingTextMaxLength.
            part.BookingText = TrimString(ExportHelper.GetStringValue(recEntity, "att_Bookingtext"), ExportLedgerPart.BookingTextMaxLength, TrimMode.TrimEnd);

            //entferne leere Buchungstexte
            if (part.BookingText == string.Empty)
                part.BookingText = null;

            // Rows store their own account, tax and cost fields, which are exactly the fields
            // IsSameLedgerPart compares.
            part.AccountNo = ExportHelper.GetValue<uint?>(recEntity, "ref_Account");
            part.Tax = ExportHelper.GetValue<decimal?>(recEntity, "att_Tax_rate");
            part.BuCode = ExportHelper.GetValue<byte?>(recEntity, "cmb_Tax_key");
            part.DiscountPercentage = ExportHelper.GetValue<decimal?>(recEntity, "att_Skonto_Rate");
            part.DiscountAmount = ExportHelper.GetValue<decimal?>(recEntity, "att_Skonto_Amount");
            part.Kost1 = ExportHelper.GetStringValue(recEntity, "cmb_code_for_cost_distribution");
            part.Kost2 = ExportHelper.GetStringValue(recEntity, "cmb_code_for_cost_distribution2");
            part.KostAmount = ExportHelper.GetValue<decimal?>(recEntity, "att_Kost_amount");

            return part;
        }

        /// <summary>
        /// Archivobjekt holen
        /// </summary>
        /// <param name="entity">Das ERP-Connection Objekt</param>
        /// <param name="ledger">Das Buchungszeilen Objekt</param>
        /// <param name="archives">exisitierende Archive da Archivdateien auf max grösse 100 MB gesplittet werden müssen</param>
        /// <param name="message">Fehlermeldung</param>
        /// <returns>Archiv über enity und ledger</returns>
        private ExportArchive GetOrCreateArchive(ERPExportEntity entity, ExportLedger ledger, List<ExportArchive> archives, out string message)
        {
            // message starts empty so that the error branches below can set it.
            message = string.Empty;

            if (entity == null)
            {
                message = tr._("ERP Entity darf nicht null sein");
                return null;
            }

            // A candidate archive is always created first. It is used for the Equals comparison
            // with existing archives and is kept only when no match has room.
            var newArchive = CreateArchive(entity, ledger, out message);
            if (newArchive == null)
                return null;

            // 104857600 bytes is 100 MiB. Example: for a 30 MB file the limit is 70 MB; an equal
            // archive already holding 60 MB is reused, while one holding 75 MB is not, and the
            // candidate is added as a new archive.
            var maxFileSizeForFile = 104857600L - ledger.FileSize;
            var existingArchive = archives.FirstOrDefault(i => i.Equals(newArchive) && i.Ledger.Sum(l => l.FileSize) < maxFileSizeForFile);

            if(existingArchive == null)
            {
                archives.Add(newArchive);
                existingArchive = newArchive;
            }

            // The entity's dataset key is recorded on whichever archive takes the ledger, so each
            // archive knows which entities it contains.
            existingArchive.EntityIds.Add(ExportHelper.GetValue<int>(entity, "th_datasetKey"));
            return existingArchive;
        }

        /// <summary>
        /// Derived exporters decide how an entity and its ledger map to an archive; returning null
        /// with a message aborts DoExport.
        /// </summary>
        protected abstract ExportArchive CreateArchive(ERPExportEntity entity, ExportLedger ledger, out string message);
        /// <summary>
        /// Receives the grouped archives once every entity has passed validation.
        /// </summary>
        protected abstract bool ExportInternal(IEnumerable<ExportArchive> archives, EntityEditModel editModel, out string message);

        /// <summary>
        /// Name of the entity field that holds the export timestamp for this exporter.
        /// </summary>
        protected override string ExportedAtField => "date_Datev_Online_Export";

        /// <summary>
        /// serialize a datev ledger to the stream (in datev compatible form)
        /// </summary>
        /// <param name="ledger">ledger which should be serialized</param>
        /// <param name="stream">stream for the target</param>
        /// <param name="message">validation error message if there is any</param>
        /// <returns>Serialisation was succesful</returns>
        protected bool Serialize(ExportLedger ledger, Stream stream, out string message)
        {
            // The ledger is converted to the LedgerImport type before serializing, so the XML
            // follows that generated type's structure.
            var serializer = new XmlSerializer(typeof(LedgerImport));
            var datevLedger = ledger.ToDatevType();
            // The writer is opened with leaveOpen true, so disposing it does not close the
            // caller's stream.
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                serializer.Serialize(writer, datevLedger);
                // The stream is rewound after writing so the validator reads the XML from the
                // start; validation needs a seekable stream.
                stream.Seek(0, SeekOrigin.Begin);
                // The XML is checked against two embedded schemas, ledger import and ledger types.
                // A schema error returns false with the validator's message.
                if (!ValidateXml(stream, out message, new Tuple<string, byte[]>(DatevOnlineConstants.LEDGER_NS, Resources.Belegverwaltung_online_ledger_import_v050), new Tuple<string, byte[]>("http://xml.datev.de/bedi/tps/ledger-types/v050", Resources.Belegverwaltung_online_ledger_types_v050)))
                    return false;
            }

            // The stream is rewound again so the caller can read or send the validated XML from
            // the beginning.
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            return true;
        }

        /// <summary>
        /// serialize a datev archive to the stream (in datev compatible form)
        /// </summary>
        /// <param name="archive"></param>
        /// <param name="version"></param>
        /// <param name="stream"></param>
        /// <param name="message">validation error message if there is any</param>
        /// <returns>Serialisation successful</returns>
        protected bool Serialize(ExportArchive archive, string version, Stream stream, out string message)
        {
            // Same write, rewind, validate and rewind sequence as the ledger overload, using the
            // document archive type and its document schemas.
            var serializer = new XmlSerializer(typeof(MelveVoCommon.DatevOnlineExport.Dok.archive));
            // version is handed to ToDatevType to be written into the archive, for example the
            // string from GetMaxVersion.
            var datevArchive = archive.ToDatevType(version);
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                serializer.Serialize(writer, datevArchive);
                stream.Seek(0, SeekOrigin.Begin);
                if (!ValidateXml(stream, out message,
                    new Tuple<string, byte[]>("http://xml.datev.de/bedi/tps/document-types/v050", Resources.Document_types_v050),
                    new Tuple<string, byte[]>("http://xml.datev.de/bedi/tps/document/v050", Resources.Document_v050)))
                    return false;
            }

            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            return true;
        }

        /// <summary>
        /// validate xml stream against xsd stylesheets
        /// </summary>
        /// <param name="stream">xml stream to be validated</param>
        /// <param name="message">validation error, if there is any</param>
        /// <param name="schemes">provided stylesheet dictionary</param>
        /// <returns>true xml is valid by given xsd, false invalid</returns>
        private bool ValidateXml(Stream stream, out string message, params Tuple<string, byte[]>[] schemes)
        {
            // Each tuple is a target namespace plus the XSD bytes; each schema is loaded from
            // memory and registered under its namespace.
            var schemas = new XmlReaderSettings();
            foreach (var scheme in schemes)
            {
                var xmlschema = XmlReader.Create(new MemoryStream(scheme.Item2));
                schemas.Schemas.Add(scheme.Item1, xmlschema);
            }

            //Set the validation settings.
            schemas.ValidationType = ValidationType.Schema;
            message = string.Empty;
            var valid = true;
            var strMessage = string.Empty;
            // Warnings are ignored. Each error sets valid to false and overwrites strMessage, so
            // only the last error's text is returned.
            void validationEvent(object sender, ValidationEventArgs args)
            {
                if (args.Severity != XmlSeverityType.Warning)
                {
                    valid = false;
                    strMessage = args.Message;
                    if (args.Exception != null)
                        Logging.WriteException(args.Exception);
                }
            };
            // The handler is attached before reading and detached afterwards; validation happens
            // only while the reader walks the document.
            schemas.ValidationEventHandler += validationEvent;
            //Create the XmlReader object.
            XmlReader con = XmlReader.Create(stream, schemas);
            //Parse the file.
            while (con.Read())
            {
            }

            schemas.ValidationEventHandler -= validationEvent;

            message = strMessage;
            return valid;
        }

        /// <summary>
        /// Maximale Versionsnummer in den Archiv Dateien verwenden
        /// </summary>
        /// <returns>Die maximale Versionsnummer über alle Archive incl. Versionssprung</returns>
        protected string GetMaxVersion(ConnectionAddon Addon)
        {
            // Starts from the zero version and keeps the highest MaxVersion among the collected
            // files. It therefore gives a useful result only after DoExport's loop has filled
            // FilesDict.
            var max = new CKVersion(CKVersion.Zero);
            foreach (FileDataInfo fileInfo in FilesDict.Values)
            {
                CKVersion vers = new CKVersion(fileInfo.MaxVersion);
                if (vers.IsHigher(max))
                    max = vers;
            }

            var increment = new CKVersion(Addon.Connection.Configuration.DefaultVersionIncrement);
            int displayedFields = Addon.Connection.Configuration.DisplayedVersionFields;

            // The highest version is incremented by the connection's default increment, limited to
            // the displayed version fields, so the returned string is one step above every file's
            // version.
            CKVersionHelper.Increment(max, increment, displayedFields);

            return max.ToString();
        }
    }
}
