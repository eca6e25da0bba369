/*
 * Provides a config lookup that reports whether the key was present, and an import job that picks
 * its real handler at runtime. ConfigurableCredentialStep logs in to the DMS in PrepareProcessor.
 * It chooses DefaultImportHandler when the connection's permissions list SCAN_IMPORT and
 * PdfScanImporter otherwise, and forwards later Classify calls to that handler.
 */
using System;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;


public static class ConfigExtensions
{
  /// <summary>
  /// valueIsPresent tells the caller whether the result came from the config or from defaultValue.
  /// </summary>
  public static string GetSettingOrDefault(this IConfig cfg, string key, string defaultValue, out bool valueIsPresent)
  {
    valueIsPresent = cfg.HasSetting(key);
    if (valueIsPresent)
    {
      return cfg.GetStringSetting(key);
    }
    else
    {
      return defaultValue;
    }
  }
}



sealed class ConfigurableCredentialStep : ImportJobBase
{
  ImportJobBase coreTransactionRuleHandler;

  public ConfigurableCredentialStep(string name, IConfig cfg)
    : base(name, cfg)
  {
  }


  protected override IImportSource OpenSource(EvaluationVars startVars)
  {
    var result = new DefaultImportContext();

    // When Configure fails, null is returned instead of a source.
    if (!result.Configure(this.Config, startVars))
    {
      return null;
    }

    return result;
  }

  public override (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars)
  {
    if (!Singleton<DmsSessionManager, DmsSessionManager>.Instance.Login(DmsSessionManager.GetImportSection(this.Config), "importer", DmsSessionManager.ResolveServerName(this.Config), false))
    {
      Logging.WriteError("Unable to connect to DMS. Terminating import!");
      // A failed login returns code 100 without choosing a handler.
      return (100, null);
    }


    var configuration = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration;
    // A missing configuration or permission list counts as having no SCAN_IMPORT; the comparison
    // ignores case.
    if (configuration?.Permissions?.Any(r => r.Equals(DMSConnection.SCAN_IMPORT, StringComparison.InvariantCultureIgnoreCase)) ?? false) // Make sure config is complete and contains scanImport info
    {
      coreTransactionRuleHandler = new DefaultImportHandler(GetName(), this.Config);
    }
    else
    {
      coreTransactionRuleHandler = new PdfScanImporter(GetName(), this.Config);
    }

    return coreTransactionRuleHandler.PrepareProcessor(source, vars);
  }

  /// <summary>
  /// Depends on PrepareProcessor having chosen the handler first.
  /// </summary>
  public override void Classify(IFileEntry entry, out EntryBase item, out IImportResult result)
  {
    coreTransactionRuleHandler.Classify(entry, out item, out result);
  }
}
