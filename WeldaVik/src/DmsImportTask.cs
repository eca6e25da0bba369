/*
 * Base for import tasks that pack a batch of entries into one package file with PacImporter,
 * upload it through the DMS connection's DMSXImport call, and turn the server's answer into
 * results per entry. Configure must succeed first, because it loads the CacheSettings that
 * ProcessEntries copies into ImportSettings. Subclasses add their entries to the importer in
 * CollectEntries, and the job result is mapped back to files through knownItems. Any entry still
 * without a result afterwards receives an error record, whether because of an exception, no
 * background job, or a server answer that omits it.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.DMSXImport;
using MelnoTec.DMS.Connection.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

abstract class DmsImportTask : DmsFileListingSource
{
    /// <summary>
    /// Set by Configure; ProcessEntries reads it to build the importer settings.
    /// </summary>
    protected CacheSettings context;
    /// <summary>
    /// Created anew for each ProcessEntries call and disposed before the upload; it is live while
    /// CollectEntries runs.
    /// </summary>
    protected PacImporter runner;
    private RulesSource rulesSource;

    /// <summary>
    /// Runs after the package is created and before it is saved; any result added here whose file
    /// handle is an entry's own handle counts as an answer for that entry.
    /// </summary>
    protected abstract void CollectEntries(IList<IImportResult> results, IEnumerable<EntryBase> entries);

    /// <summary>
    /// Maps ids from the server's job result to files; ReadResult adds no record for an id missing
    /// from this map.
    /// </summary>
    protected Dictionary<string, FileHandle> knownItems = new Dictionary<string, FileHandle>();

    internal DmsImportTask(RulesSource rulesSource)
    {
        this.rulesSource = rulesSource;
    }

    public override bool Configure(IConfig config, EvaluationVars vars)
    {
        if (!base.Configure(config, vars))
            return false;

        // Configure reports false when CacheSettings.Load yields null.
        context = CacheSettings.Load(config, vars);
        if (context == null)
            return false;

        return true;
    }

    public override IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
    {
        var results = new List<IImportResult>();
        // GetTempFileName creates an empty file immediately; the outer finally deletes it on every
        // path and ignores deletion errors.
        string tempFile = Path.GetTempFileName();

        try
        {
            var settings = new ImportSettings();
            settings.SetConnection(context.GetPageLimits());
            settings.SetHost(context.GetDirectory());
            settings.SetDatabase(context.GetName());
            settings.SetUseSecureConnection(context.UsesSection());
            settings.SetAllowOverwrite(context.IsCacheEnabled());
            settings.SetIncludeArchived(context.IsAutoRefresh());
            settings.SetSkipErrors(context.IsReadOnly());
            settings.SetPassword(context.GetLabel());
            settings.SetReplaceExisting(context.IsTemporary());
            settings.SetCulture(context.GetPageKind().ToString());

            // The runner is disposed even when creating, filling or saving the package throws;
            // disposal runs through TraceListenerSuppressor.RunWithoutListeners.
            try
            {
                runner = new PacImporter(settings, rulesSource);
                runner.CreatePac();
                CollectEntries(results, entries);
                runner.SaveTo(tempFile);
            }
            finally
            {
                TraceListenerSuppressor.RunWithoutListeners(DisposeRunner);
            }

            // Reached only when saving succeeded; an exception above skips the upload and is
            // logged by the outer catch.
            UploadPac(results, tempFile);
        }
        catch (Exception ex)
        {
            // Logged rather than rethrown, so the caller still receives a record for each entry.
            Logging.WriteException(ex);
        }
        finally
        {
            try
            {
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
            catch
            {
            }
        }

        // Matching is by reference identity of the FileHandle. Example: three entries and the
        // server reports two; the third gets status code 3 and ResultStatus.Error.
        foreach (EntryBase entry in entries.Where(x => !results.Any(r => ReferenceEquals(r.GetFile(), x.GetFile()))))
        {
            var record = new ExecutionRecord();
            record.SetFile(entry.GetFile());
            record.SetStatusCode(3);
            record.SetText(string.Format(StringTable.Get(-1086263266)));
            record.SetStatus(ResultStatus.Error);
            results.Add(record);
        }

        return results;
    }

    /// <summary>
    /// Uploads the saved package and, when the server starts a background job, polls its
    /// notifications until it finishes or fails, adding per-file results through ReadResult.
    /// </summary>
    private void UploadPac(IList<IImportResult> results, string path)
    {
        // No file means no package was saved, so nothing is uploaded.
        if (!File.Exists(path))
            return;

        Logging.WriteInfo(StringTable.Get(-1086262901));

        int jobId;
        // The stream is closed before polling starts, so the caller can delete the file
        // afterwards.
        using (var stream = new FileStream(path, FileMode.Open))
        {
            jobId = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().DMSXImport(StringTable.Get(-1086262872), stream, StringTable.Get(-1086262955));
        }

        // No background job (-1): there are no notifications and no results to wait for; the
        // files get the caller's record for entries without a server result.
        if (jobId == -1)
            return;

        bool running = true;
        while (running)
        {
            // Polls every 500 ms with no time limit; only a finished, error or unrecognised
            // notification ends the loop.
            Thread.Sleep(500);

            Notification[] notifications = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().GetJobNotifications(jobId);
            if (notifications == null || notifications.Length == 0)
                continue;

            // Every notification in a batch is handled even after one ends the loop, and a later
            // UserInteraction in the same batch sets running back to true.
            foreach (Notification notification in notifications)
            {
                switch (notification.Type)
                {
                    case NotificationType.Progress:
                    case NotificationType.Info:
                        break;
                    case NotificationType.UserInteraction:
                        // ResumeJob returns true in every case, so polling continues after a
                        // resume.
                        running = ResumeJob(jobId, notification.Values);
                        break;
                    case NotificationType.JobFinished:
                        ReadResult(notification.Values, results);
                        running = false;
                        break;
                    case NotificationType.Error:
                        Logging.WriteError(notification.Error.Message);
                        if (!string.IsNullOrEmpty(notification.Error.SubMessage))
                            Logging.WriteError(notification.Error.SubMessage);
                        running = false;
                        break;
                    default:
                        // An unrecognised notification type stops polling; entries without a
                        // server result then get the caller's error record.
                        running = false;
                        break;
                }
            }
        }
    }

    private void DisposeRunner()
    {
        if (runner != null)
            runner.Dispose();
    }

    /// <summary>
    /// Parses the JSON stored under a fixed key of the job-finished values, then adds a success
    /// record per known successful id and an error record per known failed id. A parse or later
    /// error is logged, and records already added stay.
    /// </summary>
    private void ReadResult(Dictionary<string, string> values, IList<IImportResult> results)
    {
        if (!values.ContainsKey(StringTable.Get(-1086262934)))
            return;

        try
        {
            PacImportResult result = JsonConvert.DeserializeObject<PacImportResult>(values[StringTable.Get(-1086262934)]);

            foreach (string id in result?.Successfull)
            {
                if (knownItems.ContainsKey(id))
                {
                    var record = new ExecutionRecord();
                    record.SetFile(knownItems[id]);
                    record.SetStatusCode(0);
                    record.SetText(string.Format(StringTable.Get(-1086279673)));
                    record.SetStatus(ResultStatus.Success);
                    results.Add(record);
                }
            }

            foreach (KeyValuePair<string, PacImportNegativeResponse> failed in result?.NonSuccessfull)
            {
                if (knownItems.ContainsKey(failed.Key))
                {
                    // The connection turns the failure's type, code and message into text; when
                    // that text is empty, a fixed StringTable message is used instead.
                    string message = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().ParseDMSXImportResult(failed.Value.Type, failed.Value.Code, failed.Value.Message);

                    var record = new ExecutionRecord();
                    record.SetFile(knownItems[failed.Key]);
                    record.SetStatusCode(3);
                    record.SetText(!string.IsNullOrEmpty(message) ? message : string.Format(StringTable.Get(-1086288422)));
                    record.SetStatus(ResultStatus.Error);
                    results.Add(record);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
    }

    /// <summary>
    /// When the notification holds one specific key with one specific value, a single fixed
    /// parameter is sent back; otherwise the job resumes with an empty parameter set.
    /// </summary>
    private bool ResumeJob(int jobId, IDictionary<string, string> values)
    {
        var parameters = new Dictionary<string, string>();

        if (values.ContainsKey(StringTable.Get(-1086281895)) && values[StringTable.Get(-1086281895)] == StringTable.Get(-1086262913))
            parameters.Add(StringTable.Get(-1086263019), StringTable.Get(-1086286553));

        Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().ResumeBackgroundJob(jobId, parameters);
        return true;
    }
}
