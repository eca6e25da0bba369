/*
 * Builds the variables of a MIME message, stores two messages in an import package through
 * MailImportProcessor's private CollectEntries, and reads the package back to check the folder,
 * the document names and the contents. Private members are set by reflection in the order the test
 * needs: the caption store, then the runner, then the CollectEntries call. Two further tests cover
 * closing a RingBufferStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.PAC;
using MimeKit;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// An .eml file as the mail jobs take it past their hidden-string settings: read as a MIME
    /// message, its variables built, and the message stored as a document of an import package by
    /// MailImportProcessor (which DmsImportTask.ProcessEntries hands its package builder) - two
    /// mails of one run into one folder, each under its own evaluated caption.
    /// </summary>
    [Collection("DmsSession")]
    public class MailDocumentTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, which Dispose deletes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "import-robot-" + Guid.NewGuid().ToString("N"));
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

        public MailDocumentTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Logout ends the login made by LoginToNewArchive, so the next test in the DmsSession
            // collection starts without a session.
            Singleton<DmsSessionManager, DmsSessionManager>.Instance.Logout();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// One multipart mail with a plain-text body and one base64 PDF attachment; the second mail
        /// in the test is this text with another subject, so both mails share the same date header.
        /// </summary>
        const string Eml = "From: Anna Berg <anna@example.org>\r\nTo: Import <import@example.org>\r\nSubject: Rechnung 4711\r\nDate: Tue, 5 Mar 2024 10:00:00 +0100\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nAnbei die Rechnung.\r\n--b\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=\"r4711.pdf\"\r\nContent-Transfer-Encoding: base64\r\n\r\nJVBERi0xLjQK\r\n--b--\r\n";

        [Fact]
        public void EmlFilesBecomeMailDocumentsOfOneFolder()
        {
            string eml = Path.Combine(dir, "in.eml");
            File.WriteAllText(eml, Eml);
            MimeMessage message = MimeMessage.Load(eml);

            EvaluationVars vars = MailMessageVars.BuildEvaluationVars(message);
            Assert.Equal("Rechnung 4711", vars["Empfang.Subject"]);
            // Absender.Name holds the sender's address, not the display name.
            Assert.Equal("anna@example.org", vars["Absender.Name"]);
            Assert.Equal("r4711.pdf", vars["Anlage"]);
            // The attachment flag is the string "1", not a number or a bool.
            Assert.Equal("1", vars["Anlagen.Vorhanden"]);

            Jobs.LoginToNewArchive(dir);

            // Read from memory rather than from a file, this mail differs from the first only in
            // its subject.
            MimeMessage second = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(Eml.Replace("Rechnung 4711", "Mahnung 4711"))));
            var items = new[] { message, second }.Select(m =>
            {
                var item = new MailMessageItem();
                item.SetSource(new Jobs.TestFile());
                item.SetParts(new List<TextSanitizer>());
                item.SetVariables(MailMessageVars.BuildEvaluationVars(m));
                item.SetMessage(m);
                return item;
            }).ToArray();

            var settings = new ImportSettings();
            // The database name becomes the folder under data that the checks below look up.
            settings.SetDatabase("Post");
            var runner = new PacImporter(settings);
            runner.CreatePac();
            var processor = new MailImportProcessor(null);
            // As Configure sets it for a job without a WorkflowCaption setting (Configure's base reads hidden strings).
            var captions = (ConfigStore)typeof(MailImportProcessor).GetField("ConfigStore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(processor);
            captions.SetWorkflowCaption(Strings.Receiver_DefaultWorkflowName);
            // runner is declared on the base type DmsImportTask, so the field is looked up there
            // and not on MailImportProcessor.
            typeof(DmsImportTask).GetField("runner", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(processor, runner);
            var results = new List<IImportResult>();
            typeof(MailImportProcessor).GetMethod("CollectEntries", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(processor, new object[] { results, items });
            // Any result text counts as a failure, so an empty list means both mails were stored.
            Assert.Empty(results.Select(r => r.Text()));

            string package = Path.Combine(dir, "import.pac");
            runner.SaveTo(package);
            using (PACFile pac = PACFile.Open(progress, package, "", PACFile.OpenType.ReadOnly))
            {
                // Stored documents sit under the root's data folder, in a subfolder named after
                // the database.
                var data = pac.GetEntries(Resources.DMSRootFolderId, PacFSEntryType.Folder).Single(e => e.Name == "data");
                var folder = pac.GetEntries(data.Id, PacFSEntryType.Folder).Single(e => e.Name == "Post");
                var stored = pac.GetEntries(folder.Id, PacFSEntryType.File).ToArray();
                Assert.Equal(2, stored.Length);
                // Each name starts with Mail and the mail's date in year-month-day form; both
                // mails share that date, yet each is stored as its own document.
                Assert.All(stored, e => Assert.StartsWith("Mail 2024-03-05 ", e.Name));
                var subjects = stored.Select(e =>
                {
                    var stream = new MemoryStream();
                    // Each document holds the whole message, so loading it again as MIME gives
                    // back its subject; sorting makes the check independent of the order in which
                    // the documents were stored.
                    pac.ExtractToStream(progress, e.Id, null, stream, out byte[] hash);
                    return MimeMessage.Load(new MemoryStream(stream.ToArray())).Subject;
                });
                Assert.Equal(new[] { "Mahnung 4711", "Rechnung 4711" }, subjects.OrderBy(s => s));
            }
        }

        [Fact]
        public void AMailBufferClosedByTheReaderEndsTheWrite()
        {
            // As CollectEntries' using leaves it when the document import stops before the whole
            // mail was read: the writing side must stop, not fill the buffer and wait for ever.
            var data = new RingBufferStream(16);
            data.Write(new byte[4], 0, 4);
            data.Close();

            // The buffer still has 12 of its 16 bytes free, so the exception comes from the closed
            // state and not from a full buffer.
            Assert.Throws<EndOfStreamException>(() => data.Write(new byte[4], 0, 4));
        }

        [Fact]
        public void AReleasedMailBufferStillCloses()
        {
            var data = new RingBufferStream(16);
            data.ReleaseBuffer();
            // The test passes when Dispose after ReleaseBuffer throws nothing.
            data.Dispose();
        }
    }
}
