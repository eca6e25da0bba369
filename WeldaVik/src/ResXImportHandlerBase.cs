/*
 * Supplies the shared import flow for handlers that read entity collections from mail attachment
 * files. PrepareProcessor connects first and only then offers a ResXImportProcessor. Classify
 * checks that the file exists, calls the subclass's ImportEntities, and opens the file through its
 * lock before or after that call, as ShouldLockFile decides. A non-empty set of collections
 * becomes a ResXImportSource entry; an empty result, a missing file or any exception becomes an
 * error record.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;
using System;
using System.IO;
using System.Linq;

internal abstract class ResXImportHandlerBase : ErpJobBase
{
    protected ResXImportHandlerBase(string filename, IConfig config, string systemName)
        : base(filename, config, systemName)
    {
    }

    /// <summary>
    /// A nonzero code from Connect is passed through unchanged; a processor that rejects the
    /// configuration gives code 4.
    /// </summary>
    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
    {
        var connectResult = Connect();
        if (connectResult != 0)
        {
            return (connectResult, null);
        }
        var processor = new ResXImportProcessor();
        if (!processor.AcceptsConfig(Config, vars))
        {
            return (4, null);
        }
        return (0, processor);
    }

    public override void Classify(IFileEntry file, out EntryBase entry, out IImportResult result)
    {
        entry = null;
        result = null;
        if (!(file is MailAttachmentContext xEntity))
            return;
        Logging.WriteInfo(Constants.LOG_PROCESS_FILE, xEntity.FileName());

        if (File.Exists(xEntity.FileName()))
        {
            try
            {
                // Opening and disposing the stream at once only tests that the file opens through
                // the lock; by default the test runs before ImportEntities, otherwise after it,
                // and a failure lands in the catch, with code 7 for FileLockedException.
                if (ShouldLockFile())
                {
                    using (xEntity.File().GetFileLock().OpenFile(xEntity.FileName()))
                    {
                    }
                }
                var importEntities = ImportEntities(xEntity);
                if (!ShouldLockFile())
                {
                    using (xEntity.File().GetFileLock().OpenFile(xEntity.FileName()))
                    {
                    }
                }
                // Null or zero collections are reported as an unreadable file with status code 3.
                if (importEntities != null && importEntities.Any())
                {

                    ResXImportSource myNewTarget = new ResXImportSource();
                    myNewTarget.SetSourceKey(xEntity.GetFile());
                    myNewTarget.SetEntityCollections(importEntities);
                    entry = myNewTarget;
                }
                else
                {
                    var erpImportErrorDefault = new ExecutionRecord();
                    erpImportErrorDefault.SetFile(xEntity.GetFile());
                    erpImportErrorDefault.SetStatusCode(3);
                    erpImportErrorDefault.SetText(string.Format("Error reading file \"{0}\". (File might be corrupted or empty c.f. *.log in MessageFolder)", xEntity.FileName()));
                    erpImportErrorDefault.SetStatus(ResultStatus.Error);
                    result = erpImportErrorDefault;
                }
            }
            catch (Exception exc)
            {
                var erpImportActionError = new ExecutionRecord();
                erpImportActionError.SetFile(xEntity.GetFile());
                erpImportActionError.SetStatusCode(exc is FileLockedException ? 7 : 3);
                erpImportActionError.SetText(string.Format("Error reading file \"{0}\". {1}", xEntity.FileName(), ExceptionExtensions.Unwrap(exc).Message));
                erpImportActionError.SetStatus(ResultStatus.Error);
                erpImportActionError.SetError(exc);
                result = erpImportActionError;
            }
        }
        else
        {
            var erpImportErrorDefault = new ExecutionRecord();
            erpImportErrorDefault.SetFile(xEntity.GetFile());
            erpImportErrorDefault.SetStatusCode(3);
            erpImportErrorDefault.SetText(string.Format("File {0} does not exist.", xEntity.FileName()));
            erpImportErrorDefault.SetStatus(ResultStatus.Error);

            result = erpImportErrorDefault;
        }
    }

    /// <summary>
    /// Returning false moves the open test to after ImportEntities.
    /// </summary>
    protected virtual bool ShouldLockFile()
    {
        return true;
    }

    /// <summary>
    /// A null or empty return is reported by Classify as an error record.
    /// </summary>
    protected abstract ResXImportEntityCollection[] ImportEntities(MailAttachmentContext f);
}
