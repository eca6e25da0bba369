using System;
using System.Collections.Generic;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;

/// <summary>
/// Import source that delivers the items of a mail job.
/// </summary>
sealed class BatchImportProcessor : IImportSource
{
    private int itemProcessingTimeout;
    private MailJob job;

    public IFileLock GetFileLock()
    {
        return new DummyFileLock();
    }

    public void Close()
    {
        // Close calls Prepare on the job, which needs TryInitialize to have set it.
        job.Prepare();
    }

    public IEnumerable<IFileEntry> EnumerateItems(EvaluationVars innerVars)
    {
        foreach (var item in job.GetItems(itemProcessingTimeout))
        {
            // Outer variables are copied into each item as it is yielded, so items carry the
            // caller's variables.
            foreach (var kv in innerVars)
            {
                ImportExtensions.SetVariable(item.GetVariables(), kv.Key, kv.Value);
            }

            yield return item;
        }
    }

    /// <summary>
    /// Attempts to load the configuration from <paramref name="config"/>.
    /// </summary>
    /// <param name="config">Configuration to be loaded.</param>
    /// <param name="innerVars">Additional expression variables.</param>
    /// <returns><see langword="true"/> if the configuration has been loaded successfully.</returns>
    public bool TryInitialize(IConfig config, EvaluationVars innerVars)
    {
        try
        {
            // Any failure while creating or running the job is logged and reported as false.
            job = StateStoreFactory.Create(config);
            job.Execute(config, innerVars);
            TryLoadMainConfig(config, innerVars);
        }
        catch (Exception ex)
        {
            Logging.WriteError(ex.Message, ex);
            return false;
        }

        return true;
    }

    private void TryLoadMainConfig(IConfig config, EvaluationVars innerVars)
    {
        // Defaults to 500 when the setting is absent.
        itemProcessingTimeout = config.GetIntSetting(StringTable.Get(-1086281918), 500);
    }

    public int GetExitCode(IEnumerable<IImportResult> results)
    {
        // The exit code is whatever count the job reports for the results.
        return job.CountMatching(results);
    }
}
