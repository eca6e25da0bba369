using DevExpress.Pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using System.Windows;
using MelnoTec.Common.WPF;
using System.Windows.Threading;
using DataFormats = System.Windows.Forms.DataFormats;
internal sealed class PdfAttachmentProvider : FileAttachmentProviderBase
{
    /// <summary>
    /// Instances come from Create, which fills Attachments.
    /// </summary>
    public PdfAttachmentProvider()
    {
    }
    /// <summary>
    /// Returns a provider with one wrapper per file attachment in the PDF at path, or null when
    /// there are none or reading fails.
    /// </summary>
    public static PdfAttachmentProvider Create(PreviewModelBase model, string path)
    {
        try
        {
            List<IFileAttachment> list = new List<IFileAttachment>();
            // The processor is disposed before return, so the wrappers are built while the
            // document is still loaded.
            using (PdfDocumentProcessor pdfDocumentProcessor = new PdfDocumentProcessor())
            {
                pdfDocumentProcessor.LoadDocument(path);
                IEnumerable<PdfFileAttachment> fileAttachments = pdfDocumentProcessor.Document.FileAttachments;
                if (fileAttachments != null && fileAttachments.Any<PdfFileAttachment>())
                {
                    foreach (PdfFileAttachment pdfFileAttachment in fileAttachments)
                    {
                        list.Add(new PdfAttachmentWrapper(pdfFileAttachment));
                    }
                }
            }
            // The list is never null here; a PDF without attachments returns null, the same as a
            // failure.
            if (list != null && list.Any<IFileAttachment>())
            {
                return new PdfAttachmentProvider
                {
                    Attachments = list
                };
            }
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, and the method returns null.
            Logging.WriteException(e);
        }
        return null;
    }
}
