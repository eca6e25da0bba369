using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;

/// <summary>
/// Imports each file straight into the DMS, one call per file (new file, new version or update,
/// as the job's settings say), for targets that take no import package: a local archive, or a
/// server that cannot compare dates in searches.
/// </summary>
internal sealed class DmsBackupImportTask : DmsFileListingSource
{
    private readonly IFileLock fileLock;
    private readonly DmsFileUploader uploader = new DmsFileUploader();

    internal DmsBackupImportTask(IFileLock fileLock)
    {
        this.fileLock = fileLock;
    }

    public override bool Configure(IConfig config, EvaluationVars vars)
    {
        if (!base.Configure(config, vars))
            return false;
        return uploader.Initialize(config, vars);
    }

    public override IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
    {
        var results = new List<IImportResult>();
        foreach (ImportContext item in entries.OfType<ImportContext>())
        {
            string file = item.FileName();
            var record = new ExecutionRecord();
            record.SetFile(item.GetFile());
            try
            {
                if (uploader.ImportFile(file, item.GetVariables(), item.GetColumns(), fileLock))
                {
                    record.SetStatus(ResultStatus.Success);
                }
                else
                {
                    record.SetStatusCode(3);
                    record.SetText(String.Format(Resources.fileImportError, file, Resources.fileImportErrorLogged));
                    record.SetStatus(ResultStatus.Critical);
                }
            }
            catch (Exception ex)
            {
                record.SetStatusCode(ex is FileLockedException ? 7 : 3);
                record.SetText(String.Format(Resources.fileImportError2, file, ex.Unwrap().Message));
                record.SetStatus(ResultStatus.System);
                record.SetError(ex);
            }
            results.Add(record);
        }
        return results;
    }
}
