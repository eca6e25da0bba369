/*
 * Adapts a MailAttachment to AttachmentBase by passing its name to the base and writing its
 * content to a path when asked.
 */
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using Timers = System.Timers;
internal sealed class PreviewMailAttachment : AttachmentBase
{
    private readonly MailAttachment attachment;
    public PreviewMailAttachment(MailAttachment attachment) : base(attachment.Name)
    {
        this.attachment = attachment;
    }
    private MailAttachment GetAttachment()
    {
        return attachment;
    }
    /// <summary>
    /// Writing is left to the wrapped attachment's WriteTo.
    /// </summary>
    public override void CopyToPath(string path)
    {
        GetAttachment().WriteTo(path);
    }
}
