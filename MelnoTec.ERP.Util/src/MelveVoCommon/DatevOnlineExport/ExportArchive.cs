using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVoCommon.DatevOnlineExport
{
    /// <summary>
    /// A document set of a DATEV online export (document.xml and the ledger and document files it
    /// names). Archives with the same key (client, consultant, booking period, folder, direction,
    /// account length, target directory) are equal, so the ledgers of one key go together.
    /// </summary>
    public class ExportArchive
    {
        public DateTime Date { get; set; }

        public string Directory { get; set; }

        public int ClientId { get; set; }

        public int ConsultantId { get; set; }

        public string BookingPeriod { get; set; }

        public int LedgerAccountLength { get; set; }

        public string Folder { get; set; }

        public bool IsIncomingInvoice { get; set; }

        /// <summary>
        /// The ERP records whose ledgers the archive holds.
        /// </summary>
        public List<int> EntityIds { get; } = new List<int>();

        public List<ExportLedger> Ledger { get; } = new List<ExportLedger>();

        /// <summary>
        /// document.xml; version goes into the file names as in the ledgers' GetExportFilename and
        /// GetDocumentFilename.
        /// </summary>
        public Dok.archive ToDatevType(string version)
        {
            return new Dok.archive
            {
                header = new Dok.header
                {
                    date = Date,
                    description = Folder,
                    consultantNumber = ConsultantId,
                    consultantNumberSpecified = ConsultantId > 0,
                    clientNumber = ClientId,
                    clientNumberSpecified = ClientId > 0
                },
                content = Ledger.Select(l => l.ToDatevDocument(version)).ToArray()
            };
        }

        public override bool Equals(object obj)
        {
            return obj is ExportArchive other
                && ClientId == other.ClientId
                && ConsultantId == other.ConsultantId
                && BookingPeriod == other.BookingPeriod
                && LedgerAccountLength == other.LedgerAccountLength
                && Folder == other.Folder
                && IsIncomingInvoice == other.IsIncomingInvoice
                && Directory == other.Directory;
        }

        public override int GetHashCode()
        {
            return (ClientId, ConsultantId, BookingPeriod, LedgerAccountLength, Folder, IsIncomingInvoice, Directory).GetHashCode();
        }
    }
}
