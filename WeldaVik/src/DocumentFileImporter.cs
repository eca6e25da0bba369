/*
 * Imports document files in three steps. A FileArchiver is opened as the source. A listing
 * processor is then built, and its type depends on whether the source is local and on the
 * permissions of the DMS connection. Finally, each MailAttachmentContext entry is classified into
 * either an import context or an error record. Classify copies the mappings list, which the base
 * PrepareProcessor fills before it calls CreateProcessor, so entries must only be classified after
 * a successful PrepareProcessor. Every failure in CreateProcessor, whether thrown or returned by
 * Configure, yields exit code 4 and no processor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Util;

/// <summary>
/// Class for document file importing operations.
/// </summary>
sealed class DocumentFileImporter : MappedImportBase
{
    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="instanceName">The instance name that is running this importer.</param>
    /// <param name="mainConfigGroup">The configuration for this importer instance.</param>
    public DocumentFileImporter(string instanceName, IConfig mainConfigGroup) : base(instanceName, mainConfigGroup, StringTable.Get(-1086278941))
    {
    }

    protected override IImportSource OpenSource(EvaluationVars variables)
    {
        var archiver = new FileArchiver();
        // When the archiver rejects the configuration, no source is returned at all, rather than a
        // half-configured archiver.
        if (!archiver.Configure(Config, variables))
        {
            return null;
        }

        return archiver;
    }

    protected override (int, IImportProcessor) CreateProcessor(IImportSource source, EvaluationVars variables)
    {
        DmsFileListingSource listing = null;
        try
        {
            // The local-source check is read before the login, so it does not depend on the DMS
            // session.
            bool isLocalSource = IsLocalFileSource(Config);
            // If the DMS login fails, this throws, and the catch below turns that into exit code
            // 4.
            RequireAccess(true);
            // The per-file FileImportTask is used only for a remote source whose connection lacks
            // the no-date-comparison permission; in every other case the backup listing is used.
            if (!isLocalSource && !Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.Permissions.Contains(DMSConnection.NO_DATE_COMPARISON_ON_SEARCH_EXPRESSION))
            {
                listing = new FileImportTask(source.GetFileLock(), null, true);
            }
            else
            {
                listing = new DmsBackupImportTask(source.GetFileLock());
            }

            if (!listing.Configure(Config, variables))
            {
                return (4, null);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteError(StringTable.Get(-1086276352), ex);
            return (4, null);
        }

        return (0, listing);
    }

    public override void Classify(IFileEntry entry, out EntryBase resultItem, out IImportResult resultError)
    {
        resultItem = null;
        resultError = null;
        // Entries of any other type are ignored and leave both outputs null, so the caller
        // receives neither an item nor an error.
        if (!(entry is MailAttachmentContext fsInfo))
        {
            return;
        }

        Logging.WriteInfo(StringTable.Get(-1086279603), fsInfo.FileName());
        if (File.Exists(fsInfo.FileName()))
        {
            try
            {
                // Opening the file and disposing it at once checks that it can be opened; a locked
                // file throws here and gets status code 7 below.
                using (fsInfo.File().GetFileLock().OpenFile(fsInfo.FileName()))
                {
                }

                var tmp = new ImportContext();
                tmp.SetSource(fsInfo.GetFile());
                tmp.SetFileName(fsInfo.FileName());
                tmp.SetParts(new List<TextSanitizer>());
                tmp.SetVariables(new EvaluationVars());

                // Variables are copied key by key into a fresh EvaluationVars instance, not shared
                // with the entry.
                foreach (var item in fsInfo.GetVariables())
                {
                    ImportExtensions.SetVariable(tmp.GetVariables(), item.Key, item.Value);
                }

                foreach (var mapping in mappings)
                {
                    // The context receives a Clone of every mapping rather than the instances held
                    // in the shared mappings list.
                    tmp.GetColumns().Add((TextSanitizer)mapping.Clone());
                }

                resultItem = tmp;
            }
            catch (Exception ex)
            {
                var tmp = new ExecutionRecord();
                tmp.SetFile(fsInfo.GetFile());
                // Status 7 marks a locked file, and 3 marks any other failure.
                tmp.SetStatusCode(ex is FileLockedException ? 7 : 3);
                tmp.SetText(String.Format(StringTable.Get(-1086279626), fsInfo.FileName(), ex.Unwrap().Message));
                tmp.SetStatus(ResultStatus.Error);
                tmp.SetError(ex);
                resultError = tmp;
            }
        }
        else
        {
            // A file that no longer exists gets status 3 with no exception attached.
            var tmp = new ExecutionRecord();
            tmp.SetFile(fsInfo.GetFile());
            tmp.SetStatusCode(3);
            tmp.SetText(String.Format(StringTable.Get(-1086279144), fsInfo.FileName()));
            tmp.SetStatus(ResultStatus.Error);
            resultError = tmp;
        }
    }
}
