using NetOffice.OutlookApi;

/// <summary>
/// An attachment of a mail opened in Outlook (.msg); Outlook writes it out.
/// </summary>
internal sealed class OutlookFileAttachment : AttachmentBase
{
    private readonly Attachment _attachment;

    /// <param name="attachment">the attachment</param>
    /// <param name="mailFilePath">the mail file it stands in (Outlook saves the attachment from there)</param>
    public OutlookFileAttachment(Attachment attachment, string mailFilePath) : base(attachment.FileName)
    {
        _attachment = attachment;
    }

    public override void CopyToPath(string path)
    {
        _attachment.SaveAsFile(path);
    }
}
