using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MelnoTec.Common;

namespace MelveVoCommon.DatevOnlineExport
{
    /// <summary>
    /// One invoice of a DATEV online export: the document file in the DMS, the invoice's header
    /// data and its booking lines. IsEK marks an incoming invoice (accounts payable), else an
    /// outgoing one (accounts receivable).
    /// </summary>
    public class ExportLedger
    {
        public string Id { get; set; }

        public string FileId { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public bool IsEK { get; set; }

        public double Amount { get; set; }

        public string BookingPeriod { get; set; }

        public string CurrenyCode { get; set; }

        public DateTime Date { get; set; }

        public string Folder { get; set; }

        public string InvoiceId { get; set; }

        public string IBAN { get; set; }

        public string BankCountry { get; set; }

        public string SwiftCode { get; set; }

        public string BPName { get; set; }

        public string BPCity { get; set; }

        public uint? BPAccountNo { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? DiscountPaymentDate { get; set; }

        public DateTime? PaidAt { get; set; }

        public string PartyId { get; set; }

        public string InternalInvoiceID { get; set; }

        public string VatId { get; set; }

        public string Message { get; set; }

        public string Repository1 { get; set; }

        public string Repository2 { get; set; }

        public string Repository3 { get; set; }

        public List<ExportLedgerPart> Parts { get; } = new List<ExportLedgerPart>();

        /// <summary>
        /// The DATEV folder the invoice goes to (null when none is given).
        /// </summary>
        public string FolderInternal => string.IsNullOrWhiteSpace(Folder) ? null : Folder.Trim();

        /// <summary>
        /// Extension of the document file (".pdf"); null when the ledger has no file name, and then
        /// no document is written beside the ledger file.
        /// </summary>
        public string DocumentExtension => string.IsNullOrEmpty(FileName) ? null : Path.GetExtension(FileName);

        /// <summary>
        /// Name of the document file in the export (file id, version, the file's extension).
        /// </summary>
        public string GetDocumentFilename(string version)
        {
            return ValidName(FileId + VersionSuffix(version)) + DocumentExtension;
        }

        /// <summary>
        /// Name of the ledger file in the export (ledger id and version).
        /// </summary>
        public string GetExportFilename(string version)
        {
            return "ledger_" + ValidName(Id + VersionSuffix(version)) + ".xml";
        }

        /// <summary>
        /// False with the reason when a value does not fit the ledger file (required values,
        /// code formats, the lengths DATEV accepts).
        /// </summary>
        public bool Check(out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(InvoiceId))
                message = tr._("Die Rechnungsnummer fehlt.");
            else if (CurrenyCode == null || !Regex.IsMatch(CurrenyCode, "^[A-Z]{3}$"))
                message = tr._("Die Währung '{0}' der Rechnung {1} ist kein dreistelliger Währungscode.", CurrenyCode, InvoiceId);
            else if (!string.IsNullOrEmpty(BankCountry) && !Regex.IsMatch(BankCountry, "^[A-Z]{2}$"))
                message = tr._("Die Länderkennung '{0}' der Rechnung {1} ist ungültig.", BankCountry, InvoiceId);
            else if (!string.IsNullOrEmpty(SwiftCode) && SwiftCode.Length != 8 && SwiftCode.Length != 11)
                message = tr._("Die BIC '{0}' der Rechnung {1} ist ungültig.", SwiftCode, InvoiceId);
            else
            {
                foreach (var field in new[] { Tuple.Create(InvoiceId, 36, "InvoiceId"), Tuple.Create(IBAN, 34, "IBAN"), Tuple.Create(BPName, 50, "BPName"),
                    Tuple.Create(BPCity, 30, "BPCity"), Tuple.Create(PartyId, 15, "PartyId"), Tuple.Create(InternalInvoiceID, 12, "InternalInvoiceID"),
                    Tuple.Create(VatId, 15, "VatId"), Tuple.Create(Message, 120, "Message") })
                {
                    if (field.Item1 != null && field.Item1.Length > field.Item2)
                    {
                        message = tr._("Der Wert '{0}' ({1}) der Rechnung {2} ist länger als {3} Zeichen.", field.Item1, field.Item3, InvoiceId, field.Item2);
                        break;
                    }
                }
            }
            return string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// The ledger file: the invoice with one entry per booking line.
        /// </summary>
        public Ledger.LedgerImport ToDatevType()
        {
            return new Ledger.LedgerImport
            {
                consolidate = new Ledger.consolidate
                {
                    consolidatedAmount = ToAmount(Amount),
                    consolidatedDate = Date,
                    consolidatedInvoiceId = InvoiceId,
                    consolidatedCurrencyCode = CurrenyCode,
                    Items = Parts.Select(p => p.ToDatevType(this)).ToArray()
                }
            };
        }

        /// <summary>
        /// The document.xml entry: the document file (when there is one) and the ledger file.
        /// </summary>
        internal Dok.document ToDatevDocument(string version)
        {
            var extensions = new List<Dok.extension>();
            if (!string.IsNullOrEmpty(DocumentExtension))
                extensions.Add(new Dok.File { name = GetDocumentFilename(version) });
            Dok.ledgerExtension ledger = IsEK ? new Dok.accountsPayableLedger() : new Dok.accountsReceivableLedger();
            ledger.datafile = GetExportFilename(version);
            var properties = new List<Dok.property>();
            if (!string.IsNullOrEmpty(BookingPeriod))
                properties.Add(new Dok.property { key = "InvoiceMonth", value = BookingPeriod });
            if (FolderInternal != null)
                properties.Add(new Dok.property { key = "folder", value = FolderInternal });
            ledger.property = properties.Count > 0 ? properties.ToArray() : null;
            extensions.Add(ledger);
            var levels = new[] { Repository1, Repository2, Repository3 }.TakeWhile(r => !string.IsNullOrEmpty(r))
                .Select((r, i) => new Dok.level { id = i + 1, name = r }).ToArray();
            return new Dok.document
            {
                description = InvoiceId,
                extension = extensions.ToArray(),
                repository = levels.Length > 0 ? levels : null
            };
        }

        internal static decimal ToAmount(double value)
        {
            return Math.Round((decimal)value, 2);
        }

        private static string VersionSuffix(string version)
        {
            return string.IsNullOrEmpty(version) ? string.Empty : "_" + version;
        }

        private static string ValidName(string name)
        {
            return string.Concat((name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }
    }
}
