/*
 * Serializes the entity collections of every ResXImportSource entry into one temporary XML file,
 * sends that file to the current ERP connection's import in a single blocking call, then maps the
 * returned results back to one ExecutionRecord per source file. Each entity collection gets its
 * own transaction id, and responseKeys pairs each id with its file handle so results can be
 * matched afterwards. Status code 0 with Ok marks success, and 3 with Error marks every failure
 * case. The temporary file is deleted whether or not the import throws.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceProcess;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.Common.ResXImport;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

/// <summary>
/// Pairs a file handle with the entity collections to import for it. ProcessEntries enumerates
/// GetEntityCollections directly, so SetEntityCollections must have been called before processing.
/// </summary>
internal sealed class ResXImportSource : EntryBase, IFileEntry
{
    private FileHandle _requestObject;
    private ResXImportEntityCollection[] _entities;

    public ResXImportSource()
    {

    }

    public FileHandle GetFile()
    {
        return _requestObject;
    }

    public void SetSourceKey(FileHandle requestObject)
    {
        _requestObject = requestObject;
    }

    public ResXImportEntityCollection[] GetEntityCollections()
    {
        return _entities;
    }

    public void SetEntityCollections(ResXImportEntityCollection[] entities)
    {
        _entities = entities;
    }
}

internal sealed class ResXImportProcessor : IImportProcessor
{
    public ResXImportProcessor()
    {
    }

    /// <summary>
    /// Accepts every configuration; the arguments are not inspected.
    /// </summary>
    public bool AcceptsConfig(IConfig messageConditionConfig, EvaluationVars vars)
    {
        return true;
    }

    /// <summary>
    /// Only ResXImportSource entries are handled; any other EntryBase in the input is skipped and
    /// gets no result. If serialization or the import throws, the exception leaves the method after
    /// cleanup and no records are returned.
    /// </summary>
    public IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> jobRequests)
    {
        var results = new List<IImportResult>();
        // Ordered (file handle, transaction id) pairs; a file with three collections appears three
        // times, with three different ids.
        var responseKeys = new List<KeyValuePair<FileHandle, string> >();

        ResXImportResult[] requestResults = new ResXImportResult[0];

        ResXImportFile xmlFile = null;
        // GetTempFileName already creates an empty file on disk, which is why the outer finally
        // checks for and deletes it.
        string tmpFile = Path.GetTempFileName();

        try
        {
            // serializing into xml format
            try
            {
                xmlFile = new ResXImportFile();

                foreach (var jobRequest in jobRequests.OfType<ResXImportSource>())
                {
                    foreach (var ric in jobRequest.GetEntityCollections())
                    {
                        // Each collection gets its own transaction id. All ids per file handle are
                        // used later when matching results.
                        var transactionId = Guid.NewGuid().ToString();

                        responseKeys.Add(new KeyValuePair<FileHandle, string>(jobRequest.GetFile(), transactionId));

                        xmlFile.AddEntities(transactionId, ric.Entities.ToArray(), ric.Data);
                    }
                }

                // serialisation
                xmlFile.SaveTo(tmpFile);
            }
            finally
            {
                if (xmlFile != null)
                {
                    TraceListenerSuppressor.RunWithoutListeners(() => xmlFile.Dispose());
                }
            }

            // import request
            requestResults = ImportEntities(tmpFile);

            // A null result array is replaced by an empty one, so every transaction below is then
            // treated as having no result.
            if (requestResults == null)
            {
                requestResults = new ResXImportResult[0];
            }
        }
        finally
        {
            try{
                // Deletion errors are swallowed so that cleanup cannot replace the import's own
                // exception or outcome.
                if (System.IO.File.Exists(tmpFile))
                {
                    System.IO.File.Delete(tmpFile);
                }
            }
            catch
            {
            }

        }

        // Example: file A has ids t1 and t2. If t1 succeeded and t2 failed, A gets t2's error. If
        // t1 has no result, the loop stops there and A gets RequestDidNotHaveAResult. A source
        // whose collection array was empty has no id and is reported as not sent.
        foreach (var jobRequest in jobRequests.OfType<ResXImportSource>())
        {
            // FirstOrDefault on a KeyValuePair yields the default pair with a null Value when no
            // handle matches. Handles are compared with ==.
            string transactionId = responseKeys.FirstOrDefault(kv => kv.Key == jobRequest.GetFile()).Value;

            if (string.IsNullOrWhiteSpace(transactionId))
            {
                var notSentResult = new ExecutionRecord();
                notSentResult.SetFile(jobRequest.GetFile());
                notSentResult.SetStatusCode(3);
                notSentResult.SetText(string.Format("ERPToDMSImport.ImportResult.TransactionWasNotSent"));
                notSentResult.SetStatus(ResultStatus.Error);
                results.Add(notSentResult);
                continue;
            }

            // The first missing or failed result among the request's transaction ids decides its outcome.
            // The loop starts with transactionId, the file's first id, so it always sets the result.
            ResXImportResult requestResult = null;
            foreach (var kv in responseKeys.Where(kv => kv.Key == jobRequest.GetFile()))
            {
                // Transaction ids are matched with ordinal string equality against the ids the ERP
                // connection returned.
                requestResult = requestResults.FirstOrDefault(rq => string.Equals(rq.TransactionId, kv.Value));
                if (requestResult == null || requestResult.Type != MelnoTec.ERP.Connection.RequestResultType.Success)
                {
                    break;
                }
            }

            if (requestResult == null)
            {
                var noResult = new ExecutionRecord();
                noResult.SetFile(jobRequest.GetFile());
                noResult.SetStatusCode(3);
                noResult.SetText(string.Format("ERPToDMSImport.ImportResult.RequestDidNotHaveAResult"));
                noResult.SetStatus(ResultStatus.Error);
                results.Add(noResult);
            }
            else if (requestResult.Type == MelnoTec.ERP.Connection.RequestResultType.Success)
            {
                var successResult = new ExecutionRecord();
                successResult.SetFile(jobRequest.GetFile());
                successResult.SetStatusCode(0);
                successResult.SetText(string.Format("ERPToDMSImport.ImportResult.RequestIsExecuted"));
                successResult.SetStatus(ResultStatus.Ok);
                results.Add(successResult);
            }
            else
            {
                var errorResult = new ExecutionRecord();
                errorResult.SetFile(jobRequest.GetFile());
                errorResult.SetStatusCode(3);
                // Uses the unwrapped exception's message when one is present, and otherwise a
                // fixed resource key.
                errorResult.SetText(requestResult.Exception != null ? requestResult.Exception.Unwrap().Message : "ERPToDMSImport.ImportResult.RequestReturnedNoExceptions");
                errorResult.SetStatus(ResultStatus.Error);
                errorResult.SetError(requestResult.Exception);
                results.Add(errorResult);
            }
        }

        return results;
    }

    /// <summary>
    /// Opens the temporary file and passes the stream, with a dummy progress status, to the current
    /// ERP connection. Wait blocks until the task ends; a faulted task surfaces as an
    /// AggregateException. The stream is disposed only after the result has been read.
    /// </summary>
    private ResXImportResult[] ImportEntities(string fileName)
    {
        using (var stream = new FileStream(fileName, FileMode.Open))
        {
            var importTask = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetCurrentErpConnection().ImportEntities(stream, Singleton<DummyProgressStatus, DummyProgressStatus>.Instance);
            importTask.Wait();

            return importTask.Result;
        }
    }
}
