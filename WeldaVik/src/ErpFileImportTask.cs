/*
 * Reads a mail attachment using the import configuration that matches the configured table and
 * import configuration name, and turns it into an import payload or an error record. The
 * constructor fixes both names. Each Classify call looks them up again through FindImportConfig
 * and FindViewAction in the session manager's lists. connectImporter then parses the file with an
 * importer chosen by the configuration's type. PrepareProcessor connects first and creates the
 * processor only after that, returning any nonzero connection code unchanged.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.ERP.Util.DataImport;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// Provides a task that reads data files and prepares them for the import into an ERP table.
/// </summary>
internal sealed class ErpFileImportTask : ErpJobBase
{
    /// <summary>
    /// Table name fixed by the constructor and compared with view action names and table entries in
    /// the lookups.
    /// </summary>
    string TableValue;
    /// <summary>
    /// Import configuration name taken from the IMPORTCONFIG setting; it is not checked, so it may
    /// be null or empty.
    /// </summary>
    string ImportConfigName;

    public ErpFileImportTask(string name, IConfig config)
        : base(name, config, Strings.ErpFileImport_TaskKind)
    {
        // A missing or whitespace-only table setting stops construction with an exception, so
        // every instance has a table name.
        string table = config.GetStringSetting(CkCfg.TABLE);
        if (string.IsNullOrWhiteSpace(table))
            throw new Exception(Strings.ERP_NoTable);
        SetTableName(table);
        SetConfigName(config.GetStringSetting(CkCfg.IMPORTCONFIG));
    }

    protected override IImportSource OpenSource(EvaluationVars vars)
    {
        ContentFilter filter = new ContentFilter();
        // The filter reads from the configured import path; when Configure rejects the config and
        // vars, null is returned instead of a source.
        filter.SetSourcePath(Config.GetStringSetting(CkCfg.IMPORTPATH));
        if (!filter.Configure(Config, vars))
            return null;
        return filter;
    }

    protected string GetTableName()
    {
        return TableValue;
    }

    private void SetTableName(string value)
    {
        TableValue = value;
    }

    protected string GetConfigName()
    {
        return ImportConfigName;
    }

    private void SetConfigName(string value)
    {
        ImportConfigName = value;
    }

    /// <summary>
    /// Gets the view action that belongs to the configured table and import configuration.
    /// </summary>
    public ERPViewAction FindViewAction()
    {
        ERPViewAction[] viewactions = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions();
        if (viewactions == null)
            return null;
        // The first action that is a POST_MAIL action, whose name equals the table and whose
        // parameter equals the config name, is used; both comparisons are ordinal and
        // case-sensitive.
        return viewactions.FirstOrDefault(IsMatchingViewAction);
    }

    /// <summary>
    /// Gets the import configuration of the configured table.
    /// </summary>
    public ERPFileImportConfig FindImportConfig()
    {
        // The lookup goes from the table list to that table's configurations; a null list or no
        // match at any step yields null, which Classify reports as a missing import configuration.
        TableWithImportConfig[] tables = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetImportConfigurations();
        if (tables == null)
            return null;

        TableWithImportConfig table = tables.FirstOrDefault(IsMatchingTable);
        if (table == null)
            return null;

        ERPFileImportConfig[] configs = table.ImportConfig;
        if (configs == null)
            return null;

        return configs.FirstOrDefault(IsMatchingImportConfig);
    }

    /// <summary>
    /// Creates the processor for the data to import.
    /// </summary>
    /// <param name="source">The import source.</param>
    /// <param name="vars">The variables to use in the expression filter.</param>
    /// <returns>The result code and the processor.</returns>
    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
    {
        // A nonzero connection code is handed straight back with no processor.
        int receivecode = Connect();
        if (receivecode != 0)
            return (receivecode, null);

        DataImportProcessor processor = new DataImportProcessor();
        // Code 4 marks a processor that does not accept this config and vars; the processor is
        // still returned with the code.
        if (!processor.Accepts(Config, vars)) return (4, processor);
        return (0, processor);
    }

    private bool connectImporter(IImportSource source, ERPFileImportConfig ImportConfig, string FilePath, out DataImportField[] fields, out string[][] all)
    {
        using (var importer = DataImporterFactory.GetImporterForType(ImportConfig.Type, ImportConfig.Config))
        {
            var errorMessage = string.Empty;
            // The file is opened through the source's file lock and closed as soon as GetData has
            // filled the rows and fields.
            using (var data = source.GetFileLock().OpenFile(FilePath))
            {
                importer.SetStream(data, false);
                importer.GetData(null, out all, out fields, out errorMessage);
            }
            // Any nonempty error message from GetData counts as failure; it is logged here and
            // Classify builds a status 3 record.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Logging.WriteError(errorMessage);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Reads the data of an attached file.
    /// </summary>
    /// <param name="entry">The file entry.</param>
    /// <param name="item">The data read from the file.</param>
    /// <param name="result">The error result, if the file could not be read.</param>
    public override void Classify(IFileEntry entry, out EntryBase item, out IImportResult result)
    {
        // Both outputs start null, so an entry that is not a mail attachment yields neither a
        // payload nor an error.
        item = null;
        result = null;
        MailAttachmentContext attachment = entry as MailAttachmentContext;
        if (attachment == null)
            return;

        Logging.WriteInfo(Strings.ERP_Trying_Import_Attachment, attachment.FileName());
        if (File.Exists(attachment.FileName()))
        {
            try
            {
                // Opening and at once closing the file checks that it can be locked; a
                // FileLockedException here reaches the catch and gives status 7 instead of 3.
                using (attachment.File().GetFileLock().OpenFile(attachment.FileName()))
                { }
                ERPFileImportConfig importConfig = FindImportConfig();
                ERPViewAction viewAction = FindViewAction();
                // Both lookups must succeed; the thrown exception is caught below and becomes a
                // status 3 record naming the table and the config.
                if (importConfig == null || viewAction == null)
                    throw new Exception(string.Format(Strings.ERP_MissingERPImportConfig, GetTableName(), GetConfigName()));

                if (connectImporter(attachment.File(), importConfig, attachment.FileName(), out DataImportField[] fields, out string[][] all))
                {
                    ImportPayload payload = new ImportPayload();
                    payload.SetSource(attachment.GetFile());
                    payload.SetFileConfig(importConfig);
                    payload.SetFields(fields);
                    payload.SetRows(all);
                    // The view action's DialogRef is passed to the payload as its header row
                    // count.
                    payload.SetHeaderRowCount(viewAction.DialogRef);
                    item = payload;
                }
                else
                {
                    ExecutionRecord error = new ExecutionRecord();
                    error.SetFile(attachment.GetFile());
                    error.SetStatusCode(3);
                    error.SetText(string.Format(Strings.ERP_Couldnt_Import_Attachment_file, attachment.FileName()));
                    error.SetStatus(ResultStatus.Error);
                    result = error;
                }
            }
            catch (Exception Ex)
            {
                ExecutionRecord error = new ExecutionRecord();
                error.SetFile(attachment.GetFile());
                // Status 7 means a locked file and 3 means any other failure; the text uses the
                // unwrapped exception's message, while the full exception is kept on the record.
                error.SetStatusCode(Ex is FileLockedException ? 7 : 3);
                error.SetText(string.Format(Strings.ERP_Error_Importing_Attachment_file, attachment.FileName(), MelnoTec.Common.ExceptionExtensions.Unwrap(Ex).Message));
                error.SetStatus(ResultStatus.Error);
                error.SetError(Ex);
                result = error;
            }
        }
        else
        {
            ExecutionRecord error = new ExecutionRecord();
            error.SetFile(attachment.GetFile());
            error.SetStatusCode(3);
            error.SetText(string.Format(Strings.ERP_Attachment_eml_File_not_found, attachment.FileName()));
            error.SetStatus(ResultStatus.Error);
            result = error;
        }
    }

    private bool IsMatchingViewAction(ERPViewAction action)
    {
        return action.ActionType == ERPActionType.POST_MAIL &&
            string.Equals(action.ActionName, GetTableName()) &&
            string.Equals(action.ActionParameter, GetConfigName());
    }

    private bool IsMatchingTable(TableWithImportConfig table)
    {
        return table.Table == GetTableName();
    }

    private bool IsMatchingImportConfig(ERPFileImportConfig config)
    {
        return config.Name == GetConfigName();
    }
}
