/*
 * Sends each file entry to the DMS scan import and blocks until that background task ends, then
 * records one execution record per entry. The status codes are 0 for success, 3 when the server
 * refuses parts or any other error occurs, and 7 when the file is locked. Entries that are not
 * FileEntryAdapter are skipped by OfType and get no record. Task output and progress messages are
 * forwarded to logging while the import runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.ERP.Util;

sealed class ScanImportProcessor : IImportProcessor
{
    public IEnumerable<IImportResult> ProcessEntries(IEnumerable<EntryBase> entries)
    {
        var items = new List<IImportResult>();
        foreach (var item in entries.OfType<FileEntryAdapter>())
        {
            try
            {
                BackgroundTask<ScanImportResult> task;
                Logging.WriteInfo(StringTable.Get(-1086279603), item.GetSource().FileName());
                // The stream is disposed only after Wait returns, so it stays open for the whole
                // scan import.
                using (Stream stream = item.OpenStream())
                {
                    task = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().ScanImport(stream, null);
                    // Output flagged as an error is logged as an error, and everything else as
                    // info.
                    task.Output += (s, a)
                    => {
                        if (a.Error)
                        {
                            Logging.WriteError(a.Message);
                        }
                        else
                        {
                            Logging.WriteInfo(a.Message);
                        }
                    };
                    task.Progress += (s, a)
                    => {
                        string message = a.Status;
                        string step = null;
                        // A null Parameters dictionary falls through to false; when a step is
                        // present it is appended, so status "Uploading" with step "2" logs
                        // "Uploading ⇾ 2".
                        if (a.Parameters?.TryGetValue(StringTable.Get(-1086288506), out step) ?? false)
                        {
                            message += " ⇾ " + step;
                        }

                        Logging.WriteDebug(message);
                    };
                    // A faulted task makes Wait throw, and the general catch below turns that into
                    // a status 3 record.
                    task.Task.Wait();
                }

                // Parts of the scan that the server reports failed or invalid make the file a
                // failed import (retry count 3), as DmsImportTask records a refused file.
                var refused = (task.Task.Result?.Failed ?? new List<ScanImportElementResult>()).Concat(task.Task.Result?.Invalid ?? new List<ScanImportElementResult>()).ToArray();
                if (refused.Length > 0)
                {
                    var failed = new ExecutionRecord();
                    failed.SetFile(item.GetFile());
                    failed.SetStatusCode(3);
                    // Each refused element contributes "Name: Detail", or just Name when Detail is
                    // empty, so two elements give, for example, "a: bad; b".
                    failed.SetText(string.Join("; ", refused.Select(r => string.IsNullOrEmpty(r.Detail) ? r.Name : r.Name + ": " + r.Detail)));
                    failed.SetStatus(ResultStatus.Error);
                    items.Add(failed);
                    // Skipping ahead prevents a success record from also being added for the
                    // refused file.
                    continue;
                }

                var success = new ExecutionRecord();
                success.SetFile(item.GetFile());
                success.SetStatusCode(0);
                success.SetText(String.Format(StringTable.Get(-1086279673)));
                success.SetStatus(ResultStatus.Success);
                items.Add(success);
            }
            catch (FileLockedException ex)
            {
                var locked = new ExecutionRecord();
                locked.SetFile(item.GetFile());
                // Status 7 marks a locked file, matching the code that
                // DocumentFileImporter.Classify uses for a FileLockedException.
                locked.SetStatusCode(7);
                locked.SetText(String.Format(StringTable.Get(-1086279626), item.GetSource().FileName(), ex.Unwrap().Message));
                locked.SetStatus(ResultStatus.Error);
                locked.SetError(ex);
                items.Add(locked);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                var failed = new ExecutionRecord();
                failed.SetFile(item.GetFile());
                failed.SetStatusCode(3);
                failed.SetText(String.Format(StringTable.Get(-1086279291), ex.Unwrap().Message));
                // Unexpected exceptions are recorded with ResultStatus.Failed, while refused scan
                // parts above use ResultStatus.Error.
                failed.SetStatus(ResultStatus.Failed);
                items.Add(failed);
            }
        }

        return items;
    }
}
