/*
 * Sends each import payload to the current ERP connection and records one success or failure
 * result per payload. The import call is awaited synchronously. An exception is logged and turned
 * into a failed result, so the remaining payloads are still imported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util.DataImport;

internal sealed class DataImportProcessor : IImportProcessor
{
  public DataImportProcessor()
  {
  }

  public bool Accepts(IConfig config, EvaluationVars vars)
  {
    // Accepts every configuration, whatever the evaluation variables hold.
    return true;
  }

  public IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
  {
    List<IImportResult> results = new List<IImportResult>();
    // OfType skips any entry that is not an ImportPayload, and a skipped entry produces no result
    // at all.
    foreach (ImportPayload payload in entries.OfType<ImportPayload>())
    {
      try
      {
        // Wait blocks until the import finishes, so a success record is only written after the
        // connection has completed the import without throwing.
        Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetCurrentErpConnection().ImportData(payload.GetFileConfig().Name, payload.GetHeaderRowCount(), payload.GetFields().Select(field => field.InternalName).ToArray(), payload.GetRows(), null).Wait();
        ExecutionRecord record = new ExecutionRecord();
        record.SetFile(payload.GetFile());
        record.SetStatusCode(0);
        record.SetText(string.Format(StringTable.yf(-1086279673)));
        record.SetStatus(ResultStatus.Success);
        results.Add(record);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        ExecutionRecord record = new ExecutionRecord();
        record.SetFile(payload.GetFile());
        // Status code 3 marks a failed payload and 0 a successful one; ImportJobBase.Run passes
        // these results on to the source's GetExitCode.
        record.SetStatusCode(3);
        record.SetText(string.Format(StringTable.yf(-1086279291), ex.Unwrap().Message));
        record.SetStatus(ResultStatus.Failed);
        results.Add(record);
      }
    }
    return results;
  }
}
