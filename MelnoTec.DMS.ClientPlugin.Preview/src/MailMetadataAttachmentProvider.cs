/*
 * Builds an attachment provider from mail metadata by wrapping each metadata attachment in a
 * PreviewMailAttachment. It returns null when the metadata is null, has no attachments, or an
 * exception occurs, which is logged. A caller therefore gets a provider only when it holds at
 * least one attachment.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class MailMetadataAttachmentProvider : FileAttachmentProviderBase
{
    public MailMetadataAttachmentProvider() { }

    public static MailMetadataAttachmentProvider CreateFromMetadata(PreviewModelBase previewModel, MailMetadataModel mailMetadata)
    {
        try
        {
            List<IFileAttachment> FileAttachments = new List<IFileAttachment>();

            if (mailMetadata != null)
            {
                if (mailMetadata.Attachments?.Any() == true)
                {
                    foreach (var att in mailMetadata.Attachments)
                    {
                        FileAttachments.Add(new PreviewMailAttachment(att));
                    }
                }
            }
            // The provider is created only after the list is complete and non-empty.
            if(FileAttachments != null && FileAttachments.Any())
            {
                var attachProvider = new MailMetadataAttachmentProvider();
                attachProvider.Attachments = FileAttachments;
                return attachProvider;
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
        return null;
    }
}
