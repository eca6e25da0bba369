/*
 * Drives a mail import. OpenSource builds and initializes a batch source, ExecuteCore configures a
 * mail processor against the rules, and Classify turns each mail item into a request or an error
 * record. When a config flag is on, Classify first replaces the message with the single embedded
 * message it carries, so later steps see the inner mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using MimeKit; // Download E-Mail

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.Types;

sealed class FileAttachmentProcessor : CredentialImportBase
{
    public FileAttachmentProcessor(string name, IConfig config) : base(name, config, StringTable.Get(-1086281770))
    {
    }

    /// <summary>
    /// Returning null tells the caller that the source could not be initialized from Config and
    /// evalVars.
    /// </summary>
    protected override IImportSource OpenSource(EvaluationVars evalVars)
    {
        BatchImportProcessor source = new BatchImportProcessor();
        if (!source.TryInitialize(Config, evalVars))
        {
            return null;
        }
        return source;
    }

    /// <summary>
    /// The int is a result code: 4 with no processor when configuration fails, 0 with the
    /// configured processor otherwise.
    /// </summary>
    protected override (int, IImportProcessor) ExecuteCore(IImportSource source, EvaluationVars evalVars, RulesSource rulesSource)
    {
        MailImportProcessor processor = new MailImportProcessor(rulesSource);
        if (!processor.Configure(Config, evalVars))
        {
            return (4, null);
        }
        return (0, processor);
    }

    /// <summary>
    /// Overrides base method as this one additionally is able to convert multipart messages.
    /// </summary>
    public override void Classify(IFileEntry item, out EntryBase transformedItem, out IImportResult errItem)
    {
        // Both outputs start as null, so an item that is not a mail entry produces neither a
        // request nor an error.
        transformedItem = null;
        errItem = null;

        var mailEntry = item as MailItemContext;
        if (mailEntry == null)
        {
            return;
        }

        if (mailEntry.Message() != null)
        {
            try
            {
                // Unwrapping looks at attachments first, then at body parts, and needs exactly one
                // embedded message. Two attached messages throw. No attached message combined with
                // zero or two body-part messages also throws. Either case ends as an error record.
                if (Config.GetBoolSetting(StringTable.Get(-1086276902), false))
                {
                    IEnumerable<MessagePart> multiparts = mailEntry.Message().Attachments.OfType<MessagePart>();
                    // workaround - write to a memory stream to correctly load the MessagePart attachments into the MimeMessage
                    if (multiparts.Count() > 1)
                    {
                        throw new ArgumentException("There are several files. Processing is cancelled.");
                    }

                    if (multiparts.Count() == 0)
                    {
                        multiparts = mailEntry.Message().BodyParts.OfType<MessagePart>();

                        if (multiparts.Count() != 1)
                        {
                            throw new ArgumentException("There are several files. Processing is cancelled.");
                        }
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        multiparts.First().Message.WriteTo(ms);
                        // Rewinding to position 0 is required, or Load would start reading at the
                        // end of the stream just written.
                        ms.Seek(0, SeekOrigin.Begin);
                        mailEntry.SetMessage(MimeMessage.Load(ms));
                    }
                }

                // Variables come from the message after any unwrapping. The row gets an empty
                // parts list and fresh variables of its own.
                EvaluationVars evalVars = MailMessageVars.BuildEvaluationVars(mailEntry.Message());

                MailMessageItem row = new MailMessageItem();
                row.SetSource(mailEntry.GetFile());
                row.SetParts(new List<TextSanitizer>());
                row.SetVariables(new EvaluationVars());
                row.SetMessage(mailEntry.Message());

                transformedItem = BuildRequest(mailEntry, row, evalVars);
            }
            catch (Exception e)
            {
                // Any failure while unwrapping or building becomes an error record with status
                // code 3. Its text carries the message of the unwrapped inner exception.
                ExecutionRecord record = new ExecutionRecord();
                record.SetFile(mailEntry.GetFile());
                record.SetStatusCode(3);
                record.SetText(string.Format("Mail import error. {0}", e.Unwrap().Message));
                record.SetStatus(ResultStatus.Error);
                record.SetError(e);
                errItem = record;
            }
        }
        else
        {
            // A mail entry with no message gets the same status code 3, but no exception is
            // attached.
            ExecutionRecord record = new ExecutionRecord();
            record.SetFile(mailEntry.GetFile());
            record.SetStatusCode(3);
            record.SetText("(Missing) local parameter a section 'postprocessing' in the config does not contain required item 'Method'.");
            record.SetStatus(ResultStatus.Error);
            errItem = record;
        }
    }
}
