/*
 * View model for a mail compose window. Send exports the rich edit document to HTML with this
 * object as the URI provider, so CreateImageUri turns each embedded image into an in-memory
 * attachment with a cid: link. Send then runs SendModel.DoSend on a worker task behind a wait
 * window and closes the window on success. CreateHtmlView and Export read HtmlText and
 * Attachments, so they depend on Send having filled them first. Four validation attribute
 * instances decide through CanSend whether sending is enabled.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using DevExpress.Office.Utils;
using DevExpress.Office.Services;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit.Export;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System.Linq;
using MelnoTec.SME.GUI;
using System;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mail
{
    class MailMessageViewModel : ViewModelBase, IUriProvider
    {
        #region IUriProvider implementation

        /// <summary>
        /// Numbers the content ids, giving word0b, word1b and so on. The counter is never reset,
        /// not even when Send clears Attachments, so ids keep rising across exports.
        /// </summary>
        private int imageId;
        // Create Uri to stylesheet (external .css-file). 
        // Parameter "rootUri" is root uri for HTML page, in which external CSS-file will be located.
        // Will be not used in our HTML. Used only for web HTML pages.
        public string CreateCssUri(string rootUri, string styleText, string relativeUri)
        {
            return string.Empty;
        }

        // Create Uri to image (eg. by CID schema). Parameter "rootUri" is root URI too.
        public string CreateImageUri(string rootUri, OfficeImage image, string relativeUri)
        {
            // Each call stores the image as an attachment; CreateHtmlView later links them all.
            var contentId = string.Format("word{0}b", imageId);
            imageId++;

            // One adjusted format feeds both the image bytes and the MIME type, so the two agree.
            var actualFormat = GetActualImageFormat(image.RawFormat);

            // The stream is not disposed here; CreateHtmlView later hands it to a LinkedResource.
            var stream = new MemoryStream(image.GetImageBytes(actualFormat));
            var mimeType = OfficeImage.GetContentType(actualFormat);
            var info = new AttachementInfo(stream, mimeType, contentId);
            Attachments.Add(info);

            // The cid: link carries the same id that CreateHtmlView sets as ContentId, which ties
            // each HTML image to its attachment.
            return "cid:" + contentId;
        }

        #endregion

        #region Constractor

        /// <summary>
        /// Cc and Bcc stay null, and their validators accept blank values, so a new model can send
        /// as soon as From and To are valid.
        /// </summary>
        public MailMessageViewModel()
        {
            Attachments = new List<AttachementInfo>();
            // Create default property values
            From = string.Empty;
            To = string.Empty;
            Subject = string.Empty;

            // CanExecute ignores the control argument and only asks CanSend.
            SendMessageCommand = new DelegateCommand<DevExpress.Xpf.RichEdit.RichEditControl>(Send, (r) => CanSend());
        }

        /// <summary>
        /// From needs exactly one address and To one or more; Cc and Bcc accept a blank value or a
        /// list.
        /// </summary>
        EmailAddressValidationAttribute m_fromAttribute = new EmailAddressValidationAttribute(false);
        EmailAddressValidationAttribute m_toAttribute = new EmailAddressValidationAttribute(true);
        EmailAddressValidationAttribute m_ccAttribute = new EmailAddressValidationAttribute(true, true);
        EmailAddressValidationAttribute m_bccAttribute = new EmailAddressValidationAttribute(true, true);
        #endregion

        #region Properties

        #region ValidatableProperties

        [EmailAddressValidation(false)]
        public virtual string From { get; set; }

        [EmailAddressValidation(true)]
        public virtual string To { get; set; }

        [EmailAddressValidation(true, false)]
        public virtual string Cc { get; set; }

        [EmailAddressValidation(true, false)]
        public virtual string Bcc { get; set; }

        #endregion

        public virtual string Subject { get; set; }

        public virtual string HtmlText { get; set; }

        // This is the place where attachment are to be kept when MailMessageViewModel is send to open in email popup window
        private List<AttachementInfo> Attachments { get; set; }

        // This collection is used when the input from other interfaces (Other interfaces may be Entity View, Document View etc.)
        public List<MelnoTec.DMS.ClientPlugin.ERP.Mail.ExtAttachmentInfo> ExtAttachments { get; set; }

        /// <summary>
        /// Only ExtAttachments count, not the collected inline images; a null list gives false.
        /// </summary>
        public bool HasAttachments
        {
            get
            {
                var otherAttachments = ExtAttachments;
                if (otherAttachments == null)
                {
                    return false;
                }
                return otherAttachments.Any();
            }
        }

        private ICurrentWindowService CurrentWindowService
        {
            get
            {
                return this.GetService<ICurrentWindowService>();
            }
        }

        private ISMEHelperService HelperService
        {
            get
            {
                return this.GetService<ISMEHelperService>();
            }
        }

        #endregion

        #region Commands

        public DelegateCommand<RichEditControl> SendMessageCommand { get; private set; }

        /// <summary>
        /// The order of these steps matters. The handler is attached so that the HTML export uses
        /// UTF-8. Attachments is cleared so that only this export's images remain. GetHtmlText then
        /// calls CreateImageUri for each image, and the handler is removed afterwards. m_closed is
        /// set before sending, so AskForClose no longer asks even if sending fails.
        /// </summary>
        private void Send(DevExpress.Xpf.RichEdit.RichEditControl control)
        {
            control.BeforeExport += OnBeforeExport;
            Attachments.Clear();

            HtmlText = control.Document.GetHtmlText(control.Document.Range, this);

            control.BeforeExport -= OnBeforeExport;
            m_closed = true;

            var sendModelValue = false;

            try
            {
                var mytask = Task.Run(() =>
                {
                    sendModelValue = SendModel.DoSend(this);
                });

                WaitWindow.Show(_("Nachricht wird gesendet..."), mytask, HelperService);
            }
            catch (Exception exc)
            {
                MelnoTec.Common.Logging.WriteException(exc);
                HelperService.ShowMessage(exc.Message, _("Fehler beim Senden"), MessageButton.OK, MessageIcon.Error);
            }


            // The window closes only if sendModelValue is true when WaitWindow.Show returns.
            if (sendModelValue)
            {
                CurrentWindowService.Close();
            }
        }

        public EntityMailDocumentPropertyModel SendModel { get; set; }

        public bool CanSend()
        {

            bool fromValid = m_fromAttribute.IsValid(From);
            bool toValid = m_toAttribute.IsValid(To);
            bool ccValid = m_ccAttribute.IsValid(Cc);
            bool bccValid = m_bccAttribute.IsValid(Bcc);

            return fromValid && toValid && ccValid && bccValid;
        }

        #endregion

        #region Party_private

        /// <summary>
        /// Exif and MemoryBmp images become PNG; every other format passes through unchanged.
        /// </summary>
        private OfficeImageFormat GetActualImageFormat(OfficeImageFormat _officeImageFormat)
        {
            return (_officeImageFormat == OfficeImageFormat.Exif) || (_officeImageFormat == OfficeImageFormat.MemoryBmp) ? OfficeImageFormat.Png : _officeImageFormat;
        }

        private void OnBeforeExport(object sender, DevExpress.XtraRichEdit.BeforeExportEventArgs e)
        {
            // Only HTML export options are changed; other formats are left alone.
            if (e.Options is HtmlDocumentExporterOptions exportOptions)
            {
                exportOptions.Encoding = System.Text.Encoding.UTF8;
            }
        }
        #endregion

        #region Party_Public

        /// <summary>
        /// Returns true without asking once Send has started. Otherwise it asks whether to discard
        /// the message, with No preselected, and returns true only for Yes.
        /// </summary>
        public bool AskForClose()
        {
            return m_closed || (HelperService.ShowMessage(
                    _("Möchten Sie die Änderungen der Nachricht verwerfen?"),
                    _("Nachricht schließen"),
                    MessageButton.YesNo,
                    MessageIcon.Warning,
                    MessageResult.No) == MessageResult.Yes);
        }

        /// <summary>
        /// Can be used by other classes to initiate export of 
        /// this MailMessageViewModel object to any other a specific 
        /// System.Net.Mail.MailMessage type object.
        /// </summary>
        public virtual void Export(MailMessage message)
        {
            // Create html alternative view
            AlternateView htmlView = CreateHtmlView();
            // Add view to specified message
            message.AlternateViews.Add(htmlView);
            // Specify that this message body is html
            message.IsBodyHtml = true;
        }

        #endregion
        /// <summary>
        /// Builds a UTF-8 text/html view and links each collected image under its content id. The
        /// streams are passed on as they are.
        /// </summary>
        protected internal virtual AlternateView CreateHtmlView()
        {
            AlternateView view = AlternateView.CreateAlternateViewFromString(HtmlText, Encoding.UTF8, System.Net.Mime.MediaTypeNames.Text.Html);

            int attachmentsCount = Attachments.Count;
            for (int i = 0; i < attachmentsCount; i++)
            {
                var item = Attachments[i];

                var resource = new LinkedResource(item.Stream, item.MimeType)
                {
                    ContentId = item.ContentId
                };
                view.LinkedResources.Add(resource);
            }

            return view;
        }

        public bool DoSend { get; private set; }

        /// <summary>
        /// Set only by Send, never reset, and read by AskForClose.
        /// </summary>
        private bool m_closed = false;
    }
}
