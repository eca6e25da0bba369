/*
 * Uploads DATEV online export archives through the connect service. ExportInternal checks each
 * archive by serializing its XML and every ledger's XML into throwaway streams, and only when no
 * validation message was set hands the wrapped archives to performUpload, whose callback marks
 * each uploaded archive's entities as exported. CreateArchive builds the archive header from three
 * required entity values and the ledger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveVoCommon.DatevOnlineExport;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;


namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    class DatevOnlineConnectExporter : DatevOnlineExporterBase
    {
        public DatevOnlineConnectExporter() : base()
        {
        }

        protected override int Versionlimit { get { return 9; } }

        /// <summary>
        /// Stops at the first archive whose archive or ledger XML fails; with three archives and an
        /// invalid ledger in the second, the first is wrapped, the loop ends, and the non-empty
        /// message skips the upload, returning false.
        /// </summary>
        protected override bool ExportInternal(IEnumerable<ExportArchive> archives, EntityEditModel editModel, out string message)
        {
            WindowStatus.WaitMessage = tr._("ERP_DATEV_ONLINE_CONNECT_UPLOAD");

            var maxVersion = GetMaxVersion(Addon);
            message = String.Empty;
            bool success = false;

            var helperArchives = new List<ExportArchiveWrapper>();
            foreach (var archive in archives)
            {
                using (MemoryStream xmlMemory = new MemoryStream())
                {
                    bool valid = Serialize(archive, maxVersion, xmlMemory, out message);

                    if (!valid)
                    {
                        break;
                    }
                }

                bool validlegderstream = false;
                foreach (var ledger in archive.Ledger)
                {
                    using (MemoryStream ledgerMemory = new MemoryStream())
                    {
                        bool validStream = Serialize(ledger, ledgerMemory, out message);

                        if (!validStream)
                        {
                            // Set when a ledger fails, so the outer loop stops too; the inner
                            // break alone only leaves the ledger loop.
                            validlegderstream = true;
                            break;
                        }
                    }
                }

                if (validlegderstream)
                    break;

                helperArchives.Add(new ExportArchiveWrapper(archive, Addon.Connection));
            }

            // A passing Serialize leaves message empty, so this holds only when every checked
            // archive and ledger validated, or there were no archives.
            if (string.IsNullOrEmpty(message))
            {
                string uploadMessage = string.Empty;

                var task = Helper.MelveVo.DatevConnect.performUpload(helperArchives, (a) =>
                {
                    string validationMessage;
                    // Runs per uploaded archive; a failure to set the export date keeps its
                    // message, the last one winning, and it replaces message afterwards.
                    if (!this.SetExportedDate(editModel, (a as ExportArchiveWrapper).EntityIds, out validationMessage, false))
                    {
                        uploadMessage = validationMessage;
                    }
                }, new WebViewBrowserHelper(() => this.HelperService, true));

                // Blocks until the upload finishes; the task result becomes the return value.
                task.Wait();
                success = task.Result;
                message = uploadMessage;
            }
            return success;
        }

        /// <summary>
        /// Checks the three entity values in order and returns null with the translated message for
        /// the first missing one; otherwise message is empty.
        /// </summary>
        protected override ExportArchive CreateArchive(ERPExportEntity entity, ExportLedger ledger, out string message)
        {
            var client = ExportHelper.GetValue<int?>(entity, "3101");
            if (!client.HasValue)
            {
                message = tr._("ERP_NO_CLIENT_ID");
                return null;
            }
            var consultant = ExportHelper.GetValue<int?>(entity, "3003");
            if (!consultant.HasValue)
            {
                message = tr._("ERP_NO_CONSULTANT_ID");
                return null;
            }
            var length = ExportHelper.GetValue<int?>(entity, "3110");
            if (!length.HasValue)
            {
                message = tr._("ERP_NO_LEDGER_LENGTH");
                return null;
            }
            message = string.Empty;
            return new ExportArchive
            {
                Date = ArchieDate,
                ClientId = client.Value,
                ConsultantId = consultant.Value,
                BookingPeriod = ledger.BookingPeriod,
                Folder = ledger.FolderInternal,
                IsIncomingInvoice = ledger.IsEK,
                LedgerAccountLength = length.Value
            };
        }
    }
}
