using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.ERP.Util;

sealed class ImportFilesStep : IImportProcessor
{
  /// <summary>
  /// Only ImportFileEntry items are processed; other entries are skipped. Each file yields exactly
  /// one result, so a failure on one file never stops the rest.
  /// </summary>
  public IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
  {
    var mailInfos = new List<IImportResult>();
    foreach (var importFile in entries.OfType<ImportFileEntry>())
    {
      try
      {
        Logging.WriteInfo("Importing {0}", importFile.GetRoot().FileName());
        // The stream opened here only lives for this block; the ImportFile below is given a second
        // stream from another OpenStream call.
        using (importFile.OpenStream())
        {
          var importDatas = new List<ImportBase>();

          if (!string.IsNullOrEmpty(importFile.GetFileName()))
          {
            // The file name is sent as an extra index field only when it is present.
            importDatas.Add(new ImportData { Key = "@aussteller@", Data = importFile.GetFileName() });
          }

          importDatas.Add(new ImportFile { Key = "@pdfdatei@", Filename = importFile.GetRoot().FileName(), Stream = importFile.OpenStream() });

          // The import targets the application and definition ids taken from the entry's own
          // definition.
          BAFConnection.CallSync(Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetCurrentBafConnection().PerformImport, importFile.GetDefinition().ApplicationId, importFile.GetDefinition().Id, importDatas);
        }

        var successRecord = new ExecutionRecord();
        successRecord.SetOwner(importFile.GetFile());
        successRecord.SetRetryCount(0);
        successRecord.SetSubject(string.Format(MelnoTec.ERP.Util.Strings.ProcessFinish));
        successRecord.SetMailbox(ResultStatus.Success);
        mailInfos.Add(successRecord);
      }
      catch (FileLockedException ex)
      {
        var lockedRecord = new ExecutionRecord();
        lockedRecord.SetOwner(importFile.GetFile());
        // Inside this catch the exception is always a FileLockedException, so the retry count is
        // always 7.
        lockedRecord.SetRetryCount(ex is FileLockedException ? 7 : 3);
        lockedRecord.SetSubject(string.Format(MelnoTec.ERP.Util.Strings.ExError, importFile.GetRoot().FileName(), ex.Unwrap().Message));
        lockedRecord.SetMailbox(ResultStatus.UserError);
        lockedRecord.SetError(ex);
        mailInfos.Add(lockedRecord);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        var errorRecord = new ExecutionRecord();
        errorRecord.SetOwner(importFile.GetFile());
        // Other failures are retried 3 times and reported as Error, not UserError.
        errorRecord.SetRetryCount(3);
        errorRecord.SetSubject(string.Format(MelnoTec.ERP.Util.Strings.ExErrorUnknown, ex.Unwrap().Message));
        errorRecord.SetMailbox(ResultStatus.Error);
        mailInfos.Add(errorRecord);
      }
    }

    return mailInfos;
  }
}
