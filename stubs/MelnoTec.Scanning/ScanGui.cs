// Stand-in for the scanning UI assembly MelnoTec.Scanning (MelnoTec.Scanning.ScanGui), which was not shipped: the
// contracts that the scan callers (016, 017, 026) implement and hand in, and the scan window. The scanner device and
// its dialog are not rebuilt: no scan window can be set up here (ScanWindowModel.Create gives null, as the callers
// expect when there is no scanner), and no PDF creator is loaded (ScanWindowModel.PdfCreator is null).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.Scanning.ScanGui
{
    /// <summary>A kind of document the user can assign scanned pages to, with its sub-kinds.</summary>
    public interface IScanDataDefinition
    {
        string DisplayName { get; }
        bool NoSameSibling { get; }
        bool NoSiblings { get; }
        bool AllowSingleExport { get; }
        IEnumerable<IScanDataDefinition> Subdefinitions { get; }
    }

    /// <summary>One scanned document: the kind and name the user assigned, the options chosen and its pages.</summary>
    public interface IScanDataType
    {
        IScanDataDefinition AssignedType { get; }
        string AssignedName { get; set; }
        bool DoOcr { get; }
        bool DoVersion { get; }
        IEnumerable<BitmapSource> Images { get; }
        IEnumerable<IScanDataType> Subtypes { get; }
    }

    /// <summary>What the caller offers the scan window and how it takes the scanned documents in.</summary>
    public interface IScanDataProvider : IDisposable
    {
        IEnumerable<IScanDataDefinition> DataDefinitions { get; }
        bool UserSuppliesInstanceNames { get; }
        bool OfferOcr { get; }
        bool OfferCreateVersion { get; }
        bool VersionReadOnly { get; }
        bool OcrReadOnly { get; }
        bool SingleDocumentOnly { get; }
        Dictionary<string, string> NamePatternElements { get; }
        bool AbortImport();
        bool GetTypedDataFromStream(IScanDataType entry);
        bool PerformImport();
        event EventHandler ImportStarted;
        event EventHandler ImportFinished;
    }

    /// <summary>Makes one document file out of scanned pages.</summary>
    public interface IPdfCreator
    {
        byte[] CreatePdf(IEnumerable<BitmapSource> images);
        string DefaultExtension { get; }
    }

    /// <summary>The scan window; its DataContext is the <see cref="ScanWindowModel"/>.</summary>
    public class ScanWindow : Window
    {
    }

    /// <summary>
    /// The scan window's model. One scan window is open at a time; here none is ever set up, as there is no scanner.
    /// </summary>
    public class ScanWindowModel : IDisposable
    {
        private static ScanWindowModel current;
        private readonly ScanWindow window;

        private ScanWindowModel(ScanWindow window)
        {
            this.window = window;
        }

        /// <summary>The loaded PDF creator; none is loaded here.</summary>
        public static IPdfCreator PdfCreator { get; private set; }

        public event EventHandler<EventArgs> ClosingComplete;

        /// <summary>Raised when the user stops the scan in the window.</summary>
        public event EventHandler ScanAborted;

        /// <summary>True when no scan window is open, so a new one may be set up.</summary>
        public static bool CanCreateModelPreview() => current == null;

        /// <summary>Brings the open scan window forward.</summary>
        public static void ShowCurrentScanWindow() => current?.window.Activate();

        /// <summary>
        /// Sets up the scan window for the provider; null when that cannot be done. Here it never can: there is no
        /// scanner.
        /// </summary>
        public static ScanWindowModel Create(ScanWindow window, IScanDataProvider provider, IParentWindow parent, string configPath, string clientLanguage, bool extendedLogging, bool modal)
        {
            return null;
        }

        /// <summary>Closes the scan window without importing what was scanned.</summary>
        public void CloseAndDiscard(string reason)
        {
            window.Close();
            Dispose();
            ClosingComplete?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (current == this)
                current = null;
        }
    }
}
