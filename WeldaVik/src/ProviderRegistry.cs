/*
 * Keeps a fixed table of factory entries, each pairing a config key with a constructor for one
 * schedule type, and uses it to build the worker's set of schedules. Before each worker cycle, for
 * every entry it reads the item sections listed under that key, layers them over optional defaults
 * sections, checks each item's name, and asks the factory for a schedule. All schedules go into
 * one map keyed by name, so names must be unique across every key. The map is handed to SyncItems
 * only if every entry succeeded. Secret settings in nested source sections are flagged as
 * encrypted before any factory sees the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;

/// <summary>
/// Builds one schedule per configured source from the factory table and keeps the running set in
/// sync.
/// </summary>
internal sealed class ProviderRegistry : PollingWorker
{
  /// <summary>
  /// The root configuration; every cycle reads its defaults sections and the per-key item lists
  /// from it.
  /// </summary>
  private IConfig config;
  /// <summary>
  /// Filled once in the constructor; its order sets the order in which sources are built and which
  /// failure ends a cycle first.
  /// </summary>
  private List<FactoryEntry> factories = new List<FactoryEntry>();

  public ProviderRegistry(IConfig config)
  {
    this.config = config;
    // Each entry holds a key, which names both a config section and a list setting, a description
    // passed to GetListSetting, and a factory that takes the item name and its merged section.
    FactoryEntry documentEntry = new FactoryEntry();
    documentEntry.SetKey(StringTable.yf(-1086278516));
    documentEntry.SetDescription(StringTable.yf(-1086278498));
    // The first two keys both create DocumentFileImporter.
    documentEntry.SetFactory((string name, IConfig section) => new DocumentFileImporter(name, section));
    this.factories.Add(documentEntry);
    FactoryEntry documentEntry2 = new FactoryEntry();
    documentEntry2.SetKey(StringTable.yf(-1086278479));
    documentEntry2.SetDescription(StringTable.yf(-1086278468));
    documentEntry2.SetFactory((string name, IConfig section) => new DocumentFileImporter(name, section));
    this.factories.Add(documentEntry2);
    FactoryEntry mimeEntry = new FactoryEntry();
    mimeEntry.SetKey(StringTable.yf(-1086278584));
    mimeEntry.SetDescription(StringTable.yf(-1086278565));
    mimeEntry.SetFactory((string name, IConfig section) => new MimeImportHandler(name, section));
    this.factories.Add(mimeEntry);
    FactoryEntry attachmentEntry = new FactoryEntry();
    attachmentEntry.SetKey(StringTable.yf(-1086278549));
    attachmentEntry.SetDescription(StringTable.yf(-1086278654));
    attachmentEntry.SetFactory((string name, IConfig section) => new FileAttachmentProcessor(name, section));
    this.factories.Add(attachmentEntry);
    FactoryEntry credentialEntry = new FactoryEntry();
    credentialEntry.SetKey(StringTable.yf(-1086278630));
    credentialEntry.SetDescription(StringTable.yf(-1086278612));
    credentialEntry.SetFactory((string name, IConfig section) => new ConfigurableCredentialStep(name, section));
    this.factories.Add(credentialEntry);
    FactoryEntry pdfEntry = new FactoryEntry();
    pdfEntry.SetKey(StringTable.yf(-1086278593));
    // Shares its description string with the credential entry.
    pdfEntry.SetDescription(StringTable.yf(-1086278612));
    pdfEntry.SetFactory((string name, IConfig section) => new PdfScanImporter(name, section));
    this.factories.Add(pdfEntry);
    FactoryEntry xmlTaskEntry = new FactoryEntry();
    xmlTaskEntry.SetKey(StringTable.yf(-1086278185));
    xmlTaskEntry.SetDescription(StringTable.yf(-1086278170));
    xmlTaskEntry.SetFactory((string name, IConfig section) => new XmlImportTask(name, section));
    this.factories.Add(xmlTaskEntry);
    FactoryEntry xmlFileEntry = new FactoryEntry();
    xmlFileEntry.SetKey(StringTable.yf(-1086278154));
    xmlFileEntry.SetDescription(StringTable.yf(-1086278255));
    xmlFileEntry.SetFactory((string name, IConfig section) => new XmlFileImporter(name, section));
    this.factories.Add(xmlFileEntry);
    FactoryEntry erpEntry = new FactoryEntry();
    erpEntry.SetKey(StringTable.yf(-1086278231));
    erpEntry.SetDescription(StringTable.yf(-1086278213));
    erpEntry.SetFactory((string name, IConfig section) => new ErpFileImportTask(name, section));
    this.factories.Add(erpEntry);
    FactoryEntry bafEntry = new FactoryEntry();
    bafEntry.SetKey(StringTable.yf(-1086278326));
    bafEntry.SetDescription(StringTable.yf(-1086278307));
    bafEntry.SetFactory((string name, IConfig section) => new BafImportHandler(name, section));
    this.factories.Add(bafEntry);
  }

  /// <summary>
  /// Stops at the first invalid or failing source and then skips the sync entirely, leaving the
  /// previous set of items untouched.
  /// </summary>
  protected override bool BeforeThreadWork()
  {
    // Rebuilt from nothing on each cycle, and shared by all keys, so the same name used under two
    // keys counts as a duplicate.
    Dictionary<string, Schedule> providers = new Dictionary<string, Schedule>();
    foreach (FactoryEntry entry in this.factories)
    {
      if (!this.AddProviders(entry, providers))
        return false;
    }
    // Reached only when AddProviders succeeded for every factory entry.
    if (!this.SyncItems(providers.Values))
      return false;
    return true;
  }

  private bool AddProviders(FactoryEntry entry, IDictionary<string, Schedule> providers)
  {
    string description = entry.Description();
    string key = entry.Key();
    // Defaults come from a root section and an optional per-key section.
    IConfig rootDefaults = null;
    // Root defaults are prepared again for each factory entry, since AddProviders runs once per
    // entry.
    if (this.config.HasSection(StringTable.yf(-1086278291)))
    {
      rootDefaults = this.config.GetSection(StringTable.yf(-1086278291));
      this.PrepareConfig(description, rootDefaults);
    }
    if (this.config.HasSection(key))
    {
      IConfig sectionDefaults = null;
      if (this.config.GetSection(key).HasSection(StringTable.yf(-1086278291)))
      {
        sectionDefaults = this.config.GetSection(key).GetSection(StringTable.yf(-1086278291));
        this.PrepareConfig(description, sectionDefaults);
      }
      // Each element is the section of one configured item under this key.
      IConfig[] listSetting = this.config.GetListSetting(key, description);
      for (int index = 0; index < listSetting.Length; ++index)
      {
        // Runs before the factory is called, so the item's secret setting is already flagged as
        // encrypted when the schedule is built.
        this.PrepareConfig(description, listSetting[index]);
        // The same setting key that ImportJobBase.Run stores as the job-name variable; here it
        // also becomes the dictionary key.
        string stringSetting = listSetting[index].GetStringSetting(StringTable.yf(-1086278416));
        if (!this.ValidateName(stringSetting, providers.Keys))
          return false;
        IConfig mergedConfig;
        // Precedence is item over key defaults over root defaults; absent layers are left out.
        if (rootDefaults == null)
          mergedConfig = sectionDefaults != null ? (IConfig) new MelnoTec.Common.MergedConfig(listSetting[index], sectionDefaults) : listSetting[index];
        else if (sectionDefaults == null)
          mergedConfig = new MelnoTec.Common.MergedConfig(listSetting[index], rootDefaults);
        else
          mergedConfig = new MelnoTec.Common.MergedConfig(listSetting[index], new MelnoTec.Common.MergedConfig(sectionDefaults, rootDefaults));
        try
        {
          // A duplicate name is caught by ValidateName first, so Add does not throw on it here.
          if (entry.Factory() != null)
            providers.Add(stringSetting, entry.Factory()(stringSetting, mergedConfig));
        }
        catch (Exception ex)
        {
          // A factory exception ends this entry and, through BeforeThreadWork, the sync for the
          // whole cycle.
          Logging.WriteError(StringTable.yf(-1086278397) + stringSetting + StringTable.yf(-1086278357), ex);
          return false;
        }
      }
    }
    return true;
  }

  private void PrepareConfig(string description, IConfig section)
  {
    // Only the nested source section is touched; settings on the given section itself are left as
    // they are.
    ProviderRegistry.ProtectSourceSecret(section);
  }

  /// <summary>
  /// Marks the password of a nested source section as encrypted.
  /// </summary>
  private static void ProtectSourceSecret(IConfig section)
  {
    // The same section name from which ImportJobBase.IsLocalFileSource reads the source path.
    if (section.HasSection(StringTable.yf(-1086278350)))
      ProviderRegistry.EnsureDefaultSetting(section.GetSection(StringTable.yf(-1086278350)), StringTable.yf(-1086277946));
  }

  private static void ProtectSecret(IConfig section)
  {
    if (section == null || !section.HasSetting(StringTable.yf(-1086277946)))
      return;
    ProviderRegistry.EnsureDefaultSetting(section, StringTable.yf(-1086277946));
  }

  /// <summary>
  /// Does nothing when the setting is absent; a failure to register the default is only logged,
  /// never thrown.
  /// </summary>
  public static void EnsureDefaultSetting(IConfig section, string settingName)
  {
    if (section == null || !section.HasSetting(settingName))
      return;
    // Registers a single default for the setting, with an empty value and the Encrypted flag.
    ConfigDefaultSetting[] defaultSettings = new ConfigDefaultSetting[1]
    {
      new ConfigDefaultSetting()
      {
        Name = settingName,
        Value = string.Empty,
        Flags = ConfigValueFlag.Encrypted
      }
    };
    try
    {
      section.SetDefaultSettings(defaultSettings);
    }
    catch (Exception ex)
    {
      // Logged only at info level, so a section that rejects defaults still gives a usable config.
      Logging.WriteInfo(StringTable.yf(-1086277929) + ex.Message);
    }
  }

  /// <summary>
  /// Rejects null, empty, pattern-mismatched and duplicate names; comparison is exact and
  /// case-sensitive.
  /// </summary>
  private bool ValidateName(string name, IEnumerable<string> existingNames)
  {
    ProviderRegistry.ValueMatcher matcher = new ProviderRegistry.ValueMatcher();
    // Pattern holds the plain name; it is compared literally and is never used as a regular
    // expression.
    matcher.Pattern = name;
    if (matcher.Pattern == null)
    {
      Logging.WriteError(StringTable.yf(-1086278004));
      return false;
    }
    if (matcher.Pattern.Length == 0)
    {
      Logging.WriteError(StringTable.yf(-1086278072));
      return false;
    }
    // This check comes after the null and empty checks, so IsMatch never receives null.
    if (!Regex.IsMatch(matcher.Pattern, StringTable.yf(-1086278144)))
    {
      Logging.WriteError(StringTable.yf(-1086278113));
      return false;
    }
    // Any stops at the first equal key. For example, with an existing key "A", a new name "a"
    // passes because the comparison is case-sensitive.
    if (!existingNames.Any<string>(new Func<string, bool>(matcher.Matches)))
      return true;
    Logging.WriteError(StringTable.yf(-1086277667), matcher.Pattern);
    return false;
  }

  /// <summary>
  /// Logs the DMS session out after each cycle when a session manager exists.
  /// </summary>
  protected override void CompleteCycle()
  {
    if (Singleton<DmsSessionManager, DmsSessionManager>.Instance == null)
      return;
    Singleton<DmsSessionManager, DmsSessionManager>.Instance.Logout();
  }

  /// <summary>
  /// Wraps the candidate name so its Matches method can serve as the predicate for Any.
  /// </summary>
  private sealed class ValueMatcher
  {
    public string Pattern;

    public ValueMatcher()
    {
    }

    internal bool Matches(string value)
    {
      // string.Equals compares ordinally; value comes from dictionary keys, which are never null.
      return value.Equals(this.Pattern);
    }
  }
}
