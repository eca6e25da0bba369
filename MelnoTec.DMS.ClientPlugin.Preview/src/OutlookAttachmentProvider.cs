/*
 * Builds an attachment provider from an Outlook mail item by wrapping each of its attachments in
 * an OutlookFileAttachment that is given the temp folder path. It returns null for a null item, an
 * item without attachments, or any exception, which is logged. A provider is returned only when it
 * has at least one attachment.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using NetOffice.OutlookApi;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class OutlookAttachmentProvider : FileAttachmentProviderBase
{
    public OutlookAttachmentProvider() { }


    public static OutlookAttachmentProvider CreateFromOutlook(PreviewModelBase previewModel, MailItem mailItem, string tempFolderPath)
    {
        try
        {
            List<IFileAttachment> FileAttachments = new List<IFileAttachment>();

            if (mailItem != null)
            {
                if (mailItem.Attachments?.Any() == true)
                {
                    foreach (var att in mailItem.Attachments)
                    {
                        // Every wrapper receives the same temp folder path.
                        FileAttachments.Add(new OutlookFileAttachment(att, tempFolderPath));
                    }
                }
            }
            if (FileAttachments != null && FileAttachments.Any())
            {
                var attachProvider = new OutlookAttachmentProvider();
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
