using MelnoTec.Common;
using MelnoTec.Common.Expression;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Writes each imported mail message to a file and records the outcome per message.
/// </summary>
internal sealed class MailImportProcessor : DmsImportTask
{
    ThreadDispatcher tdReceiver = new ThreadDispatcher();
    // This processor's settings (each job has its own caption).
    readonly ConfigStore ConfigStore = new ConfigStore();
    internal MailImportProcessor(RulesSource rulesSource)
        : base(rulesSource)
    {

    }
    /// <summary>
    /// Configures the processor to use the config values given.
    /// </summary>
    /// <param name="config">The configuration object.</param>
    /// <param name="vars">Evaluation variables that are custom for this instance.</param>
    public override bool Configure(IConfig config, EvaluationVars vars)
    {
        if (!base.Configure(config, vars))
            return false;

        // The job's caption; a default is set so that the expression evaluated per mail always
        // has a template.
        ConfigStore.SetWorkflowCaption(config.GetStringSetting(CkCfg.WORKFLOWCAPTION, string.Empty));
        if (string.IsNullOrEmpty(ConfigStore.GetWorkflowCaption()))
            ConfigStore.SetWorkflowCaption(Strings.Receiver_DefaultWorkflowName);

        return true;
    }

    /// <summary>
    /// Writes the mail messages and registers the written files.
    /// </summary>
    /// <param name="results">The list that receives error results.</param>
    /// <param name="entries">The entries to process.</param>
    protected override void CollectEntries(IList<IImportResult> results, IEnumerable<EntryBase> entries)
    {
        foreach (MailMessageItem mail in entries.OfType<MailMessageItem>())
        {
            try
            {
                if (mail.Message() == null)
                {
                    ExecutionRecord doc = new ExecutionRecord();
                    doc.SetFile(mail.GetFile());
                    // A mail without a parsed message is reported as an error with retry count 3
                    // and is not written.
                    doc.SetStatusCode(3);
                    doc.SetText(Strings.Receiver_No_Docs);
                    doc.SetStatus(ResultStatus.Error);

                    results.Add(doc);

                    continue;
                }
                // The evaluated caption is the name the mail is stored under.
                var xmlDoc = ExpressionProcessing.Process(ConfigStore.GetWorkflowCaption(), mail.GetVariables());
                // The message is written on another thread into this fixed 512 KiB ring buffer
                // while Generate reads from it, so messages larger than the buffer can stream
                // through.
                using (var data = new RingBufferStream(524288))
                {
                    System.Exception ex = null;
                    tdReceiver.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            mail.Message().WriteTo(data);
                            // Closing the stream on both paths ends the reader's input; without it
                            // Generate could wait forever.
                            data.Close();
                        }
                        catch (Exception e)
                        {
                            ex = e;
                            data.Close();
                            Logging.WriteException(e);
                        }

                    }
                    ));

                    // ex is set by the writer thread, and the check relies on Generate having
                    // drained the stream first, so a write failure reports an error even if
                    // Generate succeeded.
                    if (!runner.ImportFile(false, xmlDoc, data, mail.GetVariables(), mail.GetColumns(), null, out string fileName, out string hash) || ex != null || string.IsNullOrEmpty(fileName))
                    {
                        ExecutionRecord doc = new ExecutionRecord();

                        doc.SetFile(mail.GetFile());
                        doc.SetStatusCode(3);
                        doc.SetText(string.Format(Strings.Receiver_Mail_Couldnt_be_Stored, xmlDoc, hash));
                        doc.SetStatus(ResultStatus.Error);

                        results.Add(doc);
                    }
                    else
                    {
                        // Only successfully written files are registered, paired with their source
                        // mail file.
                        knownItems.Add(fileName, mail.GetFile());
                    }
                }
            }
            catch (Exception ex)
            {
                ExecutionRecord doc = new ExecutionRecord();

                doc.SetFile(mail.GetFile());
                doc.SetStatusCode(3);
                doc.SetText(string.Format(Strings.Receiver_Generic_Error_on_Storing_Document, ex.Unwrap().Message));
                // Unexpected exceptions are marked Critical, unlike the handled failures above
                // which are Error.
                doc.SetStatus(ResultStatus.Critical);
                doc.SetError(ex);
                results.Add(doc);
            }
        }
    }
}
