/*
 * Holds an attachment's file name together with a temporary file name.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Mail
{
    internal class ExtAttachmentInfo
    {
        public string FileName { get; set; }
        public string TmpFileName { get; set; }
    }
}
