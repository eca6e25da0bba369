/*
 * Builds a display model of a mail's sender, recipients, date, subject and attachments, either by
 * parsing a MIME file on disk with MimeKit (FromFile) or by reading an Outlook MailItem through
 * NetOffice (FromMail). Both factories fill the same bindable properties, and each collection
 * setter also raises change notification for its matching Has* flag so the view can hide empty
 * sections. In every non-empty address or attachment list, the final entry gets IsLast set. Each
 * attachment carries a WriteTo delegate that saves its content to a given path later, on demand.
 * Any failure is logged and the factory returns null instead of a partial model.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Preview.Properties;
using DevExpress.Mvvm;
using MimeKit;
using MimeKit.Tnef;
using NetOffice.OutlookApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using static MelnoTec.Common.Translator;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    internal class MailMetadataModel: ViewModelBase
    {
        public ObservableCollection<MailAddress> From
        {
            get => GetProperty(() => From);
            set
            {
                // SetProperty returns true only when the stored value actually changed, so the
                // dependent Has* notification is raised only then; the same pattern repeats for
                // every collection, Date and Subject below.
                if (SetProperty(() => From, value))
                    RaisePropertyChanged(nameof(HasFrom));
            }
        }

        public bool HasFrom => From != null && From.Count > 0;

        public ObservableCollection<MailAddress> To
        {
            get => GetProperty(() => To);
            set
            {
                if (SetProperty(() => To, value))
                    RaisePropertyChanged(nameof(HasTo));
            }
        }

        public bool HasTo => To != null && To.Count > 0;

        public DateTime? Date
        {
            get => GetProperty(() => Date);
            set
            {
                if (SetProperty(() => Date, value))
                    RaisePropertyChanged(nameof(HasDate));
            }
        }

        public bool HasDate => Date.HasValue;

        public string Subject
        {
            get => GetProperty(() => Subject);
            set
            {
                if (SetProperty(() => Subject, value))
                    RaisePropertyChanged(nameof(HasSubject));
            }
        }

        public bool HasSubject => !String.IsNullOrEmpty(Subject);

        public ObservableCollection<MailAttachment> Attachments
        {
            get => GetProperty(() => Attachments);
            set
            {
                if (SetProperty(() => Attachments, value))
                    RaisePropertyChanged(nameof(HasAttachments));
            }
        }

        public bool HasAttachments => Attachments != null && Attachments.Count > 0;

        public ObservableCollection<MailAddress> CC
        {
            get => GetProperty(() => CC);
            set
            {
                if (SetProperty(() => CC, value))
                    RaisePropertyChanged(nameof(HasCC));
            }
        }

        public bool HasCC => CC != null && CC.Count > 0;

        public MailMetadataModel()
        {
        }

        public static MailMetadataModel FromFile(string filename)
        {
            // Files without the configured mail extension (checked case-insensitively) and a null
            // filename both skip parsing and fall through to return null.
            if (filename?.EndsWith(Resources.MailMessageFileExtension, StringComparison.InvariantCultureIgnoreCase) == true)
            {
                try
                {
                    var model = new MailMetadataModel();
                    MimeMessage message;
                    // FileShare.ReadWrite lets the file be parsed even while another process has
                    // it open for writing.
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        message = MimeMessage.Load(stream);
                    }

                    model.Subject = message.Subject;
                    // The header date is a DateTimeOffset; taking its UTC value and then
                    // ToLocalTime shows the same instant in the viewer's time zone, e.g. 10:00
                    // +02:00 shown as 09:00 on a UTC+1 machine.
                    model.Date = message.Date.UtcDateTime.ToLocalTime();
                    // ConvertAddresses returns null for a missing list, which leaves the matching
                    // Has* flag false.
                    model.From = ConvertAddresses(message.From);
                    model.To = ConvertAddresses(message.To);
                    model.CC = ConvertAddresses(message.Cc);
                    model.Attachments = GetAttachments(message);

                    return model;
                }
                catch(Exception x)
                {
                    Logging.WriteException(x);
                }
            }

            return null;
        }

        public static MailMetadataModel FromMail(MailItem message)
        {
            try
            {
                var model = new MailMetadataModel();
                model.Subject = message.Subject;
                model.Date = message.ReceivedTime;
                model.From = new ObservableCollection<MailAddress>();
                // An Outlook item has exactly one sender, so From always holds a single entry,
                // already marked as last.
                model.From.Add(new MailAddress(message.SenderName, message.SenderEmailAddress) { IsLast = true });
                model.To = new ObservableCollection<MailAddress>();
                model.CC = new ObservableCollection<MailAddress>();
                // Recipient types other than 1 and 2 are not added to either list.
                foreach (var r in message.Recipients)
                {
                    if (r.Type == 1 /* OlMailRecipientType.olTo*/)
                    {
                        model.To.Add(new MailAddress(r.Name, r.Address));
                    }
                    else if (r.Type == 2 /* OlMailRecipientType.olCC */)
                    {
                        model.CC.Add(new MailAddress(r.Name, r.Address));
                    }
                }
                if (model.To.Count > 0)
                {
                    model.To.Last().IsLast = true;
                }
                if (model.CC.Count > 0)
                {
                    model.CC.Last().IsLast = true;
                }

                model.Attachments = new ObservableCollection<MailAttachment>();
                foreach (var a in message.Attachments)
                {
                    // The lambda captures the Outlook attachment, so SaveAsFile runs only when
                    // WriteTo is invoked, not while the model is built.
                    model.Attachments.Add(new MailAttachment(a.FileName) { WriteTo = path => a.SaveAsFile(path) });
                }

                if (model.Attachments.Count > 0)
                {
                    model.Attachments.Last().IsLast = true;
                }

                return model;
            }
            catch(Exception x)
            {
                Logging.WriteException(x);
            }

            return null;
        }

        private static ObservableCollection<MailAttachment> GetAttachments(MimeMessage message)
        {
            ObservableCollection<MailAttachment> attachments = new ObservableCollection<MailAttachment>();

            // A null message or one without body parts yields an empty collection rather than
            // null.
            if (message?.BodyParts?.Any() != true)
            {
                return attachments;
            }

            // Each entry is matched as a prefix of the part's MIME type.
            string[] noNameMimeTypes = new[]
            {
                "image/",
                "text/plain",
                "text/html"
            };

            // Returns false for an empty MIME type or list; otherwise a case-sensitive prefix
            // test, so "image/png" matches "image/" while "text/plain; charset" style values still
            // match "text/plain".
            bool IsMimeType(string mimeType, IEnumerable<string> mimeTypes) =>
                !(string.IsNullOrEmpty(mimeType) || mimeTypes?.Any() != true)
                    && mimeTypes.Any(t => mimeType.StartsWith(t));

            // A part is kept if it is flagged as an attachment, has a file name in
            // Content-Disposition, or has no disposition but a Content-Type name and one of the
            // listed types, e.g. an inline "image/png" with name "logo.png".
            List<MimeEntity> attachmentsParts = message.BodyParts
                .Where(a =>
                    a.IsAttachment
                    || !string.IsNullOrEmpty(a.ContentDisposition?.FileName)
                    || (a.ContentDisposition == null
                        && !string.IsNullOrEmpty(a.ContentType?.Name)
                        && IsMimeType(a.ContentType.MimeType, noNameMimeTypes)))
                .ToList();

            // extract attachments from the TNEF and add them to the attachment list
            List<MimeEntity> tnefParts = attachmentsParts.OfType<TnefPart>()
                .SelectMany(tnef => tnef.ExtractAttachments()).ToList();

            // Parts extracted from TNEF are appended after the filter above, so they are not
            // subject to it; the TnefPart containers themselves are dropped by
            // ShouldDisplayAttachment.
            attachmentsParts.AddRange(tnefParts);

            foreach (var attachment in attachmentsParts)
            {
                if (ShouldDisplayAttachment(attachment))
                {
                    string attachmentName = GetAttachmentFileName(attachment);
                    // Parts whose name resolves to null or empty are left out of the list.
                    if (!string.IsNullOrEmpty(attachmentName))
                    {
                        attachments.Add(new MailAttachment(attachmentName)
                        {
                            WriteTo = GetAttachmentWriteAction(attachment)
                        });
                    }
                }
            }

            MailAttachment lastAttachment = attachments.LastOrDefault();
            if (lastAttachment != null)
            {
                lastAttachment.IsLast = true;
            }

            return attachments;
        }

        private static bool ShouldDisplayAttachment(MimeEntity attachment)
        {
            // Tested first because in MimeKit a TnefPart is also a MimePart and would otherwise
            // pass the next check; multiparts and other entity types also return false.
            if (attachment is TnefPart)
                return false;

            if (attachment is MimePart || attachment is MessagePart)
                return true;

            return false;
        }

        private static string GetAttachmentFileName(MimeEntity attachment)
        {
            string result = string.Empty;
            if (attachment is MimePart part)
            {
                // May be null when the part has no file name; the caller then skips it.
                result = part.FileName;
            }
            else if (attachment is MessagePart rfc822)
            {
                // generated name is added, if no name
                string no_name = _("[noname]");
                string subject = rfc822.Message?.Subject;
                // the subject becomes a file name: characters a file name can't hold become "_"
                result = string.IsNullOrWhiteSpace(subject) ? no_name : subject.CreateValidFileSystemName();
                result += Resources.MailMessageFileExtension;
            }

            return result;
        }

        private static Action<string> GetAttachmentWriteAction(MimeEntity attachment)
        {
            // Entities that are neither MimePart nor MessagePart get a no-op writer.
            Action<string> result = (_) => { };
            if (attachment is MimePart mimePart)
            {
                result = (path) =>
                {
                    // FileMode.Create overwrites an existing file at the target path.
                    using (var stream = new FileStream(path, FileMode.Create))
                    {
                        // DecodeTo undoes the transfer encoding such as base64, so the file gets
                        // the attachment's raw bytes; with no content the file is created empty.
                        mimePart.Content?.DecodeTo(stream);
                    }
                };
            }
            else if (attachment is MessagePart rfc822)
            {
                result = (path) =>
                {
                    using (var stream = new FileStream(path, FileMode.Create))
                    {
                        // The true argument writes only the embedded message without the enclosing
                        // part's headers, producing a standalone mail file.
                        rfc822.WriteTo(stream, true);
                    }
                };
            }
            return result;
        }

        private static ObservableCollection<MailAddress> ConvertAddresses(InternetAddressList list)
        {
            if (list == null)
                return null;

            ObservableCollection<MailAddress> result = new ObservableCollection<MailAddress>();
            foreach (var address in list)
            {
                result.Add(new MailAddress(address));
            }

            MailAddress last = result.LastOrDefault();
            if (last != null)
            {
                last.IsLast = true;
            }

            return result;
        }
    }
}
