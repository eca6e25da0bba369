/*
 * Imports each context's file into the DMS through the base class's runner and collects one result
 * record for every file that fails. A missing file, a failed or id-less import and an exception
 * each add a record with its own status, while each success is stored in knownItems under the new
 * DMS file id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Util;

/// <summary>
/// Import, der mehrere Dateien in eine Übergeordnetes DMS-Objekt importiert
/// </summary>
internal sealed class FileImportTask : DmsImportTask
{
    /// <summary>
    /// Opens every source file, so the lock handling of the provider applies to each import.
    /// </summary>
    IFileLock usesLockProvider;
    /// <summary>
    /// When set, each file's import dates are passed to the runner.
    /// </summary>
    bool useFileDateOverrides;

    internal FileImportTask(IFileLock usesLockProvider, RulesSource rulesSource = null, bool useFileDateOverrides = false) : base(rulesSource)
    {
        this.usesLockProvider = usesLockProvider;
        this.useFileDateOverrides = useFileDateOverrides;
    }

    /// <summary>
    /// Only ImportContext entries are handled; any other entry type is skipped without a record.
    /// </summary>
    protected override void CollectEntries(IList<IImportResult> errors, IEnumerable<EntryBase> pjis)
    {
        foreach (ImportContext cji in pjis.OfType<ImportContext>())
        {
            // Dateidaten auslesen
            string strFile = cji.FileName();
            try
            {
                var fileInfo = new FileInfo(strFile);
                if(!fileInfo.Exists)
                {
                    var notFoundRecord = new ExecutionRecord();
                    notFoundRecord.SetFile(cji.GetFile());
                    notFoundRecord.SetStatusCode(3);
                    notFoundRecord.SetText(String.Format(Resources.importFileNotFound, strFile));
                    notFoundRecord.SetStatus(ResultStatus.Critical);
                    errors.Add(notFoundRecord);
                    continue;
                }

                // Datei öffnen
                using (var fileStream = this.usesLockProvider.OpenFile(strFile))
                {
                    string newFileId = null, newFilePath = null;
                    bool ok = false;
                    if (this.useFileDateOverrides)
                    {
                        var fileInfoDates = fileInfo.GetFileImportDates();
                        ok = runner.ImportFile(true, Path.GetFileName(strFile), fileStream, cji.GetVariables(), cji.GetColumns(), fileInfoDates, out newFileId, out newFilePath);
                    }
                    else
                    {
                        ok = runner.ImportFile(true, Path.GetFileName(strFile), fileStream, cji.GetVariables(), cji.GetColumns(), null, out newFileId, out newFilePath);
                    }

                    // A reported success without a new file id also counts as a critical failure.
                    if(!ok || string.IsNullOrEmpty(newFileId))
                    {
                        var failedRecord = new ExecutionRecord();
                        failedRecord.SetFile(cji.GetFile());
                        failedRecord.SetStatusCode(3);
                        failedRecord.SetText(String.Format(Resources.fileImportError, strFile, newFilePath));
                        failedRecord.SetStatus(ResultStatus.Critical);
                        errors.Add(failedRecord);
                    }
                    else
                    {
                        knownItems.Add(newFileId, cji.GetFile());
                    }
                }
            }
            catch (Exception ex)
            {
                var errorRecord = new ExecutionRecord();
                errorRecord.SetFile(cji.GetFile());
                // A locked file gets status code 7, every other exception 3; the message of the
                // unwrapped exception goes into the record text.
                errorRecord.SetStatusCode(ex is FileLockedException ? 7 : 3);
                errorRecord.SetText(String.Format(Resources.fileImportError2, strFile, ex.Unwrap().Message));
                errorRecord.SetStatus(ResultStatus.System);
                errorRecord.SetError(ex);
                errors.Add(errorRecord);
            }
        }
    }
}
