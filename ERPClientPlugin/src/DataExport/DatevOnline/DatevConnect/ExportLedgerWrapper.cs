/*
 * Exposes an ExportLedger through IExportLedger by forwarding its invoice ids and file size, with
 * no state beyond the wrapped ledger.
 */
using MelveVoCommon.DatevOnlineExport;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect
{
    class ExportLedgerWrapper : IExportLedger
    {
        ExportLedger m_ledger;

        public ExportLedgerWrapper(ExportLedger ledger)
        {
            Internal = ledger;
        }

        private ExportLedger Internal
        {
            get { return m_ledger; }
            set { m_ledger = value; }
        }

        public string InternalInvoiceID { get { return Internal.InternalInvoiceID; } }

        public long FileSize { get { return Internal.FileSize; } }

        public string InvoiceId { get { return Internal.InvoiceId; } }
    }
}
