/*
 * Opens a PDF file as a stream for the PDF viewer and builds page-action and attachment providers
 * for it; Dispose closes the stream.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.PdfViewer;
using DevExpress.XtraPrinting;
using System;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    internal class PdfPreviewModel : PreviewModelBase
    {
        public PdfPreviewModel(API.IPreviewInfo info) 
            : base(info)
        {
            var filename = info.Uri?.LocalPath;

            DocumentSource = string.IsNullOrEmpty(filename)
                ? null
                : new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);

            // Providers are created even when the filename is null or empty, in which case
            // DocumentSource stays null.
            FilePageActionProvider = PreviewFileActions.Create(this, filename, info?.FileName);

            FileAttachmentProvider = PdfAttachmentProvider.Create(this, filename);
        }

        public FileStream DocumentSource { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Closing happens after the base call and outside its guard; the null-conditional and
            // the reset to null make repeated Dispose calls harmless.
            DocumentSource?.Close();
            DocumentSource = null;
        }
    }
}
