/*
 * Imports each file entry synchronously into the connected system and records one result per
 * entry. Only ImportFileEntry items are processed. Each sends its file name as "@aussteller@" when
 * present and its stream as "@pdfdatei@" to PerformImport, using the definition's application and
 * definition ids. Results are built eagerly into a list, so all imports run inside ProcessEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.ERP.Util;

sealed class ImportFilesStep : IImportProcessor
{
  public IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
  {
    var mailInfos = new List<IImportResult>();
    foreach (var importFile in entries.OfType<ImportFileEntry>())
    {
      try
      {
        Logging.WriteInfo("Importing {0}", importFile.GetRoot().FileName());
        using (importFile.OpenStream())
        {
          var importDatas = new List<ImportBase>();

          if (!string.IsNullOrEmpty(importFile.GetFileName()))
          {
            importDatas.Add(new ImportData { Key = "@aussteller@", Data = importFile.GetFileName() });
          }

          importDatas.Add(new ImportFile { Key = "@pdfdatei@", Filename = importFile.GetRoot().FileName(), Stream = importFile.OpenStream() });

          BAFConnection.CallSync(Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetCurrentBafConnection().PerformImport, importFile.GetDefinition().ApplicationId, importFile.GetDefinition().Id, importDatas);
        }

        // Success records carry status code 0.
        var successRecord = new ExecutionRecord();
        successRecord.SetFile(importFile.GetFile());
        successRecord.SetStatusCode(0);
        successRecord.SetText(string.Format(MelnoTec.ERP.Util.Strings.ProcessFinish));
        successRecord.SetStatus(ResultStatus.Success);
        mailInfos.Add(successRecord);
      }
      catch (FileLockedException ex)
      {
        var lockedRecord = new ExecutionRecord();
        lockedRecord.SetFile(importFile.GetFile());
        lockedRecord.SetStatusCode(ex is FileLockedException ? 7 : 3);
        lockedRecord.SetText(string.Format(MelnoTec.ERP.Util.Strings.ExError, importFile.GetRoot().FileName(), ex.Unwrap().Message));
        lockedRecord.SetStatus(ResultStatus.UserError);
        lockedRecord.SetError(ex);
        mailInfos.Add(lockedRecord);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        var errorRecord = new ExecutionRecord();
        errorRecord.SetFile(importFile.GetFile());
        errorRecord.SetStatusCode(3);
        errorRecord.SetText(string.Format(MelnoTec.ERP.Util.Strings.ExErrorUnknown, ex.Unwrap().Message));
        errorRecord.SetStatus(ResultStatus.Error);
        mailInfos.Add(errorRecord);
      }
    }

    return mailInfos;
  }
}
