/*
 * Preview model that, during construction, loads the file at the preview URI's local path into a
 * rich-edit document server, and that disables paging.
 */
using System;
using DevExpress.XtraRichEdit;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models;

internal class DocumentPreviewModel : PreviewModelBase
{
    public DocumentPreviewModel(MelnoTec.DMS.ClientPlugin.API.IPreviewInfo info)
        : base(info)
    {
        var server = new RichEditDocumentServer();

        server.LoadDocument(info.Uri.LocalPath);

        Document = server;
    }

    public IRichEditDocumentServer Document { get; }

    public override bool CanChangePage => false;
}
