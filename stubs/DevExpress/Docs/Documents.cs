// Stand-in for DevExpress (Pdf, RichEdit, Spreadsheet, Office, CodeParser and their WPF viewers): the document
// types and members callers use; no document engine and no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.DocumentViewer;

namespace DevExpress.Pdf
{
    public class PdfDocumentProcessor : IDisposable
    {
        public void Dispose() { }
        public PdfDocument Document { get; set; }
        /// <summary>
        /// Nothing is read from the stream, so the document always has no pages, title or
        /// attachments, unlike the DevExpress processor, which parses the PDF.
        /// </summary>
        public void LoadDocument(Stream stream) { Document = new PdfDocument(); }
        public void LoadDocument(string fileName) { if (!File.Exists(fileName)) throw new FileNotFoundException(fileName); Document = new PdfDocument(); }
        public void CreateEmptyDocument() { Document = new PdfDocument(); }
        /// <summary>
        /// Nothing is written to the stream, and Print prints nothing; the DevExpress processor
        /// writes the PDF out and sends pages to the printer.
        /// </summary>
        public void SaveDocument(Stream stream) { }
        public void Print(PdfPrinterSettings settings) { }
        /// <summary>
        /// This always returns a 1×1 bitmap whatever the page or resolution, where DevExpress
        /// renders the page.
        /// </summary>
        public System.Drawing.Bitmap CreateBitmap(int pageNumber, PdfPageRenderingParameters parameters) => new System.Drawing.Bitmap(1, 1);
        /// <summary>
        /// This is always null, so callers never get a word; DevExpress returns the document's
        /// words one by one.
        /// </summary>
        public PdfPageWord NextWord() => null;
        public void CreateEmptyDocument(string path) { Document = new PdfDocument(); }
    }

    public class PdfDocument
    {
        public IList<PdfPage> Pages { get; } = new List<PdfPage>();
        public List<PdfFileAttachment> FileAttachments { get; } = new List<PdfFileAttachment>();
        public string Title { get; set; }
    }

    public class PdfPage
    {
        public IList<PdfCommand> Commands { get; } = new List<PdfCommand>();
        public int Rotate { get; set; }
    }

    public struct PdfPoint
    {
        public PdfPoint(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class PdfRectangle
    {
        public PdfRectangle(double left, double bottom, double right, double top) { Left = left; Bottom = bottom; Right = right; Top = top; }
        public double Left { get; }
        public double Bottom { get; }
        public double Right { get; }
        public double Top { get; }
        public double Width => Right - Left;
        public double Height => Top - Bottom;
        public PdfPoint BottomLeft => new PdfPoint(Left, Bottom);
        public PdfPoint TopRight => new PdfPoint(Right, Top);
        public PdfPoint TopLeft => new PdfPoint(Left, Top);
    }

    public class PdfOrientedRectangle
    {
        public PdfRectangle BoundingRectangle { get; set; }
        public IList<PdfOrientedRectangle> MarkupRectangles { get; set; } = new List<PdfOrientedRectangle>();
        public int PageIndex { get; set; }
        public IList<PdfPoint> Vertices => BoundingRectangle == null ? new PdfPoint[0] : new[] { BoundingRectangle.TopLeft, BoundingRectangle.TopRight, new PdfPoint(BoundingRectangle.Right, BoundingRectangle.Bottom), BoundingRectangle.BottomLeft };
    }

    public class PdfRGBColor
    {
        public PdfRGBColor(double r, double g, double b) { R = r; G = g; B = b; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
    }

    public class PdfPrinterSettings
    {
        public System.Drawing.Printing.PrinterSettings Settings { get; } = new System.Drawing.Printing.PrinterSettings();
        public int[] PageNumbers { get; set; } = new int[0];
        public PdfPrintPageOrientation PageOrientation { get; set; }
        public PdfPrintScaleMode ScaleMode { get; set; }
        public float Scale { get; set; } = 100;
        public bool PrintInGrayscale { get; set; }
        public PdfPrinterSettings() { }
        public PdfPrinterSettings(System.Drawing.Printing.PrinterSettings settings) { Settings = settings; }
    }

    public enum PdfPrintPageOrientation { Auto, Portrait, Landscape }

    public enum PdfPrintScaleMode { ActualSize, Fit, CustomScale }

    public class PdfForm : PdfXObject
    {
        public IList<PdfCommand> Commands { get; } = new List<PdfCommand>();
    }

    public class PdfImage : PdfXObject
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class PdfXObject
    {
    }

    public class PdfFileAttachment
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
    }

    public class PdfTransformationMatrix
    {
        public PdfTransformationMatrix() : this(1, 0, 0, 1, 0, 0) { }
        public PdfTransformationMatrix(double a, double b, double c, double d, double e, double f) { A = a; B = b; C = c; D = d; E = e; F = f; }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }
        public double E { get; }
        public double F { get; }
        public static PdfTransformationMatrix Multiply(PdfTransformationMatrix m1, PdfTransformationMatrix m2) => new PdfTransformationMatrix(m1.A * m2.A + m1.B * m2.C, m1.A * m2.B + m1.B * m2.D, m1.C * m2.A + m1.D * m2.C, m1.C * m2.B + m1.D * m2.D, m1.E * m2.A + m1.F * m2.C + m2.E, m1.E * m2.B + m1.F * m2.D + m2.F);
        public PdfPoint Transform(PdfPoint point) => new PdfPoint(A * point.X + C * point.Y + E, B * point.X + D * point.Y + F);
    }

    public abstract class PdfCommand
    {
    }

    public class PdfCommandGroup : PdfCommand
    {
        public IList<PdfCommand> Children { get; } = new List<PdfCommand>();
    }

    public class PdfModifyTransformationMatrixCommand : PdfCommand
    {
        public PdfTransformationMatrix Matrix { get; set; }
    }

    public class PdfPaintImageCommand : PdfCommand
    {
        public PdfImage Image { get; set; }
    }

    public class PdfPaintXObjectCommand : PdfCommand
    {
        public PdfXObject XObject { get; set; }
    }

    public class PdfSaveGraphicsStateCommand : PdfCommand
    {
    }

    public class PdfRestoreGraphicsStateCommand : PdfCommand
    {
    }

    public class PdfPageRenderingParameters
    {
        public int Resolution { get; }
        PdfPageRenderingParameters(int resolution) { Resolution = resolution; }
        public static PdfPageRenderingParameters CreateWithResolution(int dpi) => new PdfPageRenderingParameters(dpi);
    }

    public class PdfDocumentPosition
    {
        public PdfDocumentPosition(int pageNumber, PdfPoint point) { PageNumber = pageNumber; Point = point; }
        public int PageNumber { get; }
        public PdfPoint Point { get; }
    }

    public class PdfDocumentArea
    {
        public PdfDocumentArea(int pageNumber, PdfRectangle area) { PageNumber = pageNumber; Area = area; }
        public int PageNumber { get; }
        public PdfRectangle Area { get; }
    }

    public class PdfTextSelection
    {
        public IList<PdfOrientedRectangle> Highlights { get; set; } = new List<PdfOrientedRectangle>();
    }

    public interface IPdfPage
    {
        int PageNumber { get; }
        PdfDocumentArea PageArea { get; }
    }

    public class PdfPageWord
    {
        public int PageNumber { get; set; }
        public IList<PdfOrientedRectangle> Rectangles { get; set; } = new List<PdfOrientedRectangle>();
        public string Text { get; set; }
    }

    public interface IPdfDocumentSelectionResults
    {
        string Text { get; }
    }

    public class PdfDocumentSelectionResults : IPdfDocumentSelectionResults
    {
        public PdfTextSelection Selection { get; set; }
        public string Text { get; set; }
    }

    public abstract class PdfAnnotationBuilder
    {
        public abstract PdfAnnotationType AnnotationType { get; }
        public PdfTextMarkupAnnotationBuilder AsTextMarkupAnnotationBuilder() => this as PdfTextMarkupAnnotationBuilder;
    }

    public class PdfTextMarkupAnnotationBuilder : PdfAnnotationBuilder
    {
        public PdfTextMarkupAnnotationBuilder(IEnumerable<PdfOrientedRectangle> rectangles, PdfTextMarkupAnnotationType type) { Rectangles = rectangles.ToList(); Type = type; }
        public List<PdfOrientedRectangle> Rectangles { get; }
        public PdfTextMarkupAnnotationType Type { get; }
        public PdfRGBColor Color { get; set; }
        public double Opacity { get; set; } = 1;
        public PdfRectangle Rect => Rectangles.Count == 0 ? null : new PdfRectangle(Rectangles.Min(r => r.BoundingRectangle?.Left ?? 0), Rectangles.Min(r => r.BoundingRectangle?.Bottom ?? 0), Rectangles.Max(r => r.BoundingRectangle?.Right ?? 0), Rectangles.Max(r => r.BoundingRectangle?.Top ?? 0));
        public override PdfAnnotationType AnnotationType => PdfAnnotationType.TextMarkup;
        public string Author { get; set; }
        public string Contents { get; set; }
        public string Name { get; set; }
    }

    public enum PdfAnnotationType { TextMarkup }

    public enum PdfTextMarkupAnnotationType { Highlight, Underline, StrikeOut, Squiggly }
}

namespace DevExpress.Pdf.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Pdf.ContentGeneration.Commands
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.DocumentViewer
{
    public interface IDocument
    {
    }

    public abstract class DocumentViewerControl : Control
    {
    }

    public enum ZoomMode { Custom, ActualSize, FitToWidth, FitToVisible, PageLevel }

    public enum ScrollIntoViewMode { Edge, Center, TopLeft }
}

namespace DevExpress.Xpf.PdfViewer
{
    public class PdfPresenterControl : Control
    {
        protected virtual void UpdateInternal() { }
        public void Update() => UpdateInternal();
    }

    public class PdfViewerControl : DevExpress.Xpf.DocumentViewer.DocumentViewerControl
    {
        protected virtual void OnDocumentChanged(IDocument oldValue, IDocument newValue) { }
        protected virtual void OnDocumentLoaded() { }
        public object ActualCommandProvider { get; }
        public object DocumentPresenter { get; }
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register("DocumentSource", typeof(object), typeof(PdfViewerControl));
        public object DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }
        // Nothing loads a PDF here (no PDF engine): Document stays null and the commands that need one cannot run.
        public PdfViewerControl() { ZoomInCommand = new DevExpress.Mvvm.DelegateCommand(() => ZoomFactor *= 1.25, () => Document != null); ZoomOutCommand = new DevExpress.Mvvm.DelegateCommand(() => ZoomFactor /= 1.25, () => Document != null); SetZoomModeCommand = new DevExpress.Mvvm.DelegateCommand<ZoomMode>(mode => zoomMode = mode, mode => Document != null); NextPageCommand = new DevExpress.Mvvm.DelegateCommand(() => GoToPage(CurrentPageNumber + 1), () => CurrentPageNumber < PageCount); PreviousPageCommand = new DevExpress.Mvvm.DelegateCommand(() => GoToPage(CurrentPageNumber - 1), () => CurrentPageNumber > 1); ClockwiseRotateCommand = new DevExpress.Mvvm.DelegateCommand(() => rotationAngle = (rotationAngle + 90) % 360, () => Document != null); CounterClockwiseRotateCommand = new DevExpress.Mvvm.DelegateCommand(() => rotationAngle = (rotationAngle + 270) % 360, () => Document != null); CopyCommand = new DevExpress.Mvvm.DelegateCommand(() => Clipboard.SetText(Document.SelectionResults.Text), () => !string.IsNullOrEmpty(Document?.SelectionResults?.Text)); ShowFindTextCommand = new DevExpress.Mvvm.DelegateCommand(() => { }, () => Document != null); DeleteAnnotationCommand = new DevExpress.Mvvm.DelegateCommand(() => { }, () => Document != null); }
        ZoomMode zoomMode;
        int rotationAngle;
        public int CacheSize { get; set; }
        public ICommand ZoomInCommand { get; }
        public ICommand ZoomOutCommand { get; }
        public ICommand SetZoomModeCommand { get; }
        public ICommand DeleteAnnotationCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand ShowFindTextCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand ClockwiseRotateCommand { get; }
        public ICommand CounterClockwiseRotateCommand { get; }
        public double ZoomFactor { get; set; } = 1;
        public IPdfDocument Document { get; }
        public int PageCount => Document?.Pages.Count() ?? 0;
        public bool AsyncDocumentLoad { get; set; } = true;
        public int CurrentPageNumber { get; private set; }
        public event RoutedEventHandler DocumentLoaded;
        public event RoutedEventHandler CurrentPageNumberChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<AnnotationCreatingEventArgs> AnnotationCreating;
        public event EventHandler<ExceptionMessageEventArgs> ExceptionMessage;
        public event EventHandler<SelectionEndedEventArgs> SelectionEnded;
        public event EventHandler<AnnotationGotFocusEventArgs> AnnotationGotFocus;
        public event UriOpeningEventHandler UriOpening;
        public void SelectAnnotation(int pageNumber, string name) { }
        public void Select(DevExpress.Pdf.PdfDocumentArea area) { }
        public void HighlightSelectedText() { }
        public void ScrollIntoView(DevExpress.Pdf.PdfDocumentPosition position, ScrollIntoViewMode mode) { GoToPage(position.PageNumber); }
        void GoToPage(int pageNumber) { if (pageNumber < 1 || pageNumber > PageCount || pageNumber == CurrentPageNumber) return; CurrentPageNumber = pageNumber; CurrentPageNumberChanged?.Invoke(this, new RoutedEventArgs()); }
        public static readonly DependencyProperty ShowHighlightSelectedTextButtonProperty = DependencyProperty.Register("ShowHighlightSelectedTextButton", typeof(bool), typeof(PdfViewerControl), new PropertyMetadata(true));
        public bool ShowHighlightSelectedTextButton { get => (bool)GetValue(ShowHighlightSelectedTextButtonProperty); set => SetValue(ShowHighlightSelectedTextButtonProperty, value); }
        public static readonly DependencyProperty ShowSidebarButtonProperty = DependencyProperty.Register("ShowSidebarButton", typeof(bool), typeof(PdfViewerControl), new PropertyMetadata(true));
        public bool ShowSidebarButton { get => (bool)GetValue(ShowSidebarButtonProperty); set => SetValue(ShowSidebarButtonProperty, value); }
    }

    public interface IPdfDocument : IDocument
    {
        IEnumerable<DevExpress.Pdf.IPdfPage> Pages { get; }
        DevExpress.Pdf.IPdfDocumentSelectionResults SelectionResults { get; }
        bool IsLoaded { get; }
    }

    public class PdfDocumentViewModel : IPdfDocument
    {
        public IEnumerable<DevExpress.Pdf.IPdfPage> Pages { get; set; } = new List<DevExpress.Pdf.IPdfPage>();
        public DevExpress.Pdf.IPdfDocumentSelectionResults SelectionResults { get; set; }
        public bool IsLoaded { get; set; }
        public PdfDocumentController DocumentController { get; } = new PdfDocumentController();
    }

    public class PdfDocumentController
    {
        public IList<PdfPageController> Pages { get; } = new List<PdfPageController>();
    }

    public class PdfPageController
    {
        // Annotations are not drawn or saved by the stand-in; the builder is dropped.
        public void AddTextMarkupAnnotation(DevExpress.Pdf.PdfTextMarkupAnnotationBuilder builder) { }
    }

    public class PdfPageViewModel
    {
        public DevExpress.Pdf.PdfPage Page { get; set; }
    }

    public class UriOpeningEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public Uri Uri { get; set; }
    }

    public delegate void UriOpeningEventHandler(DependencyObject d, UriOpeningEventArgs e);

    public class DocumentClosingEventArgs : EventArgs
    {
        public MessageBoxResult? SaveDialogResult { get; set; }
    }

    public class AnnotationCreatingEventArgs : EventArgs
    {
        public AnnotationCreatingEventArgs(DevExpress.Pdf.PdfAnnotationBuilder builder) { Builder = builder; }
        public DevExpress.Pdf.PdfAnnotationBuilder Builder { get; }
    }

    public class ExceptionMessageEventArgs : EventArgs
    {
        public ExceptionMessageEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public ExceptionMessageAction MessageAction { get; set; }
    }

    public enum ExceptionMessageAction { ShowMessage, Cancel }

    public class SelectionEndedEventArgs : EventArgs
    {
        public SelectionEndedEventArgs(DevExpress.Pdf.PdfDocumentPosition documentPosition) { DocumentPosition = documentPosition; }
        public DevExpress.Pdf.PdfDocumentPosition DocumentPosition { get; }
    }

    public class AnnotationGotFocusEventArgs : EventArgs
    {
        public AnnotationGotFocusEventArgs(PdfAnnotationInfo annotation) { Annotation = annotation; }
        public PdfAnnotationInfo Annotation { get; }
    }

    public class PdfAnnotationInfo
    {
        public PdfAnnotationInfo(int pageNumber, DevExpress.Pdf.PdfRectangle bounds) { PageNumber = pageNumber; Bounds = bounds; }
        public int PageNumber { get; }
        public DevExpress.Pdf.PdfRectangle Bounds { get; }
    }
}

namespace DevExpress.Xpf.PdfViewer.Native.InkAnnotation
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Office
{
    public enum DocumentUnit { Document, Inch, Millimeter, Centimeter, Point }

    public class FileDialogFilter
    {
        public FileDialogFilter(string description, string extensions) { Description = description; Extensions = extensions; }
        public string Description { get; }
        public string Extensions { get; }
    }
}

namespace DevExpress.Office.Utils
{
    public static class Units
    {
        public static int DocumentsToPixels(int value, float dpi) => (int)Math.Round(value * dpi / 300f);
        public static float PointsToDocumentsF(float value) => value * 300f / 72f;
        public static float PixelsToDocuments(float value, float dpi) => value * 300f / dpi;
        public static double PixelsToDocuments(double value, float dpi) => value * 300.0 / dpi;
    }

    public class OfficeImage
    {
        public OfficeImageFormat RawFormat { get; set; }
        /// <summary>
        /// The format is ignored and the bytes are always empty; DevExpress returns the image
        /// encoded in the requested format.
        /// </summary>
        public byte[] GetImageBytes(OfficeImageFormat format) => imageBytes;
        byte[] imageBytes = new byte[0];
        public static string GetContentType(OfficeImageFormat format) { switch (format) { case OfficeImageFormat.Png: return "image/png"; case OfficeImageFormat.Jpeg: return "image/jpeg"; case OfficeImageFormat.Gif: return "image/gif"; case OfficeImageFormat.Bmp: return "image/bmp"; case OfficeImageFormat.Tiff: return "image/tiff"; case OfficeImageFormat.Emf: return "image/x-emf"; case OfficeImageFormat.Wmf: return "image/x-wmf"; case OfficeImageFormat.Icon: return "image/x-icon"; default: return "application/octet-stream"; } }
    }

    public enum OfficeImageFormat { None, Png, Jpeg, Gif, Bmp, Tiff, Emf, Wmf, Icon, Exif, MemoryBmp }
}

namespace DevExpress.Office.Services
{
    public interface IUriStreamService
    {
        void RegisterProvider(IUriStreamProvider provider);
    }

    public interface IUriStreamProvider
    {
        System.IO.Stream GetStream(string uri);
    }

    public interface IUriProvider
    {
    }
}

namespace DevExpress.Office.Internal
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Office.Import
{
    public interface IImporterOptions
    {
    }

    public interface IImporter<TFormat, TResult>
    {
    }
}

namespace DevExpress.XtraRichEdit
{
    public class BeforeExportEventArgs : EventArgs
    {
        public object Options { get; set; }
    }

    public enum RichEditViewType { Simple, Draft, PrintLayout }

    public struct DocumentFormat
    {
        public DocumentFormat(int value) { Value = value; }
        public int Value { get; }
        public static readonly DocumentFormat Undefined = new DocumentFormat(0), PlainText = new DocumentFormat(1), Rtf = new DocumentFormat(2), Html = new DocumentFormat(3), OpenXml = new DocumentFormat(4), Mht = new DocumentFormat(5), WordML = new DocumentFormat(6), OpenDocument = new DocumentFormat(7), Doc = new DocumentFormat(9);
        public override bool Equals(object obj) => obj is DocumentFormat other && other.Value == Value;
        public override int GetHashCode() => Value;
        public static bool operator ==(DocumentFormat a, DocumentFormat b) => a.Value == b.Value;
        public static bool operator !=(DocumentFormat a, DocumentFormat b) => a.Value != b.Value;
    }

    public interface IRichEditDocumentServer
    {
        DevExpress.XtraRichEdit.API.Native.Document Document { get; }
    }

    public class RichEditDocumentServer : IRichEditDocumentServer, IDisposable, IServiceProvider
    {
        /// <summary>
        /// This is always null in this stub, while the DevExpress server returns its registered
        /// services.
        /// </summary>
        public object GetService(Type serviceType) => null;
        public void Dispose() { }
        public T GetService<T>() where T : class => null;
        /// <summary>
        /// The stream is always read as UTF-8 text, whatever the format; DevExpress imports RTF,
        /// HTML, DOCX and the other formats with their formatting.
        /// </summary>
        public void LoadDocument(Stream stream, DocumentFormat format) { using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, true)) Document.Text = reader.ReadToEnd(); }
        /// <summary>
        /// This writes only the plain text as UTF-8, whatever the format asked for.
        /// </summary>
        public void SaveDocument(Stream stream, DocumentFormat format) { var bytes = System.Text.Encoding.UTF8.GetBytes(Document.Text); stream.Write(bytes, 0, bytes.Length); }
        public DevExpress.XtraRichEdit.API.Native.Document Document { get; } = new DevExpress.XtraRichEdit.API.Native.Document();
        public void CreateNewDocument() { Document.Text = string.Empty; }
        public void LoadDocument(string fileName) => LoadDocument(fileName, DocumentFormat.PlainText);
        public void LoadDocument(string fileName, DocumentFormat format) { using (var stream = File.OpenRead(fileName)) LoadDocument(stream, format); }
    }

    public enum RichEditRulerVisibility { Auto, Visible, Hidden }

    public class DocumentHelper
    {
        public static int GetParagraphStart(DevExpress.XtraRichEdit.API.Native.Paragraph paragraph) => paragraph.Range.Start.ToInt();
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public class SyntaxHighlightToken
    {
        public SyntaxHighlightToken(int start, int length, SyntaxHighlightProperties properties) { Start = start; Length = length; Properties = properties; }
        public int Start { get; }
        public int Length { get; }
        public SyntaxHighlightProperties Properties { get; }
    }

    public class SyntaxHighlightProperties
    {
        public System.Drawing.Color? ForeColor { get; set; }
        public System.Drawing.Color? BackColor { get; set; }
    }

    public class MhtDocumentImporterOptions : DevExpress.Office.Import.IImporterOptions
    {
        protected virtual DocumentFormat Format => DocumentFormat.Mht;
        public string SourceUri { get; set; }
    }
}

namespace DevExpress.XtraRichEdit.Services
{
    public interface ISyntaxHighlightService
    {
        void Execute();
        void ForceExecute();
    }
}

namespace DevExpress.XtraRichEdit.Commands
{
    public class ScrollHorizontallyByPhysicalOffsetCommand : RichEditCommand
    {
        public ScrollHorizontallyByPhysicalOffsetCommand(DevExpress.Xpf.RichEdit.RichEditControl control) { Control = control; }
        public DevExpress.Xpf.RichEdit.RichEditControl Control { get; }
        public int PhysicalOffset { get; set; }
    }

    public abstract class RichEditCommand
    {
        public virtual void Execute() { }
        public RichEditCommand() { }
        public RichEditCommand(object control) { Control = control; }
        public object Control { get; }
        public virtual bool CanExecute() => Control != null;
    }

    public class NextPageCommand : RichEditCommand
    {
        public NextPageCommand(object control) : base(control) { }
    }

    public class PreviousPageCommand : RichEditCommand
    {
        public PreviousPageCommand(object control) : base(control) { }
    }

    public class StartOfDocumentCommand : RichEditCommand
    {
        public StartOfDocumentCommand(object control) : base(control) { }
    }

    public enum RichEditCommandId { None, CopySelection }
}

namespace DevExpress.XtraRichEdit.Export
{
    public class HtmlDocumentExporterOptions
    {
        public System.Text.Encoding Encoding { get; set; }
    }
}

namespace DevExpress.XtraRichEdit.Import
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraRichEdit.Internal
{
    public enum RefreshAction { AllDocument, Zoom, Selection, Transforms }

    public interface IDocumentImportManagerService
    {
        void RegisterImporter(object importer);
    }
}

namespace DevExpress.XtraRichEdit.Layout
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraRichEdit.Model
{
    public class DocumentModel
    {
        public DocumentModelInternalApi InternalAPI { get; } = new DocumentModelInternalApi();
    }

    public class DocumentModelInternalApi
    {
        /// <summary>
        /// The stream and options are ignored, so no MHT content is loaded.
        /// </summary>
        public void LoadDocumentMhtContent(Stream stream, DevExpress.Office.Import.IImporterOptions options) { }
    }

    public interface IDocumentModel
    {
    }
}

namespace DevExpress.XtraRichEdit.Model.History
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.RichEdit
{
    public class PopupMenuShowingEventArgs : RoutedEventArgs
    {
        public DevExpress.Xpf.Bars.PopupMenu Menu { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class RichEditControl : Control
    {
        public event EventHandler<DevExpress.XtraRichEdit.BeforeExportEventArgs> BeforeExport;
        public DevExpress.XtraRichEdit.API.Native.Document Document { get; } = new DevExpress.XtraRichEdit.API.Native.Document();
        protected virtual void RefreshView(DevExpress.XtraRichEdit.Internal.RefreshAction refreshAction) { }
        public event EventHandler SelectionChanged;
        /// <summary>
        /// This always gives null, even for a service stored by ReplaceService; DevExpress returns
        /// the replaced or built-in service.
        /// </summary>
        public T GetService<T>() where T : class => null;
        public void CreateNewDocument(bool raiseDocumentClosing = true) { Document.Text = string.Empty; }
        /// <summary>
        /// These are fixed at 96, where the DevExpress control reports the actual display
        /// resolution.
        /// </summary>
        public float DpiX { get; } = 96;
        public float DpiY { get; } = 96;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public RichEditView ActiveView { get; } = new RichEditView();
        public event EventHandler ActiveViewChanged;
        public DevExpress.XtraRichEdit.RichEditViewType ActiveViewType { get; set; }
        public System.Windows.Controls.Primitives.ScrollBar HorizontalScrollBar { get; }
        public Visibility HorizontalScrollBarVisibility { get; set; }
        /// <summary>
        /// Setting this strips the tags and keeps only the text, where DevExpress imports the HTML
        /// with its formatting.
        /// </summary>
        public string HtmlText { get => Document.GetHtmlText(Document.Range, null); set => Document.Text = System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "<[^>]*>", string.Empty); }
        public event EventHandler InitializeDocument;
        public RichEditControlOptions Options { get; } = new RichEditControlOptions();
        public void ReplaceService<T>(T service) where T : class { services[typeof(T)] = service; }
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        public string Text { get => Document.Text; set => Document.Text = value; }
        public RichEditViews Views { get; } = new RichEditViews();
        // No layout is made here: updates are not batched and no point maps to a document position.
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public bool ShowCaretInReadOnly { get; set; }
        public event EventHandler UpdateUI;
        /// <summary>
        /// This is always null, where DevExpress maps a point over the text to a document position.
        /// </summary>
        public DevExpress.XtraRichEdit.API.Native.DocumentPosition GetPositionFromPoint(System.Drawing.PointF point) => null;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public void LoadDocument(Stream stream, DevExpress.XtraRichEdit.DocumentFormat format, bool leaveOpen) { using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, leaveOpen)) Document.Text = reader.ReadToEnd(); }
    }

    public class RichEditUICommand
    {
        public static ICommand ViewZoomIn { get; } = new DevExpress.Mvvm.DelegateCommand<object>(_ => { });
        public static ICommand ViewZoomOut { get; } = new DevExpress.Mvvm.DelegateCommand<object>(_ => { });
        public DevExpress.XtraRichEdit.Commands.RichEditCommandId CommandId { get; set; }
    }

    public class RichEditViews
    {
        public RichEditView DraftView { get; set; } = new RichEditView();
        public RichEditView SimpleView { get; set; } = new RichEditView();
        public RichEditView PrintLayoutView { get; set; } = new RichEditView();
    }

    public class DocumentSaveOptions
    {
        public string CurrentFileName { get; set; } = string.Empty;
    }

    public class RichEditView
    {
        public System.Drawing.Color BackColor { get; set; } = System.Drawing.Color.White;
        public float ZoomFactor { get; set; } = 1;
        public DevExpress.Portable.PortablePadding Padding { get; set; }
        public int PageCount { get; set; } = 1;
        public event EventHandler PageCountChanged;
        public int CurrentPageIndex { get; set; }
    }

    public class RichEditControlOptions
    {
        public RulerOptions HorizontalRuler { get; } = new RulerOptions();
        public RulerOptions VerticalRuler { get; } = new RulerOptions();
        public DocumentSaveOptions DocumentSaveOptions { get; } = new DocumentSaveOptions();
    }

    public class RulerOptions
    {
        public DevExpress.XtraRichEdit.RichEditRulerVisibility Visibility { get; set; }
    }
}

namespace DevExpress.Spreadsheet
{
    public class DefinedName
    {
        public string Name { get; set; }
        public string RefersTo { get; set; }
        public DevExpress.Spreadsheet.Formulas.ParsedExpression ParsedExpression { get; set; }
    }

    public class Worksheet
    {
        public string Name { get; set; }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet ActiveWorksheet { get; set; }
        public Worksheet this[string name] => this.FirstOrDefault(w => w.Name == name);
    }

    public class Workbook : IDisposable
    {
        public void Dispose() { }
        /// <summary>
        /// The file is ignored, so the workbook keeps its current sheets and names; DevExpress
        /// loads the file's contents.
        /// </summary>
        public void LoadDocument(string fileName) { }
        public List<DefinedName> DefinedNames { get; } = new List<DefinedName>();
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
        public void CreateNewDocument() { DefinedNames.Clear(); Worksheets.Clear(); Worksheets.Add(new Worksheet { Name = "Sheet1" }); }
        public void Append(Workbook other) { if (other != null) Worksheets.AddRange(other.Worksheets); }
    }

    public class DefinedNameConflictResolvingEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public bool UseExistingName { get; set; }
    }
}

namespace DevExpress.Spreadsheet.Formulas
{
    public class ParsedExpression
    {
    }
}

namespace DevExpress.Spreadsheet.Model
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraSpreadsheet.Layout
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Spreadsheet
{
    public class SpreadsheetControl : Control
    {
        public event EventHandler ActiveSheetChanged;
        public SpreadsheetView ActiveView { get; } = new SpreadsheetView();
        public event EventHandler<DevExpress.Spreadsheet.DefinedNameConflictResolvingEventArgs> DefinedNameConflictResolving;
        public DevExpress.Spreadsheet.Workbook Document { get; } = new DevExpress.Spreadsheet.Workbook();
        public SpreadsheetOptions Options { get; } = new SpreadsheetOptions();
    }

    public class SpreadsheetUICommand
    {
        public static ICommand ViewZoomIn { get; } = new DevExpress.Mvvm.DelegateCommand<object>(_ => { });
        public static ICommand ViewZoomOut { get; } = new DevExpress.Mvvm.DelegateCommand<object>(_ => { });
    }

    public class SpreadsheetView
    {
        public float ZoomFactor { get; set; } = 1;
    }

    public class SpreadsheetOptions
    {
        public SpreadsheetCopyOptions Copy { get; } = new SpreadsheetCopyOptions();
    }

    public class SpreadsheetCopyOptions
    {
        public bool KeepSourceThemeColors { get; set; }
    }
}

namespace DevExpress.CodeParser
{
    public class MethodReferenceExpression : LanguageElement
    {
        public object Parent { get; set; }
        public object Qualifier { get; set; }
        public int StartLine { get; set; }
    }

    public class SourceStringReader
    {
        public SourceStringReader(string source) { Source = source; }
        public string Source { get; }
    }

    public abstract class LanguageElement
    {
        public LanguageElement NextSibling { get; set; }
        public string Name { get; set; }
        public LanguageElement FirstChild { get; set; }
    }

    public interface IElement
    {
        IEnumerable Children { get; }
        string Name { get; }
    }

    public interface IMethodCallStatement
    {
        IList Arguments { get; }
    }

    public class Method : LanguageElement
    {
        public int ParameterCount { get; set; }
        public IEnumerable AllStatements { get; } = new List<object>();
    }

    public class PrimitiveExpression : LanguageElement
    {
        public PrimitiveType PrimitiveType { get; set; }
        public object PrimitiveValue { get; set; }
    }

    public enum PrimitiveType { Undefined, String, Char, Boolean, Int32, Int64, Double, Decimal, Single, Null }

    public class Token
    {
        public SourceRange Range { get; set; }
        public string Value { get; set; }
    }

    public class SourceRange
    {
        public SourcePoint Start { get; set; }
        public SourcePoint End { get; set; }
    }

    public struct SourcePoint
    {
        public SourcePoint(int line, int offset) { Line = line; Offset = offset; }
        public int Line { get; }
        public int Offset { get; }
    }

    public class PlainTokenCategoryHelper : ITokenCategoryHelper
    {
        /// <summary>
        /// This always returns an empty collection, so no text is ever highlighted; DevExpress
        /// splits the text into categorized tokens.
        /// </summary>
        public TokenCollection GetTokens(string text) => new TokenCollection();
    }

    public class CategorizedToken : Token
    {
        public TokenCategory Category { get; set; }
    }

    public class TokenCollection : List<Token>
    {
    }

    public enum TokenCategory { Unknown, Text, Keyword, Operator, PreprocessorKeyword, String, Number, Comment, XmlComment, Identifier, CssComment, CssKeyword, CssPropertyName, CssPropertyValue, CssSelector, CssStringValue, HtmlAttributeName, HtmlAttributeValue, HtmlComment, HtmlEntity, HtmlOperator, HtmlServerSideScript, HtmlString, HtmlTagDelimiter, HtmlElementName }

    public interface ITokenCategoryHelper
    {
        TokenCollection GetTokens(string text);
    }

    public static class TokenCategoryHelperFactory
    {
        /// <summary>
        /// The language is ignored, and every language gets the same helper that yields no tokens.
        /// </summary>
        public static ITokenCategoryHelper CreateHelper(ParserLanguageID language) => new PlainTokenCategoryHelper();
    }

    public enum ParserLanguageID { None, CSharp, Basic, JavaScript, Html, Xml, Css, JSON }

    public static class ParserLanguage
    {
        public static ParserLanguageID FromFileExtension(string extension) { switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant()) { case "cs": return ParserLanguageID.CSharp; case "vb": return ParserLanguageID.Basic; case "js": return ParserLanguageID.JavaScript; case "htm": case "html": return ParserLanguageID.Html; case "xml": case "xaml": return ParserLanguageID.Xml; case "css": return ParserLanguageID.Css; case "json": return ParserLanguageID.JSON; default: return ParserLanguageID.None; } }
    }
}

namespace DevExpress.CodeParser.JavaScript
{
    public class JavaScriptParser
    {
        public LanguageElement Parse(SourceStringReader reader) => JavaScriptMethodScanner.Parse(reader);
    }
}
