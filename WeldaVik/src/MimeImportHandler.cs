/*
 * Imports MIME mail files either as plain file imports or as mail imports, chosen by one boolean
 * setting. OpenSource supplies a configuration validation step as the source. ExecuteCore reads
 * the flag to build either a MailImportProcessor or a FileImportTask over the source's file lock,
 * and Classify reads the same flag to decide how each file's message becomes a request. Both paths
 * load the file as a MimeMessage through its file lock, and every read failure becomes an error
 * record instead of an exception.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed class MimeImportHandler : CredentialImportBase
{
    public MimeImportHandler(string filename, IConfig config) : base(filename, config, StringTable.Get(-1086277327))
    {
    }

    protected override IImportSource OpenSource(EvaluationVars vars)
    {
        var validationStep = new ConfigValidationStep();
        if (!validationStep.Configure(Config, vars))
        {
            return null;
        }
        return validationStep;
    }

    protected override (int, IImportProcessor) ExecuteCore(IImportSource source, EvaluationVars vars, RulesSource rulesSource)
    {
        // Both branches return code 4 without a processor when Configure fails and code 0 with the
        // processor otherwise.
        if (Config.GetBoolSetting(StringTable.Get(-1086276902), false))
        {
            var mailProcessor = new MailImportProcessor(rulesSource);
            if (!mailProcessor.Configure(Config, vars))
            {
                return (4, null);
            }
            return (0, mailProcessor);
        }

        var fileTask = new FileImportTask(source.GetFileLock(), rulesSource, false);
        if (!fileTask.Configure(Config, vars))
        {
            return (4, null);
        }
        return (0, fileTask);
    }

    public override void Classify(IFileEntry file, out EntryBase entry, out IImportResult result)
    {
        entry = null;
        result = null;
        if (!(file is MailAttachmentContext attachment))
        {
            return;
        }
        Logging.WriteInfo(Constants.LOG_PROCESS_FILE, attachment.FileName());

        if (File.Exists(attachment.FileName()))
        {
            try
            {
                EvaluationVars mailVars;
                // A FileLockedException from here or later is mapped to status code 7 by the catch
                // below; other failures get 3.
                using (Stream stream = attachment.File().GetFileLock().OpenFile(attachment.FileName()))
                {
                    MimeMessage message = MimeMessage.Load(stream, default(CancellationToken));
                    if (Config.GetBoolSetting(StringTable.Get(-1086276902), false))
                    {
                        // The wrapped message is taken from the attachments when there is exactly
                        // one; with none, the body parts must hold exactly one, so zero attached
                        // messages and two body-level messages throws.
                        IEnumerable<MessagePart> parts = message.Attachments.OfType<MessagePart>();
                        if (parts.Count() > 1)
                        {
                            throw new ArgumentException(StringTable.Get(-1086276989));
                        }
                        if (parts.Count() == 0)
                        {
                            parts = message.BodyParts.OfType<MessagePart>();
                            if (parts.Count() != 1)
                            {
                                throw new ArgumentException(StringTable.Get(-1086276989));
                            }
                        }
                        // The inner message is written to memory, rewound and loaded again,
                        // replacing the outer message, so the variables and item below describe
                        // the wrapped mail only.
                        using (var innerStream = new MemoryStream())
                        {
                            parts.First().Message.WriteTo(innerStream, default(CancellationToken));
                            innerStream.Seek(0L, SeekOrigin.Begin);
                            message = MimeMessage.Load(innerStream, default(CancellationToken));
                        }
                        mailVars = MailMessageVars.BuildEvaluationVars(message);
                        var mailItem = new MailMessageItem();
                        mailItem.SetSource(attachment.GetFile());
                        // Parts and variables start empty; the variables built from the message go
                        // separately to BuildRequest.
                        mailItem.SetParts(new List<TextSanitizer>());
                        mailItem.SetVariables(new EvaluationVars());
                        mailItem.SetMessage(message);
                        entry = BuildRequest(attachment, mailItem, mailVars);
                    }
                    else
                    {
                        mailVars = MailMessageVars.BuildEvaluationVars(message);
                        var context = new ImportContext();
                        context.SetSource(attachment.GetFile());
                        context.SetFileName(attachment.FileName());
                        context.SetParts(new List<TextSanitizer>());
                        context.SetVariables(new EvaluationVars());
                        entry = BuildRequest(attachment, context, mailVars);
                    }
                }
            }
            catch (Exception exc)
            {
                var readError = new ExecutionRecord();
                readError.SetFile(attachment.GetFile());
                readError.SetStatusCode(exc is FileLockedException ? 7 : 3);
                readError.SetText(string.Format("Error reading file \"{0}\". {1}", attachment.FileName(), ExceptionExtensions.Unwrap(exc).Message));
                readError.SetStatus(ResultStatus.Error);
                readError.SetError(exc);
                result = readError;
            }
        }
        else
        {
            // A missing file gives status code 3 without any attempt to read it.
            var missingError = new ExecutionRecord();
            missingError.SetFile(attachment.GetFile());
            missingError.SetStatusCode(3);
            missingError.SetText(string.Format("File {0} does not exist.", attachment.FileName()));
            missingError.SetStatus(ResultStatus.Error);
            result = missingError;
        }
    }
}
