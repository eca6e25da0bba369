/*
 * Turns file items and their Datev field values into a zip archive for Datev import. AddLedger is
 * called once per file: it parses and checks the values into an ExportLedger, stores it in the
 * shared archive, and queues a new version of the file that carries the export date. SaveZip is
 * then called once. It serializes the archive metadata and each ledger to XML, validates every
 * document against schemas loaded from resources, and adds optional document content. After the
 * user picks a path it writes the new versions and the zip. CheckExportedAt can be called
 * beforehand to ask the user before archived or already exported files are handed over again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MelveVoCommon.DatevOnlineExport;
using MelveVoCommon.DatevOnlineExport.Dok;
using MelveVoCommon.DatevOnlineExport.Ledger;
using TorroNix.Properties;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Common.Base.CSV;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;

namespace TorroNix.DatevExport
{
    using CsvReader = MelnoTec.Common.Base.CSV.CsvReader;

    /// <summary>
    /// Holds the state of one export run; ledgers, versions and items pile up across AddLedger
    /// calls, and nothing in the class clears them, so each instance builds one archive.
    /// </summary>
    internal class DatevExporter
    {
        /// <summary>
        /// Collects every ledger that passed AddLedger; ToDatevType turns it into the content of
        /// DMS_Datei.xml.
        /// </summary>
        private ExportArchive _archive;
        private CsvReader _csvReader;
        /// <summary>
        /// One entry per accepted ledger, in AddLedger order; GetVersion takes the highest of them,
        /// and SetVersion then writes that single version string for all of them.
        /// </summary>
        private List<VersionInfo> _itemsVersions;
        private SystemConnection _connection;
        /// <summary>
        /// Maps item Id to the FileItem so WriteLedger can extract the document content later. An
        /// item is stored here before its values are checked, so rejected items stay in it too.
        /// </summary>
        private Dictionary<string, FileItem> _itemDictionary = new Dictionary<string, FileItem>();

        /// <summary>
        /// German culture: number fields are parsed with it, so "1.234,56" reads as 1234.56, and it
        /// formats the export date.
        /// </summary>
        private static CultureInfo Culture = CultureInfo.GetCultureInfo("de-DE");



        /// <summary>
        /// The archive date is fixed when the exporter is created, not when the zip is saved.
        /// </summary>
        public DatevExporter(SystemConnection connection)
        {
            _connection = connection;
            _itemsVersions = new List<VersionInfo>();
            _archive = new ExportArchive();
            _archive.Date = DateTime.Now;
           
            // Table fields hold CSV text with a header row, semicolon separators and double-quote
            // brackets; GetTableValue reads them with this reader.
            _csvReader = new CsvReader();
            _csvReader.Bracket = '"';
            _csvReader.Header = true;
            _csvReader.Separator = ';';
        }
        

        /// <summary>
        /// Returns true without asking when no file is archived or exported; otherwise it returns
        /// whether the user answered Yes. Items that are not a FileItem are skipped in the scan.
        /// </summary>
        public bool CheckExportedAt(IParentWindow pwin, IEnumerable<BaseItem> items)
        {
            var anyArchived = false;
            var anyExported = false;
            var message = string.Empty;

            foreach (FileItem item in items.OfType<FileItem>())
            {
                // FieldData is read right below, so DataInfo is loaded first when it is missing.
                if (item.DataInfo == null)
                {
                    item.UpdateInfo(false);
                }

                anyArchived = anyArchived || item.Archived != null;
                // ToDictionary throws if two field entries share a FieldId.
                var fieldValues =
                    item.DataInfo.FieldData.ToDictionary(w => w.FieldId, w => w.Data);
                // Any parseable Datev.Exported.At date marks the item as exported; the date itself
                // is not used.
                var conflictDate = GetDateValue(fieldValues, "Datev.Exported.At");
                anyExported = anyExported || conflictDate != null;
            }


            // When both flags are set, the combined question is shown; otherwise the question for
            // the single flag that is set.
            if (anyArchived && anyExported)
            {
                // The count inserted into each question is items.Count(), taken over the whole
                // sequence, including items that are not files.
                message = tr.P_("Zu exportierende Datei(en)",
                    "{0} der Datei(en) wurde/n bereits archiviert und in einem Datev-Export festgestellt. Archivierte Dateien an Datev übergeben?",
                    items.Count());
            }
            else if (anyArchived)
            {
                message = tr.P_("Zu exportierende Datei(en)",
                    "{0} der Datei(en) wurde/n bereits archiviert. Archivierte Dateien an Datev übergeben?",
                    items.Count());
            }
            else if (anyExported)
            {
                message = tr.P_("Zu exportierende Datei(en)",
                    "Der Export von {0} Datei(en) wurde bereits an Datev übergeben. Datei(en) erneut an Datev übergeben?",
                    items.Count());
            }

            return string.IsNullOrEmpty(message) || Message.Question(pwin, message) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Validates one file's field values in a fixed order and stops at the first failure,
        /// returning false with a translated message. On success the ledger is added to the archive
        /// and a version entry is queued. IBAN, bank, partner and date fields are optional: they
        /// become null when missing or empty and only fail through ledger.Check.
        /// </summary>
        public bool AddLedger(FileItem item, Dictionary<string, string> values, out string message)
        {
            message = string.Empty;
            var ledger = new ExportLedger();
            _itemDictionary[item.Id] = item;
            ledger.FileName = item.Name;
            ledger.FileId = item.Id;
            ledger.FileSize = item.Size;
            ledger.Id = item.Id;
            // The match ignores case and surrounding spaces: " Ek " becomes "ek" and sets IsEK. A
            // missing field gives null and falls through to the error.
            var soll = this.GetValue(values, "Datev.EBilanz", false)?.ToLower()?.Trim();
            if (soll == "ek")
            {
                ledger.IsEK = true;
            }
            else if (soll == "ak")
            {
                ledger.IsEK = false;
            }
            else
            {
                message = tr._("Datev: Konnte ein eigetragener Wert für \"E-Bilanzrelevant\" weder als \"{0}\" or \"{1}\" erkannt werden.", "EK", "AK");
                return false;
            }

            // Zero is rejected but negative amounts pass; a missing or unparseable value gives
            // null and the first error.
            var betrag = GetDoubleValue(values, "Datev.Amount");
            if (!betrag.HasValue)
            {
                message = tr._("Datev: Forderungsbetrag konnte nicht erkannt werden");
                return false;
            }
            else if (betrag == 0)
            {
                message = tr._("Datev: Forderungsbetrag darf nicht NULL sein.");
                return false;
            }
            ledger.Amount = betrag.Value;
            // Only presence is checked here; an empty Datev.Booking.Period fails just like a
            // missing one.
            ledger.BookingPeriod = GetValue(values, "Datev.Booking.Period", false);
            if (string.IsNullOrEmpty(ledger.BookingPeriod))
            {
                message = tr._("Datev: Abrechnungsperiode konnte nicht erkannt werden");
                return false;
            }
            // Only the first three characters are kept; a shorter value is kept as it is. The same
            // applies to the two-character country code below.
            ledger.CurrenyCode = Truncate(GetValue(values, "Datev.Currency.Code", false), 3)?.ToUpper();
            if (string.IsNullOrEmpty(ledger.CurrenyCode))
            {
                message = tr._("Datev: WKZ konnte nicht erkannt werden");
                return false;
            }
            var date = GetDateValue(values, "Datev.Invoice.Date");
            if (!date.HasValue)
            {
                message = tr._("Datev: Datum konnte nicht extrahiert werden.");
                return false;
            }
            ledger.Date = date.Value;
            // Folder is optional and may stay null or empty.
            ledger.Folder = GetValue(values, "Datev.Folder", false);
           
            ledger.InvoiceId = GetValue(values, "Datev.Invoice.Number", false);
            if (string.IsNullOrEmpty(ledger.InvoiceId))
            {
                message = tr._("Datev: Rechnungnummer konnte nicht erkannt werden.");
                return false;
            }
            ledger.IBAN = GetValue(values, "Datev.IBAN", true);
            ledger.BankCountry = Truncate(GetValue(values, "Datev.Bank.Country", true), 2)?.ToUpper();
            ledger.SwiftCode = GetValue(values, "Datev.SWIFT.Code", true);
            ledger.BPName = GetValue(values, "Datev.Business.Partner", true);
            ledger.BPCity = GetValue(values, "Datev.Business.Partner.City", true);
            ledger.BPAccountNo = GetUIntValue(values, "Datev.Business.Partner.Account.No");
            ledger.DueDate = GetDateValue(values, "Datev.Payment.Due.Date");
            ledger.DiscountPaymentDate = GetDateValue(values, "Datev.Payment.Discount.Date");

            // Ledger-level checks beyond these presence checks live in ExportLedger.Check, which
            // sets the message itself.
            if (!ledger.Check(out message))
            {
                return false;
            }

            // Each CSV row of Datev.Tables becomes one part. A row that fails to parse or fails
            // part.Check rejects the whole ledger with that row's message.
            var ledgerparts = this.GetTableValue(values, "Datev.Tables");
            foreach (var ledgerpart in ledgerparts)
            {
                var part = GetLedgerpart(ledgerpart, out message);
                if (part != null)
                {
                    if (!part.Check(ledger, out message))
                    {
                        return false;
                    }
                    ledger.Parts.Add(part);
                }
                else
                {
                    return false;
                }  
            }
            // An empty or missing table yields no rows, so such a file is rejected here.
            if (ledger.Parts.Count == 0)
            {
                message = tr._("Keine Position vorhanden!");
                return false;
            }
            // Parts must add up to the total within half a cent. An amount of 100.00 with parts
            // 60.00 and 39.996 leaves 0.004 and passes; with 39.99 it leaves 0.01 and fails.
            var balance = ledger.Amount - ledger.Parts.Sum(w=>w.Amount);
            if (Math.Abs(balance)  > 0.005)
            {
                message = tr._("Die Summe aller Positionen ergibt nicht den Rechenungsbetrag. Differenz: {0}", balance.ToString("n2"));
                return false;
            }
            // Only reached after all checks, so the archive and the version list stay in step,
            // with one version entry per accepted ledger.
            _archive.Ledger.Add(ledger);
            _itemsVersions.Add(CreateVersionInfo(item));
            return true;
        }


        /// <summary>
        /// Compares the queued versions and returns the highest as a string; with no ledgers added
        /// it returns CKVersion.Zero as text.
        /// </summary>
        private string GetVersion()
        {
            MelnoTec.Common.CKVersion result = CKVersion.Zero;
 

            foreach (VersionInfo info in _itemsVersions)
            {
                MelnoTec.Common.CKVersion v = new CKVersion(info.Version);
                if (v.IsHigher(result))
                {
                    result = v;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Gives every queued item the same version string and passes each VersionInfo, with the
        /// FieldData prepared in CreateVersionInfo, to CreateVersion.
        /// </summary>
        private void SetVersion(string version)
        {
            foreach (VersionInfo info in _itemsVersions)
            {
                info.Version = version;
                _connection.CreateVersion(info, false, 0);
            }
        }

        /// <summary>
        /// Builds the next version for the item: its MaxVersion raised by the configured default
        /// increment over the displayed version fields. It also copies the item's field data with
        /// Datev.Exported.At set to today as dd.MM.yyyy. SetVersion later replaces this version
        /// with the highest one across the export.
        /// </summary>
        private VersionInfo CreateVersionInfo(FileItem item)
        {
            VersionInfo info = new VersionInfo();
            info.Id = item.Id;
            MelnoTec.Common.CKVersion v = new CKVersion(item.MaxVersion);
            MelnoTec.Common.CKVersion inc = new CKVersion(item.Connection.Configuration.DefaultVersionIncrement);
            v.Increment(inc, item.Connection.Configuration.DisplayedVersionFields);
            info.Version = v.ToString();
            var fieldData = item.DataInfo.FieldData.ToList();
            var date = DateTime.Now.ToString("dd.MM.yyyy", DatevExporter.Culture);
            // An existing export date entry is overwritten in place; otherwise a new entry tagged
            // with this file and version is appended.
            if (fieldData.Any(w => w.FieldId == "Datev.Exported.At"))
            {
                fieldData.First(w => w.FieldId == "Datev.Exported.At").Data = date;
            }
            else
            {
                var result = new FieldData
                {
                    Data = date,
                    FieldId = "Datev.Exported.At",
                    FileId = item.Id,
                    Version = info.Version
                };
                fieldData.Add(result);
            }

            info.FieldData = fieldData.ToArray();
            return info;
        }


        /// <summary>
        /// Parses one table row. It returns null with a message on a missing, unparseable or zero
        /// amount; otherwise it returns a part whose remaining fields are null when absent or
        /// unparseable.
        /// </summary>
        private ExportLedgerPart GetLedgerpart(Dictionary<string, string> values, out string message)
        {
            
            ExportLedgerPart part = new ExportLedgerPart();
            var betrag = GetDoubleValue(values, "Datev.Tables.Amount");
            message = string.Empty;
            if (!betrag.HasValue)
            {
                message = tr._("Datev: Forderungsbetrag konnte nicht erkannt werden");
                return null;
            }
            else if (betrag == 0)
            {
                message = tr._("Datev: Forderungsbetrag darf nicht NULL sein.");
                return null;
            }
            part.Amount = betrag.Value;
            part.BookingText = GetValue(values, "Datev.Tables.Text", true);
            if (part.BookingText == string.Empty)
            {
                part.BookingText = null;
            }

            part.AccountNo = GetUIntValue(values, "Datev.Tables.Account");
            part.Tax = GetDecimalValue(values, "Datev.Tables.Tax");
            // The tax code must fit a byte, so only 0 to 255 parse; anything else leaves BuCode
            // null.
            part.BuCode = GetByteValue(values, "Datev.Tables.Tax.Code");
            part.DiscountPercentage = GetDecimalValue(values, "Datev.Tables.Discount.Percent");
            part.DiscountAmount = GetDecimalValue(values, "Datev.Tables.Discount.Amount");
            part.Kost1 = GetValue(values, "Datev.Tables.Cost.Center.1", false);
            part.Kost2 = GetValue(values, "Datev.Tables.Cost.Center.2", false);
            part.KostAmount = GetDecimalValue(values, "Datev.Tables.Cost.Amount");
            return part;
        }

        /// <summary>
        /// A missing key gives null; an empty value gives "", or null when nullIfEmpty is set.
        /// </summary>
        private string GetValue(Dictionary<string, string> values, string key, bool nullIfEmpty)
        {
            string result = null;
            if (values.ContainsKey(key))
            {
                result = values[key];
            }

            if (nullIfEmpty && result == string.Empty)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Keeps at most length characters: "euro" with 3 gives "eur", "EU" stays "EU", and null
        /// stays null.
        /// </summary>
        private static string Truncate(string value, int length)
        {
            return value == null || value.Length <= length ? value : value.Substring(0, length);
        }
       

        /// <summary>
        /// Reads the field's CSV text into one dictionary per data row, keyed by header. A row with
        /// more cells than headers drops the extras; a shorter row lacks the later keys, which the
        /// getters then treat as missing. For example, headers
        /// Datev.Tables.Amount;Datev.Tables.Account with the row 100,00;4400 yield one dictionary
        /// with those two keys.
        /// </summary>
        private List<Dictionary<string, string>> GetTableValue(Dictionary<string, string> values, string key)
        {
            List <Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            var tab = this.GetValue(values, key, false);
                       
            if (!string.IsNullOrEmpty(tab))
            {
                CsvData data = new CsvData();
                _csvReader.Read(tab, ref data);

                foreach (var dat in data.Data)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    for (int i = 0; i < Math.Min(dat.Length, data.Headers.Length); i++)
                    {
                        dic[data.Headers[i]] = dat[i];
                    }

                    result.Add(dic);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the number getters, dates are parsed with the current thread culture, not the
        /// German one; unparseable text gives null.
        /// </summary>
        private DateTime? GetDateValue(Dictionary<string, string> values, string key)
        {
           
            string value = this.GetValue(values, key, false);
            DateTime result;
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out result))
            {
                return result;
            }
            
            return null;
        }

        /// <summary>
        /// NumberStyles.Any with the German culture accepts thousands dots, a decimal comma, signs
        /// and the currency symbol: "1.234,56" gives 1234.56.
        /// </summary>
        private double? GetDoubleValue(Dictionary<string, string> values, string key)
        {
            string value = this.GetValue(values, key, false);
            double result;
            if (!string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Any, Culture, out result))
            {
                return result;
            }

            return null;
        }

        private decimal? GetDecimalValue(Dictionary<string, string> values, string key)
        {
            string value = this.GetValue(values, key, false);
            decimal result;
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, NumberStyles.Any, Culture, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Validates the whole stream against the given namespace and schema stream pairs. Only
        /// errors clear the result; warnings are ignored. When several errors occur, message holds
        /// the last one; on success it is empty.
        /// </summary>
        private bool IsXmlValid(Stream stream, out string message, Tuple<string, Stream >[] schemaStreams)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
           
            foreach (var  schemaStream in schemaStreams)
            {
                // Each schema is read into the set here, so the schema streams must still be open
                // when this method runs.
                XmlReader reader = XmlReader.Create(schemaStream.Item2);

                settings.Schemas.Add(schemaStream.Item1, reader);
            }

            settings.ValidationType = ValidationType.Schema;
            message = string.Empty;

            bool _isValid = true;
            string resourceMessage = string.Empty;
            ValidationEventHandler validationHandler = (sender, e) =>
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    _isValid = false;
                    resourceMessage = e.Message;
                }
            };

            settings.ValidationEventHandler += validationHandler;

            // Errors are only reported while the document is read, so the loop must consume it to
            // the end for the result to cover the whole document.
            using (var queueReader = XmlReader.Create(stream, settings))
            {
                while (queueReader.Read())
                {
                    // Simple reading to force validation
                }
            }

            settings.ValidationEventHandler -= validationHandler;

            message = resourceMessage;
            return _isValid;
        }


       
        

        private byte? GetByteValue(Dictionary<string, string> values, string key)
        {
            string value = this.GetValue(values, key, false);
            byte result;
            if (!string.IsNullOrEmpty(value) && byte.TryParse(value, NumberStyles.Any,Culture, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Negative or too large values fail to parse and give null.
        /// </summary>
        private uint? GetUIntValue(Dictionary<string, string> values, string key)
        {
            string value = this.GetValue(values, key, false);
            uint result;
            if (!string.IsNullOrEmpty(value) && uint.TryParse(value, NumberStyles.Any, Culture, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds the whole zip in memory before asking for a path. It returns false with a message
        /// when an XML document fails validation. When the dialog is cancelled it also returns
        /// false, with the message left by WriteMetaFile, which is empty after a passing
        /// validation. Versions are written just before the zip is saved, and only when the user
        /// confirms.
        /// </summary>
        public bool SaveZip(IParentWindow pWin, IProgressStatus progress, out string message)
        {
           // One version string for the whole export, used in the metadata, in each file name and
           // in every new file version.
           var itemVersion = GetVersion();
            using (ZipFile zip = new ZipFile())
            {
                if (!WriteMetaFile(_archive, zip, itemVersion, out message))
                {
                    return false;
                }

                string subresult;
                // Ledgers are written in the order they were added; the first failure stops the
                // export and reports the invoice number with the validation message.
                foreach (var ledger in _archive.Ledger)
                {

                    if (!WriteLedger(progress, ledger, zip, itemVersion, out subresult))
                    {
                        message =
                            tr._("Fehler beim erstellen des Buchungssatzes für {0} - {1}", 
                                ledger.InvoiceId, subresult);
                        return false;
                    }

                }

                // The dialog only opens after every document has passed validation, so cancelling
                // it discards a complete in-memory archive.
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    var folder = Settings.Default.Datev_Path;
                    if (!string.IsNullOrEmpty(folder))
                    {
                        dlg.InitialDirectory = folder;
                    }
                    dlg.Filter = tr._("Zip-Arvhive") + "(*.zip)|*.zip";
                    dlg.CheckPathExists = true;
                    dlg.AddExtension = true;
                    if (dlg.ShowDialog(pWin) == DialogResult.OK)
                    {
                        var chosenFolder = Path.GetDirectoryName(dlg.FileName);
                        // The chosen folder becomes the next initial directory through this
                        // setting.
                        if (chosenFolder != null && chosenFolder != folder)
                        {
                            Settings.Default.Datev_Path = chosenFolder;
                        }
                        SetVersion(itemVersion);
                        zip.Save(dlg.FileName);

                        return true;
                    }
                }
            }

            return false;

            
        }

       
        /// <summary>
        /// Serializes the archive as its Datev metadata type, validates it against the metadata and
        /// version information schemas, and stores it in the zip as DMS_Datei.xml.
        /// </summary>
        private bool WriteMetaFile(ExportArchive archive, ZipFile zip, string itemVersion, out string message)
        {
            var metaFile = archive.ToDatevType(itemVersion);
            XmlSerializer writer = new XmlSerializer(metaFile.GetType());
          
            using (MemoryStream ms = new MemoryStream())
            {
               
               
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))  //need utf-8 encoding to find header encoding mark later
                {
                    writer.Serialize(sw, metaFile);
                    ms.Seek(0, SeekOrigin.Begin); // !!!! reset stream before Read()!!
                  
                    using (var s = Helper.GetResourceFileAsStream("http://xml.datev.de/bedsl/de/Datev/XMLSchema/SchemaVersion-6.2/ExportFormat_Courier-Fremddaten-Metadatei-DMS-1025.xsd"))
                    using (var s2 = Helper.GetResourceFileAsStream("http://xml.datev.de/bedsl/Datev/Format/VersionInformation-1.0.xsd"))
                    {
                        if (!IsXmlValid(ms, out message, new Tuple<string, Stream>[]{
                        new Tuple<string, Stream>("http://xml.datev.de/bedsl/de/Datev/XMLSchema/SchemaVersion-6.2.1/ExportFormat_DMS-1.1.xsd", s),
                        new Tuple<string, Stream>("http://xml.datev.de/bedsl/Datev/Format/VersionInformation-1.0.xsd", s2) }))
                        {
                            return false;
                        }
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    zip.AddEntry("DMS_Datei.xml", ms.ToArray());
                }
            }
            return true;
        }


        /// <summary>
        /// Writes one ledger as a LedgerImport XML validated against the ledger and version
        /// information schemas, named by GetExportFilename with the shared version.
        /// item.ToDatevType must return a LedgerImport for the serializer to accept it.
        /// </summary>
        private bool WriteLedger(IProgressStatus progress, ExportLedger  item, ZipFile zip, string itemVersion, out string message)
        {
            var ledgerFile = item.ToDatevType();
            XmlSerializer writer = new XmlSerializer(typeof(LedgerImport));

            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))  //need utf-8 encoding to find header encoding mark later
                {
                    writer.Serialize(sw, ledgerFile);
                    ms.Seek(0, SeekOrigin.Begin); // !!!! reset stream before Read()!!
                    using (var s = Helper.GetResourceFileAsStream("http://xml.datev.de/bedsl/Datev/Format/VersionInformation-1.0.xsd"))
                    using (var s2 = Helper.GetResourceFileAsStream("http://xml.datev.de/bedsl/de/Datev/XMLSchema/SchemaVersion-8.0/ExportFormat_Buchungsstapel_GDPDU_Import-CloudDMS-1000.xsd"))
                    {

                        if (!IsXmlValid(ms, out message, new Tuple<string, Stream>[]{
                        new Tuple<string, Stream>("http://xml.datev.de/bedsl/de/Datev/XMLSchema/SchemaVersion-6.2.1/ExportFormat_CloudDMS-GDPdU_DocumentRepositoryDataset_Import-3.1.xsd", s2),
                        new Tuple<string, Stream>("http://xml.datev.de/bedsl/Datev/Format/VersionInformation-1.0.xsd", s) }))
                        {
                            return false;
                        }
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    zip.AddEntry(item.GetExportFilename(itemVersion), ms.ToArray());
                }
            }

            // Document content is only added when the ledger has a document extension. Its file is
            // found by FileId among the items recorded by AddLedger, extracted into memory, and
            // stored under the name from GetDocumentFilename.
            if (!string.IsNullOrEmpty(item.DocumentExtension))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    var file = _itemDictionary[item.FileId];
                    file.Connection.ExtractToStream(progress, file, ms, false);
                    zip.AddEntry(item.GetDocumentFilename(itemVersion), ms.ToArray());
                }
            }

            return true;
        }
    }
}
