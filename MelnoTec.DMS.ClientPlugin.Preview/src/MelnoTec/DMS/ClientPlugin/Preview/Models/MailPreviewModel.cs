/*
 * Shows a mail file in a DevExpress rich-edit document server and sets up an attachment provider
 * for it. Files with a ".msg" extension are opened in Outlook via NetOffice, saved as RTF to a
 * temporary file and loaded from there, with attachments taken from Outlook. Every other file is
 * loaded directly, with header data parsed by MailMetadataModel, which also feeds the attachment
 * provider. Paging is disabled, since the document is shown as one flow.
 */
using MelnoTec.Common;
using DevExpress.Office.Services;
using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using NetOffice.OutlookApi.Enums;
using System;
using System.IO;
using System.Linq.Expressions;
using static MelnoTec.Common.Translator;
using static MelnoTec.DMS.ClientPlugin.Preview.Models.PreviewModelBase;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    internal class MailPreviewModel : PreviewModelBase
    {
        public IRichEditDocumentServer Document { get; }

        public MailMetadataModel Metadata { get; }

        public override bool CanChangePage => false;

        public MailPreviewModel(API.IPreviewInfo info)
            : base(info)
        {
            string localFile = info.Uri.LocalPath;
            RichEditDocumentServer server = new RichEditDocumentServer();
            // URIs referenced from the document resolve to an empty stream, so linked resources
            // such as remote images load as nothing.
            server.GetService<IUriStreamService>().RegisterProvider(new EmptyUriStreamProvider());
            // Registered before either branch calls LoadDocument, so both loads see it.
            EmlDocumentImporter.Register(server);

            if (string.Equals(Path.GetExtension(localFile), ".msg", StringComparison.InvariantCultureIgnoreCase))
            {
                // Load the msg in Outlook, export as rtf, convert to rtf with RichEdit
                using (var app = new NetOffice.OutlookApi.Application())
                {
                    // OpenSharedItem returns null when the file is held by another process, which
                    // is checked below.
                    var message = app.Session.OpenSharedItem(localFile) as NetOffice.OutlookApi.MailItem;
                    // when the item is null, then another process is using it.
                    if (message == null)
                    {
                        // The exception leaves the constructor, so no model is produced for a
                        // locked file.
                        throw new Exception(_("Cannot access mail file exclusively, already opened in another process"));
                    }
                    FileAttachmentProvider = OutlookAttachmentProvider.CreateFromOutlook(this, message, localFile);
                    // GetTempFileName creates an empty ".tmp" file, which SaveAs then fills with
                    // RTF.
                    var tempFile = Path.GetTempFileName();
                    message.SaveAs(tempFile, OlSaveAsType.olRTF);

                    // The format is given explicitly because the ".tmp" extension says nothing
                    // about the content.
                    server.LoadDocument(tempFile, DocumentFormat.Rtf);

                    try
                    {
                        System.IO.File.Delete(tempFile);
                    }
                    catch
                    {
                        // oh nevermind, might just not get deleted
                    }
                }
            }
            else
            {
                // Metadata stays null in the ".msg" branch, and FromFile also returns null when
                // parsing fails or the extension does not match.
                Metadata = MailMetadataModel.FromFile(localFile);
                FileAttachmentProvider = MailMetadataAttachmentProvider.CreateFromMetadata(this, Metadata);
                server.LoadDocument(localFile);
            }

            Document = server;
        }
        public sealed class EmptyUriStreamProvider : IUriStreamProvider
        {
            public Stream GetStream(string uri)
            {
                // A fresh empty stream is returned for any URI, so each request gets its own
                // stream.
                return new MemoryStream();
            }
        }
    }
}
