using MelnoTec.DMS.ClientPlugin.Preview;
using System.IO;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.PdfViewer;
using DevExpress.Mvvm;
using System.Windows.Controls;
using System.Windows;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.PdfViewer.Native.InkAnnotation;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.Pdf;
using MelnoTec.Common;
using System.Drawing;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Parallel-Klasse zu PdfViewerControl mit Zugriff auf Interna.
    ///
    /// In einigen Fällen sind Überschreibungen von Methoden der Basisklasse nicht oder schlecht möglich
    /// und der Zugriff müsste mit Reflection erfolgen.
    /// </summary>
    public class PdfViewerControlEx : PdfViewerControl
    {
        /// <summary>
        /// Konstruktor für PdfViewerControlEx
        /// </summary>
        public PdfViewerControlEx()
        {
        }

        /// <summary>
        /// Zugriff auf die Presenter-Ansicht
        /// </summary>
        public PdfPresenterControlEx CustomPresenter => this.DocumentPresenter as PdfPresenterControlEx;

        /// <summary>
        /// Wird aufgerufen, wenn sich das Dokument ändert
        /// </summary>
        /// <param name="oldValue">vorheriges Dokument</param>
        /// <param name="newValue">neues Dokument</param>
        protected override void OnDocumentChanged(IDocument oldValue, IDocument newValue)
        {
            // Seeking happens after the base handling and only for seekable streams; non-seekable
            // streams are read from their current position.
            base.OnDocumentChanged(oldValue, newValue);
            // Oft ist ein PDF-Dokument nicht am offset 0 im Stream und der PDFViewer kann es nicht öffnen
            if (this.DocumentSource is Stream stream && stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Wird aufgerufen, nachdem sich ein Dokument geändert hat
        /// </summary>
        protected override void OnDocumentLoaded()
        {
            base.OnDocumentLoaded();
            // Closes and unregisters any splash screen service after loading so its progress
            // indicator does not stay open.
            var serviceManager = ((ISupportServices)ActualCommandProvider).ServiceContainer;
            var splashScreenManagerService = serviceManager.GetService<ISplashScreenManagerService>();
            if (splashScreenManagerService != null)
            {
                splashScreenManagerService.Close();
                serviceManager.UnregisterService(splashScreenManagerService);
            }
        }
    }
}
