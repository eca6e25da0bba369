/*
 * Writes small multipart .eml files into a fresh temporary directory and checks what
 * MailMetadataModel.FromFile reads from them: subject, date, address lists with their last-item
 * flags, whether there is a CC, and attachment names. xUnit builds a new instance for each test,
 * so each test gets its own directory from the constructor, and Dispose removes it. Attachments
 * are also written back to disk and compared byte for byte or by content. A copy with a .msg
 * extension checks that such files yield null.
 */
using System;
using System.IO;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using Xunit;

namespace Program.Tests.Preview
{
    /// <summary>
    /// The mail preview's header and attachments of an .eml file, read as MailPreviewModel reads them (MimeKit);
    /// the views and the rich edit body need WPF.
    /// </summary>
    public class MailPreviewTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no hyphens) keeps each test instance's directory
        /// distinct, even when tests run in parallel.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mail-preview-" + Guid.NewGuid().ToString("N"));

        public MailPreviewTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the written attachments and the copied .msg file;
            // it throws if any of them is still held open.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void AnEmlFileGivesItsHeaderAndAttachmentsThatWriteTheirContent()
        {
            // The lines are joined with CRLF as MIME expects, and there are three parts: a plain
            // text body that must not be listed, a base64 attachment, and an embedded
            // message/rfc822 mail.
            string mail = string.Join("\r\n",
                "From: Anna Berg <anna@example.org>",
                "To: bob@example.org, Carl <carl@example.org>",
                "Cc: dora@example.org",
                "Subject: Offer",
                "Date: Tue, 03 Mar 2026 10:15:00 +0100",
                "MIME-Version: 1.0",
                "Content-Type: multipart/mixed; boundary=\"b1\"",
                "",
                "--b1",
                "Content-Type: text/plain; charset=utf-8",
                "",
                "See the offer.",
                "--b1",
                "Content-Type: application/pdf; name=\"offer.pdf\"",
                "Content-Disposition: attachment; filename=\"offer.pdf\"",
                "Content-Transfer-Encoding: base64",
                "",
                Convert.ToBase64String(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF }),
                "--b1",
                "Content-Type: message/rfc822",
                "Content-Disposition: attachment",
                "",
                "From: x@example.org",
                "Subject: Re: Earlier mail?",
                "",
                "Earlier text.",
                "--b1--",
                "");
            string path = Path.Combine(_dir, "offer.eml");
            File.WriteAllText(path, mail);

            MailMetadataModel model = MailMetadataModel.FromFile(path);

            Assert.Equal("Offer", model.Subject);
            // The header time of 10:15 at +0100 is 09:15 UTC; converting that instant to
            // LocalDateTime makes the assertion hold in any machine time zone, so Date is expected
            // in local time.
            Assert.Equal(new DateTimeOffset(2026, 3, 3, 9, 15, 0, TimeSpan.Zero).LocalDateTime, model.Date);
            Assert.Equal("Anna Berg <anna@example.org>", model.From.Single().ToString());
            Assert.Equal(new[] { "bob@example.org", "Carl <carl@example.org>" }, model.To.Select(a => a.ToString()));
            // Of the two recipients, only the second carries IsLast.
            Assert.Equal(new[] { false, true }, model.To.Select(a => a.IsLast));
            Assert.True(model.HasCC);
            // an embedded mail is named by its subject, made a valid file name
            Assert.Equal(new[] { "offer.pdf", "Re_ Earlier mail_.eml" }, model.Attachments.Select(a => a.Name));
            Assert.True(model.Attachments.Last().IsLast);

            string pdf = Path.Combine(_dir, "offer.pdf");
            model.Attachments[0].WriteTo(pdf);
            // The decoded content must equal the bytes that were base64-encoded, including the
            // zero and 0xFF bytes.
            Assert.Equal(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF }, File.ReadAllBytes(pdf));
            string attached = Path.Combine(_dir, "attached.eml");
            model.Attachments[1].WriteTo(attached);
            // The embedded mail is written out as message text that still carries its own headers.
            Assert.Contains("Subject: Re: Earlier mail?", File.ReadAllText(attached));

            // Only mail files are read this way (Outlook's .msg goes through Outlook)
            string msg = Path.Combine(_dir, "offer.msg");
            File.Copy(path, msg);
            // The bytes are the same as the .eml that was read above, so the null result comes
            // from the extension alone.
            Assert.Null(MailMetadataModel.FromFile(msg));
        }

        [Fact]
        public void ANamedImageWithoutDispositionIsAnAttachment()
        {
            string path = Path.Combine(_dir, "photo.eml");
            File.WriteAllText(path, string.Join("\r\n",
                "From: anna@example.org",
                "Subject: Photo",
                "MIME-Version: 1.0",
                "Content-Type: multipart/mixed; boundary=\"b1\"",
                "",
                "--b1",
                "Content-Type: text/plain",
                "",
                "Hi.",
                "--b1",
                "Content-Type: image/png; name=\"photo.png\"",
                "",
                "png",
                "--b1--",
                ""));

            // The image part has no Content-Disposition, so the name parameter on Content-Type
            // alone makes it count; the unnamed text part is still not listed.
            Assert.Equal(new[] { "photo.png" }, MailMetadataModel.FromFile(path).Attachments.Select(a => a.Name));
        }
    }
}
