/*
 * Prints barcode reports for ERP scan configs. The public extension methods pick the active
 * configs and counts, the private helpers ask the ERPConnection for a report stream, and
 * PrintFromStream buffers that stream in memory, loads it as a PDF and sends it to the printer.
 * CreateBarcodeReport takes one count per config, while CreateBarcodeReportLegacy takes one shared
 * count for all of them. Unless the caller asks to add to an existing entry, the entity is
 * replaced with null before the request.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using MelnoTec.Common;
    using MelnoTec.Common.WPF.Models;
    using MelnoTec.ERP.Connection;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Printing;
    using System.IO;
    using System.Linq;
    using DevExpress.Pdf;

    /// <summary>
    /// Pairs a scan config with its label count; Count is cast to int when printed, so a fractional
    /// part is truncated.
    /// </summary>
    class ScanConfigWithCount
    {
        public ERPScanConfig Config { get; set; }
        public decimal Count { get; set; }
    }

    static class ScanProfileEx
    {
        public static void Print(this IEnumerable<ScanConfigWithCount> configs, bool addToExistingEntry, int reference, PrinterSettings settings,
            WaitWindowStatus wws, ERPConnection connection, ERPEntity entity)
        {
            if (!addToExistingEntry) entity = null;
            // Filtering happens before both projections so counts and cfgs stay aligned index by
            // index, e.g. A(active, 2.7) and B(inactive, 5) give counts [2] and cfgs [A].
            configs = configs.Where(a => a.Config.IsActive);
            int[] counts = configs.Select(a => (int)a.Count).ToArray();
            ERPScanConfig[] cfgs = configs.Select(a => a.Config).ToArray();

            PrintControl(connection, cfgs, counts, reference, settings, wws, entity);
        }

        public static void PrintLegacy(this ERPScanProfile profile, int reference, PrinterSettings settings,
            WaitWindowStatus wws, ERPConnection connection, ERPEntity entity, decimal count)
        {
            if (!profile.AddToExistingEntry) entity = null;
            // Here the profile's own AddToExistingEntry flag decides whether the entity is kept.
            PrintLegacy(connection, count, reference, settings, wws, entity, profile.Configs.Where(a => a.IsActive).ToArray());
        }

        public static void PrintLegacy(this ERPScanConfig config, int reference, PrinterSettings settings,
            WaitWindowStatus wws, ERPConnection connection, ERPEntity entity, decimal count)
        {
            // The single-config overload passes the entity through without any flag check.
            PrintLegacy(connection, count, reference, settings, wws, entity, new[] { config });
        }

        private static void PrintLegacy(ERPConnection connection, decimal count, int reference, PrinterSettings settings, 
            WaitWindowStatus wws, ERPEntity entity, ERPScanConfig[] cfgs)
        {
            // The cast truncates toward zero, so a count of 3.9 becomes 3 for every config in
            // cfgs.
            int truncatedCount = (int)count;
            using (Stream report = connection.CreateBarcodeReportLegacy(truncatedCount, cfgs.Select(a => a.ScanRef).ToArray(),
                entity, reference))
            {
                PrintFromStream(report, wws, settings);
            }
        }

        private static void PrintControl(ERPConnection connection, ERPScanConfig[] cfgs, int[] counts, int reference, PrinterSettings settings,
            WaitWindowStatus wws, ERPEntity entity)
        {
            using (Stream report = connection.CreateBarcodeReport(counts, cfgs.Select(a => a.ScanRef).ToArray(),
                entity, reference))
            {
                PrintFromStream(report, wws, settings);
            }
        }

        private static void PrintFromStream(Stream report, WaitWindowStatus wws, PrinterSettings settings)
        {
            // The report is copied into memory in 16 KB chunks until Read returns 0; seeking back
            // to the start is required so LoadDocument reads from the beginning instead of the
            // end.
            byte[] buffer = new byte[1024 * 16];
            using (MemoryStream ms = new MemoryStream())
            {
                wws.WaitMessage = tr._("Daten werden heruntergeladen");
                int read;
                while ((read = report.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, read);
                ms.Seek(0, SeekOrigin.Begin);

                wws.WaitMessage = tr._("Report wird generiert");

                PdfDocumentProcessor pdfProc = new();
                pdfProc.LoadDocument(ms);
                pdfProc.Document.Title = tr._("PDF Dokumenten Report");
                PdfPrinterSettings pdfSettings = new (settings);
                // Prints at actual size with no scaling, and takes portrait or landscape from the
                // printer's default page settings.
                pdfSettings.ScaleMode = PdfPrintScaleMode.ActualSize;
                if (settings.DefaultPageSettings.Landscape)  pdfSettings.PageOrientation = PdfPrintPageOrientation.Landscape;
                else pdfSettings.PageOrientation = PdfPrintPageOrientation.Portrait;
                pdfProc.Print(pdfSettings);
            }
        }
    }
}
