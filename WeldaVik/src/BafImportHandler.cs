/*
 * Runs an import job that turns mail attachment files into import entries bound to one import
 * definition of a named application. The constructor reads the application name, the response
 * definition id and an optional mapping path from the configuration. PrepareProcessor must obtain
 * a BAF connection, kept in a field, before it hands out an ImportFilesStep. Classify then finds
 * the definition matching the stored settings, optionally builds a JSON mapping from a mapping
 * file expanded per file, and yields either an entry or an error record.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

internal sealed class BafImportHandler : ImportJobBase
{
    private string applicationName;
    private string importId;
    private string mappingFilePath;
    /// <summary>
    /// Set by PrepareProcessor; it stays null until that call and becomes null when the session
    /// manager returns no connection.
    /// </summary>
    private BAFConnection baf;

    /// <summary>
    /// Throws when either required setting is missing or blank; the mapping path is not checked,
    /// and a null or empty path later means no mapping is built.
    /// </summary>
    public BafImportHandler(string filename, IConfig config) : base(filename, config)
    {
        string app = config.GetStringSetting("PAC.Application");
        if (string.IsNullOrWhiteSpace(app))
        {
            throw new Exception("Tag \"PAC.Application\" not found. Ensure <PAC.Application>\"Application Name\"</PAC.Application> is present in the .cfg and not blank.");
        }
        SetApplicationName(app);

        app = config.GetStringSetting("PAC.ResponseDefinitionId");
        if (string.IsNullOrWhiteSpace(app))
        {
            throw new Exception("Tag \"PAC.ResponseDefinitionId\" not found. Ensure <PAC.ResponseDefinitionId>\"ResponseDefinitionId\"</PAC.ResponseDefinitionId> is present in the .cfg and not blank.");
        }
        SetImportId(app);

        SetMappingFilePath(config.GetStringSetting("PAC.FfwParameterSet"));
    }

    #region basic set/get methods
    public string GetApplicationName()
    {
        return applicationName;
    }

    public void SetApplicationName(string value)
    {
        applicationName = value;
    }

    public string GetImportId()
    {
        return importId;
    }

    public void SetImportId(string value)
    {
        importId = value;
    }

    public string GetMappingFilePath()
    {
        return mappingFilePath;
    }

    public void SetMappingFilePath(string value)
    {
        mappingFilePath = value;
    }

    public BAFConnection GetBafConnection()
    {
        return baf;
    }

    public void SetBafConnection(BAFConnection value)
    {
        baf = value;
    }
    #endregion

    protected override IImportSource OpenSource(EvaluationVars vars)
    {
        var archiver = new FileArchiver();
        if (!archiver.Configure(Config, vars))
        {
            return null;
        }
        return archiver;
    }

    /// <summary>
    /// Returns code 4 with no processor when the section is absent or no connection is obtained,
    /// and code 0 with a new ImportFilesStep otherwise.
    /// </summary>
    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
    {
        if (!Config.HasSection(StringTable.Get(-1086278350)))
        {
            Logging.WriteError(StringTable.Get(-1086279376));
            return (4, null);
        }

        SetBafConnection(Singleton<DmsSessionManager, DmsSessionManager>.Instance
            .GetBafConnection(DmsSessionManager.GetImportSection(Config), Constants.SYSTEM_VISIBLE_NAME, DmsSessionManager.ResolveServerName(Config)));
        if (GetBafConnection() == null)
        {
            return (4, null);
        }
        return (0, new ImportFilesStep());
    }

    public override void Classify(IFileEntry file, out EntryBase entry, out IImportResult result)
    {
        // The definition is looked up for every file, before the type check below, so a missing
        // definition throws even for entries that are not mail attachments.
        var definition = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetImportDefinitions()
            .FirstOrDefault(IsMatchingDefinition);
        if (definition == null)
        {
            throw new Exception(string.Format(StringTable.Get(-1086279028), GetImportId(), GetApplicationName()));
        }

        // Files that are not attachments get neither an entry nor a result.
        entry = null;
        result = null;
        if (!(file is MailAttachmentContext attachment))
        {
            return;
        }

        string mapping = null;
        if (!string.IsNullOrEmpty(GetMappingFilePath()))
        {
            try
            {
                string mappingPath;
                string[] lines;
                try
                {
                    // The path is an expression evaluated with the attachment's variables, so each
                    // file may use a different mapping file.
                    mappingPath = Path.GetFullPath(ExpressionProcessing.Process(GetMappingFilePath(), attachment.GetVariables()));
                }
                catch (Exception pathError)
                {
                    throw new Exception(StringTable.Get(-1086277794), pathError);
                }
                if (!File.Exists(mappingPath))
                {
                    throw new Exception(StringTable.Get(-1086277860) + mappingPath + StringTable.Get(-1086277834));
                }
                lines = File.ReadAllLines(mappingPath);
                // For an empty file the joined text is empty, which fails JSON parsing below.
                if (lines.Length != 0)
                {
                    lines = ExpressionProcessing.Process(lines, attachment.GetVariables());
                }
                try
                {
                    // Parsing and serializing again normalizes the mapping: trailing commas are
                    // accepted, so {"a":1,} becomes an indented object with the single property a.
                    var values = JsonSerializer.Deserialize<Dictionary<string, object>>(string.Join(StringTable.Get(-1086279085), lines), new JsonSerializerOptions { AllowTrailingCommas = true });
                    mapping = JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true });
                }
                catch (Exception jsonError)
                {
                    throw new Exception(StringTable.Get(-1086279077), jsonError);
                }
            }
            catch (Exception mappingError)
            {
                Logging.WriteError(mappingError.Message, mappingError);
                var mappingRecord = new ExecutionRecord();
                mappingRecord.SetFile(attachment.GetFile());
                mappingRecord.SetStatusCode(3);
                mappingRecord.SetText(string.Format("File {0} does not exist.", attachment.FileName()));
                mappingRecord.SetStatus(ResultStatus.Error);
                result = mappingRecord;
                return;
            }
        }

        if (File.Exists(attachment.FileName()))
        {
            // Mapping is null here when no mapping path is configured.
            entry = new ImportFileEntry(definition, attachment, mapping);
            return;
        }

        var record = new ExecutionRecord();
        record.SetFile(attachment.GetFile());
        record.SetStatusCode(3);
        record.SetText(string.Format("File {0} does not exist.", attachment.FileName()));
        record.SetStatus(ResultStatus.Error);
        result = record;
    }

    /// <summary>
    /// The application setting may equal either the definition's name or its id, but the definition
    /// id must equal the import id; the first match wins.
    /// </summary>
    private bool IsMatchingDefinition(ImportDefinition definition)
    {
        return (definition.ApplicationName == GetApplicationName() || definition.ApplicationId == GetApplicationName())
            && definition.Id == GetImportId();
    }
}
