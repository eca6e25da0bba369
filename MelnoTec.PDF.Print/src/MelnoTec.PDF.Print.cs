/*
 * Prints PDF streams through the DevExpress document processor, with a platform class that handles
 * printer selection and lookup. Callers reach it through Instance, which is created lazily as the
 * Windows implementation. PrintPdf loads the stream and fills a PdfPrinterSettings from the public
 * PrintOptions. It passes printer-level settings (name, duplex, collation, copies) to the subclass
 * through ApplyPrintOptions, then sets orientation, scaling and color itself. Extension methods
 * map the public enums onto DevExpress and System.Drawing values.
 */
using System.Drawing.Printing;
using System.Collections.Generic;
using DevExpress.Pdf;
using System.IO;
using System.Linq;


namespace MelnoTec.PDF.Print
{
    public abstract class PdfPrintManager
    {
        private static PdfPrintManager m_instance;

        public abstract IEnumerable<string> AvailablePrinters { get; }

        public abstract PrinterInfo GetPrinterInfo(string printerName);

        /// <summary>
        /// Built on the first read and reused afterwards; the concrete type is always
        /// PdfPrintManagerWindows.
        /// </summary>
        public static PdfPrintManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new PdfPrintManagerWindows();
                }
                return m_instance;
            }
        }

        public void PrintPdf(Stream stream, PrintOptions options = null)
        {
            // The using block disposes the processor, including after a failed load or print; the
            // caller still owns the stream.
            using (var processor = new PdfDocumentProcessor())
            {
                processor.LoadDocument(stream);
                var settings = new PdfPrinterSettings();
                // With no page list, PageNumbers keeps its DevExpress default.
                if (options?.Pages != null)
                {
                    settings.PageNumbers = options.Pages;
                }
                // With null options, every setting except PageNumbers keeps its DevExpress
                // default.
                if (options != null)
                {
                    // ApplyPrintOptions writes into pdfSettings.Settings, the System.Drawing
                    // printer settings inside the DevExpress object.
                    ApplyPrintOptions(settings, options);
                    settings.PageOrientation = options.Orientation.ToDX();
                    settings.ScaleMode = options.ScaleMode.ToDX();
                    settings.Scale = options.Scale;
                    // Color defaults to false, so a freshly constructed PrintOptions prints in
                    // grayscale unless Color is set.
                    settings.PrintInGrayscale = !options.Color;
                }
                processor.Print(settings);
            }
        }

        protected abstract void ApplyPrintOptions(PdfPrinterSettings pdfSettings, PrintOptions options);
    }

    internal class PdfPrintManagerWindows : PdfPrintManager
    {
        public override IEnumerable<string> AvailablePrinters => PrinterSettings.InstalledPrinters.Cast<string>();

        /// <summary>
        /// A null or empty name leaves PrinterSettings on the system default printer, so the
        /// returned info describes that printer.
        /// </summary>
        public override PrinterInfo GetPrinterInfo(string printerName)
        {
            var settings = new PrinterSettings();
            if (!string.IsNullOrEmpty(printerName))
            {
                settings.PrinterName = printerName;
            }
            return new PrinterInfo
            {
                Name = settings.PrinterName,
                DuplexSupported = settings.CanDuplex,
                ColorSupported = settings.SupportsColor,
                IsDefault = settings.IsDefaultPrinter,
            };
        }

        protected override void ApplyPrintOptions(PdfPrinterSettings pdfSettings, PrintOptions options)
        {
            PrinterSettings printerSettings = pdfSettings.Settings;
            if (!string.IsNullOrEmpty(options.PrinterName)) 
            { 
                printerSettings.PrinterName = options.PrinterName; 
            }
            // A null DuplexMode becomes Duplex.Default, which leaves the duplex choice to the
            // printer driver.
            printerSettings.Duplex = options.DuplexMode.ToWindows();
            printerSettings.Collate = options.Collate;
            // Copies is a ushort, and the cast keeps its low 16 bits, so 40000 becomes -25536.
            printerSettings.Copies = (short)options.Copies;
        }
    }

    public class PrinterInfo
    {
        /// <summary>
        /// The setters are internal, so outside this assembly only GetPrinterInfo fills these
        /// values.
        /// </summary>
        public string Name { get; internal set; }
        public bool IsDefault { get; internal set; }
        public bool DuplexSupported { get; internal set; }
        public bool ColorSupported { get; internal set; }
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }
        public PrintOrientation Orientation { get; set; }
        public PrintScaleMode ScaleMode { get; set; }
        /// <summary>
        /// Nullable so that "not specified" (Duplex.Default) stays distinct from an explicit
        /// Simplex.
        /// </summary>
        public PrintDuplexMode? DuplexMode { get; set; }
        public bool Color { get; set; }
        /// <summary>
        /// Scale is copied to the DevExpress settings whatever ScaleMode is chosen.
        /// </summary>
        public float Scale { get; set; } = 1;
        public ushort Copies { get; set; } = 1;
        public bool Collate { get; set; }
        /// <summary>
        /// Passed as-is to PdfPrinterSettings.PageNumbers.
        /// </summary>
        public int[] Pages { get; set; }
    }

    internal static class TypeExtensions
    {
        /// <summary>
        /// An out-of-range value cast to PrintScaleMode falls back to Fit.
        /// </summary>
        public static PdfPrintScaleMode ToDX(this PrintScaleMode mode)
        {
            switch (mode)
            {
                case PrintScaleMode.Fit:
                    return PdfPrintScaleMode.Fit;
                case PrintScaleMode.ActualSize:
                    return PdfPrintScaleMode.ActualSize;
                case PrintScaleMode.CustomScale:
                    return PdfPrintScaleMode.CustomScale;
                default:
                    return PdfPrintScaleMode.Fit;
            }
        }

        /// <summary>
        /// An out-of-range value cast to PrintOrientation falls back to Auto.
        /// </summary>
        public static PdfPrintPageOrientation ToDX(this PrintOrientation mode)
        {
            switch (mode)
            {
                case PrintOrientation.Auto:
                    return PdfPrintPageOrientation.Auto;
                case PrintOrientation.Portrait:
                    return PdfPrintPageOrientation.Portrait;
                case PrintOrientation.Landscape:
                    return PdfPrintPageOrientation.Landscape;
                default:
                    return PdfPrintPageOrientation.Auto;
            }
        }

        /// <summary>
        /// Both null and out-of-range values give Duplex.Default.
        /// </summary>
        public static Duplex ToWindows(this PrintDuplexMode? mode)
        {
            if (mode == null)
            {
                return Duplex.Default;
            }
            switch (mode.Value)
            {
                case PrintDuplexMode.Simplex:
                    return Duplex.Simplex;
                case PrintDuplexMode.DuplexShortEdge:
                    // Duplex.Horizontal is the System.Drawing value for short-edge binding
                    // (DMDUP_HORIZONTAL) and Vertical the value for long-edge binding.
                    return Duplex.Horizontal;
                case PrintDuplexMode.DuplexLongEdge:
                    return Duplex.Vertical;
                default:
                    return Duplex.Default;
            }
        }
    }

    public enum PrintDuplexMode
    {
        Simplex,
        DuplexShortEdge,
        DuplexLongEdge
    }

    public enum PrintOrientation
    {
        Auto,
        Portrait,
        Landscape
    }

    public enum PrintScaleMode
    {
        Fit,
        ActualSize,
        CustomScale
    }
}
