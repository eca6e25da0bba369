using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Expression;

/// <summary>
/// Base class for importers that work with configured field mappings.
/// </summary>
abstract class MappedImportBase : ImportJobBase
{
    private string connectionName;

    /// <summary>
    /// Creates the processor for the given import source.
    /// </summary>
    /// <param name="source">The import source.</param>
    /// <param name="variables">Additional expression variables.</param>
    /// <returns>The exit code and the created processor.</returns>
    protected abstract (int, IImportProcessor) CreateProcessor(IImportSource source, EvaluationVars variables);

    /// <summary>
    /// The configured field mappings.
    /// </summary>
    protected List<TextSanitizer> mappings = new List<TextSanitizer>();

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="instanceName">The instance name that is running this importer.</param>
    /// <param name="mainConfigGroup">The configuration for this importer instance.</param>
    /// <param name="connectionName">The name of the DMS connection group in the configuration.</param>
    public MappedImportBase(string instanceName, IConfig mainConfigGroup, string connectionName) : base(instanceName, mainConfigGroup)
    {
        this.connectionName = connectionName;
    }

    /// <summary>
    /// Connect to DMS
    /// </summary>
    /// <param name="expectSessionInCache">If <see langword="true"/> it is assumed that a session exists.</param>
    protected void RequireAccess(bool expectSessionInCache)
    {
        if (!Singleton<DmsSessionManager, DmsSessionManager>.Instance.Login(DmsSessionManager.GetImportSection(Config), connectionName, DmsSessionManager.ResolveServerName(Config), expectSessionInCache))
        {
            throw new Exception("could not connect to DMS");
        }
    }

    /// <summary>
    /// Loads the mappings first, then builds the processor, then checks that every mapped field is
    /// offered; a failure at any step returns exit code 4 with no processor.
    /// </summary>
    public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars variables)
    {
        (int, IImportProcessor) result;
        List<string> fieldNames;
        try
        {
            // The same setting key serves as both list name and group name here, so the mapping
            // list is read from the group named by that key.
            GetFileMappings(StringTable.Get(-1086262211), Config);
        }
        catch (Exception ex)
        {
            Logging.WriteError(StringTable.Get(-1086261814), ex);
            return (4, null);
        }

        result = CreateProcessor(source, variables);
        // A nonzero exit code from the subclass is passed on unchanged, and field validation is
        // skipped.
        if (result.Item1 != 0)
        {
            return result;
        }

        fieldNames = new List<string>();
        // The cast assumes every processor built by a subclass also implements IImportFieldSource;
        // otherwise an InvalidCastException escapes this method.
        foreach (string fieldName in ((IImportFieldSource)result.Item2).FieldNames())
        {
            fieldNames.Add(fieldName);
        }

        if (!AllFieldsPresent(fieldNames))
        {
            return (4, null);
        }

        return result;
    }

    /// <summary>
    /// Collects and validates the field mappings.
    /// </summary>
    /// <param name="groupName">The name of the mapping list.</param>
    /// <param name="mainConfigGroup">The configuration containing the mapping list.</param>
    private void GetFileMappings(string groupName, IConfig mainConfigGroup)
    {
        // Mappings are rebuilt on every call, so entries from an earlier run never linger.
        mappings.Clear();
        IConfig mainConfig = mainConfigGroup;
        IConfig subConfig = null;
        if (mainConfigGroup is MergedConfig mergedConfig)
        {
            mainConfig = mergedConfig.MainConfig;
            subConfig = mergedConfig.SubConfig;
        }

        var jsonSeriesList = new Dictionary<string, string>();
        // Main config entries are read first and later ones with the same remote file overwrite
        // earlier ones.
        foreach (var fileMapConfig in mainConfig.GetListSetting(StringTable.Get(-1086262211), groupName))
        {
            var remoteFile = fileMapConfig.GetStringSetting(StringTable.Get(-1086278416));

            if (string.IsNullOrEmpty(remoteFile))
            {
                throw new Exception("remote file path is mandatory");
            }

            var jsonFile = fileMapConfig.GetStringSetting(StringTable.Get(-1086261826));
            var jsonSeries = fileMapConfig.GetStringSetting(StringTable.Get(-1086261942));
            if (string.IsNullOrEmpty(jsonFile) && string.IsNullOrEmpty(jsonSeries))
            {
                throw new Exception("either a JSON filename or the name of a JSON series is required");
            }

            if (!string.IsNullOrEmpty(jsonFile) && !string.IsNullOrEmpty(jsonSeries))
            {
                throw new Exception("specify either a JSON filename or the name of a JSON series");
            }

            if (string.IsNullOrEmpty(jsonFile))
            {
                // A series name becomes a file name template; for series "Sales" the result is
                // "{Sales}_{ExportDate}_{ExportEnd}.json", with the placeholders expanded later.
                jsonFile = String.Format("{{{0}}}_{{ExportDate}}_{{ExportEnd}}.json", jsonSeries);
            }

            jsonSeriesList[remoteFile] = jsonFile;
        }

        // Sub config entries are validated the same way but only add remote files the main config
        // lacks, so the main config always wins.
        if (subConfig != null)
        {
            foreach (var fileMapConfig in subConfig.GetListSetting(StringTable.Get(-1086262211), groupName))
            {
                var remoteFile = fileMapConfig.GetStringSetting(StringTable.Get(-1086278416));

                if (string.IsNullOrEmpty(remoteFile))
                {
                    throw new Exception("remote file path is mandatory");
                }

                var jsonFile = fileMapConfig.GetStringSetting(StringTable.Get(-1086261826));
                var jsonSeries = fileMapConfig.GetStringSetting(StringTable.Get(-1086261942));
                if (string.IsNullOrEmpty(jsonFile) && string.IsNullOrEmpty(jsonSeries))
                {
                    throw new Exception("either a JSON filename or the name of a JSON series is required");
                }

                if (!string.IsNullOrEmpty(jsonFile) && !string.IsNullOrEmpty(jsonSeries))
                {
                    throw new Exception("specify either a JSON filename or the name of a JSON series");
                }

                if (string.IsNullOrEmpty(jsonFile) && !string.IsNullOrEmpty(jsonSeries))
                {
                    jsonFile = String.Format("{{{0}}}_{{ExportDate}}_{{ExportEnd}}.json", jsonSeries);
                }

                if (!jsonSeriesList.ContainsKey(remoteFile))
                {
                    jsonSeriesList[remoteFile] = jsonFile ?? string.Empty;
                }
            }
        }

        // Each mapping holds the remote file as primary text and the JSON file name as secondary
        // text.
        foreach (var kv in jsonSeriesList)
        {
            var mapping = new TextSanitizer();
            mapping.SetPrimaryText(kv.Key);
            mapping.SetSecondaryText(kv.Value);
            mappings.Add(mapping);
        }
    }

    /// <summary>
    /// Checks that every mapped field is offered by the processor.
    /// </summary>
    /// <param name="fieldNames">The field names offered by the processor.</param>
    /// <returns><see langword="true"/> if all mapped fields are present.</returns>
    internal bool AllFieldsPresent(IEnumerable<string> fieldNames)
    {
        foreach (var mapping in mappings)
        {
            // Comparison ignores case, so "Amount" matches "AMOUNT"; the first missing field is
            // logged and stops the check.
            if (!fieldNames.Any(name => name.ToLower() == mapping.GetPrimaryText().ToLower()))
            {
                Logging.WriteError(StringTable.Get(-1086261519), mapping.GetPrimaryText());
                return false;
            }
        }

        return true;
    }
}
