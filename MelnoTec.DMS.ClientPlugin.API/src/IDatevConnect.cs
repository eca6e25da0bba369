/*
 * Describes an upload of export archives. Each archive gives client and consultant ids, a booking
 * period, a folder and ledger entries, and GetFiles yields its files as streams with name and
 * size. performUpload takes the archives, an Action named onSuccess that receives an archive, and
 * a browser helper, and returns a task yielding a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IDatevImportFile
    {
        Stream FileContent { get; }
        string FileName { get; }
        long FileSize { get; }
    }

    public interface IExportLedger
    {
        string InternalInvoiceID { get; }
        string InvoiceId { get; }
    }

    public interface IDatevExportArchive
    {
        int ClientId { get; }
        int ConsultantId { get; }
        string BookingPeriod { get; }
        string Folder { get; }
        int LedgerAccountLength { get; }
        bool IsIncomingInvoice { get; }

        IEnumerable<IExportLedger> Ledger { get; }
        IEnumerable<IDatevImportFile> GetFiles();
    }

    public interface IDatevConnect
    {
        Task<bool> performUpload(IEnumerable<IDatevExportArchive> exportArchives, Action<IDatevExportArchive> onSuccess, IWebViewBrowserHelper browserHelper);
    }
}
