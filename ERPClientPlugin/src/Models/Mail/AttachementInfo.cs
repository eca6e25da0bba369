/*
 * Read-only holder for one inline mail attachment: its data stream, its MIME type and the content
 * id that the HTML refers to through a cid: link. The stream reference is kept as given; it is not
 * copied or disposed here.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mail
{
    public class AttachementInfo
    {
        private System.IO.Stream stream;
        private string mimeType;
        private string contentId;

        public AttachementInfo(System.IO.Stream stream, string mimeType, string contentId)
        {
            this.stream = stream;
            this.mimeType = mimeType;
            this.contentId = contentId;
        }

        public System.IO.Stream Stream
        {
            get { return stream; }
        }

        public string MimeType
        {
            get { return mimeType; }
        }

        public string ContentId
        {
            get { return contentId; }
        }
    }
}
