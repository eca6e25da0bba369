/*
 * Imports files from a source directory as import items, then moves each file to an archive or
 * error directory according to its result. ScanFiles runs once per cycle and fills a stack with
 * the files whose names match the configured regex, keeping their named captures. EnumerateItems
 * pops a bounded batch, has the Loader group it, and turns each file into an item. GetExitCode
 * then routes each result through MoveFile. Moves that fail are kept in pending lists and retried
 * when the same file appears again. Close resets the scan state and prunes old dated archive
 * folders.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Configure must succeed before EnumerateItems, because it sets the directories, FilePattern and
/// Loader. GetExitCode reads groups, which EnumerateItems sets, so EnumerateItems must run first.
/// </summary>
internal class FileArchiver : IImportSource
{
  protected string FilePattern;
  protected IGroupResolver Loader;
  /// <summary>
  /// Maps each group key from the Loader to that group's files, keyed by full path, with the
  /// variables for each file.
  /// </summary>
  private Dictionary<string, Dictionary<string, EvaluationVars>> groups;
  /// <summary>
  /// Null means no scan has run in the current cycle. Close sets it back to null, so the next
  /// EnumerateItems scans again.
  /// </summary>
  private Stack<KeyValueBag> pendingFiles;
  protected SearchOption searchOption;
  private int retentionDays = -1;
  private int maxFilesPerRun = 500;
  private string sourceDirectory;
  private string archiveDirectory;
  private bool useDateFolder;
  private bool useSubFolder;
  private string errorDirectory;
  private string subFolderName;
  /// <summary>
  /// Files whose move failed. They are not cleared by Close, so a file still in the source is
  /// retried on a later run instead of being imported again.
  /// </summary>
  private List<string> pendingArchiveMoves = new List<string>();
  private List<string> pendingErrorMoves = new List<string>();
  /// <summary>
  /// Files left in place because no target directory is set. The list is skipped during enumeration
  /// and cleared by Close.
  /// </summary>
  private List<string> handledFiles = new List<string>();
  private IFileLock fileLock;

  public FileArchiver()
  {
  }

  protected sealed class FileSource : FileHandle
  {
    private string filePath;

    public string GetFilePath()
    {
      return this.filePath;
    }

    public void SetFilePath(string path)
    {
      this.filePath = path;
    }
  }

  /// <summary>
  /// Pops at most maxFilesPerRun files, so a directory with 1200 matches and the default of 500
  /// takes three calls. Because the list is a stack, files come out in the reverse of scan order.
  /// Files waiting for a retried move are moved and are not returned as items.
  /// </summary>
  public IEnumerable<IFileEntry> EnumerateItems(EvaluationVars variables)
  {
    var items = new List<MailAttachmentContext>();

    if (this.pendingFiles == null)
      ScanFiles();
    if (this.pendingFiles.Count == 0)
    {
      // Sets groups to an empty dictionary so GetExitCode can still enumerate it when nothing was
      // found.
      this.groups = new Dictionary<string, Dictionary<string, EvaluationVars>>();
      return new List<MailAttachmentContext>();
    }

    Dictionary<string, EvaluationVars> fileVariables = new Dictionary<string, EvaluationVars>();

    int count = 0;
    while (this.pendingFiles.Count > 0 && count < this.maxFilesPerRun)
    {
      KeyValueBag bag = this.pendingFiles.Pop();
      EvaluationVars evaluationVars = new EvaluationVars();

      foreach (KeyValuePair<string, string> keyValuePair in bag.Values())
        ImportExtensions.SetVariable(evaluationVars, keyValuePair.Key, keyValuePair.Value);
      // Bag names are full paths from Directory.GetFiles, so Add never sees a duplicate key here.
      fileVariables.Add(bag.Name(), evaluationVars);
      ++count;
    }
    Logging.WriteInfo(fileVariables.Count == 1 ? StringTable.yf(-1086284295) : string.Format(StringTable.yf(-1086284333), fileVariables.Count));

    this.groups = this.Loader.GroupVariables(fileVariables);
    foreach (KeyValuePair<string, Dictionary<string, EvaluationVars>> group in this.groups)
    {
      foreach (KeyValuePair<string, EvaluationVars> entry in group.Value)
      {
        string filePath = entry.Key;
        if (!this.handledFiles.Contains(filePath))
        {
          if (this.pendingArchiveMoves.Contains(filePath))
          {
            // Retries the archive move. The path leaves the pending list only on success and is
            // not imported a second time.
            if (!string.IsNullOrEmpty(this.archiveDirectory) && this.MoveFile(filePath, 0))
              this.pendingArchiveMoves.Remove(filePath);
          }
          else if (this.pendingErrorMoves.Contains(filePath))
          {
            if (!string.IsNullOrEmpty(this.errorDirectory) && this.MoveFile(filePath, 3))
              this.pendingErrorMoves.Remove(filePath);
          }
          else
          {
            MailAttachmentContext item = new MailAttachmentContext();
            item.SetFile(this);
            FileSource source = new FileSource();
            source.SetFilePath(filePath);
            item.SetSource(source);
            item.SetVariables(new EvaluationVars());
            item.SetFileName(filePath);

            ImportExtensions.SetVariable(item.GetVariables(), StringTable.yf(-1086286990), filePath);
            ImportExtensions.SetVariable(item.GetVariables(), StringTable.yf(-1086284390), Path.GetFileName(filePath));
            // The variables are set in this order: fixed path values, path parts, the file's regex
            // captures, then the caller's variables.
            AddPathVariables(item.GetVariables(), filePath);
            foreach (KeyValuePair<string, object> keyValuePair in entry.Value)
              ImportExtensions.SetVariable(item.GetVariables(), keyValuePair.Key, keyValuePair.Value);
            foreach (KeyValuePair<string, object> keyValuePair in variables)
              ImportExtensions.SetVariable(item.GetVariables(), keyValuePair.Key, keyValuePair.Value);
            items.Add(item);
          }
        }
      }
    }
    return items;
  }

  private void ScanFiles()
  {
    Logging.WriteInfo(StringTable.yf(-1086284374));
    // A new empty stack is made before the listing, so a listing that fails leaves an empty stack
    // and EnumerateItems returns no items.
    this.pendingFiles = new Stack<KeyValueBag>();
    // The pattern is matched case-insensitively against the file name only. The directory part of
    // the path is not tested.
    Regex pattern = new Regex(this.FilePattern, RegexOptions.IgnoreCase);
    string[] files = null;
    try
    {
      files = Directory.GetFiles(this.sourceDirectory, StringTable.yf(-1086284471), this.searchOption);
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086284463) + this.sourceDirectory + StringTable.yf(-1086280877), ex);
      return;
    }
    foreach (string file in files)
    {
      if (File.Exists(file))
      {
        Match match = pattern.Match(Path.GetFileName(file));
        if (match.Success)
        {
          KeyValueBag bag = new KeyValueBag(file);
          foreach (string groupName in pattern.GetGroupNames())
          {
            // Skips one group name taken from the string table, unnamed empty names, and optional
            // groups that captured nothing, so only groups that matched become variables.
            if (groupName != StringTable.yf(-1086276816) && groupName.Length > 0 && match.Groups[groupName].Captures.Count > 0)
              bag.Values().Add(groupName, match.Groups[groupName].Value);
          }
          this.pendingFiles.Push(bag);
        }
      }
    }
    if (this.pendingFiles.Count == 0)
    {
      Logging.WriteInfo(StringTable.yf(-1086284426));
    }
    else
    {
      Logging.WriteInfo(this.pendingFiles.Count > 1 ? string.Format(StringTable.yf(-1086284094), this.pendingFiles.Count) : StringTable.yf(-1086284514));
    }
  }

  /// <summary>
  /// Exposes the file's subfolders relative to the source directory as two arrays, one in order and
  /// one reversed. For source C:\in\ and file C:\in\a\b\x.txt, the directory is C:\in\a\b and the
  /// text after the source length is a\b, giving [a, b] and [b, a]. A file at the top level has
  /// directory C:\in, which is shorter than C:\in\, so both arrays stay empty.
  /// </summary>
  private void AddPathVariables(EvaluationVars variables, string filePath)
  {
    ImportExtensions.SetVariable(variables, StringTable.yf(-1086284057), this.sourceDirectory);
    ImportExtensions.SetVariable(variables, StringTable.yf(-1086281186), new string[0]);
    ImportExtensions.SetVariable(variables, StringTable.yf(-1086284042), new string[0]);
    string directoryName = Path.GetDirectoryName(filePath);
    if (string.Compare(directoryName, this.sourceDirectory) != 0 && directoryName.Length > this.sourceDirectory.Length)
    {
      int index = this.sourceDirectory.Length;
      // Skips one separator at the cut point if there is one, so the first part is not an empty
      // string.
      if (directoryName.Length > index && (directoryName[index] == Path.DirectorySeparatorChar || directoryName[index] == Path.AltDirectorySeparatorChar))
        ++index;
      if (directoryName.Length > index)
      {
        string path = directoryName.Substring(index);
        string[] parts = path.Split(new char[2]
        {
          Path.DirectorySeparatorChar,
          Path.AltDirectorySeparatorChar
        });
        ImportExtensions.SetVariable(variables, StringTable.yf(-1086281186), parts);
        ImportExtensions.SetVariable(variables, StringTable.yf(-1086284042), parts.Reverse().ToArray());
      }
    }
  }

  public bool Configure(IConfig config, EvaluationVars variables)
  {
    EvaluationVars settings = new EvaluationVars();
    this.retentionDays = config.GetIntSetting(StringTable.yf(-1086284143), -1);
    // searchOption is read before InitializeDirectory because the archive and error checks reject
    // nested target directories only when the scan is recursive.
    this.searchOption = config.GetBoolSetting(StringTable.yf(-1086284119), false) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
    this.maxFilesPerRun = config.GetIntSetting(StringTable.yf(-1086284217), 500);
    this.useSubFolder = config.GetBoolSetting(StringTable.yf(-1086284189), true);
    this.useDateFolder = config.GetBoolSetting(StringTable.yf(-1086284165), true);
    if (!this.InitializeDirectory(config, settings))
      return false;
    if (!this.ValidateConfig(config))
      return false;
    // The collected settings are copied into the caller's variables only after every check has
    // passed.
    foreach (KeyValuePair<string, object> keyValuePair in settings)
    {
      ImportExtensions.SetVariable(variables, keyValuePair.Key, keyValuePair.Value);
    }
    return true;
  }

  /// <summary>
  /// The pattern is required, must not be empty and must compile. It is also rejected when one
  /// setting equals a value from the string table while a second setting is empty. Loader and
  /// FilePattern are assigned only on success.
  /// </summary>
  protected virtual bool ValidateConfig(IConfig config)
  {
    if (!config.HasSetting(StringTable.yf(-1086278752)))
    {
      Logging.WriteError(StringTable.yf(-1086284274));
      return false;
    }
    string pattern = config.GetStringSetting(StringTable.yf(-1086278752));
    if (string.IsNullOrEmpty(pattern))
    {
      Logging.WriteError(StringTable.yf(-1086283814));
      return false;
    }
    try
    {
      // This test compiles without IgnoreCase, while ScanFiles compiles with it. The options do
      // not change whether the pattern parses.
      Regex regex = new Regex(pattern, RegexOptions.None);
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086283866), ex);
      return false;
    }
    string lower = config.GetStringSetting(StringTable.yf(-1086283926))?.ToLower();

    if (!(lower == StringTable.yf(-1086283908) && string.IsNullOrEmpty(config.GetStringSetting(StringTable.yf(-1086284026)))))
    {
      this.Loader = StorageProviderFactory.Create(config);
      this.FilePattern = pattern;
      return true;
    }

    Logging.WriteError(StringTable.yf(-1086284002));
    return false;
  }

  public IFileLock GetFileLock()
  {
    if (this.fileLock == null)
    {
      // Picks the lock type lazily from the configured directories. An archive directory takes
      // precedence over an error directory, and having neither gives a read-only lock.
      bool hasErrorDirectory = !string.IsNullOrEmpty(this.errorDirectory);
      if (!string.IsNullOrEmpty(this.archiveDirectory))
        this.fileLock = new FileLock();
      else if (hasErrorDirectory)
      {
        this.fileLock = new TryWriteFileLock();
      }
      else
      {
        this.fileLock = new ReadOnlyFileLock();
      }
    }
    return this.fileLock;
  }

  public void Close()
  {
    // Clears the scan state so the next EnumerateItems lists the directory again.
    this.pendingFiles = null;
    this.handledFiles.Clear();
    try
    {
      IDisposable disposable = this.fileLock;
      disposable?.Dispose();
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086285680), ex);
    }
    this.fileLock = null;

    // Retention runs only for a positive day count. The default of -1 and a value of 0 both turn
    // pruning off.
    if (this.retentionDays > 0)
    {
      string archiveFolder = this.archiveDirectory;
      Logging.WriteInfo(StringTable.yf(-1086285756), subFolderName);
      if (string.IsNullOrEmpty(archiveFolder))
      {
        Logging.WriteInfo(StringTable.yf(-1086285713));
        return;
      }
      archiveFolder = Path.Combine(archiveFolder, this.subFolderName);
      if (this.retentionDays == 1)
      {
        Logging.WriteInfo(StringTable.yf(-1086285764), archiveFolder);
      }
      else
      {
        Logging.WriteInfo(StringTable.yf(-1086285424), archiveFolder, this.retentionDays);
      }
      if (Directory.Exists(archiveFolder))
      {
        string[] directories = null;
        try
        {
          directories = Directory.GetDirectories(archiveFolder);
        }
        catch (Exception ex)
        {
          Logging.WriteError(StringTable.yf(-1086285463) + archiveFolder + StringTable.yf(-1086285532), ex);
          return;
        }
        foreach (string directory in directories)
        {
          string folderName = Path.GetFileName(directory);
          DateTime folderDate = DateTime.MaxValue;
          try
          {
            // Only folders whose names parse with the same date format MoveFile uses for date
            // folders are considered. Any other folder is logged and left in place.
            folderDate = DateTime.ParseExact(folderName, StringTable.yf(-1086285120), CultureInfo.InvariantCulture);
          }
          catch (Exception)
          {
            Logging.WriteError(StringTable.yf(-1086285101), folderName);
            continue;
          }
          // Age is counted in whole days from today's date. With retention 7, a folder named for
          // the date seven days ago has TotalDays 7 and is deleted.
          TimeSpan age = DateTime.Now.Date - folderDate;
          if (age.TotalDays >= this.retentionDays)
          {
            try
            {
              Directory.Delete(directory, true);
            }
            catch (Exception ex)
            {
              Logging.WriteError(StringTable.yf(-1086285134) + directory + StringTable.yf(-1086285238), ex);
              continue;
            }
            Logging.WriteInfo(StringTable.yf(-1086285200), directory);
          }
        }
        Logging.WriteInfo(StringTable.yf(-1086285284), this.subFolderName);
      }
    }
  }

  protected bool InitializeDirectory(IConfig config, EvaluationVars variables)
  {
    // Fails if the source setting is missing or empty.
    if (!config.HasSetting(StringTable.yf(-1086284057)) || string.IsNullOrEmpty(config.GetStringSetting(StringTable.yf(-1086284057), string.Empty)))
    {
      Logging.WriteError(StringTable.yf(-1086284852));
      return false;
    }
    // Normalizes separators and adds a trailing separator. MoveFile and AddPathVariables cut
    // relative paths at sourceDirectory.Length and depend on that separator.
    string directory = config.GetStringSetting(StringTable.yf(-1086284057), string.Empty).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
    if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
      directory = directory + Path.DirectorySeparatorChar.ToString();
    if (!Directory.Exists(directory))
    {
      Logging.WriteError(StringTable.yf(-1086284891));
      return false;
    }
    // The source path is added before the archive and error settings are evaluated, so their
    // expressions can refer to it.
    variables.Add(StringTable.yf(-1086284057), directory);
    string outString;
    if (this.GetArchiveDirectory(config, directory, variables, out outString))
      this.archiveDirectory = outString;
    else
      return false;
    string outString2;
    if (this.GetErrorDirectory(config, directory, variables, out outString2))
      this.errorDirectory = outString2;
    else
      return false;
    // Archive and error directories must differ when both are set, otherwise successful and failed
    // files would mix.
    if (!string.IsNullOrEmpty(this.archiveDirectory)
        && !string.IsNullOrEmpty(this.errorDirectory)
        && this.PathsEqual(this.archiveDirectory, this.errorDirectory))
    {
      Logging.WriteError(StringTable.yf(-1086284941));
      return false;
    }
    this.subFolderName = config.GetStringSetting(StringTable.yf(-1086278416));
    this.sourceDirectory = directory;
    return true;
  }

  /// <summary>
  /// A missing setting is an error only when running in the background. Otherwise archiving is off
  /// and result stays empty. A setting that is present must be non-empty and must evaluate to a
  /// full path. It must not equal the source and, when the scan is recursive, must not lie under
  /// it, otherwise moved files would be scanned again. The directory is created if it is absent.
  /// </summary>
  private bool GetArchiveDirectory(IConfig config, string sourcePath, EvaluationVars variables, out string result)
  {
    result = string.Empty;
    if (!config.HasSetting(StringTable.yf(-1086283129)))
    {
      if (this.RequiresArchiveDirectory())
      {
        Logging.WriteError(StringTable.yf(-1086290734));
        return false;
      }
      return true;
    }
    string stringSetting = config.GetStringSetting(StringTable.yf(-1086283129));
    if (string.IsNullOrEmpty(stringSetting))
    {
      Logging.WriteError(StringTable.yf(-1086290872));
      return false;
    }
    try
    {
      stringSetting = Path.GetFullPath(ExpressionProcessing.Process(stringSetting, variables));
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086290916), ex);
      return false;
    }
    if (string.IsNullOrEmpty(stringSetting))
    {
      Logging.WriteError(StringTable.yf(-1086290441));
      return false;
    }
    if (!stringSetting.EndsWith(Path.DirectorySeparatorChar.ToString()))
      stringSetting = stringSetting + Path.DirectorySeparatorChar.ToString();
    if (!string.IsNullOrEmpty(sourcePath))
    {
      if (this.PathsEqual(stringSetting, sourcePath))
      {
        Logging.WriteError(StringTable.yf(-1086290595));
        return false;
      }
      if (this.searchOption == SearchOption.AllDirectories && IsSubPath(stringSetting, sourcePath))
      {
        Logging.WriteError(StringTable.yf(-1086290240));
        return false;
      }
    }
    if (!Directory.Exists(stringSetting))
    {
      try
      {
        Directory.CreateDirectory(stringSetting);
      }
      catch (Exception ex)
      {
        Logging.WriteError(StringTable.yf(-1086290251), ex);
        return false;
      }
    }
    result = stringSetting;
    return true;
  }

  private bool RequiresArchiveDirectory()
  {
    return Program.IsRunInBackground();
  }

  /// <summary>
  /// Follows the same rules as GetArchiveDirectory, applied to the error setting and its own
  /// messages.
  /// </summary>
  private bool GetErrorDirectory(IConfig config, string sourcePath, EvaluationVars variables, out string result)
  {
    result = string.Empty;
    if (!config.HasSetting(StringTable.yf(-1086283113)))
    {
      if (this.RequiresErrorDirectory())
      {
        Logging.WriteError(StringTable.yf(-1086290419));
        return false;
      }
      return true;
    }
    string stringSetting = config.GetStringSetting(StringTable.yf(-1086283113));
    if (string.IsNullOrEmpty(stringSetting))
    {
      Logging.WriteError(StringTable.yf(-1086290048));
      return false;
    }
    try
    {
      stringSetting = Path.GetFullPath(ExpressionProcessing.Process(stringSetting, variables));
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086290091), ex);
      return false;
    }
    if (string.IsNullOrEmpty(stringSetting))
    {
      Logging.WriteError(StringTable.yf(-1086290131));
      return false;
    }
    if (!stringSetting.EndsWith(Path.DirectorySeparatorChar.ToString()))
      stringSetting = stringSetting + Path.DirectorySeparatorChar.ToString();
    if (!string.IsNullOrEmpty(sourcePath))
    {
      if (this.PathsEqual(stringSetting, sourcePath))
      {
        Logging.WriteError(StringTable.yf(-1086291824));
        return false;
      }
      if (this.searchOption == SearchOption.AllDirectories && IsSubPath(stringSetting, sourcePath))
      {
        Logging.WriteError(StringTable.yf(-1086291852));
        return false;
      }
    }
    if (!Directory.Exists(stringSetting))
    {
      try
      {
        Directory.CreateDirectory(stringSetting);
      }
      catch (Exception ex)
      {
        Logging.WriteError(StringTable.yf(-1086291482), ex);
        return false;
      }
    }
    result = stringSetting;
    return true;
  }

  private bool RequiresErrorDirectory()
  {
    return Program.IsRunInBackground();
  }

  /// <summary>
  /// Two empty values count as equal. Otherwise trailing separators are trimmed and the paths are
  /// compared case-insensitively, so C:\in\ equals c:\IN.
  /// </summary>
  private bool PathsEqual(string first, string second)
  {
    if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
      return string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second);
    return string.Equals(ImportExtensions.TrimTrailingSeparators(first), ImportExtensions.TrimTrailingSeparators(second), StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Both paths get a trailing separator before the prefix test. So C:\in\arch\ lies under C:\in\,
  /// while C:\inbox\ does not, even though the text C:\in is a prefix of C:\inbox. An empty base
  /// counts as containing everything.
  /// </summary>
  private static bool IsSubPath(string path, string basePath)
  {
    if (string.IsNullOrEmpty(basePath))
      return true;
    if (string.IsNullOrEmpty(path))
      return string.IsNullOrEmpty(basePath);
    path = path.TrimEnd(Path.AltDirectorySeparatorChar);
    if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
      path = path + Path.DirectorySeparatorChar.ToString();
    basePath = basePath.TrimEnd(Path.AltDirectorySeparatorChar);
    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      basePath = basePath + Path.DirectorySeparatorChar.ToString();
    return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// For each group, collects the results whose file belongs to that group. A result with status 0
  /// sends its file to the archive. Any other status logs the error, sends the file to the error
  /// directory and raises the exit code to the highest status seen.
  /// </summary>
  public virtual int GetExitCode(IEnumerable<IImportResult> results)
  {
    int exitCode = 0;
    using (Dictionary<string, Dictionary<string, EvaluationVars>>.Enumerator enumerator = this.groups.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<string, Dictionary<string, EvaluationVars>> group = enumerator.Current;
        IImportResult[] groupResults = results.Where<IImportResult>(candidate => {
          if (candidate.GetFile() is FileSource)
          {
            return group.Value.ContainsKey((candidate.GetFile() as FileSource).GetFilePath());
          }
          return false;
        }).ToArray<IImportResult>();
        bool failed = false;
        foreach (IImportResult result in groupResults)
        {
          string filePath = (result.GetFile() as FileSource).GetFilePath();
          if (result.StatusCode() == 0)
          {
            this.RecordPrimaryFailure(filePath, 0);
          }
          else
          {
            failed = true;
            exitCode = Math.Max(exitCode, result.StatusCode());
            Logging.WriteError(StringTable.yf(-1086291521), filePath);
            if (!string.IsNullOrEmpty(result.Text()))
            {
              if (result.Error() != null && result.Error().Message != result.Text())
                Logging.WriteError(result.Text(), result.Error());
              else
                Logging.WriteError(result.Text());
            }
            this.RecordSecondaryFailure(filePath, result.StatusCode());
          }
        }
        // When the Loader reports no data, the group key is moved as a file in its own right. It
        // goes to the archive only if nothing failed and every file in the group has a result;
        // otherwise it goes to the error directory with at least code 3.
        if (!this.Loader.HasData())
        {
          if (!failed && groupResults.Length == group.Value.Count)
          {
            this.RecordPrimaryFailure(group.Key, 0);
          }
          else
          {
            Logging.WriteError(StringTable.yf(-1086291595), group.Key);
            this.RecordSecondaryFailure(group.Key, Math.Max(exitCode, 3));
          }
        }
      }
    }
    // Pending moves lift the exit code to at least 5 or 6, so with both pending the result is at
    // least 6.
    if (pendingArchiveMoves.Any<string>())
      exitCode = Math.Max(exitCode, 5);
    if (pendingErrorMoves.Any<string>())
      exitCode = Math.Max(exitCode, 6);
    return exitCode;
  }

  /// <summary>
  /// Moves the file to the archive directory. A failed move is queued for retry. With no archive
  /// directory the file is marked handled and left in place.
  /// </summary>
  protected void RecordPrimaryFailure(string filePath, int code)
  {
    if (!string.IsNullOrEmpty(this.archiveDirectory))
    {
      if (this.MoveFile(filePath, code))
        return;
      this.pendingArchiveMoves.Add(filePath);
    }
    else
    {
      this.handledFiles.Add(filePath);
    }
  }

  /// <summary>
  /// Moves the file to the error directory. A failed move is queued for retry. With no error
  /// directory the file is marked handled and left in place.
  /// </summary>
  protected void RecordSecondaryFailure(string filePath, int code)
  {
    if (!string.IsNullOrEmpty(this.errorDirectory))
    {
      if (this.MoveFile(filePath, code))
        return;
      this.pendingErrorMoves.Add(filePath);
    }
    else
    {
      this.handledFiles.Add(filePath);
    }
  }

  /// <summary>
  /// Code 0 targets the archive and any other code targets the error directory. It returns true
  /// when there is no target directory. The file's subfolder below the source is kept: for source
  /// C:\in\ and file C:\in\a\b\x.txt, a\b\ is appended to the target.
  /// </summary>
  protected bool MoveFile(string filePath, int code)
  {
    string targetDirectory = code == 0 ? this.archiveDirectory : this.errorDirectory;
    if (string.IsNullOrEmpty(targetDirectory))
      return true;
    // Archive targets add the subfolder and date folder only when enabled. Error targets always
    // add both.
    if (code == 0)
      targetDirectory = Path.Combine(targetDirectory, this.useSubFolder ? this.subFolderName : string.Empty, this.useDateFolder ? DateTime.Now.ToString(StringTable.yf(-1086285120)) : string.Empty);
    else
      targetDirectory = Path.Combine(targetDirectory, this.subFolderName, DateTime.Now.ToString(StringTable.yf(-1086285120)));
    string directoryName = Path.GetDirectoryName(filePath);
    if (!directoryName.EndsWith(Path.DirectorySeparatorChar.ToString()))
      directoryName = directoryName + Path.DirectorySeparatorChar.ToString();
    if (directoryName.Length > this.sourceDirectory.Length)
      targetDirectory = Path.Combine(targetDirectory, directoryName.Substring(this.sourceDirectory.Length));
    try
    {
      if (!Directory.Exists(targetDirectory))
      {
        try
        {
          Directory.CreateDirectory(targetDirectory);
        }
        catch (Exception ex)
        {
          if (code == 0)
            Logging.WriteError(StringTable.yf(-1086291251) + targetDirectory + StringTable.yf(-1086291319), ex);
          else
            Logging.WriteError(StringTable.yf(-1086291281) + targetDirectory + StringTable.yf(-1086291319), ex);
          return false;
        }
      }
      string fileName = Path.GetFileName(filePath);
      string targetPath = Path.Combine(targetDirectory, fileName);
      // Renames until the name is free, so an existing file in the target is never overwritten.
      while (File.Exists(targetPath))
      {
        fileName = FileNaming.NextFreeName(fileName, Directory.GetFiles(targetDirectory));
        targetPath = Path.Combine(targetDirectory, fileName);
      }
      // Any held lock on the file is released before the move is attempted.
      if (this.fileLock != null)
      {
        try
        {
          if (code == 7)
          {
            Logging.WriteInfo(StringTable.yf(-1086291352), filePath);
            return true;
          }
        }
        finally
        {
          try
          {
            this.fileLock.ReleaseFile(filePath);
          }
          catch { }
        }
      }
      // Tries the move up to five times and waits 500, 1000, 1500 and 2000 ms between attempts.
      // Only IOException is retried. Any other exception goes to the outer catch and returns
      // false.
      for (int i = 0; i < 5; i++)
      {
        try
        {
          File.Move(filePath, targetPath);
          break;
        }
        catch (IOException ex)
        {
          Logging.WriteError(string.Format(StringTable.yf(-1086291401), filePath, targetPath, i + 1, 5), ex);
          if (i < 4)
          {
            System.Threading.Thread.Sleep(500 * (i + 1));
          }
          else
          {
            return false;
          }
        }
      }
      // The move counts as done only if the target exists afterwards.
      if (File.Exists(targetPath))
      {
        Logging.WriteInfo(StringTable.yf(-1086291066), filePath, targetPath);
        return true;
      }
      Logging.WriteError(StringTable.yf(-1086291013), filePath, targetPath);
      return false;
    }
    catch (Exception ex)
    {
      Logging.WriteError(StringTable.yf(-1086285994) + filePath + StringTable.yf(-1086291078) + targetDirectory + StringTable.yf(-1086291178), ex);
    }
    return false;
  }
}
