/*
 * Runs one scheduled import as repeated passes over a source. A subclass opens the source,
 * prepares a processor and sorts each item into either a ready result or an entry to process. Run
 * prepares the processor once, on the first item, then batches the entries of each pass through
 * it. It folds every pass's exit code into the highest value seen. The source is closed on every
 * exit path.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.PAC;

/// <summary>
/// Base for scheduled imports: opens a source, classifies its items and feeds them to a processor;
/// Run returns the run's exit code.
/// </summary>
internal abstract class ImportJobBase : Schedule
{
  protected abstract IImportSource OpenSource(EvaluationVars vars);

  public abstract (int, IImportProcessor) PrepareProcessor(IImportSource source, EvaluationVars vars);

  public abstract void Classify(IFileEntry item, out EntryBase entry, out IImportResult result);

  public ImportJobBase(string name, IConfig config)
    : base(name, config)
  {
  }

  /// <summary>
  /// Throws if the section lacks the path setting or holds an empty value. Uri(string) also throws
  /// on a relative path. An absolute local path such as C:\in or a file: URI gives true.
  /// </summary>
  protected static bool IsLocalFileSource(IConfig config)
  {
    IConfig section = config.GetSection(StringTable.yf(-1086278350));
    if (!section.HasSetting(StringTable.yf(-1086261659)))
      throw new Exception(StringTable.yf(-1086261649));
    string path = section.GetStringSetting(StringTable.yf(-1086261659), string.Empty);
    if (String.IsNullOrEmpty(path))
      throw new Exception(StringTable.yf(-1086261649));
    Uri uri = new Uri(path);
    return uri.IsFile;
  }

  /// <summary>
  /// Exit codes: 4 if no source opens, the prepare code if it is nonzero, 100 if no processor is
  /// prepared, 1 on any exception, at least 2 if no item is ever seen, and otherwise the highest
  /// code returned by GetExitCode.
  /// </summary>
  internal override int Run()
  {
    int exitCode = 0;
    int prepareCode;
    IImportProcessor processor = null;
    EvaluationVars evaluationVars = new EvaluationVars();
    evaluationVars.SetVariable(StringTable.yf(-1086278416), this.GetName());
    IImportSource source = null;
    try
    {
      source = this.OpenSource(evaluationVars);
      if (source == null)
        return 4;
      List<EntryBase> entryList = new List<EntryBase>();
      List<IImportResult> resultList = new List<IImportResult>();
      bool anyItemSeen = false;
      bool itemSeenInPass;
      // Passes repeat until one yields no item, so the loop ends only when the source's
      // enumeration comes back empty. That last empty pass still calls GetExitCode with an empty
      // list.
      do
      {
        itemSeenInPass = false;
        entryList.Clear();
        resultList.Clear();
        foreach (IFileEntry fileEntry in source.EnumerateItems(evaluationVars))
        {
          anyItemSeen = true;
          // The processor is prepared lazily, so a source with no items never calls
          // PrepareProcessor.
          if (processor == null)
          {
            (prepareCode, processor) = this.PrepareProcessor(source, evaluationVars);
            if (prepareCode != 0)
              return prepareCode;
            if (processor == null)
              return 100;
            // Only the first item receives the run's variables, and keys it already holds are not
            // overwritten.
            if (fileEntry is IVariableHolder holder)
            {
              foreach (var keyValuePair in evaluationVars)
              {
                if (!holder.GetVariables().ContainsKey(keyValuePair.Key))
                  ImportExtensions.SetVariable(holder.GetVariables(), keyValuePair.Key, keyValuePair.Value);
              }
            }
          }
          itemSeenInPass = true;
          this.Classify(fileEntry, out EntryBase entry, out IImportResult result);
          // A ready result takes precedence over an entry. If Classify returns neither, the item
          // is dropped without a result.
          if (result != null)
            resultList.Add(result);
          else if (entry != null)
            entryList.Add(entry);
        }
        if (entryList.Count > 0)
          resultList.AddRange(processor.ProcessEntries(entryList));
        // Math.Max keeps the worst code across passes: passes returning 0, then 3, then 0 end with
        // 3.
        exitCode = Math.Max(exitCode, source.GetExitCode(resultList));
      }
      while (itemSeenInPass);
      if (!anyItemSeen)
        exitCode = Math.Max(exitCode, 2);
    }
    catch (Exception ex)
    {
      Logging.WriteException(ex);
      return 1;
    }
    finally
    {
      // Close failures are swallowed so they cannot replace the exit code or an exception already
      // being handled.
      try
      {
        if (source != null)
          source.Close();
      }
      catch
      {
      }
    }
    return exitCode;
  }
}
